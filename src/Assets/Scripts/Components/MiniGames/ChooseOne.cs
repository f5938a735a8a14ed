/*
 * Runs a pick-one mini game. OnInit spawns a prefab at each cell position, named by its index so a
 * clicked collider's name maps back to its slot, and starts staggered idle animations. The first
 * click shows the real win on that slot. After _waitBeforeOpen, OpenOthers loads a decoy into
 * WinResultType/WinResultValue for every other slot and reveals it through the same click method.
 * After _waitBeforeWinPopup the win popup opens.
 */
using Assets.Scripts.Network.Protocol;
using static Assets.Scripts.Network.Protocol.SpinResult;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Assets.Scripts.UI;
using Assets.Scripts.Components.MiniGames.UI;
using TMPro;

namespace Assets.Scripts.Components.MiniGames
{
    public class ChooseOne : BaseMiniGame
    {
        [SerializeField]
        private float _waitBeforeOpen = 2;
        [SerializeField]
        private float _waitBeforeWinPopup = 3;

        private int _slotsCount;
        private GameObject[] _slotArtInstances;

        private Sprite _coinsBackSprite;
        private Sprite _freespinsBackSprite;

        /// <summary>
        /// Stays at -1 until the player's first pick, then holds that slot's index.
        /// </summary>
        private int _clickedId;

        private void Update()
        {
            if (Input.GetMouseButtonDown(0)) // if left button pressed...
            {
                // A zero-direction ray hits the collider under the pointer. The collider's name is
                // parsed as the slot index, so any clickable collider here must be named with a
                // number.
                Vector2 touchPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                RaycastHit2D hit = Physics2D.Raycast(touchPos, Vector2.zero);
                if (hit.collider != null)
                {
                    OnSlotBtnClick(int.Parse(hit.collider.name), true);
                }
            }
        }

        protected override void OnInit(CellsPositionsHolder cellsPositions)
        {
            _slotsCount = cellsPositions.Cells.Length;
            _clickedId = -1;
            _slotArtInstances = new GameObject[_slotsCount];
            _coinsBackSprite = AdditionalSprites.Find(s => s.name.Equals("coins_back"));
            _freespinsBackSprite = AdditionalSprites.Find(s => s.name.Equals("spins_back"));
            for (int i = 0; i < _slotsCount; i++)
            {
                GameObject prefabForInstant = null;
                switch (FillCellsType)
                {
                    case FillingType.OneByOne:
                        prefabForInstant = PrefabsForCell[0];
                        break;
                    case FillingType.Random:
                        // Random.Range with int bounds excludes the upper bound, so any prefab
                        // index can be chosen.
                        prefabForInstant = PrefabsForCell[Random.Range(0, PrefabsForCell.Length)];
                        break;
                }
                
                var child = Instantiate(prefabForInstant);
                child.name = i.ToString();
                child.transform.position = cellsPositions.Cells[i].position;
                child.SetActive(true);
                // Parented under this object, so OnDisable's child sweep destroys these instances.
                child.transform.SetParent(gameObject.transform);
                _slotArtInstances[i] = child;
            }

            BottomPanel.GetComponent<BaseMiniGameUI>().InitInfoText("Make your choice!");
            StartCoroutine(RndIdle());
        }

        private IEnumerator RndIdle()
        {
            for (int i = 0; i < _slotArtInstances.Length; i++)
            {
                _slotArtInstances[i].GetComponent<Animator>().SetBool("Idle", true);
                // A random 0–0.8 s gap between starting each slot's idle animation keeps them out
                // of sync.
                yield return new WaitForSeconds(Random.Range(0f, 0.8f));
            }
        }

        /// <summary>
        /// _clickedId - -1 - player not clicked
        /// </summary>
        private void OnSlotBtnClick(int id, bool fromPlayer)
        {
            // Player clicks after the first are ignored; OpenOthers passes fromPlayer false to get
            // through.
            if (fromPlayer && _clickedId != -1)
            {
                return;
            }

            // Shows whatever WinResultType/WinResultValue hold: the real win on the first call,
            // and each decoy after OpenOthers sets them.
            if (WinResultType == MiniGameResultType.coins)
            {
                GetCoinsTxtCount(_slotArtInstances[id].transform).text = LocaleHelper.ToCoinsShort(WinResultValue);
                GetCoinsTxt(_slotArtInstances[id].transform).text = WinResultType.ToString();
                var winPlate = FindSpriteByName(_slotArtInstances[id].transform, "win_plate");
                if (winPlate != null)
                {
                    winPlate.sprite = _coinsBackSprite;
                }
                var coinsIcon = FindSpriteByName(_slotArtInstances[id].transform, "money");
                if (coinsIcon != null)
                {
                    coinsIcon.enabled = true;
                }
            }

            if (WinResultType == MiniGameResultType.freespins)
            {
                GetFreeSpinsTxtCount(_slotArtInstances[id].transform).text = WinResultValue.ToString();
                GetFreeSpinsTxt(_slotArtInstances[id].transform).text = WinResultType.ToString();
                var winPlate = FindSpriteByName(_slotArtInstances[id].transform, "win_plate");
                if (winPlate != null)
                {
                    winPlate.sprite = _freespinsBackSprite;
                }
            }

            OnCellOpened();

            _slotArtInstances[id].GetComponent<Animator>().SetBool("Open", true);

            // Only the first opened slot, the player's pick, gets the Win animation flag.
            if (_clickedId == -1)
            {
                _slotArtInstances[id].GetComponent<Animator>().SetBool("Win", true);
            }
            else
            {
                _slotArtInstances[id].GetComponent<Animator>().SetBool("Win", false);
            }
            if (_clickedId == -1)
            {
                _clickedId = id;

                // Because _clickedId is now set, this is scheduled only once.
                Invoke(nameof(OpenOthers), _waitBeforeOpen);
            }
        }

        public void OpenOthers()
        {
            OnAllCellsOpened();

            for (int i = 0; i < _slotArtInstances.Length; i++)
            {
                if (i != _clickedId)
                {
                    var notWinPrize = GetNotWinPrize();
                    // Each decoy overwrites the current result before its slot is revealed.
                    // Example: a coins decoy with current_bet_mult 3 at last bet 20 shows 60. A
                    // type other than coins or freespins keeps the previous value.
                    WinResultType = notWinPrize.type;
                    if (WinResultType == MiniGameResultType.freespins)
                    {
                        WinResultValue = notWinPrize.count;
                    }
                    if (WinResultType == MiniGameResultType.coins)
                    {
                        WinResultValue = notWinPrize.current_bet_mult * SharedData.LastUsedBet;
                    }
                    OnSlotBtnClick(i, false);
                }
            }

            // The popup reads the real win from MiniGameSharedData, so the overwritten values here
            // do not affect it.
            Invoke(nameof(ShowWinPopup), _waitBeforeWinPopup);
        }

    }
}

/*
 * A pick-until-stop mini-game on a 3 × 5 grid, where each picked cell pays an equal share of the
 * win until a randomly chosen number of paying picks is reached, and the next pick shows "Stop!".
 * OnInit lays the cells out from their collider size and padding and picks that count. Update maps
 * a click to a cell index through the cell's name, and OnSlotBtnClick reveals the shares and keeps
 * their running total. After the stop, OpenOwers fills the remaining cells with decoy prizes and
 * schedules the win popup.
 */
namespace Assets.Scripts.Components.MiniGames
{
    using System;
    using System.Collections.Generic;
    using static Assets.Scripts.Network.Protocol.SpinResult;
    using DG.Tweening;
    using TMPro;
    using UnityEngine;

    public class UntilItStop : BaseMiniGame
    {
        /// <summary>
        /// Gap added between cells on x and y, on top of each cell's collider size.
        /// </summary>
        [SerializeField]
        private Vector2 _slotsPadding;

        [SerializeField]
        private float _waitBeforeOpen = 2;
        [SerializeField]
        private float _waitBeforeWinPopup = 3;
        
        

        private int _coumns = 3;
        private int _rows = 5;
        private GameObject[] _slotArtInstances;

        private int _clicksCount;
        /// <summary>
        /// _clicksForEnd is how many picks pay; pick number _clicksForEnd + 1 shows Stop! and ends
        /// input.
        /// </summary>
        private int _clicksForEnd;

        private bool _wasStop;

        private List<int> _clickedSlots;

        /// <summary>
        /// Running total of the rounded shares, used to find the remainder on the last paying pick.
        /// </summary>
        private int _win;

        protected override void OnInit(CellsPositionsHolder cellsPosition)
        {
            _clicksCount = 0;
            _wasStop = false;
            _win = 0;

            _clickedSlots = new List<int>(_coumns * _rows);
            _slotArtInstances = new GameObject[_coumns * _rows];
            // Random.Range with ints excludes the upper bound, so there are 2 to 13 paying picks
            // on 15 cells, always leaving at least one more cell for the stop pick.
            _clicksForEnd = UnityEngine.Random.Range(2, _coumns * _rows - 1);

            var lastCellIndx = 0;

            // The outer loop runs over columns and the inner over rows, so indices run down each
            // column: 0–4 in the first, 5–9 in the second and 10–14 in the third.
            for (var i = 0; i < _coumns; i++)
            {
                for (var j = 0; j < _rows; j++)
                {
                    GameObject prefab = null;

                    switch (FillCellsType)
                    {
                        case FillingType.OneByOne:
                            prefab = PrefabsForCell[0];
                            break;

                        case FillingType.Random:
                            prefab = PrefabsForCell[UnityEngine.Random.Range(0, PrefabsForCell.Length)];
                            break;

                        default:
                            break;
                    }

                    var cell = Instantiate(prefab);

                    var shift = cell.GetComponent<BoxCollider2D>().bounds.size;
                    cell.name = lastCellIndx.ToString();

                    cell.SetActive(true);
                    cell.transform.SetParent(this.gameObject.transform);
                    // The step between cells is the collider size plus padding, and y is negated
                    // so rows run downward from the parent's origin.
                    cell.transform.localPosition = new Vector3(i * (shift.x + _slotsPadding.x), -j * (shift.y + _slotsPadding.y));

                    _slotArtInstances[lastCellIndx] = cell;
                    SwitchToIdle(lastCellIndx, true);
                    lastCellIndx++;
                }
            }
        }

        private void Update()
        {
            if (Input.GetMouseButtonDown(0))
            {
                RaycastHit2D hit = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);

                if (hit.collider != null)
                {
                    OnSlotBtnClick(int.Parse(hit.collider.name));
                }
            }
        }

        private void OnSlotBtnClick(int i)
        {
            // Once the stop pick has happened, every further click is ignored.
            if (_wasStop)
                return;


            if (_clickedSlots.Contains(i))
            {
                return;
            }

            _clicksCount++;

            _clickedSlots.Add(i);

            _slotArtInstances[i].GetComponent<Animator>().SetBool("Open", true);
            _slotArtInstances[i].GetComponent<Animator>().SetInteger("WinState", 1);

            // Each paying cell gets the rounded-down equal share.
            float share = Mathf.FloorToInt(WinResultValue / _clicksForEnd);

            // The shares are added up so the last paying cell takes whatever is left and the
            // shares add up to the win. For example, 10 spins over 3 cells shows 3, 3, then
            // 3+1 = 4.
            _win += Mathf.RoundToInt(share);

            // When the floor divides evenly, as with 9 over 3, _win already equals the win and the
            // share is left as it is.
            if (_clicksCount == _clicksForEnd && _win != WinResultValue)
            {
                share += WinResultValue - _win;
            }

            var txtCount = WinResultType != MiniGameResultType.freespins ? GetCoinsTxtCount(_slotArtInstances[i].transform) : GetFreeSpinsTxtCount(_slotArtInstances[i].transform);
            var simpleTxt = WinResultType != MiniGameResultType.freespins ? GetCoinsTxt(_slotArtInstances[i].transform) : GetFreeSpinsTxt(_slotArtInstances[i].transform);

            // Pick _clicksForEnd + 1 is the stop cell: it shows Stop! instead of a prize and
            // blocks further picks.
            if (_clicksCount == _clicksForEnd + 1)
            {
                _wasStop = true;

                txtCount.text = "Stop!";
            }
            else
            {
                var item = FindSpriteByName(_slotArtInstances[i].transform, WinResultType.ToString());

                if (item != null)
                    item.enabled = true;

                if (WinResultType == MiniGameResultType.coins)
                {
                    item = FindSpriteByName(_slotArtInstances[i].transform, "money");

                    if (item != null)
                        item.enabled = true;
                }

                // The share, including any remainder added above, is shown rounded to a whole
                // number.
                txtCount.text = Mathf.RoundToInt(share).ToString();
                simpleTxt.text = WinResultType.ToString();
            }

            if (_clicksCount == _clicksForEnd + 1)
            {
                // Invoked by name after _waitBeforeOpen seconds.
                Invoke("OpenOwers", _waitBeforeOpen);
            }
        }

        /// <summary>
        /// Opens every cell not picked, using WinState 2, and shows a decoy prize from
        /// GetNotWinPrize in it.
        /// </summary>
        private void OpenOwers()
        {
            var lastClickedIndx = 0;

            for (var i = 0; i < _coumns * _rows; i++)
            {
                if (!_clickedSlots.Contains(i))
                {
                    _clickedSlots.Add(i);
                    _slotArtInstances[i].GetComponent<Animator>().SetBool("Open", true);
                    _slotArtInstances[i].GetComponent<Animator>().SetInteger("WinState", 2);

                    var prize = GetNotWinPrize();
                    // Overwrites the inherited WinResultType and WinResultValue for each decoy; a
                    // prize type other than coins or free spins keeps the previous value.
                    WinResultType = prize.type;

                    if (WinResultType == MiniGameResultType.freespins)
                    {
                        WinResultValue = prize.count;
                    }

                    if (WinResultType == MiniGameResultType.coins)
                    {
                        // Coins decoys show the bet multiplier times the last bet, undivided,
                        // unlike the shares shown for picks.
                        WinResultValue = prize.current_bet_mult * SharedData.LastUsedBet;
                    }

                    var item = FindSpriteByName(_slotArtInstances[i].transform, WinResultType.ToString());

                    if (item != null)
                        item.enabled = true;

                    if (WinResultType == MiniGameResultType.coins)
                    {
                        item = FindSpriteByName(_slotArtInstances[i].transform, "money");

                        if (item != null)
                            item.enabled = true;
                    }

                    var txtCount = WinResultType != MiniGameResultType.freespins ? GetCoinsTxtCount(_slotArtInstances[i].transform) : GetFreeSpinsTxtCount(_slotArtInstances[i].transform);
                    var simpleTxt = WinResultType != MiniGameResultType.freespins ? GetCoinsTxt(_slotArtInstances[i].transform) : GetFreeSpinsTxt(_slotArtInstances[i].transform);

                    txtCount.text = WinResultValue.ToString();
                    simpleTxt.text = WinResultType.ToString();

                    lastClickedIndx++;
                }
            }

            // ShowWinPopup also runs by name, after _waitBeforeWinPopup more seconds.
            Invoke("ShowWinPopup", _waitBeforeWinPopup);
        }

        /// <summary>
        /// true turns the idle animation on; false turns it off and sets IdleDisabled.
        /// </summary>
        private void SwitchToIdle(int i, bool isEnabled)
        {
            if (!isEnabled)
            {
                _slotArtInstances[i].GetComponent<Animator>().SetBool("IdleDisabled", true);
                _slotArtInstances[i].GetComponent<Animator>().SetBool("Idle", false);
            }
            else
            {
                _slotArtInstances[i].GetComponent<Animator>().SetBool("IdleDisabled", false);
                _slotArtInstances[i].GetComponent<Animator>().SetBool("Idle", true);
            }
        }
    }
}

/*
 * Runs a multiplier-collect mini game that reuses the field's existing cells as slots. Each click
 * reveals the next entry of MiniGameSharedData.CollectGamePayouts.values in order and adds its
 * multiplier to a running total that starts at 1. Picking continues while the revealed entry has
 * nextBonus set; after one without it, OpenOthers shows decoy multipliers on the unopened cells
 * and then the win popup opens. FillPrizes is overridden so decoys are config prizes whose
 * win_mult matches no payout entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Components.MiniGames.UI;
using Assets.Scripts.Network.Protocol;
using static Assets.Scripts.Network.Protocol.SpinResult;
using TMPro;
using UnityEngine;
using Random = UnityEngine.Random;


namespace Assets.Scripts.Components.MiniGames
{
    public class CollectBonus : BaseMiniGame
    {
        [SerializeField]
        private float _waitBeforeOpen = 2;
        [SerializeField]
        private float _waitBeforeWinPopup = 3;

        private int _slotsCount;
        private bool _mayNextClick;
        private int _currentClicks;
        private GameObject[] _slotArtInstances;

        private Animator _uiAnimator;
        private TextMeshProUGUI _multsSummText;
        private List<int> _openedCells;
        /// <summary>
        /// Running multiplier total. Example: payouts 2 then 3 take it from 1 to 3 to 6, shown as
        /// x6.
        /// </summary>
        private int _multsSumm;

        private void Update()
        {
            if (Input.GetMouseButtonDown(0)) // if left button pressed...
            {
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
            Debug.Log("OnInit _slotsCount: " + _slotsCount);
            _slotArtInstances = new GameObject[_slotsCount];

            _multsSumm = 1;
            // The UI canvas is found by name as a sibling of the cell holder and given the main
            // camera to render with.
            var canvas = cellsPositions.gameObject.transform.parent.Find("MinigameCanvas");
            canvas.GetComponent<Canvas>().worldCamera = Camera.main;
            _uiAnimator = canvas.GetComponent<Animator>();
            _uiAnimator.SetInteger("State", 0);
            _multsSummText = canvas.Find("MultiplierBack").Find("MultiplierText").GetComponent<TextMeshProUGUI>();
            _multsSummText.text = "x1";
            var countTxt = canvas.Find("CountBack").Find("CountText").GetComponent<TextMeshProUGUI>();
            countTxt.text = LocaleHelper.ToCoinsShort(MiniGameSharedData.CollectGameCoins);

            for (int i = 0; i < cellsPositions.Cells.Length; i++)
            {
                // Renamed to the index so the click raycast's int.Parse maps back to this slot.
                cellsPositions.Cells[i].name = i.ToString();

                _slotArtInstances[i] = cellsPositions.Cells[i].gameObject;

                _slotArtInstances[i].GetComponent<Animator>().enabled = true;
            }
            // Created last; until it exists OnSlotBtnClick ignores clicks.
            _openedCells = new List<int>();
        }

        protected override void FillPrizes()
        {
            var bonusPrizes = SharedData.GetWinSpecialsPrizes(SharedData.ThemeId, "bonus", MiniGameSharedData.WinSymbolsCount);
            if (bonusPrizes == null || bonusPrizes.Count == 0)
            {
                Debug.LogError("For mini game " + MiniGameSharedData.MiniGameType + " not BonusGame mults!");
                return;
            }

            _notWinPrizes = new List<Prize>();

            Debug.Log("real win is " + WinResultValue);
            foreach (var prize in bonusPrizes)
            {
                // Skips a config prize whose multiplier equals any payout entry, so decoys never
                // show a payout value.
                var payoutPrize = MiniGameSharedData.CollectGamePayouts.values.Find(v=> v.multiplier == prize.win_mult);
                if(payoutPrize != null)
                {
                    continue;
                }
                _notWinPrizes.Add(prize);
            }
            // The fallback is the first config prize even if it matched a payout.
            _defaultPrize = bonusPrizes[0];

            // FillPrizes runs before OnInit, so clicking is enabled and the count reset before the
            // cells exist.
            _mayNextClick = true;
            _currentClicks = 0;
        }

        private void OnSlotBtnClick(int id, bool fromPlayer)
        {
            if (_openedCells == null)
            {
                return;
            }
            // Once an entry without nextBonus is revealed, every further click is ignored.
            if (!_mayNextClick)
            {
                return;
            }
            if (_openedCells.Contains(id))
            {
                return;
            }
            _openedCells.Add(id);
            // Indexed by click count, not by cell, so the payout sequence is the same whichever
            // cells are picked.
            var multPrize = MiniGameSharedData.CollectGamePayouts.values[_currentClicks];
            Debug.Log("OnSlotBtnClick mult " + multPrize.multiplier.ToString("####") + " next? " + multPrize.nextBonus);
            _mayNextClick = multPrize.nextBonus;
            _multsSumm += multPrize.multiplier;
            // SlotState 1 marks an entry that allows another pick, and 2 marks the last one.
            if (multPrize.nextBonus)
            {
                _slotArtInstances[id].GetComponent<Animator>().SetInteger("SlotState", 1);
            }
            else
            {
                _slotArtInstances[id].GetComponent<Animator>().SetInteger("SlotState", 2);
            }
            _slotArtInstances[id].transform.Find("MultiplierText").GetComponent<TextMeshPro>().text = "x" + multPrize.multiplier;
            OnCellOpened();

            _currentClicks++;

            _uiAnimator.SetTrigger("Mult");
            _multsSummText.text = "x" + _multsSumm;

            if (!_mayNextClick)
            {
                Invoke(nameof(OpenOthers), _waitBeforeOpen);
            }
        }

        public void OpenOthers()
        {
            for (int i = 0; i < _slotArtInstances.Length; i++)
            {
                if (_openedCells.Contains(i))
                {
                    continue;
                }
                // Unopened cells get state 2 or 1 with about even odds, since the int roll covers
                // 0–99.
                _slotArtInstances[i].GetComponent<Animator>().SetInteger("SlotState", Random.Range(0,100) >= 50 ? 2 : 1);
                // Each unopened cell draws its own decoy, so values repeat only after the list
                // runs out and _defaultPrize is used.
                _slotArtInstances[i].transform.Find("MultiplierText").GetComponent<TextMeshPro>().text = "x" + GetNotWinPrize().win_mult.ToString("####");
            }
            OnAllCellsOpened();
            Invoke(nameof(ShowWinPopup), _waitBeforeWinPopup);
        }
    }
}

/*
 * Runs a pick-three mini game over a grid of cells whose real prize is fixed up front by
 * WinResultType and WinResultValue. OnInit spawns one cell per position, builds decoy prizes,
 * fills the UI prize table and starts a staggered idle animation. Update turns mouse clicks into
 * cell indexes, and OnSlotBtnClick decides for each click whether the cell shows a decoy or the
 * real prize, counting the real picks. After the third real pick, OpenOwers runs on a delay: it
 * reveals every unclicked cell with decoys, highlights the real cells and schedules the win popup.
 * The click counters, the decoy list and _clickedSlots carry the state between these steps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Components.MiniGames.UI;
using Assets.Scripts.Network.Protocol;
using TMPro;
using UnityEngine;

namespace Assets.Scripts.Components.MiniGames
{
    /// <summary>
    /// Each cell shows one prize, either the real one or one of _fakeSlots; clicks are not tied to
    /// a prize in advance, since the prize is chosen when the cell is opened.
    /// </summary>
    public class Match3 : BaseMiniGame
    {
        /// <summary>
        /// Seconds between the third real pick and the reveal of all other cells, passed to Invoke.
        /// </summary>
        [SerializeField] private float _waitBeforeOpen = 2f;
        /// <summary>
        /// Seconds between the reveal in OpenOwers and the ShowWinPopup call.
        /// </summary>
        [SerializeField] private float _waitBeforeWinPopup = 3f;

        /// <summary>
        /// Bounds in seconds for the random delay between idle animation starts in RndIdle.
        /// </summary>
        [SerializeField] private float _minWaitTime;
        [SerializeField] private float _maxWaitTime = 0.8f;

        private Sprite[] _backSprites;
        private GameObject[] _slotArtInstances;
        private List<SlotInfo> _openSlots;
        private List<int> _winSlots;
        private List<SlotInfo> _fakeSlots;

        /// <summary>
        /// Counts every accepted click, repeats on the same cell excluded; it is compared with
        /// _randomLength.
        /// </summary>
        private int _allClicksCount;
        /// <summary>
        /// Starts at 3 and acts as the threshold that _randomLength is checked against; once a
        /// click becomes real through the first two branches, it grows by _allClicksCount.
        /// </summary>
        private int _realSlotsCount;
        /// <summary>
        /// The click number from which clicks become real; for example, 15 cells give
        /// Random.Range(4, 8), so a value from 4 to 7.
        /// </summary>
        private int _randomLength;
        /// <summary>
        /// Number of cells that showed the real prize so far; reaching 3 ends input and starts the
        /// reveal.
        /// </summary>
        private int _realClickSlotsCount;
        private int _fakeSlotsCount;
        /// <summary>
        /// Indexes of cells already opened, by click or by the reveal; repeat clicks are ignored
        /// through it.
        /// </summary>
        private List<int> _clickedSlots;

        private Match3UI _miniGameUi;

        /// <summary>
        /// A prize shown on cells; for decoys, Opens counts how many cells already display it.
        /// </summary>
        private class SlotInfo
        {
            public int Indx;
            public SpinResult.MiniGameResultType WinResultType;
            public float WinResult;
            public int Opens;
            public Sprite BackSprite;
        }

        /// <summary>
        /// Builds the field and the decoys; the count is derived from the cell count. For example,
        /// 15 cells give 15/3 - 1 = 4 decoys, each shown at most 3 times (12 cells), plus 3 real
        /// cells, which fills all 15.
        /// </summary>
        protected override void OnInit(CellsPositionsHolder cellsPosition)
        {
            _realClickSlotsCount = 0;
            _allClicksCount = 0;
            _slotArtInstances = new GameObject[cellsPosition.Cells.Length];
            _openSlots = new List<SlotInfo>();
            _winSlots = new List<int>(3);
            _clickedSlots = new List<int>(cellsPosition.Cells.Length);

            _fakeSlotsCount = (cellsPosition.Cells.Length / 3) - 1;
            var fakeSlotsMax = _fakeSlotsCount * 2;
            _realSlotsCount = 3;
            // Unity's integer Random.Range excludes the upper bound, so the result lies from 4 to
            // fakeSlotsMax - 1.
            _randomLength = UnityEngine.Random.Range(4, fakeSlotsMax);

            _backSprites = new Sprite[5];
            _backSprites[0] = AdditionalSprites.Find(s => s.name.Equals("flag_freespins")); //FreeSpins
            _backSprites[1] = AdditionalSprites.Find(s => s.name.Equals("flag_10")); //x10
            _backSprites[2] = AdditionalSprites.Find(s => s.name.Equals("flag_30")); //x30
            _backSprites[3] = AdditionalSprites.Find(s => s.name.Equals("flag_50")); //x50
            _backSprites[4] = AdditionalSprites.Find(s => s.name.Equals("flag_Jackpot")); //Jackpot
            var rndForbacks = new System.Random();
            // The five flag sprites are shuffled. Decoys take them by index 0.._fakeSlotsCount-1
            // and the real prize always takes index 4, so this indexing needs _fakeSlotsCount of
            // at most 5.
            _backSprites = _backSprites.OrderBy(x => rndForbacks.Next()).ToArray();

            //fill field
            var c = 0;
            for (var i = 0; i < cellsPosition.Cells.Length; i++)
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
                }
                var cell = Instantiate(prefab);
                // The name is the cell index; Update parses the clicked collider's name back into
                // this index.
                cell.name = c.ToString();
                cell.transform.position = cellsPosition.Cells[i].position;
                cell.transform.SetParent(gameObject.transform);
                cell.SetActive(true);
                _slotArtInstances[c] = cell;
                c++;
            }

            //create fake slots info
            _fakeSlots = new List<SlotInfo>(_fakeSlotsCount);
            for (var i = 0; i < _fakeSlotsCount; i++)
            {
                var slotInfo = new SlotInfo();
                slotInfo.Indx = i;
                slotInfo.Opens = 0;
                slotInfo.BackSprite = _backSprites[i];
                // Decoy prizes come from GetNotWinPrize. Coin prizes are stored as a multiplier
                // times the last bet, free spins as a count, and any other type keeps WinResult at
                // 0.
                var prize = GetNotWinPrize();
                slotInfo.WinResultType = prize.type;
                if (slotInfo.WinResultType == SpinResult.MiniGameResultType.coins)
                {
                    slotInfo.WinResult = prize.current_bet_mult * SharedData.LastUsedBet;
                }
                if(slotInfo.WinResultType == SpinResult.MiniGameResultType.freespins)
                {
                    slotInfo.WinResult = prize.count;
                }
                _fakeSlots.Add(slotInfo);
            }

            _miniGameUi = BottomPanel.GetComponent<Match3UI>();
            _miniGameUi.SetSlotIndxes(cellsPosition.Cells.Length/3);

            // Picks the row where the real prize goes in the UI table; the table has one row per
            // decoy plus one. The decoy that would sit at that row is moved to the last row. For
            // example, with 4 decoys and rnd = 1 the order is decoy0, real, decoy2, decoy3,
            // decoy1; with rnd = 4 the real prize is simply last.
            var rnd = UnityEngine.Random.Range(0, _fakeSlotsCount + 1);
            for (var i = 0; i < _fakeSlots.Count + 1; i++)
            {
                if (i == rnd)
                {
                    // Index -1 marks the real prize in the UI; CheckNext(-1) uses the same marker.
                    _miniGameUi.SetupSlot(-1, WinResultType, WinResultValue);
                }
                else if (i == _fakeSlots.Count)
                {
                    _miniGameUi.SetupSlot(_fakeSlots[rnd].Indx, _fakeSlots[rnd].WinResultType, _fakeSlots[rnd].WinResult);
                }
                else
                {
                    _miniGameUi.SetupSlot(_fakeSlots[i].Indx, _fakeSlots[i].WinResultType, _fakeSlots[i].WinResult);
                }
            }

            StartCoroutine(RndIdle());
        }

        /// <summary>
        /// Turns on the Idle animation of every cell exactly once, in random order, with a random
        /// pause between cells so the cells don't move in sync.
        /// </summary>
        private IEnumerator RndIdle()
        {
            var idlesCounter = 0;
            var exc = new HashSet<int>();
            while (idlesCounter < _slotArtInstances.Length)
            {
                idlesCounter++;
                var rndIndx = GiveMeANumber(exc, 0, _slotArtInstances.Length);
                exc.Add(rndIndx);               
                _slotArtInstances[rndIndx].GetComponent<Animator>().SetBool("Idle", true);
                yield return new WaitForSeconds(UnityEngine.Random.Range(_minWaitTime, _maxWaitTime));
            }
        }

        /// <summary>
        /// Returns a random value from the range starting at min that is not in exclude. It picks
        /// an index among the remaining values, so with min 0, max 15 and 3 excluded it picks one
        /// of the 12 values left.
        /// </summary>
        private int GiveMeANumber(HashSet<int> exclude, int min, int max)
        {
            var set = Enumerable.Range(min, max).Where(i => !exclude.Contains(i));
            var rnd = new System.Random();
            var index = rnd.Next(0, max - exclude.Count);
            return set.ElementAt(index);
        }

        private void Update()
        {
            if (Input.GetMouseButtonDown(0))
            {
                var hit = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);
                if (hit.collider != null)
                {
                    // int.Parse expects the collider's object to carry the numeric name given in
                    // OnInit; any other collider name would throw here.
                    OnSlotBtnClick(int.Parse(hit.collider.name));
                }
            }
        }

        /// <summary>
        /// Decides whether the clicked cell shows a decoy or the real prize, then sets its art,
        /// text and animation. Example with _randomLength 5: clicks 1-4 open decoys, and clicks 5,
        /// 6 and 7 each meet _allClicksCount &gt;= _randomLength, so they are real, and the third
        /// starts the reveal.
        /// </summary>
        private void OnSlotBtnClick(int i)
        {
            if (_realClickSlotsCount >= 3) return;
            if (_clickedSlots.Contains(i)) return;
            _clickedSlots.Add(i);

            _allClicksCount += 1;
            var isRealClick = false;
            // Only decoys shown fewer than two times can be picked during play, so no decoy
            // reaches three cells before the reveal.
            var unopenedFakeSlots = _fakeSlots.FindAll(slot => slot.Opens < 2);

            // Initially false, because _randomLength is at least 4 and _realSlotsCount starts at
            // 3.
            if (_randomLength <= _realSlotsCount)
            {
                _realClickSlotsCount++;
                isRealClick = true;
                _realSlotsCount = _realSlotsCount + _allClicksCount;
                Debug.Log($"{_realClickSlotsCount} is real!");
            }
            else if (unopenedFakeSlots.Count == 0)
            {
                _realClickSlotsCount++;
                isRealClick = true;
                _realSlotsCount = _realSlotsCount + _allClicksCount;
                Debug.Log($"{_realClickSlotsCount} is real too!");
            }

            if (_allClicksCount >= _randomLength)
            {
                _realClickSlotsCount++;
                isRealClick = true;
            }

            var openedSlot = new SlotInfo();
            if (!isRealClick)
            {
                // Picks a random decoy among those still under two opens. Its Opens counter is
                // raised on the shared SlotInfo instance, so later filters see the new count.
                openedSlot = unopenedFakeSlots[UnityEngine.Random.Range(0, unopenedFakeSlots.Count)];
                var slotIndex = _fakeSlots.IndexOf(openedSlot);
                _fakeSlots[slotIndex].Opens++;
                _openSlots.Add(openedSlot);
                _miniGameUi.CheckNext(openedSlot.Indx);
            }
            else
            {
                openedSlot = new SlotInfo();
                openedSlot.WinResultType = WinResultType;
                openedSlot.WinResult = WinResultValue;
                openedSlot.BackSprite = _backSprites[4];
                _openSlots.Add(openedSlot);
                // Cell indexes of real picks are kept so OpenOwers can give them the winning
                // highlight.
                _winSlots.Add(i);
                _miniGameUi.CheckNext(-1);
            }

            // The back face of the cell is a child sprite looked up by this name; if it is
            // missing, the cell keeps its default art.
            var backSpriteTarget = FindSpriteByName(_slotArtInstances[i].transform, "18");
            if (backSpriteTarget != null)
            {
                backSpriteTarget.sprite = openedSlot.BackSprite;
            }

            if (openedSlot.WinResultType == SpinResult.MiniGameResultType.coins)
            {
                var moneySprite = FindSpriteByName(_slotArtInstances[i].transform, "money");
                if (moneySprite != null)
                {
                    moneySprite.enabled = true;
                }
            }

            OnCellOpened();
            _slotArtInstances[i].GetComponent<Animator>().SetBool("Idle", true);
            _slotArtInstances[i].GetComponent<Animator>().SetBool("Open", true);

            // Free-spin prizes write into the free-spins text fields and all other types into the
            // coin fields, so each prize type needs both fields on the cell prefab.
            var textWin = (openedSlot.WinResultType != SpinResult.MiniGameResultType.freespins) ? GetCoinsTxtCount(_slotArtInstances[i].transform) : GetFreeSpinsTxtCount(_slotArtInstances[i].transform);
            var textWinType = (openedSlot.WinResultType != SpinResult.MiniGameResultType.freespins) ? GetCoinsTxt(_slotArtInstances[i].transform) : GetFreeSpinsTxt(_slotArtInstances[i].transform);

            textWin.text = LocaleHelper.ToCoinsShort(openedSlot.WinResult);
            textWinType.text = openedSlot.WinResultType.ToString();
            if(_realClickSlotsCount >= 3)
            {
                // Invoke calls the method by its string name, so renaming OpenOwers would silently
                // stop the reveal.
                Invoke("OpenOwers", _waitBeforeOpen);
            }
        }

        /// <summary>
        /// Reveals all cells not clicked, giving each the first decoy still under three opens. It
        /// then sets WinState 2 on every cell and overrides it with 1 on the real picks before the
        /// popup is scheduled.
        /// </summary>
        private void OpenOwers()
        {
            var fakeSlotsDouble = _fakeSlots;
            _fakeSlots.AddRange(fakeSlotsDouble);
            _fakeSlots.AddRange(fakeSlotsDouble);
            _fakeSlots.AddRange(fakeSlotsDouble);
            OnAllCellsOpened();
            var openesCounter = 0;
            for (var i = 0; i < _slotArtInstances.Length; i++)
            {
                var anim = _slotArtInstances[i].GetComponent<Animator>();
                anim.SetInteger("WinState", 2);
                if (_clickedSlots.Contains(i)) continue;
                {
                    _clickedSlots.Add(i);
                    // The first decoy with fewer than three opens is used, so decoys are filled in
                    // list order up to three cells each.
                    var unopenedSlot = _fakeSlots.Find(s => s.Opens < 3);
                    if (unopenedSlot == null)
                    {
                        // If no decoy is left, the method stops here, and the remaining cells, the
                        // win highlight and the popup are skipped.
                        Debug.LogException(new Exception("MiniGame: no cell for open"));
                        return;
                    }

                    var slotIndex = _fakeSlots.IndexOf(unopenedSlot);
                    _fakeSlots[slotIndex].Opens++;
                    var backSpriteTarget = FindSpriteByName(_slotArtInstances[i].transform, "18");
                    if (backSpriteTarget != null)
                    {
                        backSpriteTarget.sprite = unopenedSlot.BackSprite;
                    }

                    if (unopenedSlot.WinResultType == SpinResult.MiniGameResultType.coins)
                    {
                        var moneySprite = FindSpriteByName(_slotArtInstances[i].transform, "money");
                        if (moneySprite != null)
                        {
                            moneySprite.enabled = true;
                        }
                    }

                    anim.SetBool("Open", true);
                    var textWin = (unopenedSlot.WinResultType != SpinResult.MiniGameResultType.freespins) ? GetCoinsTxtCount(_slotArtInstances[i].transform) : GetFreeSpinsTxtCount(_slotArtInstances[i].transform);
                    var textWinType = (unopenedSlot.WinResultType != SpinResult.MiniGameResultType.freespins) ? GetCoinsTxt(_slotArtInstances[i].transform) : GetFreeSpinsTxt(_slotArtInstances[i].transform);
                    textWin.text = LocaleHelper.ToCoinsShort(unopenedSlot.WinResult);
                    textWinType.text = unopenedSlot.WinResultType.ToString();
                    openesCounter++;
                }
            }

            foreach (var i in _winSlots)
            {
                _slotArtInstances[i].GetComponent<Animator>().SetInteger("WinState", 1);
            }
            // ShowWinPopup is also invoked by name, so the name must match the method exactly.
            Invoke("ShowWinPopup", _waitBeforeWinPopup);
        }
    }
}

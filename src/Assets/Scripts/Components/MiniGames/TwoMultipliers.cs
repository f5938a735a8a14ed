/*
 * A three-pick mini-game on cells indexed 0 to 14, in three rows of five, where the player opens
 * one cell in row 1, then row 2, then row 3. OnInit spawns the cells and splits the whole-number
 * win into a base value times two multipliers taken from a fixed list. It then starts a staggered
 * idle animation on row 1. Update turns a mouse click into a cell index through the cell's name,
 * and OnSlotBtnClick reveals the base, then the first multiplier, then the second, moving the idle
 * highlight down one row each time. After the third pick, OpenOwers fills every other cell with
 * random decoy values and then schedules the win popup.
 */
namespace Assets.Scripts.Components.MiniGames
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using Assets.Scripts.Components.MiniGames.UI;
    using static Assets.Scripts.Network.Protocol.SpinResult;
    using TMPro;
    using UnityEngine;

    public class TwoMultipliers : BaseMiniGame
    {
        /// <summary>
        /// _coumns × _rows (15) is read only by OpenOwers, which expects at least that many spawned
        /// cells; the row checks elsewhere use the fixed ranges 0–4, 5–9 and 10–14.
        /// </summary>
        private int _coumns = 5;
        private int _rows = 3;

        /// <summary>
        /// Seconds from the third pick until the remaining cells open; _waitBeforeWinPopup is the
        /// further delay from then until ShowWinPopup.
        /// </summary>
        [SerializeField] private float _waitBeforeOpen = 2;
        [SerializeField] private float _waitBeforeWinPopup = 3;
        /// <summary>
        /// Range in seconds for the random pause RndIdle takes after each cell index it visits.
        /// </summary>
        [SerializeField] private float _minWaitTime;
        [SerializeField] private float _maxWaitTime = .8f;        
        /// <summary>
        /// Allowed multipliers: FindMults keeps only products found here, and decoy cells in rows 2
        /// and 3 draw their multipliers from it.
        /// </summary>
        private readonly List<int> _avaibleMultipliers = new List<int> { 1, 3, 5, 10, 15, 20, 25 };

        private GameObject[] _slotArtInstances;

        /// <summary>
        /// Number of accepted picks, from 0 to 3. It decides which row may be clicked next and what
        /// a pick reveals, and any nonzero value stops RndIdle.
        /// </summary>
        private int _clicksCount = 0;

        /// <summary>
        /// Base amount and the two multipliers chosen in OnInit, so that _value × _multiplierOne ×
        /// _multiplierTwo equals the whole-number win.
        /// </summary>
        private int _value;
        private int _multiplierOne;
        private int _multiplierTwo;

        private List<MultsPair> _multsPairs;
        /// <summary>
        /// Indices already opened, so repeat clicks are ignored and OpenOwers skips these cells.
        /// </summary>
        private List<int> _clickedSlots;

        /// <summary>
        /// Ordered pair of multipliers. Equals compares both fields in order, so (3,5) and (5,3)
        /// count as different entries, and the List.Contains check in OnInit relies on this
        /// override.
        /// </summary>
        struct MultsPair
        {
            public int One;
            public int Two;

            public MultsPair(int one, int two)
            {
                One = one;
                Two = two;
            }

            public override bool Equals(object obj)
            {
                var pair = (MultsPair)obj;

                if (pair.One == this.One && pair.Two == this.Two)
                    return true;

                return false;
            }

            public override string ToString()
            {
                // Used by the debug log in OnInit.
                return "Pair: " + One + " and " + Two + ";";
            }
        }

        protected override void OnInit(CellsPositionsHolder cellsPosition)
        {
            _clicksCount = 0;

            // One art instance per spawn position. The loop index, the array slot and the
            // GameObject name all match, and Update relies on this when it parses a clicked
            // collider's name back into an index.
            _slotArtInstances = new GameObject[cellsPosition.Cells.Length];
            _clickedSlots = new List<int>(cellsPosition.Cells.Length);

            var lastCellIndx = 0;

            for (int i = 0; i < cellsPosition.Cells.Length; i++)
            {
                GameObject prefab = null;

                // OneByOne uses the first prefab for every cell and Random picks one per cell; any
                // other value leaves prefab null, and Instantiate throws on null.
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
                cell.name = lastCellIndx.ToString();
                cell.transform.position = cellsPosition.Cells[i].position;
                cell.SetActive(true);
                cell.transform.SetParent(this.gameObject.transform);

                _slotArtInstances[lastCellIndx] = cell;
                // With noIdle set, row-1 cells are left untouched here, while cells of rows 2 and
                // 3 get their idle animation disabled; RndIdle starts row 1 later.
                SwitchToIdle(lastCellIndx, 1, true);
                lastCellIndx++;
            }

            // The cast drops any fraction of WinResultValue, so all later arithmetic works on
            // whole numbers.
            int winValue = (int)WinResultValue;
            Debug.Log("Win value is " + winValue);
            // For example, 30 gives [1, 2, 3, 5].
            var primes = GeneratePrimes(winValue);

            // A win of 1, 0 or below yields only [1]. Setup then stops here with the cells
            // spawned, no multipliers chosen and no idle coroutine started.
            if (primes.Length < 2)
            {
                Debug.LogException(new Exception("GeneratePrimes: " + WinResultValue.ToString("####") + " is not simple number"));
                return;
            }

            _multsPairs = new List<MultsPair>();

            var avaibleMults = new List<int>();
            // Tracing 30 with primes [1,2,3,5] gives [1,3,5,10,3,15,5,10,15,25]. Because 1×1 is
            // tried first and 1 is allowed, the list always starts with 1.
            avaibleMults = FindMults(0, primes, avaibleMults);

            if (avaibleMults.Count == 0)
            {
                Debug.LogException(new Exception("Error: no finded avaible mults"));
                return;
            }

            // Pairs each found product with the next one, and the last with the first. Only pairs
            // not already seen that divide the win are kept.
            for (int i = 0; i < avaibleMults.Count; i++)
            {
                var pair = new MultsPair(0, 0);

                if (i + 1 < avaibleMults.Count)
                {
                    pair = new MultsPair(avaibleMults[i], avaibleMults[i + 1]);
                }
                else
                {
                    pair = new MultsPair(avaibleMults[i], avaibleMults[0]);
                }

                // With the 30 example this keeps (1,3), (3,5) and (10,3); (5,10), for instance, is
                // dropped because 30 % 50 = 30.
                if (_multsPairs.Contains(pair) || winValue % (pair.One * pair.Two) != 0)
                {
                    continue;
                }

                _multsPairs.Add(pair);
            }

            if (_multsPairs.Count == 0)
            {
                // As the product list always begins with 1, this fallback is the pair (1,1), which
                // leaves the whole win as the base value.
                _multsPairs.Add(new MultsPair(avaibleMults[0], 1));
            }

            // Every kept pair divides the win, so the base times both multipliers gives it back.
            // For example, 30 with pair (3,5) gives 2, and 2×3×5 = 30.
            var targetPair = _multsPairs[UnityEngine.Random.Range(0, _multsPairs.Count)];
            var value = winValue / (targetPair.One * targetPair.Two);               
            
            Debug.Log("In Cell coins is " + value + " Mults: " + targetPair);

            _multiplierOne = targetPair.One;
            _multiplierTwo = targetPair.Two;
            _value = value;

            // Sets the hint text on the bottom panel's BaseMiniGameUI.
            BottomPanel.GetComponent<BaseMiniGameUI>().InitInfoText("Choose an element from highlighted row!");

            StartCoroutine(RndIdle());
        }

        /// <summary>
        /// Returns 1 followed by each distinct prime factor of number in ascending order, found by
        /// trial division. Dividing number down inside the loop also lowers the loop's bound. For
        /// example, 12 gives [1, 2, 3] and 7 gives [1, 7].
        /// </summary>
        private int[] GeneratePrimes(int number)
        {
            var primesList = new List<int>();
            // The leading 1 lets FindMults form single factors as 1 × p.
            primesList.Add(1);

            for (var i = 2; i <= number; i++)
            {               
                while (number % i == 0 )
                {
                    if (!primesList.Contains(i))
                    {
                        primesList.Add(i);
                    }

                    number /= i;
                }
            }

            return primesList.ToArray();
        }

        /// <summary>
        /// Recursively multiplies primes[lastIndx] by every entry, for each lastIndx from the given
        /// start to the end, and appends each product found in _avaibleMultipliers. Products keep
        /// the order they are found in and duplicates stay, since both 2×5 and 5×2 are tried.
        /// Recursion depth equals primes.Length.
        /// </summary>
        private List<int> FindMults(int lastIndx, int[] primes, List<int> avaibleMults)
        {            
            for (var i = 0; i < primes.Length; i++)
            {
                var mult = primes[lastIndx] * primes[i];

                if (_avaibleMultipliers.Contains(mult))
                {
                    avaibleMults.Add(mult);
                }
            }

            lastIndx++;

            // Base case: every index has been used as the left factor.
            if (lastIndx == primes.Length)
            {
                return avaibleMults;
            }
            
            return FindMults(lastIndx, primes, avaibleMults);
        }

        /// <summary>
        /// Starts the idle animation on row-1 cells one at a time in index order, pausing a random
        /// _minWaitTime to _maxWaitTime seconds after each index, while cells of other rows stay
        /// disabled. It quits as soon as a pick has been made, so it cannot overwrite the idle
        /// state OnSlotBtnClick sets.
        /// </summary>
        private IEnumerator RndIdle()
        {
            for (int i = 0; i < _slotArtInstances.Length; i++)
            {
                if (_clicksCount != 0)
                {
                    yield break;
                }

                SwitchToIdle(i, 1, false);
                yield return new WaitForSeconds(UnityEngine.Random.Range(_minWaitTime, _maxWaitTime));
            }
        }

        /// <summary>
        /// On a left click, casts a zero-length ray at the cursor's world point, which hits a
        /// collider lying under it. The collider's name must parse as an integer, or int.Parse
        /// throws.
        /// </summary>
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

        /// <summary>
        /// Ignores clicks on cells already opened, after the third pick, and on cells outside the
        /// row expected next. Indices 0 to 4 are row 1, 5 to 9 are row 2, and 10 to 14 are row 3.
        /// </summary>
        private void OnSlotBtnClick(int i)
        {
            if (_clickedSlots.Contains(i) || _clicksCount >= 3)
            {
                return;
            }

            var openedRowNumber = -1;
            if (i >= 0 && i <= 4)
            {
                openedRowNumber = 1;
            }

            if (i >= 5 && i <= 9)
            {
                openedRowNumber = 2;
            }

            if (i >= 10 && i <= 14)
            {
                openedRowNumber = 3;
            }


            // An index outside 0–14 keeps openedRowNumber at -1, so it fails whichever of these
            // checks applies; each accepted pick moves the expected row down by one.
            if (_clicksCount == 0 && openedRowNumber != 1)
            {
                return;
            }

            if (_clicksCount == 1 && openedRowNumber != 2)
            {
                return;
            }

            if (_clicksCount == 2 && openedRowNumber != 3)
            {
                return;
            }

            // Recorded before the reveal so a second click on the same cell is ignored;
            // OnCellOpened is the base-class notification for each accepted pick.
            _clickedSlots.Add(i);
            OnCellOpened();

            _slotArtInstances[i].GetComponent<Animator>().SetBool("Open", true);
            // WinState 1 marks a picked cell; OpenOwers uses 2 for cells the player did not pick.
            _slotArtInstances[i].GetComponent<Animator>().SetInteger("WinState", 1);

            if (_clicksCount == 0)
            {
                // First pick: enables the sprite named after the prize type, plus the "money"
                // sprite for coins, and shows the base value in the coins or free-spins text.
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
                var txt = WinResultType != MiniGameResultType.freespins ? GetCoinsTxt(_slotArtInstances[i].transform) : GetFreeSpinsTxt(_slotArtInstances[i].transform);

                txtCount.text = LocaleHelper.ToCoinsShort(_value);
                txt.text = WinResultType.ToString();

                // Moves the idle highlight to row 2 and disables it everywhere else.
                for (var j = 0; j < _slotArtInstances.Length; j++)
                {
                    SwitchToIdle(j, 2, false);
                }
            }

            if (_clicksCount == 1)
            {
                // Second pick: writes the first multiplier into the child text chosen by GetXText,
                // or into the coins text when the prefab lacks that child. Row 3 then becomes the
                // idle row.
                var txt = FindChildByName(_slotArtInstances[i].transform, GetXText(_multiplierOne));

                if (txt != null)
                    txt.text = "x" + _multiplierOne;
                else
                {
                    var txtSimple = GetCoinsTxt(_slotArtInstances[i].transform);
                    if (txtSimple != null)
                        txtSimple.text = "x" + _multiplierOne;
                }

                for (var j = 0; j < _slotArtInstances.Length; j++)
                {
                    SwitchToIdle(j, 3, false);
                }
            }

            if (_clicksCount == 2)
            {
                var txt = FindChildByName(_slotArtInstances[i].transform, GetXText(_multiplierTwo));

                if (txt != null)
                    txt.text = "x" + _multiplierTwo;
                else
                {
                    var txtSimple = GetCoinsTxt(_slotArtInstances[i].transform);
                    if (txtSimple != null)
                        txtSimple.text = "x" + _multiplierTwo;
                }

                // Third pick: noIdle leaves row 1 as it is, already disabled after the first pick,
                // and disables rows 2 and 3, so no cell stays idle.
                for (var j = 0; j < _slotArtInstances.Length; j++)
                {
                    SwitchToIdle(j, 1, true);
                }
            }

            // Counted after the reveal because the branches above test the count from before this
            // pick.
            _clicksCount++;

            if (_clicksCount == 3)
            {
                // Invoke looks the method up by name, so renaming OpenOwers means changing this
                // string too.
                Invoke("OpenOwers", _waitBeforeOpen);
            }
        }

        private void OpenOwers()
        {
            var lastClickedIndx = 0;
            // Sends the base's all-cells-opened notification, then opens every index 0–14 the
            // player did not pick, using WinState 2, and fills it with a decoy.
            OnAllCellsOpened();

            for (var i = 0; i < _coumns * _rows; i++)
            {
                if (!_clickedSlots.Contains(i))
                {
                    _clickedSlots.Add(i);
                    _slotArtInstances[i].GetComponent<Animator>().SetBool("Open", true);
                    _slotArtInstances[i].GetComponent<Animator>().SetInteger("WinState", 2);

                    var openedRowNumber = -1;
                    if (i >= 0 && i <= 4)
                    {
                        openedRowNumber = 1;
                    }

                    if (i >= 5 && i <= 9)
                    {
                        openedRowNumber = 2;
                    }

                    if (i >= 10 && i <= 14)
                    {
                        openedRowNumber = 3;
                    }
                    
                    if (openedRowNumber == 1)
                    {
                        var prize = GetNotWinPrize();

                        // Decoys overwrite the inherited WinResultType and WinResultValue, so
                        // after this loop they hold the last row-1 decoy's prize rather than the
                        // real win.
                        WinResultType = prize.type;

                        if (WinResultType == MiniGameResultType.coins)
                        {
                            // Coins decoy: the bet multiplier times the last bet, divided by two
                            // random allowed multipliers; for example, 10 × 100 / 5 / 2 = 100.
                            WinResultValue =
                                prize.current_bet_mult * SharedData.LastUsedBet / _avaibleMultipliers[UnityEngine.Random.Range(0, _avaibleMultipliers.Count)] / _avaibleMultipliers[UnityEngine.Random.Range(0, _avaibleMultipliers.Count)];
                        }
                        else
                        {
                            WinResultValue = prize.count;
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
                        var txt = WinResultType != MiniGameResultType.freespins ? GetCoinsTxt(_slotArtInstances[i].transform) : GetFreeSpinsTxt(_slotArtInstances[i].transform);

                        txtCount.text = LocaleHelper.ToCoinsShort(WinResultValue);
                        txt.text = WinResultType.ToString();
                    }

                    if (openedRowNumber == 2)
                    {
                        // Rows 2 and 3 each show a random allowed multiplier, chosen separately
                        // for every cell.
                        var multiplier = _avaibleMultipliers[UnityEngine.Random.Range(0, _avaibleMultipliers.Count)];

                        var txt = FindChildByName(_slotArtInstances[i].transform, GetXText(multiplier));

                        if (txt != null)
                            txt.text = "x" + multiplier;
                        else
                        {
                            var txtSimple = GetCoinsTxt(_slotArtInstances[i].transform);
                            if (txtSimple != null)
                                txtSimple.text = "x" + multiplier;
                        }
                    }

                    if (openedRowNumber == 3)
                    {
                        var multiplier = _avaibleMultipliers[UnityEngine.Random.Range(0, _avaibleMultipliers.Count)];
                        var txt = FindChildByName(_slotArtInstances[i].transform, GetXText(multiplier));

                        if (txt != null)
                            txt.text = "x" + multiplier;
                        else
                        {
                            var txtSimple = GetCoinsTxt(_slotArtInstances[i].transform);
                            if (txtSimple != null)
                                txtSimple.text = "x" + multiplier;
                        }
                    }

                    lastClickedIndx++;
                }
            }
            
            // ShowWinPopup is also invoked by name, after _waitBeforeWinPopup seconds.
            Invoke("ShowWinPopup", _waitBeforeWinPopup);
        }

        /// <summary>
        /// Maps index i to its row (1 for 0–4, 2 for 5–9, 3 for 10–14, else -1). Cells outside
        /// openRow get IdleDisabled on and Idle off; cells in openRow get Idle on, unless noIdle is
        /// set, in which case their state is left unchanged.
        /// </summary>
        private void SwitchToIdle(int i, int openRow, bool noIdle)
        {
            var openedRowNumber = -1;
            if (i >= 0 && i <= 4)
            {
                openedRowNumber = 1;
            }

            if (i >= 5 && i <= 9)
            {
                openedRowNumber = 2;
            }

            if (i >= 10 && i <= 14)
            {
                openedRowNumber = 3;
            }

            if (openedRowNumber != openRow)
            {
                _slotArtInstances[i].GetComponent<Animator>().SetBool("IdleDisabled", true);
                _slotArtInstances[i].GetComponent<Animator>().SetBool("Idle", false);
            }
            else
            {
                if (noIdle)
                    return;

                _slotArtInstances[i].GetComponent<Animator>().SetBool("IdleDisabled", false);
                _slotArtInstances[i].GetComponent<Animator>().SetBool("Idle", true);
            }
        }

        /// <summary>
        /// Picks the child text object for a multiplier's band: 1–4 uses x1_txt, 5–14 x2_txt, 15–24
        /// x3_txt, and 25 and up x5_txt. For the allowed list this maps 1 and 3, 5 and 10, 15 and
        /// 20, and 25 respectively; values below 1 return an empty string.
        /// </summary>
        private string GetXText(int multiplier)
        {
            if (multiplier >= 1 && multiplier < 5)
                return "x1_txt";
            if (multiplier >= 5 && multiplier < 15)
                return "x2_txt";
            if (multiplier >= 15 && multiplier < 25)
                return "x3_txt";
            if (multiplier >= 25)
                return "x5_txt";

            return string.Empty;
        }
    }
}

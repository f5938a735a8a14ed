/*
 * Keeps the slot screen's bet selection, meaning an index into the current level's per-line bet
 * list, and drives the bet text and the minus, plus and max buttons from it. Init reads the level,
 * lines and ante, restores the saved index and subscribes to the spin, auto-spin and free-spin
 * events. Those events lock the buttons while reels run and unlock them afterwards. Reset must
 * undo Init before Init runs again. Free spins can carry a bet from another level, which is shown
 * during the round and replaced by the player's own bet when it ends.
 */
using Assets.Scripts.Components;
using Assets.Scripts.Components.BarSpinning;
using Assets.Scripts.Network.Protocol;
using Assets.Scripts.UI.Popup;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


namespace Assets.Scripts.UI.SlotsUI.BottomPanel
{
    public class BetsBlock : MonoBehaviour
    {
        [SerializeField]
        TextMeshProUGUI _totalBetText;
        [SerializeField]
        TextMeshProUGUI _currentBetText;
        [SerializeField]
        Button _minusBetBtn;
        [SerializeField]
        Button _plusBetBtn;
        [SerializeField]
        Button _maxBetBtn;

        /// <summary>
        /// Per-line bets of the current level, in button order; the minus button stops at index 0
        /// and the plus and max buttons at the last index.
        /// </summary>
        float[] _avaibleBets;
        /// <summary>
        /// -1 and null act as "not initialised" markers, which Init sets and Reset restores.
        /// </summary>
        int _linesCount = -1;
        int _betIndx = -1;
        /// <summary>
        /// Holds lines times the per-line bet; the ante share is added only when the total is
        /// shown, except in SetFSBet.
        /// </summary>
        float _bet = -1;
        float _anteBet;

        /// <summary>
        /// Set by SetFSBet when the free-spin bet belongs to another level, and cleared once
        /// OnFreeSpinsComplete restores the player's bet.
        /// </summary>
        bool _resetBetAfterFreeSpins;
        string _resetedFreeSpinsLevel;
        int _resetedFreeSpinsBet;
        bool _freeSpins;

        #region Public Properties
        public int               BetIndex          { get { return _betIndx; } }
        public bool              ResetBetAfterFreeSpins { get { return _resetBetAfterFreeSpins; } }
        public string            ResetedFreeSpinsLevel  { get { return _resetedFreeSpinsLevel; } }
        public int               ResetedFreeSpinsBet    { get { return _resetedFreeSpinsBet; } }
        #endregion


        #region Public Methods

        /// <summary>
        /// Total stake is per-line × lines + ante × per-line; for example, 20 lines at 0.5 with
        /// ante 5 give 10 + 2.5 = 12.5. Returns 0 before Init or after Reset.
        /// </summary>
        public float GetUsedTotalBet()
        {
            if (_avaibleBets == null || _betIndx == -1)
            {
                return 0;
            }

            return _avaibleBets[_betIndx] * _linesCount + _anteBet * _avaibleBets[_betIndx];
        }

        public float GetBetPerLine()
        {
            if (_avaibleBets == null)
            {
                return 0;
            }

            return _avaibleBets[_betIndx];
        }

        /// <summary>
        /// During free spins the line price reads "0"; otherwise the per-line bet is given in
        /// fixed-point format.
        /// </summary>
        public string GetPricePerLine()
        {
            if (_freeSpins)
            {
                return "0";
            }

            return _avaibleBets[_betIndx].ToString("F");
        }

        /// <summary>
        /// Each += here is matched by a -= in Reset, so calling Init twice without Reset would run
        /// every handler twice.
        /// </summary>
        public void Init()
        {
            FindObjectOfType<FreeSpinsRunner>().OnComplete += OnFreeSpinsComplete;
            FindObjectOfType<FreeSpinsRunner>().OnStarted  += LockBetsBtns;
            FindObjectOfType<AutoSpinsRunner>().Complete   += UnlockBetsBtns;
            FindObjectOfType<AutoSpinsRunner>().OnStarted  += LockBetsBtns;
            FindObjectOfType<BaseBarSpinner>().OnSpinStarted   += LockBetsBtns;
            FindObjectOfType<BaseBarSpinner>().OnSpinCompleted += OnSpinComplete;
            FindObjectOfType<FreeSpinsController>().FreeSpinsStateChanged += OnFreeSpinsStateChanged;

            _linesCount = SharedData.GetGameData(SharedData.ThemeId).winLines.Count;

            int indx      = PlayerPrefs.GetInt("BetIndx", -1);
            LevelConfig curLevel = SharedData.PlayerLevel;
            List<LevelConfig> levels = SharedData.GetLevels();
            string levelName = curLevel.name;
            GameConfig gData = SharedData.GetGameData(SharedData.ThemeId);
            _anteBet    = gData.anteBet;
            // The bet list is taken from the level whose name matches the player's level, not
            // straight from the player's level object.
            _avaibleBets = levels.Find(l=>l.name.Equals(levelName)).bets;
            // A saved index never goes below the level's default: with default 2, a saved -1 or 1
            // gives 2, and a saved 4 stays 4. A saved index is not checked against the list
            // length.
            _betIndx    = indx <= curLevel.defaultBetIndex ? curLevel.defaultBetIndex : indx;
            _currentBetText.text = _anteBet > 0 ? "Bet per line " + LocaleHelper.ToCoins(_avaibleBets[_betIndx]) + "+feature" : "Bet per line " + LocaleHelper.ToCoins(_avaibleBets[_betIndx]);
            // Buttons start disabled at either end of the list, the same rule UnlockBetsBtns
            // applies.
            _minusBetBtn.interactable = _betIndx != 0;
            _plusBetBtn.interactable  = _betIndx != _avaibleBets.Length - 1;
            _maxBetBtn.interactable   = _betIndx != _avaibleBets.Length - 1;
            _bet      = _linesCount * _avaibleBets[_betIndx];
            _totalBetText.text = LocaleHelper.ToCoins(_bet + _anteBet * _avaibleBets[_betIndx]);
            Debug.Log("[BetsBlock] OnEnable _bet " + _bet);
        }

        void OnFreeSpinsStateChanged(bool value)
        {
            _freeSpins = value;
        }

        /// <summary>
        /// Unsubscribes what Init added and returns the fields to their markers; with the list
        /// null, UnlockBetsBtns then changes no button.
        /// </summary>
        public void Reset()
        {
            FindObjectOfType<FreeSpinsRunner>().OnComplete     -= OnFreeSpinsComplete;
            FindObjectOfType<FreeSpinsRunner>().OnStarted      -= LockBetsBtns;
            FindObjectOfType<AutoSpinsRunner>().Complete       -= UnlockBetsBtns;
            FindObjectOfType<AutoSpinsRunner>().OnStarted      -= LockBetsBtns;
            FindObjectOfType<BaseBarSpinner>().OnSpinStarted   -= LockBetsBtns;
            FindObjectOfType<BaseBarSpinner>().OnSpinCompleted -= OnSpinComplete;
            FindObjectOfType<FreeSpinsController>().FreeSpinsStateChanged -= OnFreeSpinsStateChanged;

            _linesCount  = -1;
            _avaibleBets = null;
            _betIndx     = -1;
            _bet         = -1;

            UnlockBetsBtns();
        }

        /// <summary>
        /// The other-level free-spin bet is swapped back once, before the buttons are released;
        /// during auto-spins they stay locked for AutoSpinsRunner.Complete to unlock.
        /// </summary>
        void OnFreeSpinsComplete()
        {
            if (_resetBetAfterFreeSpins)
            {
                _resetBetAfterFreeSpins = false;
                ResetBetAfterFS();
            }
            
            if (!FindObjectOfType<SlotsUI>().AutoSpins)
            {
                UnlockBetsBtns();
            }
        }

        /// <summary>
        /// Single spins unlock the buttons here, while free and auto spins leave them locked until
        /// their own runners finish.
        /// </summary>
        void OnSpinComplete()
        {
            if (_freeSpins || FindObjectOfType<SlotsUI>().AutoSpins)
            {
                return;
            }

            UnlockBetsBtns();
        }

        public void LockBetsBtns()
        {
            _minusBetBtn.interactable = false;
            _plusBetBtn.interactable = false;
            _maxBetBtn.interactable = false;
        }

        /// <summary>
        /// Only enables buttons; a button at its end of the list keeps whatever state it already
        /// had, and LockBetsBtns or the bet-change methods handle disabling.
        /// </summary>
        public void UnlockBetsBtns()
        {
            if (_avaibleBets != null && _betIndx != 0)
                _minusBetBtn.interactable = true;

            if (_avaibleBets != null && _betIndx != _avaibleBets.Length - 1)
            {
                _plusBetBtn.interactable = true;
                _maxBetBtn.interactable = true;
            }
        }

        public void IncreaseBet()
        {
            PopupManager.Instance.OnClickForClose();

            // The index is raised before clamping, so a press at the last index first exceeds the
            // range and is then pulled back.
            _betIndx++;
            _minusBetBtn.interactable = true;

            if (_betIndx > _avaibleBets.Length - 1)
            {
                _betIndx = _avaibleBets.Length - 1;
            }

            _bet      = _linesCount * _avaibleBets[_betIndx];
            _totalBetText.text = LocaleHelper.ToCoins(_bet + _anteBet * _avaibleBets[_betIndx]);
            _currentBetText.text = _anteBet > 0 ? "Bet per line " + LocaleHelper.ToCoins(_avaibleBets[_betIndx]) + "+feature" : "Bet per line " + LocaleHelper.ToCoins(_avaibleBets[_betIndx]);

            if (_betIndx == _avaibleBets.Length - 1)
            {
                _maxBetBtn.interactable = false;
                _plusBetBtn.interactable = false;
            }

            Analytics.CustomEvent("In-Game.BetBtn_PlusBtnPressed");
            GoogleAnalyticsV4.instance.LogEvent(new EventHitBuilder()
                .SetEventCategory("In-Game")
                .SetEventAction("BetBtn_PlusBtnPressed"));

        }

        public void DecreaseBet()
        {
            PopupManager.Instance.OnClickForClose();

            // Lowering the index and then clamping at 0 keeps a press at the first bet from
            // indexing at -1.
            _betIndx--;
            _plusBetBtn.interactable = true;
            _maxBetBtn.interactable = true;

            if (_betIndx < 0)
            {
                _betIndx = 0;
            }

            _bet      = _linesCount * _avaibleBets[_betIndx];
            _totalBetText.text = LocaleHelper.ToCoins(_bet + _anteBet * _avaibleBets[_betIndx]);
            _currentBetText.text = _anteBet > 0 ? "Bet per line " + LocaleHelper.ToCoins(_avaibleBets[_betIndx]) + "+feature" : "Bet per line " + LocaleHelper.ToCoins(_avaibleBets[_betIndx]);

            if (_betIndx == 0)
            {
                _minusBetBtn.interactable = false;
            }

            Analytics.CustomEvent("In-Game.BetBtn_MinusBtnPressed");
            GoogleAnalyticsV4.instance.LogEvent(new EventHitBuilder()
                .SetEventCategory("In-Game")
                .SetEventAction("BetBtn_MinusBtnPressed"));
        }

        public void MaxBet()
        {
            PopupManager.Instance.OnClickForClose();

            _maxBetBtn.interactable = false;

            _betIndx = _avaibleBets.Length - 1;

            _bet      = _linesCount * _avaibleBets[_betIndx];
            _totalBetText.text = LocaleHelper.ToCoins(_bet + _anteBet * _avaibleBets[_betIndx]);
            _currentBetText.text = _anteBet > 0 ? "Bet per line " + LocaleHelper.ToCoins(_avaibleBets[_betIndx]) + "+feature" : "Bet per line " + LocaleHelper.ToCoins(_avaibleBets[_betIndx]);
            _plusBetBtn.interactable = false;
            _minusBetBtn.interactable = true;

            Analytics.CustomEvent("In-Game.BetBtn_MaxBetBtnPressed");
            GoogleAnalyticsV4.instance.LogEvent(new EventHitBuilder()
                .SetEventCategory("In-Game")
                .SetEventAction("BetBtn_MaxBetBtnPressed"));
        }

        /// <summary>
        /// Stores the index that Init reads back, subject there to the level-default floor.
        /// </summary>
        public void SaveBetIndx()
        {
            PlayerPrefs.SetInt("BetIndx", _betIndx);
        }

        /// <summary>
        /// Run when the player's level changes: a player at the top bet moves to the new list's top
        /// bet, for example index 2 in [1,2,5] becomes 3 in [1,2,5,10]. Otherwise, if the same
        /// index now holds a different amount than _bet, the bet falls back to the new level's
        /// default index.
        /// </summary>
        public void UpdateBetAfterNewLevel()
        {
            var maxBetFlag = _avaibleBets.Length - 1 == _betIndx;
            _avaibleBets = SharedData.PlayerLevel.bets;
            
            if (maxBetFlag)
            {
                _betIndx = SharedData.PlayerLevel.bets.Length - 1;
                _bet = _linesCount * _avaibleBets[_betIndx];

                // Buttons are touched only outside auto and free spins, so a lock during a running
                // round is kept.
                if (!FindObjectOfType<SlotsUI>().AutoSpins && !_freeSpins)
                {
                    _minusBetBtn.interactable = _betIndx != 0;
                }
                _totalBetText.text = LocaleHelper.ToCoins(_bet + _anteBet * _avaibleBets[_betIndx]);
                _currentBetText.text = _anteBet > 0 ? "Bet per line " + LocaleHelper.ToCoins(_avaibleBets[_betIndx]) + " +feature" : "Bet per line " + LocaleHelper.ToCoins(_avaibleBets[_betIndx]);
            }
            else if (_bet != _linesCount * _avaibleBets[_betIndx])
            {
                _betIndx = SharedData.PlayerLevel.defaultBetIndex;
                _bet = _linesCount * _avaibleBets[_betIndx];

                if (!FindObjectOfType<SlotsUI>().AutoSpins && !_freeSpins)
                {
                    _minusBetBtn.interactable = _betIndx != 0;
                }

                _totalBetText.text = LocaleHelper.ToCoins(_bet + _anteBet * _avaibleBets[_betIndx]);
                _currentBetText.text = _anteBet > 0 ? "Bet per line " + LocaleHelper.ToCoins(_avaibleBets[_betIndx]) + " +feature" : "Bet per line " + LocaleHelper.ToCoins(_avaibleBets[_betIndx]);
            }
        }

        /// <summary>
        /// Recomputes the displayed bet from the current index and list, which after SetFSBet is
        /// the player's level default.
        /// </summary>
        public void ResetBetAfterFS()
        {
            _bet = _linesCount * _avaibleBets[_betIndx];
            _totalBetText.text = LocaleHelper.ToCoins(_bet + _anteBet * _avaibleBets[_betIndx]);
            _currentBetText.text = _anteBet > 0 ? "Bet per line " + LocaleHelper.ToCoins(_avaibleBets[_betIndx]) + "+feature" : "Bet per line " + LocaleHelper.ToCoins(_avaibleBets[_betIndx]);
        }

        /// <summary>
        /// Only the first free-spin portion is read. If its level matches the player's, its bet
        /// index becomes the current one; if not, the index moves to the player's default while the
        /// text shows the portion's own level bet until free spins end.
        /// </summary>
        public void SetFSBet(List<FreeSpinPortion> fsData)
        {
            _resetBetAfterFreeSpins = !SharedData.PlayerLevel.name.Equals(fsData[0].value.levelName);
            _betIndx                = !_resetBetAfterFreeSpins ? fsData[0].value.betIndex : SharedData.PlayerLevel.defaultBetIndex;
            _resetedFreeSpinsLevel  = fsData[0].value.levelName;
            _resetedFreeSpinsBet    = fsData[0].value.betIndex;

            var bet = SharedData.GetLevelByName(fsData[0].value.levelName).bets[fsData[0].value.betIndex];

            _currentBetText.text = _anteBet > 0 ? "Bet per line " + LocaleHelper.ToCoins(bet) + "+feature" : "Bet per line " + LocaleHelper.ToCoins(bet);
            // Unlike the other setters, _bet here already includes the ante share, so the total is
            // shown without adding it again.
            _bet = _linesCount * bet + _anteBet * bet;
            _totalBetText.text = LocaleHelper.ToCoins(_bet);
        }
        #endregion
    }
}

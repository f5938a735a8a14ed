/*
 * Drives the slot machine's win readout: a counter, a title, a "+amount" line, rotating tips and
 * two animators. ChangeState switches a set of mode flags (Spins, AutoSpins, FreeSpins), and these
 * decide how OnWin adds up wins. A plain spin shows only its own win, auto-spins add to _allWin,
 * and free spins add to _freeSpinsBalance. Wins outside free spins go to PlayerInfoUi's balance
 * text as they arrive. Free-spin wins are held until FreeSpinsRunner reports completion; they then
 * go to the balance or, during auto-spins, into the auto-spin total. Each spin start clears the
 * +amount line after a short delay and may bring the tips back.
 */
using System;
using System.Collections;
using Assets.Scripts.Components;
using Assets.Scripts.Components.BarSpinning;
using Assets.Scripts.Network.Protocol;
using Assets.Scripts.Utils;
using TMPro;
using UnityEngine;

namespace Assets.Scripts.UI.SlotsUI.BottomPanel
{
    public class WinsBlock : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI _currentWinText;
        [SerializeField]
        private TextMeshProUGUI _titleText;
        [SerializeField]
        private TextMeshProUGUI _winPlusText;
        [SerializeField]
        private TextMeshProUGUI _tipsText;
        [SerializeField]
        private Animator _winTxtAnimator;
        [SerializeField]
        private Animator _winCoins;
        /// <summary>
        /// Target duration in seconds of the count-up in SlowIncreaseValue. The wait per step is
        /// this divided by the final value, so larger wins step faster.
        /// </summary>
        [SerializeField] private float _winCounterEffectTime = .6f;

        private PlayerInfoUi _balanceEndExpUi;

        private SoundsForUI _cachedSounds;
        private IBarsSystem _cachedBarSpinner;
        /// <summary>
        /// Mode bit flags. Spins excludes AutoSpins, but FreeSpins can be set on top of AutoSpins,
        /// so a free-spin round can run inside an auto-spin session.
        /// </summary>
        private SlotMachineState _currentStates;
        /// <summary>
        /// Running total shown while auto-spinning. When no auto-spins are active, it is also
        /// seeded from the total that a resumed free-spin round brings along.
        /// </summary>
        private float _allWin;
        /// <summary>
        /// Total of the current free-spin round, including the amount the round resumed with.
        /// </summary>
        private float _freeSpinsBalance;
        /// <summary>
        /// The part of the free-spin total that a resumed round brought along; it was credited
        /// when the theme was left.
        /// </summary>
        private float _freeSpinsCredited;

        public float WinTemp
        {
            get { return _allWin; }
        }

        public float FSWinTemp
        {
            get { return _freeSpinsBalance; }
        }

        /// <summary>
        /// Free-spin winnings not yet added to the balance.
        /// </summary>
        public float FSWinNotCredited
        {
            // A round that resumed with 300 and has since won 120 has a balance of 420 and a
            // credited part of 300, so 120 is still owed.
            get { return _freeSpinsBalance - _freeSpinsCredited; }
        }

        /// <summary>
        /// Needs a BaseBarSpinner and a FreeSpinsRunner in the scene, because both lookups are
        /// dereferenced at once to subscribe.
        /// </summary>
        private void Awake()
        {
            _cachedSounds = FindObjectOfType<SoundsForUI>();
            _balanceEndExpUi = FindObjectOfType<PlayerInfoUi>();
            _cachedBarSpinner = FindObjectOfType<BaseBarSpinner>();
            _cachedBarSpinner.OnSpinStarted += OnSpinStarted;
            FindObjectOfType<FreeSpinsRunner>().OnComplete += OnFreeSpinsComplete;
        }

        public void Init()
        {
            StartCoroutine(SetUIData());
        }

        public void ToLobby()
        {
            ChangeState(SlotMachineState.None);
        }

        /// <summary>
        /// Polls once per frame until the tips data is available, then puts the animator in state 4
        /// and starts the tip rotation.
        /// </summary>
        private IEnumerator SetUIData()
        {
            while (SharedData.Tips == null)
            {
                yield return new WaitForEndOfFrame();
            }

            _winTxtAnimator.SetInteger("state", 4);
            ShowTips();
        }

        /// <summary>
        /// Entering AutoSpins during free spins or twice, or entering FreeSpins twice, only logs an
        /// error and returns with nothing changed. fsData is read only for FreeSpins and must be
        /// non-null there.
        /// </summary>
        public void ChangeState(SlotMachineState state, FreeSpinData fsData = null)
        {
            switch (state)
            {
                // Back to the lobby: drop every mode flag and hide the win, tips and +amount
                // displays.
                case SlotMachineState.None:
                    if (_currentStates.IsSet(SlotMachineState.FreeSpins))
                    {
                        _currentStates.Unset(SlotMachineState.FreeSpins);
                    }

                    if (_currentStates.IsSet(SlotMachineState.AutoSpins))
                    {
                        _currentStates.Unset(SlotMachineState.AutoSpins);
                    }

                    if (_currentStates.IsSet(SlotMachineState.Spins))
                    {
                        _currentStates.Unset(SlotMachineState.Spins);
                    }

                    _titleText.text = "Win";
                    _winPlusText.gameObject.SetActive(false);
                    _winPlusText.text = string.Empty;
                    _winTxtAnimator.SetInteger("state", 0);
                    _winTxtAnimator.SetBool("showWin", false);
                    _winTxtAnimator.SetBool("showTips", false);

                    break;
                // A plain spin session starts from zero totals and clears any auto-spin or
                // free-spin mode.
                case SlotMachineState.Spins:
                    _allWin = 0;
                    _freeSpinsBalance = 0;
                    if (_currentStates.IsSet(SlotMachineState.FreeSpins))
                    {
                        _currentStates.Unset(SlotMachineState.FreeSpins);
                    }

                    if (_currentStates.IsSet(SlotMachineState.AutoSpins))
                    {
                        _currentStates.Unset(SlotMachineState.AutoSpins);
                    }

                    _currentStates.Set(SlotMachineState.Spins);
                    _allWin = 0;
                    _freeSpinsBalance = 0;
                    _winPlusText.gameObject.SetActive(false);
                    _winPlusText.text = string.Empty;
                    _titleText.text = "Win";
                    _winTxtAnimator.SetInteger("state", 4);
                    break;
                // _allWin is not reset here; only the counter text is set to 0 and the title
                // switches to a running total.
                case SlotMachineState.AutoSpins:
                    if (_currentStates.IsSet(SlotMachineState.FreeSpins))
                    {
                        Debug.LogError("ChangeState to " + state + "!");
                        return;
                    }

                    if (_currentStates.IsSet(SlotMachineState.AutoSpins))
                    {
                        Debug.LogError("ChangeState to " + state + "! Already AutoSpins");
                        return;
                    }

                    if (_currentStates.IsSet(SlotMachineState.Spins))
                    {
                        _currentStates.Unset(SlotMachineState.Spins);
                    }

                    _currentStates.Set(SlotMachineState.AutoSpins);
                    _currentWinText.text = "0";
                    _winPlusText.gameObject.SetActive(true);
                    _winPlusText.text = string.Empty;
                    _winTxtAnimator.SetInteger("state", 4);
                    _winTxtAnimator.SetBool("showWin", false);
                    _titleText.text = "Total Win";
                    break;
                // AutoSpins is kept set, so OnFreeSpinsComplete can later fold this round into the
                // auto-spin total.
                case SlotMachineState.FreeSpins:
                    if (_currentStates.IsSet(SlotMachineState.FreeSpins))
                    {
                        Debug.LogError("ChangeState to " + state + "! Already FreeSpins");
                        return;
                    }

                    if (_currentStates.IsSet(SlotMachineState.Spins))
                    {
                        _currentStates.Unset(SlotMachineState.Spins);
                    }

                    _currentStates.Set(SlotMachineState.FreeSpins);
                    _winPlusText.gameObject.SetActive(true);
                    _winPlusText.text = string.Empty;
                    _winTxtAnimator.SetInteger("state", 4);
                    _winTxtAnimator.SetBool("showWin", fsData.totalWin > 0);
                    _titleText.text = "Total Win";
                    // An auto-spin total stays; the free-spin total joins it when the round ends.
                    if (!_currentStates.IsSet(SlotMachineState.AutoSpins))
                    {
                        _allWin = fsData.totalWin;
                    }

                    // Both values start at the resumed total, so FSWinNotCredited is zero when the
                    // round begins; for example, totalWin 300 gives a balance of 300 and a
                    // credited part of 300.
                    _freeSpinsBalance = fsData.totalWin;
                    _freeSpinsCredited = fsData.totalWin;
                    // A round that starts with nothing shows tips instead of a 0 win.
                    if (Math.Abs(_freeSpinsBalance) < 0.01f)
                    {
                        _winTxtAnimator.SetBool("showTips", true);
                        ShowTips();
                    }
                    else
                    {
                        _currentWinText.text = LocaleHelper.ToCoins(_freeSpinsBalance);
                    }

                    break;
            }
        }

        private void OnSpinStarted()
        {
            StartCoroutine(WaitAndCleanWin());
        }

        /// <summary>
        /// Zero and negative values are ignored. A plain spin counts from 0 to value; otherwise the
        /// count runs on from the current total. The coroutine starts before the total grows, so it
        /// receives the old total as its start. Only outside plain spins are the +amount line and
        /// the "win" trigger used.
        /// </summary>
        public void OnWin(float value)
        {
            if (value > 0)
            {
                _cachedSounds.PlaySound(SoundsForUI.SoundType.Win);
                _winTxtAnimator.SetBool("showTips", false);
                _winTxtAnimator.SetBool("showWin", true);

                if (_currentStates.IsSet(SlotMachineState.Spins))
                {
                    StartCoroutine(SlowIncreaseValue(0, value, value));
                }
                else
                {
                    // Checked before the auto-spin branch, so a free-spin round inside an
                    // auto-spin session adds up separately from _allWin.
                    if (_currentStates.IsSet(SlotMachineState.FreeSpins))
                    {
                        StartCoroutine(SlowIncreaseValue(_freeSpinsBalance, value + _freeSpinsBalance, value));
                        _freeSpinsBalance += value;
                    }
                    else
                    {
                        StartCoroutine(SlowIncreaseValue(_allWin, value + _allWin, value));
                        _allWin += value;
                    }

                    _winPlusText.text = "+" + LocaleHelper.ToCoins(value);
                    _winTxtAnimator.SetTrigger("win");
                }
            }
        }

        /// <summary>
        /// Outside auto-spins, only the part not yet credited is added to the balance text. For
        /// example, a round resumed with 300 that won 120 more raises the balance by 120. Totals
        /// are zeroed at once, and the mode returns to Spins after one second.
        /// </summary>
        private void OnFreeSpinsComplete()
        {
            if (_currentStates.IsSet(SlotMachineState.AutoSpins))
            {
                StartCoroutine(ResumeAutoSpinsAfterFreeSpins());
                return;
            }

            if (FSWinNotCredited > 0)
            {
                _balanceEndExpUi.SetBalanceTxtWhithEffects(_balanceEndExpUi.Balance + FSWinNotCredited);
                if (!_winCoins.gameObject.activeInHierarchy)
                {
                    _winCoins.gameObject.SetActive(true);
                }

                _winCoins.SetTrigger("play");
            }

            _freeSpinsBalance = 0;
            _allWin = 0;
            StartCoroutine(ChangeStateAfterSec());
        }

        private IEnumerator ChangeStateAfterSec()
        {
            yield return new WaitForSeconds(1f);
            ChangeState(SlotMachineState.Spins);
        }

        /// <summary>
        /// FreeSpins is cleared before the delay, so SlowIncreaseValue below treats the addition as
        /// an auto-spin win. It raises the balance text by the whole free-spin total and plays the
        /// coin animation. AutoSpins stays set.
        /// </summary>
        private IEnumerator ResumeAutoSpinsAfterFreeSpins()
        {
            _currentStates.Unset(SlotMachineState.FreeSpins);
            yield return new WaitForSeconds(.5f);
            StartCoroutine(SlowIncreaseValue(_allWin, _allWin + _freeSpinsBalance, _freeSpinsBalance));
            _allWin += _freeSpinsBalance;
            if (_freeSpinsBalance > 0)
            {
                if (!_winCoins.gameObject.activeInHierarchy)
                {
                    _winCoins.gameObject.SetActive(true);
                }

                _winCoins.SetTrigger("play");
            }

            _freeSpinsBalance = 0;
        }

        /// <summary>
        /// Adds increaseBalance to the balance text at once, except during free spins, where it
        /// waits for the round to end. It then animates _currentWinText from startValue to
        /// maxValue. A maxValue below 1 is written directly with no stepping.
        /// </summary>
        private IEnumerator SlowIncreaseValue(float startValue, float maxValue, float increaseBalance)
        {
            _cachedSounds.PlaySound(SoundsForUI.SoundType.MoneyFalls);
            if (!_currentStates.IsSet(SlotMachineState.FreeSpins))
            {
                if (!_winCoins.gameObject.activeInHierarchy)
                {
                    _winCoins.gameObject.SetActive(true);
                }

                _winCoins.SetTrigger("play");
            }

            if (maxValue < 1)
            {
                if (!_currentStates.IsSet(SlotMachineState.FreeSpins))
                {
                    _balanceEndExpUi.SetBalanceTxtWhithEffects(_balanceEndExpUi.Balance + increaseBalance);
                }

                _currentWinText.text = LocaleHelper.ToCoins(maxValue);
                _cachedSounds.StopPlaySound(SoundsForUI.SoundType.MoneyFalls);
            }
            else
            {
                if (!_currentStates.IsSet(SlotMachineState.FreeSpins))
                {
                    _balanceEndExpUi.SetBalanceTxtWhithEffects(_balanceEndExpUi.Balance + increaseBalance);
                }

                float currentValue = startValue;
                // WaitForSeconds resumes no sooner than the next frame, so the real duration also
                // depends on frame rate.
                float waitTime = _winCounterEffectTime / maxValue;
                // The step comes from maxValue, not from the range. For example, 0 to 50 steps by
                // 5 (0, 5 … 45), and 100 to 150 steps by 15 (100, 115, 130, 145).
                int incValue = Mathf.CeilToInt(maxValue / 10);
                if (incValue <= 0)
                {
                    incValue = 1;
                }

                while (currentValue < maxValue)
                {                    
                    _currentWinText.text = LocaleHelper.ToCoins(currentValue);
                    currentValue += incValue;                    
                    
                    yield return new WaitForSeconds(waitTime);
                }

                // The loop only shows values below maxValue, so this final write lands exactly on
                // it.
                _currentWinText.text = LocaleHelper.ToCoins(maxValue);
                _cachedSounds.StopPlaySound(SoundsForUI.SoundType.MoneyFalls);
            }
        }

        /// <summary>
        /// Runs 0.25 s after each spin start. Outside plain spins it clears the +amount line and
        /// hides the win only if a free-spin round has nothing yet; in plain spins it always hides
        /// the win. Tips return unless an auto-spin or free-spin running total is positive, so that
        /// total stays on screen.
        /// </summary>
        private IEnumerator WaitAndCleanWin()
        {
            yield return new WaitForSeconds(.25f);
            if (!_currentStates.IsSet(SlotMachineState.Spins))
            {
                _winTxtAnimator.SetInteger("state", 4);
                _winPlusText.text = string.Empty;
                if (_currentStates.IsSet(SlotMachineState.FreeSpins) && _freeSpinsBalance == 0)
                {
                    _winTxtAnimator.SetBool("showWin", false);
                }
            }
            else
            {
                _winTxtAnimator.SetBool("showWin", false);
            }

            if (_currentStates.IsSet(SlotMachineState.AutoSpins) && _allWin > 0)
            {
                yield break;
            }

            if (_currentStates.IsSet(SlotMachineState.FreeSpins) && _freeSpinsBalance > 0)
            {
                yield break;
            }

            ShowTips();
        }

        /// <summary>
        /// Each call blanks the tip text and counts one rotation, and only every rotation-th call
        /// advances to the next tip and shows it. For example, with rotation 3, calls one and two
        /// only blank, and call three resets the count. With three texts and current 2, the next
        /// index wraps to 0. An empty entry leaves the tip blank.
        /// </summary>
        private void ShowTips()
        {
            if (SharedData.Tips != null && SharedData.Tips.texts != null && SharedData.Tips.texts.Length > 0)
            {
                _tipsText.text = string.Empty;
                SharedData.Tips.currentRots += 1;
                var nextTip = string.Empty;
                if (SharedData.Tips.currentRots >= SharedData.Tips.rotation)
                {
                    SharedData.Tips.currentRots = 0;
                    var nextIndex = SharedData.Tips.current + 1 <= SharedData.Tips.texts.Length - 1
                                  ? SharedData.Tips.current + 1
                                  : 0;
                    SharedData.Tips.current = nextIndex;
                    nextTip = SharedData.Tips.texts[nextIndex];
                }

                if (!string.IsNullOrEmpty(nextTip))
                {
                    StartCoroutine(WaitAndShowTip(nextTip));
                }
            }
        }

        /// <summary>
        /// Drops showTips and waits 0.6 s before swapping the text and raising showTips again, so
        /// the text changes only after the hide was requested.
        /// </summary>
        private IEnumerator WaitAndShowTip(string tipTxt)
        {
            _winTxtAnimator.SetBool("showTips", false);
            yield return new WaitForSeconds(0.6f);
            _tipsText.text = tipTxt;
            _winTxtAnimator.SetBool("showTips", true);
        }
    }
}

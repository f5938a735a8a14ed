/*
 * Shows a spin's winning symbols in two phases: first the queued line combos, then the queued
 * special combos. Each phase has win animations, one chosen win sound and a shadow faded in over
 * the slots field. StartWinCombos and AddSpecialWinCombos fill the queues, and ShowWinCombos runs
 * a coroutine that plays each phase for its longest symbol show time. Outside auto-spin mode, the
 * coroutine then holds the phase until Stop ends it. The coroutine and the public methods share
 * the showing, in-process and cancel flags, and through them Stop, ResetData and callers of
 * MayCancelled steer and observe the sequence.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Components.BarSpinning;
using Assets.Scripts.Network.Protocol;
using Assets.Scripts.UI.Popup;
using Assets.Scripts.UI.SlotsUI;
using DG.Tweening;
using UnityEngine;

namespace Assets.Scripts.Components.WinCombo
{
    public class WinCombos : MonoBehaviour
    {
        /// <summary>
        /// Stop or ResetData clears these to end a phase early or release its final hold, and
        /// ShowWinCombos sets both back to true.
        /// </summary>
        private bool _simpleComboShowing;
        private bool _specialComboShowing;
        /// <summary>
        /// True from the start of a show until half a second after its last phase, and a newly
        /// started show waits on it.
        /// </summary>
        private bool _combosInProcess;

        [SerializeField]
        private float _shadowFadeInDuration = 1.0f;
        [SerializeField]
        private float _shadowFadeOutDuration = 1.0f;
        /// <summary>
        /// Target alpha for fade-ins, read from the shadow's own alpha before it is made
        /// transparent. It stays 0 until captured, and ResetData clears it so it is read again on
        /// the next show.
        /// </summary>
        private float _shadowFadeInValue;
        private SpriteRenderer _fieldShadow;

        private bool _mayCanceled;
        public bool AutoSpinsMode;

        public bool MayCancelled
        {
            // Even after a phase marks itself cancellable, this reports false while HasReveal is
            // set.
            get { return _mayCanceled && !HasReveal; }
        }

        public bool SimpleMayCancelled { get; private set; }
        public bool SpecialsMayCancelled { get; private set; }

        public bool CombosInProcess
        {
            get { return _combosInProcess; }
        }

        public bool HasCombosForShow
        {
            // && binds tighter than ||, so this is true when either queue is non-empty.
            get { return _winCombos != null && _winCombos.Count > 0 || _winSpecialsCombos != null && _winSpecialsCombos.Count > 0; }
        }

        public event Action SpecialsComboShowed;

        /// <summary>
        /// One queued win. LineId is set only for line combos, and OnLine is passed to each bar's
        /// win animation: true for lines, false for specials.
        /// </summary>
        private class WinCombo
        {
            public string LineId;
            public List<BaseBar> WinBars;
            public bool OnLine;
        }

        public bool HasReveal;

        #region Cached Object
        private List<WinCombo> _winCombos;
        private List<WinCombo> _winSpecialsCombos;

        private WinComboSounds _cachedWinComboSounds;
        #endregion

        public void AddSpecialWinCombos(List<BaseBar> winBars, SpinResult.SpecialAction action)
        {
            // While a big animation is showing, the special combo is dropped instead of queued and
            // the cancel flags are left unchanged.
            if (FindObjectOfType<BigAnimation.BigAnimationsController>().HasBigAnimation) return;

            _mayCanceled = false;
            SpecialsMayCancelled = false;
            var winCombo = new WinCombo
                           {
                               WinBars = winBars,
                               OnLine = false
                           };
           
            // Special combos accumulate across calls until their phase or ResetData clears them.
            if (_winSpecialsCombos == null)
                _winSpecialsCombos = new List<WinCombo>();
            _winSpecialsCombos.Add(winCombo);
        }

        public void StartWinCombos(
            Dictionary<string, List<BaseBar>> winBarsOnLine)
        {
            if (FindObjectOfType<BigAnimation.BigAnimationsController>().HasBigAnimation) return;

            _mayCanceled = false;
            SimpleMayCancelled = false;
            // Line combos replace any earlier line queue instead of adding to it, and each
            // dictionary key becomes one combo.
            _winCombos = new List<WinCombo>(winBarsOnLine.Count);
            foreach (var id in winBarsOnLine.Keys)
            {
                var winCombo = new WinCombo
                               {
                                   LineId = id,
                                   WinBars = winBarsOnLine[id],
                                   OnLine = true
                               };
                _winCombos.Add(winCombo);
            }
        }

        public void ShowWinCombos()
        {
            // With both queues empty, this returns without touching any flag or starting a
            // coroutine.
            if (_winCombos == null || _winCombos.Count == 0)
            {
                if (_winSpecialsCombos == null || _winSpecialsCombos.Count == 0)
                {
                    return;
                }
            }

            if (_cachedWinComboSounds == null)
                _cachedWinComboSounds = FindObjectOfType<WinComboSounds>();

            // Setting both flags makes the coroutine's opening loop wait for a previous show to
            // finish instead of breaking out at once.
            _simpleComboShowing = true;
            _specialComboShowing = true;
            StartCoroutine(ShowAllWinCombos());
        }

        /// <summary>
        /// Ends only the phase in progress. While line combos are queued, it clears only the line
        /// flag; the special flag is cleared once the line queue has been emptied, so with both
        /// kinds queued, two calls are needed. When no later phase remains, the cancel flags are
        /// set and the shadow is forced transparent half a second later.
        /// </summary>
        public void Stop()
        {
            if (_winCombos != null && _winCombos.Count > 0)
            {
                _simpleComboShowing = false;

                if (_winSpecialsCombos == null || _winSpecialsCombos.Count == 0)
                {
                    _mayCanceled = true;
                    SimpleMayCancelled = true;
                    StartCoroutine(ForceDisableShadow());
                }
            }
            else if (_winSpecialsCombos != null && _winSpecialsCombos.Count > 0)
            {
                _specialComboShowing = false;
                _mayCanceled = true;
                SpecialsMayCancelled = true;
                StartCoroutine(ForceDisableShadow());
            }
        }

        private IEnumerator ForceDisableShadow()
        {
            // After the delay, alpha is set straight to 0, regardless of any fade tween still
            // running on the shadow.
            yield return new WaitForSeconds(0.5f);
            if (_fieldShadow != null)
                _fieldShadow.color = new Color(_fieldShadow.color.r,
                                               _fieldShadow.color.g,
                                               _fieldShadow.color.b,
                                               0.0f);
        }

        private IEnumerator ShowAllWinCombos()
        {
            // Waits for a previous show to finish, breaking early only if both showing flags have
            // been cleared meanwhile.
            while (_combosInProcess)
            {
                if (!_simpleComboShowing && !_specialComboShowing)
                    break;
                yield return new WaitForEndOfFrame();
            }

            if (_winCombos == null || _winCombos.Count == 0)
            {
                if (_winSpecialsCombos == null || _winSpecialsCombos.Count == 0)
                {
                    // If the queues were emptied while waiting, the show ends here without
                    // disabling the spin button.
                    Stop();
                    yield break;
                }
            }

            _combosInProcess = true;

            FindObjectOfType<SlotsUI>().DisableSpinBtn();

            var oneLoopTime = 0.0f;

            if (_fieldShadow == null)
                _fieldShadow = FindObjectOfType<ScreensManager>().SlotsFieldShadow;

            // The shadow starts fully transparent and active, so each fade-in moves it from 0 up
            // to the captured alpha.
            if (_fieldShadow != null && _shadowFadeInValue == 0.0f)
            {
                _shadowFadeInValue = _fieldShadow.color.a;
                _fieldShadow.color = new Color(_fieldShadow.color.r,
                                               _fieldShadow.color.g,
                                               _fieldShadow.color.b,
                                               0.0f);
                _fieldShadow.gameObject.SetActive(true);
            }

            if (_winCombos != null && _winCombos.Count > 0 && _simpleComboShowing)
            {
                Tweener shadowFade = null;
                if (_fieldShadow != null && _simpleComboShowing)
                {
                    shadowFade = _fieldShadow.DOFade(_shadowFadeInValue, _shadowFadeInDuration).Play();
                }

                // Counts, for each bar that has a win sound, how many combos it appears in. Wild
                // symbols are pinned to 999, so a wild bar with a sound outranks any ordinary one;
                // a plain bar in three combos scores 3.
                var winCountByBar = new Dictionary<BaseBar, int>(50);
                foreach (var winCombo in _winCombos)
                {
                    for (var i = 0; i < winCombo.WinBars.Count; ++i)
                    {
                        if (winCombo.WinBars[i] != null)
                        {
                            if (winCombo.WinBars[i].WinLoopAudioClip != null ||
                                winCombo.WinBars[i].WinStartAudioClip != null)
                            {
                                if (!winCountByBar.ContainsKey(winCombo.WinBars[i]))
                                {
                                    winCountByBar.Add(winCombo.WinBars[i], 0);
                                }
                                winCountByBar[winCombo.WinBars[i]] = winCountByBar[winCombo.WinBars[i]] + 1;

                                // Assumes every symbol id exists in the paytable. If Find returns
                                // null, reading paytableSymbol.type throws.
                                var paytableSymbol = SharedData.GetGameData(SharedData.ThemeId).paytable.symbols.Find(delegate(PayTableSymbolData s)
                                {
                                    return s.symbol == winCombo.WinBars[i].ID;
                                });
                                if (paytableSymbol.type != null && paytableSymbol.type.Equals("wild"))
                                {
                                    winCountByBar[winCombo.WinBars[i]] = 999;
                                }
                            }

                            // Every non-null bar animates, whether or not it has a sound.
                            winCombo.WinBars[i].PlayWinAnimation(winCombo.OnLine);

                            // The phase lasts as long as the longest show time of any bar in it.
                            if (winCombo.WinBars[i].GetShowComboTime() > oneLoopTime)
                                oneLoopTime = winCombo.WinBars[i].GetShowComboTime();
                        }
                    }
                }

                if (winCountByBar.Count > 0)
                {
                    // Picks the highest count, and on a tie the right-hand entry wins. With A=2
                    // and B=2, whichever bar is enumerated later is chosen.
                    var winBar = winCountByBar.Aggregate((l, r) => l.Value <= r.Value ? r : l).Key;
                    if (winBar != null)
                        _cachedWinComboSounds.Play(winBar.WinStartAudioClip, winBar.WinLoopAudioClip);
                }

                // A phase with a show time under 0.1 s still lasts 2 seconds.
                if (Math.Abs(oneLoopTime) < 0.1f)
                    oneLoopTime = 2.0f;

                // Waits in 0.1 s steps so Stop can cut the phase short. A show time of 1.25 s
                // gives about 13 steps. A stop kills the fade-in where it currently is.
                for (var i = 0.0f; i < oneLoopTime; i += 0.1f)
                {
                    yield return new WaitForSeconds(0.1f);
                    if (!_simpleComboShowing)
                    {
                        if (shadowFade != null)
                            shadowFade.Kill(false);
                        break;
                    }
                }

                // From here the player may spin again, even though the animations keep playing
                // until the hold below ends.
                SimpleMayCancelled = true;
                SpecialsMayCancelled = true;
                FindObjectOfType<SlotsUI>().UnLockSpinBtn();

                if (_winSpecialsCombos == null || _winSpecialsCombos.Count == 0)
                {
                    _mayCanceled = true;

                    // Outside auto-spin mode, the last phase holds its animations until Stop
                    // clears the flag; in auto-spin mode it moves straight on.
                    if (!AutoSpinsMode)
                    {
                        while (_simpleComboShowing)
                            yield return new WaitForEndOfFrame();
                    }
                }

                if (_fieldShadow != null)
                    shadowFade = _fieldShadow.DOFade(0.0f, _shadowFadeOutDuration).Play();

                foreach (var winCombo in _winCombos)
                {
                    for (var i = 0; i < winCombo.WinBars.Count; ++i)
                    {
                        if (winCombo.WinBars[i] != null)
                            winCombo.WinBars[i].StopWinAnimation();
                    }
                }

                _cachedWinComboSounds.Stop();

                // Emptying the line queue is what routes the next Stop call to the special phase.
                _winCombos.Clear();
            }
            else
            {
                // Reached when no line combos were queued or the line flag was already cleared
                // before this point.
                SimpleMayCancelled = true;
            }
            
            // Special combos start only after every popup has closed.
            while (PopupManager.Instance.HasOpenedPopup)
            {
                yield return new WaitForEndOfFrame();
            }

            if (_winSpecialsCombos != null && _winSpecialsCombos.Count > 0 && _specialComboShowing)
            {
                SpecialsMayCancelled = false;

                Tweener shadowFade = null;
                // Unlike the line phase, a show time of zero has no 2-second fallback, so the
                // timed wait below is skipped.
                oneLoopTime = 0.0f;
                if (_fieldShadow != null && _specialComboShowing)
                {
                    shadowFade = _fieldShadow.DOFade(_shadowFadeInValue, _shadowFadeInDuration).Play();
                }

                // Uses the same sound choice as the line phase, but without the wild boost.
                var winCountByBar = new Dictionary<BaseBar, int>(50);
                foreach (var winCombo in _winSpecialsCombos)
                {
                    for (var i = 0; i < winCombo.WinBars.Count; ++i)
                    {
                        if (winCombo.WinBars[i] != null)
                        {
                            if (winCombo.WinBars[i].WinLoopAudioClip != null ||
                                winCombo.WinBars[i].WinStartAudioClip != null)
                            {
                                if (!winCountByBar.ContainsKey(winCombo.WinBars[i]))
                                {
                                    winCountByBar.Add(winCombo.WinBars[i], 0);
                                }
                                winCountByBar[winCombo.WinBars[i]] = winCountByBar[winCombo.WinBars[i]] + 1;
                            }

                            winCombo.WinBars[i].PlayWinAnimation(winCombo.OnLine);

                            if (winCombo.WinBars[i].GetShowComboTime() > oneLoopTime)
                                oneLoopTime = winCombo.WinBars[i].GetShowComboTime();
                        }
                    }
                }

                if (winCountByBar.Count > 0)
                {
                    var winBar = winCountByBar.Aggregate((l, r) => l.Value <= r.Value ? r : l).Key;
                    if (winBar != null)
                        _cachedWinComboSounds.Play(winBar.WinStartAudioClip, winBar.WinLoopAudioClip);
                }

                // Raised once the special animations and sound have started, before the timed
                // wait.
                if (SpecialsComboShowed != null)
                    SpecialsComboShowed();

                for (var i = 0.0f; i < oneLoopTime; i += 0.1f)
                {
                    yield return new WaitForSeconds(0.1f);
                    if (!_specialComboShowing)
                    {
                        if (shadowFade != null)
                            shadowFade.Kill(false);
                        break;
                    }
                }

                SpecialsMayCancelled = true;
                FindObjectOfType<SlotsUI>().UnLockSpinBtn();

                _mayCanceled = true;

                // The special phase is the last one, so outside auto-spin mode it always holds
                // here until Stop.
                if (!AutoSpinsMode)
                {
                    while (_specialComboShowing)
                        yield return new WaitForEndOfFrame();
                }

                if (_fieldShadow != null)
                    _fieldShadow.DOFade(0.0f, _shadowFadeOutDuration).Play();

                foreach (var winCombo in _winSpecialsCombos)
                {
                    for (var i = 0; i < winCombo.WinBars.Count; ++i)
                    {
                        if (winCombo.WinBars[i] != null)
                            winCombo.WinBars[i].StopWinAnimation();
                    }
                }

                _cachedWinComboSounds.Stop();

                _winSpecialsCombos.Clear();
            }
            else
            {
                SpecialsMayCancelled = true;
            }

            // The in-process flag stays set for half a second more, which delays any show that is
            // waiting on it.
            yield return new WaitForSeconds(0.5f);
            _combosInProcess = false;
        }

        /// <summary>
        /// Swaps a bar in every queued combo of both kinds. Remove drops only the first match and
        /// the new bar is appended, so the bar order within a combo changes.
        /// </summary>
        public void ReplaceWinBar(BaseBar oldBar, BaseBar newBar)
        {
            if (_winCombos != null)
            {
                foreach (var winCombo in _winCombos)
                {
                    if (winCombo.WinBars.Contains(oldBar))
                    {
                        winCombo.WinBars.Remove(oldBar);
                        winCombo.WinBars.Add(newBar);
                    }
                }
            }

            if (_winSpecialsCombos != null)
            {
                foreach (var winCombo in _winSpecialsCombos)
                {
                    if (winCombo.WinBars.Contains(oldBar))
                    {
                        winCombo.WinBars.Remove(oldBar);
                        winCombo.WinBars.Add(newBar);
                    }
                }
            }
        }

        /// <summary>
        /// Returns to the idle, cancellable state, drops queued combos and stops their sounds. The
        /// shadow reference and its captured alpha are looked up again on the next show.
        /// </summary>
        public void ResetData()
        {
            // Ends any running show or shadow coroutine at once. This method does not call
            // StopWinAnimation on bars already animating.
            StopAllCoroutines();
            if (_cachedWinComboSounds != null)
                _cachedWinComboSounds.Stop();
            _fieldShadow = null;
            _shadowFadeInValue = 0.0f;
            _simpleComboShowing = false;
            _specialComboShowing = false;
			_mayCanceled = true;
			SimpleMayCancelled = true;
			SpecialsMayCancelled = true;
			if (_winCombos != null)
				_winCombos.Clear();
            HasReveal = false;
            _combosInProcess = false;
            if (_winSpecialsCombos != null)
                _winSpecialsCombos.Clear(); 
        }
    }
}

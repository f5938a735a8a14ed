/*
 * Runs a slot theme's free-spin mode. Lists of free-spin portions come in either directly or, when
 * the caller passes null, from a server status request. The first portion is started once the
 * reels stop, and when spins are re-triggered during a session they are added to the running
 * session. Init must run first, because it finds the FreeSpinsRunner and subscribes to its
 * completion; Reset saves progress and unsubscribes. On completion the finished portion is removed
 * through SharedData and the next stored portion for the theme is activated. If none is left,
 * pending bonuses are checked instead.
 */
namespace Assets.Scripts.Components
{
    using BarSpinning;
    using Network;
    using Network.Protocol;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using UI.Popup;
    using UI.SlotsUI;
    using UI.SlotsUI.BottomPanel;
    using UnityEngine;

    public class FreeSpinsController : MonoBehaviour
    {
        /// <summary>
        /// Looked up only on the first Init and kept after that. IsLastFreeSpin and every spin call
        /// use it, so Init must run before them.
        /// </summary>
        private FreeSpinsRunner _cachedFSRunner;

        /// <summary>
        /// Set true in WaitAndRunFreeSpins and false on completion or Reset. ActivateFreeSpins and
        /// FreeSpinsResponseCallback use it to choose between re-trigger and a new start.
        /// </summary>
        private bool _freeSpinsRun;
        public bool IsLastFreeSpin { get { return _cachedFSRunner.IsLastSpin; } }
        public bool FreeSpins { get { return _freeSpinsRun; } }
        public event Action<bool> FreeSpinsStateChanged;

        private List<FreeSpinPortion> _freeSpinsData;
        public List<FreeSpinPortion> FreeSpinsData { get { return _freeSpinsData; } }

        /// <summary>
        /// Only WaitLoadingData writes this field, and it always writes 0. The current portion is
        /// therefore the first one in the stored list.
        /// </summary>
        private int _currentFreeSpinsPortion;
        public int CurrentFreeSpinsPortion { get { return _currentFreeSpinsPortion; } }

        public string GetFreeSpinsId()
        {
            // _freeSpinsData stays null until WaitLoadingData has stored a list, so this needs a
            // session to have been loaded.
            return _freeSpinsData[_currentFreeSpinsPortion].id;
        }

        /// <summary>
        /// Every state change goes through here, so subscribers always receive the same value that
        /// FreeSpins returns.
        /// </summary>
        private void ChangeFSState(bool value)
        {
            _freeSpinsRun = value;

            if (FreeSpinsStateChanged != null)
            {
                FreeSpinsStateChanged(_freeSpinsRun);
            }
        }

        public void Init()
        {
            if (_cachedFSRunner == null)
            {
                _cachedFSRunner = FindObjectOfType<FreeSpinsRunner>();
            }

            // Each Init adds one handler and each Reset removes one. Calls must stay paired so
            // that OnFreeSpinsComplete runs once per completion.
            _cachedFSRunner.OnComplete += OnFreeSpinsComplete;
        }

        public void ActivateFreeSpins(List<FreeSpinPortion> fsData)
        {
            // A null list means there is no data at hand. The shared flag is cleared and the
            // server is asked, and the answer comes back through FreeSpinsResponseCallback.
            if (fsData == null)
            {
                MiniGames.MiniGameSharedData.NeedRequestFreeSpins = false;

                WebRequestManager.Instance.Send<BaseGameRequest, FreeSpinDataResponse>(Commands.FreeSpinStatus,
                    new BaseGameRequest(),
                    FreeSpinsResponseCallback);

                return;
            }
           
            if(fsData.Count == 0)
            {
                Debug.LogError("ActivateFreeSpins Count is 0!");
            }
            else if (_freeSpinsRun)
            {
                // Re-trigger during a running session: only the first portion's counts are passed
                // to the runner.
                var portion = fsData[0];
                PopupManager.Instance.ShowReTriggered();
                _cachedFSRunner.IncreaseSpins(portion.value.currentCount, portion.value.totalCount);
            }
            else
            {
                // New session: the coroutine stores the list and starts the spins. The list is
                // also saved for the theme so that OnFreeSpinsComplete can read what remains.
                StartCoroutine(WaitLoadingData(fsData));

                SharedData.UpdateFreeSpins(SharedData.ThemeId, fsData);
            }
        }

        public void Reset()
        {
            if (_freeSpinsRun)
            {
                // Saves mid-session progress under the portion id. This covers the runner's
                // current and max counts, the win so far, the multiplier and the sticky symbols.
                // The level and bet index come from BetsBlock, using its reset values when
                // ResetBetAfterFreeSpins is set.
                SharedData.UpdateFreeSpinsPortionCount(SharedData.ThemeId, new FreeSpinPortion(_freeSpinsData[_currentFreeSpinsPortion].id, new FreeSpinData(
                    _cachedFSRunner.Current,
                    _cachedFSRunner.Max,
                    FindObjectOfType<WinsBlock>().FSWinTemp,
                    _freeSpinsData[_currentFreeSpinsPortion].value.winMultiplier,
                    FindObjectOfType<BaseBarSpinner>().GetStickySymbolsMap(),
                    !FindObjectOfType<BetsBlock>().ResetBetAfterFreeSpins ? SharedData.PlayerLevel.name : FindObjectOfType<BetsBlock>().ResetedFreeSpinsLevel,
                    !FindObjectOfType<BetsBlock>().ResetBetAfterFreeSpins ? FindObjectOfType<BetsBlock>().BetIndex : FindObjectOfType<BetsBlock>().ResetedFreeSpinsBet
                    )));

                _cachedFSRunner.ForceStop();
            }

            // Unsubscribes whether or not a session was running.
            _cachedFSRunner.OnComplete -= OnFreeSpinsComplete;
            ChangeFSState(false);
        }

        /// <summary>
        /// The finished portion leaves the theme's list; the next one runs, else a queued special.
        /// </summary>
        private void OnFreeSpinsComplete()
        {
            // A null value for the portion id removes the finished portion from the theme's stored
            // list.
            SharedData.UpdateFreeSpinsPortionCount(SharedData.ThemeId, new FreeSpinPortion(_freeSpinsData[_currentFreeSpinsPortion].id,null));
            ChangeFSState(false);
            // This is read after the removal. Because the state is already false, a non-empty list
            // starts a new session rather than a re-trigger.
            var next = SharedData.GetFreeSpins(SharedData.ThemeId);
            if (next != null && next.Count > 0)
                ActivateFreeSpins(next);
            else
                FindObjectOfType<MiniGameRunner>().СheckBonuses();
        }

        private void FreeSpinsResponseCallback(FreeSpinDataResponse freeSpinDataResponse)
        {
            // An empty answer leaves all state untouched.
            if (freeSpinDataResponse.portions == null || freeSpinDataResponse.portions.Count == 0)
            {
                return;
            }

            Debug.LogError("FreeSpinsResponeCallback: " + freeSpinDataResponse.portions.Count + " for " + SharedData.ThemeId);
            // Stored before branching, so the theme's list is up to date on both paths.
            SharedData.UpdateFreeSpins(SharedData.ThemeId, freeSpinDataResponse.portions);
            if (_freeSpinsRun)
            {
                var portion = freeSpinDataResponse.portions[0];
                Debug.LogError("FreeSpinsResponeCallback ReTrigger: " + portion.value.currentCount + " / " + portion.value.totalCount);
                PopupManager.Instance.ShowReTriggered();

                // The session flag is still set but the runner has finished, so it is restarted
                // with the new counts instead of extended.
                if (_cachedFSRunner.Completed)
                {
                    _cachedFSRunner.StartSpins(portion.value.currentCount, portion.value.totalCount, 0.2f);
                }
                else
                {
                    _cachedFSRunner.IncreaseSpins(portion.value.currentCount, portion.value.totalCount);
                }
            }
            else
            {
                ActivateFreeSpins(freeSpinDataResponse.portions);
            }
        }

        private IEnumerator WaitLoadingData(List<FreeSpinPortion> fsData)
        {
            if (fsData.Count == 0)
            {
                yield break;
            }
            
            // A portion with a current count of 0 is not started, and no state changes.
            if(fsData[0].value.currentCount == 0)
            {
                Debug.LogError("WaitLoadingData currentCount is 0!");
                yield break;
            }

            // The free-spin bet is set before the list is stored and the run starts.
            FindObjectOfType<BetsBlock>().SetFSBet(fsData);

            _freeSpinsData = fsData;
            _currentFreeSpinsPortion = 0;
            StartCoroutine(WaitAndRunFreeSpins(_freeSpinsData[_currentFreeSpinsPortion].value));
        }

        private IEnumerator WaitAndRunFreeSpins(FreeSpinData fsData)
        {
            // Checks once per frame until the current reel spin ends, so free spins never start in
            // the middle of a spin.
            while (FindObjectOfType<BaseBarSpinner>().SpinInProgres)
            {
                yield return new WaitForEndOfFrame();
            }
            // When autospins are on they are only paused, and WinsBlock is switched to the
            // free-spin state only when they are off.
            if (FindObjectOfType<SlotsUI>().AutoSpins)
            {
                FindObjectOfType<SlotsUI>().PauseAutoSpins();
            }
            else
            {
                FindObjectOfType<WinsBlock>().ChangeState(SlotMachineState.FreeSpins, fsData);
            }

            // Set before the one-second wait, so any ActivateFreeSpins call arriving during the
            // wait takes the re-trigger path.
            ChangeFSState(true);

            yield return new WaitForSeconds(1.0f);

            _cachedFSRunner.StartSpins(fsData.currentCount, fsData.totalCount, 0.2f);
        }
    }
}

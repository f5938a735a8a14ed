/*
 * Queues popups and shows them one at a time on a coroutine, while some dialogs open at once
 * outside the queue. Most Show methods initialise a serialized popup and add it to _popupsForShow.
 * ShowPopups, started in Awake, waits until big animations, win combos, the two-button dialog and
 * any open popup are done, then opens the queued popup with the highest Priorety.
 * _waitForPopupClose is the shared gate: it is set on open and cleared in OnPopupClosed, which
 * CloseById calls after resetting the animator parameters and before raising PopupClosed. On the
 * slots screen the spinner and combo sounds are paused while popups show and resumed once the
 * queue is empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Components;
using Assets.Scripts.Components.BarSpinning;
using Assets.Scripts.Components.BigAnimation;
using Assets.Scripts.Components.WinCombo;
using Assets.Scripts.Offers;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Events;

namespace Assets.Scripts.UI.Popup
{
    [AddComponentMenu("Branetix/UI/PopupManager")]
    [DisallowMultipleComponent]
    public class PopupManager : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Awake, so Instance is null until this component has woken, and it holds
        /// whichever instance woke last.
        /// </summary>
        private static PopupManager _instance;

        public static PopupManager Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Raised with the popup's GameObject name only when ShowPopups opens a queued popup;
        /// popups opened directly do not raise it.
        /// </summary>
        public event Action<string> PopupOpened;

        /// <summary>
        /// Carries the value of SharedData.GoNewTheme at the moment either level-up variant closes.
        /// </summary>
        public event Action<bool> LevelUpPopupClosed;

        /// <summary>
        /// Raised by CloseById with the popup's name, and only when a popup was passed in.
        /// </summary>
        public event Action<string> PopupClosed;

        /// <summary>
        /// Driven by OpenById and CloseById through their InfoPopupID and UIPopupID integer
        /// parameters, where 0 means closed.
        /// </summary>
        [SerializeField] private Animator _uiPopupsAnimator;
        [SerializeField] private Animator _infoPopupsAnimator;

        [SerializeField] private AnimationPopup _bigWinPopup;
        [SerializeField] private AnimationPopup _megaWinPopup;
        [SerializeField] private AnimationPopup _extraWinPopup;

        [SerializeField] private LevelUpPopup _levelUpPopup;
        [SerializeField] private LevelUpPopup _levelUpPopupAndNewTheme;

        [SerializeField] private AnimationPopup _startBonusGamePopup;
        [SerializeField] private AnimationPopup _startFreeSpinsPopup;
        [SerializeField] private AnimationPopup _retriggeredPopup;
        [SerializeField] private AnimationPopup _buyCoinsPopup;
        [SerializeField] private AnimationPopup _rateUsPopup;
        [SerializeField] private AnimationPopup _leaderboardPopup;
        [SerializeField] private AnimationPopup _sendGiftPopup;
        [SerializeField] private Animator _topPanelAnimator;
        [SerializeField] private AnimationPopup _purchaseComplete;
        [SerializeField] private AnimationPopup _loyaltyPointsPopup;    
        [SerializeField] private AnimationPopup _spinOMeterCollect;
        [SerializeField] private AnimationPopup _spinOMeterNextDay;
        [SerializeField] private AnimationPopup _spinOMeterUnlocked;

        /// <summary>
        /// Listeners run once when the yes button of the two-button dialog is pressed, and both
        /// button handlers remove them, so a caller must add its listener again each time it shows
        /// the dialog.
        /// </summary>
        public UnityEvent UniversalPopupClose = new UnityEvent();

        /// <summary>
        /// The two-button dialog is opened by ShowUniversalPopup and the one-button dialog by
        /// ShowMessagePopup, both outside the queue.
        /// </summary>
        [SerializeField] private AnimationPopup _universalTwoBtnsPopup;
        [SerializeField] private AnimationPopup _universalOneBtnPopup;

        [SerializeField] private AnimationPopup _gameUpdatePopup;
        [SerializeField] private AnimationPopup _errorPopup;
        [SerializeField] private AnimationPopup _poorInternetPopup;

        private static bool _created;

        private SoundsForUI _cachedSounds;
        /// <summary>
        /// True from the moment a popup opens until OnPopupClosed or ForceCloseAllPopups clears it;
        /// while true, ShowPopups opens nothing.
        /// </summary>
        private bool _waitForPopupClose;
        /// <summary>
        /// A plain list, so the same popup can be queued more than once; it is read in Priorety
        /// order, not insertion order.
        /// </summary>
        private List<AnimationPopup> _popupsForShow;

        /// <summary>
        /// Mirrors the ShowOptions bool on _topPanelAnimator, and both are always set together.
        /// </summary>
        private bool _optionsMenuOpen;
        
        private ClicksDetector _clicksDetector;
        private BigAnimationsController _cachedBigAnimsController;
        private ScreensManager _cachedScreensManager;
        private WinComboSounds _cachedWinComboSounds;

        public bool HasOpenedPopup
        {
            get { return _waitForPopupClose; }
        }

        /// <summary>
        /// True while popups are still waiting in the queue, not while one is on screen.
        /// </summary>
        public bool WasOpenPopup
        {
            get { return _popupsForShow.Count > 0; }
        }

        /// <summary>
        /// Set when the popup is queued, so it stays true while the popup waits as well as while it
        /// is open.
        /// </summary>
        public bool HasFreeSpinsPopup { get; private set; }
        public bool HasBonusGamePopup { get; private set; }

        /// <summary>
        /// Keeps the last popup the queue opened; closing it does not reset this field.
        /// </summary>
        private AnimationPopup _openedPopup;

        /// <summary>
        /// Set by ShowUniversalPopup and cleared by either button handler; ShowPopups holds the
        /// queue while it is true.
        /// </summary>
        private bool _unversalPopupShowed;

        /// <summary>
        /// Finds its collaborators once and starts the queue loop, which runs for as long as this
        /// component stays active and enabled.
        /// </summary>
        private void Awake()
        {
            _instance = this;
            _cachedSounds = FindObjectOfType<SoundsForUI>();
            _popupsForShow = new List<AnimationPopup>(50);
            _clicksDetector = FindObjectOfType<ClicksDetector>();
            _cachedBigAnimsController = FindObjectOfType<BigAnimationsController>();
            _cachedScreensManager = FindObjectOfType<ScreensManager>();
            _cachedWinComboSounds = FindObjectOfType<WinComboSounds>();

            StartCoroutine(ShowPopups());
        }

        /// <summary>
        /// Shared close path: clears the gate, stops the popup's open sound and resets per-popup
        /// state, then resumes the game if nothing else is queued.
        /// </summary>
        private void OnPopupClosed(AnimationPopup popup)
        {
            _waitForPopupClose = false;

            if (popup != null)
            {
                _cachedSounds.StopPlaySound(popup.OpenSFX);

                // These checks match GameObject names, so renaming the popup objects in the scene
                // stops the flags being reset.
                if (popup.name.Equals("FreeSpinsPopup")) HasFreeSpinsPopup = false;
                if (popup.name.Equals("BonusGamePopup")) HasBonusGamePopup = false;
                if (popup.name.Equals("LevelUpPopup") || popup.name.Equals("LevelUpPopupNewTheme"))
                {
                    if (LevelUpPopupClosed != null) LevelUpPopupClosed(SharedData.GoNewTheme);
                }
            }

            // With popups still queued the spinner stays paused, because the next popup will open
            // soon.
            if (_popupsForShow.Count == 0)
            {
                if (FindObjectOfType<BaseBarSpinner>() != null) FindObjectOfType<BaseBarSpinner>().UnPauseSpinning();
                if (_cachedWinComboSounds != null) _cachedWinComboSounds.UnPause();
            }
        }

        /// <summary>
        /// Any other popupType is ignored. The animator parameter is set only after the animator
        /// has initialised, possibly several frames later.
        /// </summary>
        public void OpenById(string popupType, int popupId)
        {
            if (popupType == "InfoPopupID")
            {
                StartCoroutine(WaitUnityAnims(_infoPopupsAnimator, popupType, popupId));
            }
            if (popupType == "UIPopupID")
            {
                StartCoroutine(WaitUnityAnims(_uiPopupsAnimator, popupType, popupId));
            }
        }

        public void CloseById(string popupType, AnimationPopup popup)
        {
            // PopupStateMachineBehaviour sets WaitClose to true on state enter; this clears it on
            // the UI animator for either popupType.
            _uiPopupsAnimator.SetBool("WaitClose", false);
            if (popupType == "InfoPopupID")
            {
                _infoPopupsAnimator.SetInteger(popupType, 0);
            }
            if (popupType == "UIPopupID")
            {
                _uiPopupsAnimator.SetInteger(popupType, 0);
            }

            OnPopupClosed(popup);

            if (PopupClosed != null && popup != null)
            {
                PopupClosed.Invoke(popup.name);
            }
        }

        /// <summary>
        /// Polls once per frame end until the animator can accept parameters, then sets the popup
        /// id.
        /// </summary>
        private IEnumerator WaitUnityAnims(Animator animator, string popupType, int popupId)
        {
            while (!animator.isInitialized)
            {
                yield return new WaitForEndOfFrame();
            }
            animator.SetInteger(popupType, popupId);
        }

        /// <summary>
        /// The waits below run in a fixed order, and each waiting flag is checked again after the
        /// one before it clears.
        /// </summary>
        private IEnumerator ShowPopups()
        {
            WinCombos winCombos = FindObjectOfType<WinCombos>();
            // Started from Awake, where isActiveAndEnabled is still false; it is true from the
            // first frame.
            yield return null;

            // When the component is disabled the loop ends, and nothing here starts it again.
            while (isActiveAndEnabled)
            {
                if (_popupsForShow.Count > 0)
                {
                    if (_cachedBigAnimsController.HasBigAnimation)
                    {
                        while (_cachedBigAnimsController.InPlayState) yield return new WaitForEndOfFrame();
                    }
                    if (winCombos.CombosInProcess || winCombos.HasCombosForShow)
                    {
                        while (!winCombos.SimpleMayCancelled || !winCombos.SpecialsMayCancelled) yield return new WaitForEndOfFrame();
                    }
                    while (_unversalPopupShowed) yield return new WaitForEndOfFrame();
                    // A direct open such as ShowFacebookSendGift sets the flag, so the queue waits
                    // for that popup to close.
                    while (_waitForPopupClose) yield return new WaitForEndOfFrame();
                    // ForceCloseAllPopups may have emptied the queue during these waits.
                    if (_popupsForShow.Count == 0) continue;

                    lock (_popupsForShow)
                    {
                        // OrderByDescending is stable, so ties go to the earliest added: popups A,
                        // B and C added with priorities 3, 5 and 5 give B.
                        AnimationPopup nextPopup = _popupsForShow.OrderByDescending(popup => popup.Priorety).First();
                        _popupsForShow.Remove(nextPopup);
                        // A destroyed popup is logged and skipped instead of blocking the queue.
                        if (nextPopup == null || nextPopup.gameObject == null)
                        {
                            Debug.LogError("Popup is null!");
                            continue;
                        }
                        while (_unversalPopupShowed) yield return new WaitForEndOfFrame();

                        // Paused before the screen check, so this also happens for a popup that is
                        // then dropped.
                        if (_cachedScreensManager.CurrentScreen == ScreensManager.Screen.Slots)
                        {
                            _cachedWinComboSounds.Pause();
                            if (FindObjectOfType<BaseBarSpinner>() != null) FindObjectOfType<BaseBarSpinner>().PauseSpinning();
                        }

                        // A popup meant for the other screen is force-closed and dropped for good,
                        // not put back in the queue.
                        if (nextPopup.Screen == ScreensManager.Screen.Both || nextPopup.Screen == _cachedScreensManager.CurrentScreen)
                        {
                            _waitForPopupClose = true;
                            _openedPopup = nextPopup;
                            nextPopup.Open();

                            if (PopupOpened != null)
                            {
                                PopupOpened.Invoke(nextPopup.name);
                            }
                            _cachedSounds.PlaySound(nextPopup.OpenSFX);
                        }
                        else nextPopup.ForceClose();
                    }

                    while (_waitForPopupClose) yield return new WaitForEndOfFrame();

                    // Leaves a one-second gap between popups, including after a dropped one.
                    yield return new WaitForSeconds(1f);
                }
                else
                {
                    // With an empty queue the loop polls once per frame.
                    yield return new WaitForEndOfFrame();
                }
            }
        }

        /// <summary>
        /// Called first by most Show methods: it closes the options menu if it is open, otherwise
        /// it closes the spin-o-meter rules, so a SpinOMeterUI must then exist in the scene.
        /// </summary>
        public void OnClickForClose()
        {
            if (_optionsMenuOpen)
            {
                _optionsMenuOpen = !_optionsMenuOpen;
                _topPanelAnimator.SetBool("ShowOptions", _optionsMenuOpen);
            }
            else
            {
                FindObjectOfType<SpinOMeterUI>().ForceCloseRules();
            }
        }

        /// <summary>
        /// Init stores value and autoClose on the shared popup before it is queued; calling again
        /// before it shows re-initialises it and queues it a second time.
        /// </summary>
        public void ShowBigWin(float value, bool autoClose)
        {
            OnClickForClose();
            _bigWinPopup.Init(value, autoClose);
            _popupsForShow.Add(_bigWinPopup);
        }

        public void ShowMegaWin(float value, bool autoClose)
        {
            OnClickForClose();
            _megaWinPopup.Init(value, autoClose);
            _popupsForShow.Add(_megaWinPopup);
            // The rate-us popup is queued after the win popup, and Priorety decides which of the
            // two shows first.
            if (FindObjectOfType<RateUs>().ShouldPromptForRating())
            {
                ShowRateUsPopup();
            }
        }

        public void ShowExtraWin(float value, bool autoClose)
        {
            OnClickForClose();

            _extraWinPopup.Init(value, autoClose);
            _popupsForShow.Add(_extraWinPopup);
            if (FindObjectOfType<RateUs>().ShouldPromptForRating())
            {
                ShowRateUsPopup();
            }
        }

        public void ShowLevelUp(string value, string coins, bool autoClose, bool hasNewTheme)
        {
            OnClickForClose();
            // Only one level-up variant is queued per call; either one raises LevelUpPopupClosed
            // when it closes.
            if (hasNewTheme)
            {
                _levelUpPopupAndNewTheme.Init(value, coins, autoClose);
                _popupsForShow.Add(_levelUpPopupAndNewTheme);
            }
            else
            {
                _levelUpPopup.Init(value, coins, autoClose);
                _popupsForShow.Add(_levelUpPopup);
            }
        }

        public void ShowFreeSpins(bool autoClose, string multTxt)
        {
            // Setting the flag first makes CloseOpenedPopup refuse to act for as long as this
            // popup is pending or open.
            HasFreeSpinsPopup = true;
            OnClickForClose();
            _startFreeSpinsPopup.Init(multTxt, autoClose);
            _popupsForShow.Add(_startFreeSpinsPopup);
        }

        public void ShowBonusGame()
        {
            HasBonusGamePopup = true;
            OnClickForClose();
            _startBonusGamePopup.Init(string.Empty, false);
            _popupsForShow.Add(_startBonusGamePopup);
        }

        /// <summary>
        /// No Init is called, so the popup keeps whatever state it had from earlier.
        /// </summary>
        public void ShowReTriggered()
        {
            OnClickForClose();
            _popupsForShow.Add(_retriggeredPopup);
        }

        /// <summary>
        /// Opens at once outside the queue and leaves _waitForPopupClose as it is, so the queue
        /// does not wait for this popup.
        /// </summary>
        public void ShowPurchaseCompletePopup()
        {
            OnClickForClose();
            _purchaseComplete.Init(SharedData.UITexts["PurchaseComplete"], false);
            _purchaseComplete.Open();
        }

        /// <summary>
        /// Toggles the options menu rather than queueing a popup, after logging a Lobby or In-Game
        /// event.
        /// </summary>
        public void ShowOptionsPopup()
        {
            if (FindObjectOfType<ScreensManager>().CurrentScreen == ScreensManager.Screen.Lobby)
            {
                Analytics.CustomEvent("Lobby.Settings_BtnPressed");
                GoogleAnalyticsV4.instance.LogEvent(new EventHitBuilder().SetEventCategory("Lobby.").SetEventAction("Settings_BtnPressed"));
            }
            else
            {
                Analytics.CustomEvent("In-Game.Settings_BtnPressed");
                GoogleAnalyticsV4.instance.LogEvent(new EventHitBuilder().SetEventCategory("In-Game.").SetEventAction("Settings_BtnPressed"));
            }
            _optionsMenuOpen = !_optionsMenuOpen;
            _topPanelAnimator.SetBool("ShowOptions", _optionsMenuOpen);

            if (_optionsMenuOpen)
            {
                // The settings panel is registered with the click detector only on opening, not on
                // closing.
                _clicksDetector.SetActivePopup(FindObjectOfType<SettingsUI>().gameObject);
            }
        }

        public void ShowBuyCoinsPopup()
        {
            _buyCoinsPopup.Init(string.Empty, false);
            _buyCoinsPopup.Open();
        }

        /// <summary>
        /// The count is shown with a plus sign: 25 becomes "+25".
        /// </summary>
        public void ShowLoyaltyPointsPopup(int count)
        {
            OnClickForClose();
            _loyaltyPointsPopup.Init("+" + count, false);
            _popupsForShow.Add(_loyaltyPointsPopup);
        }

        /// <summary>
        /// A second call while the dialog is up is ignored, so its text and listeners stay as they
        /// are.
        /// </summary>
        public void ShowUniversalPopup(string text)
        {
            if (_unversalPopupShowed) return;
            _unversalPopupShowed = true;

            if (FindObjectOfType<BaseBarSpinner>() != null) FindObjectOfType<BaseBarSpinner>().PauseSpinning();
            _universalTwoBtnsPopup.Init(text, false);
            _universalTwoBtnsPopup.Open();
        }

        public void ShowMessagePopup(string text)
        {
            _universalOneBtnPopup.Init(text, false);
            _universalOneBtnPopup.Open();
        }

        /// <summary>
        /// During free spins the request is dropped rather than delayed until later.
        /// </summary>
        public void ShowRateUsPopup()
        {
            if (FindObjectOfType<FreeSpinsController>().FreeSpins) return;
            _popupsForShow.Add(_rateUsPopup);
        }

        /// <summary>
        /// Resumes the spinner, logs the close, asks OffersShower for a cashier-close offer, then
        /// closes the cashier.
        /// </summary>
        public void CloseBuyCoins()
        {
            if (FindObjectOfType<BaseBarSpinner>() != null) FindObjectOfType<BaseBarSpinner>().UnPauseSpinning();
            if (FindObjectOfType<ScreensManager>().CurrentScreen == ScreensManager.Screen.Lobby)
            {
                Analytics.CustomEvent("Lobby.BuyCoins_CloseBtnPressed");
                GoogleAnalyticsV4.instance.LogEvent(new EventHitBuilder().SetEventCategory("Lobby.").SetEventAction("BuyCoins_CloseBtnPressed"));
            }
            else
            {
                Analytics.CustomEvent("In-Game.BuyCoins_CloseBtnPressed");
                GoogleAnalyticsV4.instance.LogEvent(new EventHitBuilder().SetEventCategory("In-Game.").SetEventAction("BuyCoins_CloseBtnPressed"));
            }
            FindObjectOfType<OffersShower>().ShowOffer(OfferLocation.Cashier,OfferTrigger.CloseCashier );
            _buyCoinsPopup.Close(false);
        }

        /// <summary>
        /// Returns CloseFromCode's result unchanged; HasBonusGamePopup is cleared later, in
        /// OnPopupClosed.
        /// </summary>
        public bool CloseBonusGame()
        {
            return _startBonusGamePopup.CloseFromCode(false);
        }

        public bool CloseFreeSpins()
        {
            return _startFreeSpinsPopup.CloseFromCode(false);
        }

        /// <summary>
        /// Closes whichever level-up variant is open.
        /// </summary>
        public void CloseLevelUpPopup()
        {
            // When the theme variant is not active, the plain variant is closed without any check
            // that it is open.
            if (_levelUpPopupAndNewTheme.isActiveAndEnabled)
                _levelUpPopupAndNewTheme.Close(true);
            else
                _levelUpPopup.Close(true);
        }

        /// <summary>
        /// Does nothing while a free-spins or bonus-game popup is pending or open, so those popups
        /// can only be closed through their own methods.
        /// </summary>
        public void CloseOpenedPopup()
        {
            if (_openedPopup == null) return;
            if (HasFreeSpinsPopup) return;
            if (HasBonusGamePopup) return;
            _openedPopup.Close(true);
        }

        /// <summary>
        /// Listeners are invoked before they are removed, so each one runs exactly once for this
        /// press.
        /// </summary>
        public void UniversalPopupYesBtn()
        {
            _universalTwoBtnsPopup.ForceClose();
            UniversalPopupClose.Invoke();
            UniversalPopupClose.RemoveAllListeners();
            _unversalPopupShowed = false;
        }

        /// <summary>
        /// Unlike the yes path, this resumes the spinner that ShowUniversalPopup paused, and it
        /// skips the listeners.
        /// </summary>
        public void UniversalPopupNoBtn()
        {
            if (FindObjectOfType<BaseBarSpinner>() != null) FindObjectOfType<BaseBarSpinner>().UnPauseSpinning();
            _universalTwoBtnsPopup.ForceClose();
            UniversalPopupClose.RemoveAllListeners();
            _unversalPopupShowed = false;
        }

        public void ShowErrorPopup(string msg)
        {
            _errorPopup.Init(msg, false);
            _errorPopup.Open();
        }

        public void ShowUpdateVersionPopup()
        {
            // A fallback text is used because the version check runs before UI texts are loaded.
            _gameUpdatePopup.Init(SharedData.UITexts != null && SharedData.UITexts.ContainsKey("ERR_OldVersion") ?
                SharedData.UITexts["ERR_OldVersion"] :
                "A new version of the game is available. Please update to continue", false);
            _gameUpdatePopup.Open();
        }

        /// <summary>
        /// No Init is called, so the popup shows the text it already has.
        /// </summary>
        public void ShowPoorInternetPopup()
        {
            _poorInternetPopup.Open();
        }

        /// <summary>
        /// The popup competes with queued popups by Priorety like any other entry.
        /// </summary>
        public void AddOfferToQueu(AnimationPopup popup)
        {
            _popupsForShow.Add(popup);
        }

        public void ShowFacebookLeaderboard()
        {
            _leaderboardPopup.Init(string.Empty, false);
            _leaderboardPopup.Open();
        }

        /// <summary>
        /// Sets the gate by hand, so queued popups wait until this popup goes through CloseById or
        /// ForceCloseAllPopups runs.
        /// </summary>
        public void ShowFacebookSendGift()
        {
            _sendGiftPopup.Init(string.Empty, false);
            _waitForPopupClose = true;
            _sendGiftPopup.Open();
        }

        /// <summary>
        /// Already open popups stay open. Only the queue, the wait flag and the flags of the
        /// free-spins and bonus-game popups dropped from the queue are reset.
        /// </summary>
        public void ForceCloseAllPopups()
        {
            // These checks must come before Clear, since Contains is always false on the emptied
            // list.
            if (_popupsForShow.Contains(_startFreeSpinsPopup)) HasFreeSpinsPopup = false;
            if (_popupsForShow.Contains(_startBonusGamePopup)) HasBonusGamePopup = false;
            _popupsForShow.Clear();
            _waitForPopupClose = false;
        }

        /// <summary>
        /// The spin-o-meter popups are queued without Init, so they show whatever content they
        /// already hold.
        /// </summary>
        public void ShowCollectSpinOMetrBonus()
        {
            _popupsForShow.Add(_spinOMeterCollect);
        }

        public void ShowNextDaySpinOMetrBonus()
        {
            _popupsForShow.Add(_spinOMeterNextDay);
        }

        public void ShowSpinOMeterUnlocked()
        {
            _popupsForShow.Add(_spinOMeterUnlocked);
        }
    }
}

/*
 * Counts spins toward a bonus, shows progress, a countdown and an Animator "State" for the UI
 * mode, and claims the reward from the server. GetData requests progress. SpinMeterProgressRespone
 * then sets the enabled state, counts, prize texts and deadline, picks an animator state, may
 * claim at once and starts Timer, which calls GetData again when time runs out. OnSpinCompleted
 * advances the counter from BaseBarSpinner events and opens the bonus popup at the target. The
 * popup-close handler then claims now or shows the waiting state, based on
 * _selectedClaimBonusType, which is persisted in PlayerPrefs under "ClaimBonusType".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Components;
using Assets.Scripts.Components.BarSpinning;
using Assets.Scripts.Network;
using Assets.Scripts.Network.Protocol;
using Assets.Scripts.Network.Protocol.IAPs;
using Assets.Scripts.UI.Popup;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SpinOMeterUI : MonoBehaviour
{
    [SerializeField]
    private Image _progress;
    [SerializeField]
    private Animator _uiAnimator;
    [SerializeField]
    private TextMeshProUGUI _timer;
    [SerializeField]
    private TextMeshProUGUI _needLevel;
    [SerializeField]
    private TextMeshProUGUI[] _fullCoinsBonusInPopup;
    [SerializeField]
    private TextMeshProUGUI _eagerCoinsBonusInPopup;
    [SerializeField]
    private GameObject[] _UIs;

    /// <summary>
    /// Both counts come from the server response. OnSpinCompleted increments the current count
    /// locally, and the bar fill is current divided by target.
    /// </summary>
    private int _targetSpinsCount;
    private int _currentSpinsCount;

    private DateTime _bonusTime;

    /// <summary>
    /// While true, it ends the Timer loop and blocks the target-reached popup in OnSpinCompleted.
    /// It is reset to false only by a response whose untilFinish is positive.
    /// </summary>
    private bool _breakTimer;
    private bool _bonusPopupShowed;

    private string _avaibleAtLevel;

    private bool _isEnabled;

    private ScreensManager _cachedScreensManager;
    private bool _rulesShowed;
    private bool _spinoMeterAvaibleShowed;
    private ClaimBonusType _selectedClaimBonusType;
    /// <summary>
    /// Only one WaitUnityAnims loop waits for the animator at a time. Later calls only overwrite
    /// this field, so the last requested state is the one applied.
    /// </summary>
    private int _lastAnimState;
    private bool _waitingAnimator;
    private string _time;
    private Coroutine _timerCoroutine;

    public bool WaitServerData { get; private set; }

    private void Awake()
    {
        _cachedScreensManager = FindObjectOfType<ScreensManager>();

        _progress.fillAmount = 0.0f;
        _timer.text          = "Loading";

        for (int i = 0; i < _fullCoinsBonusInPopup.Length; i++)
        { _fullCoinsBonusInPopup[i].text = string.Empty; }

        _eagerCoinsBonusInPopup.text = string.Empty;
        _needLevel.text              = string.Empty;

        _cachedScreensManager.ScreenChanged += CachedScreensManagerlOnScreenChanged;

        // Awake subscribes to screen changes and spin completion, so a ScreensManager and a
        // BaseBarSpinner must be in the scene.
        FindObjectOfType<BaseBarSpinner>().OnSpinCompleted += OnSpinCompleted;
    }

    /// <summary>
    /// Subscribed when the unlocked popup is shown. On "FreeSpinsCollectOpenPopup" it unsubscribes,
    /// resets the bar and switches to state 1.
    /// </summary>
    private void PopupManagerOnPopupOpened(string popupName)
    {
        if(!popupName.Equals("FreeSpinsCollectOpenPopup"))
            return;

        PopupManager.Instance.PopupOpened -= PopupManagerOnPopupOpened;
        _progress.fillAmount = 0.0f;
        _timer.text          = "Loading";
        StartCoroutine(WaitUnityAnims(1));
    }

    /// <summary>
    /// Handles "FreeSpinsBonusPopup" once, then unsubscribes. A Now choice claims at once, and any
    /// other choice shows state 4.
    /// </summary>
    private void InstanceOnPopupClosed(string popupName)
    {
        if(!popupName.Equals("FreeSpinsBonusPopup"))
            return;

        PopupManager.Instance.PopupClosed -= InstanceOnPopupClosed;

        if(_selectedClaimBonusType == ClaimBonusType.Now)
            RequestBonus();
        else
            StartCoroutine(WaitUnityAnims(4));
    }

    /// <summary>
    /// Subscribed by an "off" response. It shows the unlock popup once, when the player's level
    /// name matches _avaibleAtLevel while the meter is still off.
    /// </summary>
    private void InstanceOnLevelUpPopupClosed(bool goToNewTheme)
    {
        if(_spinoMeterAvaibleShowed)
            return;

        if(!_isEnabled && SharedData.PlayerLevel.name.Equals(_avaibleAtLevel))
        {
            _spinoMeterAvaibleShowed = true;
            PopupManager.Instance.PopupOpened += PopupManagerOnPopupOpened;
            PopupManager.Instance.LevelUpPopupClosed -= InstanceOnLevelUpPopupClosed;
            PopupManager.Instance.ShowSpinOMeterUnlocked();
        }
    }

    private void OnSpinCompleted()
    {
        // Spins made during free spins are not counted.
        if(FindObjectOfType<FreeSpinsController>().FreeSpins)
            return;

        // Once a claim choice exists, further spins do not move the counter.
        if(!_isEnabled || _selectedClaimBonusType != ClaimBonusType.None)
            return;

        _currentSpinsCount++;

        // For example, 7 of 20 spins gives a fill of 0.35, tweened over 0.25 seconds.
        float fill = (float)_currentSpinsCount / _targetSpinsCount;
        _progress.DOFillAmount(fill, 0.25f);

        // The equality check opens the popup only on the spin that reaches the target.
        if(_currentSpinsCount == _targetSpinsCount && !_breakTimer)
        {
            PopupManager.Instance.PopupClosed += InstanceOnPopupClosed;
            PopupManager.Instance.ShowNextDaySpinOMetrBonus();
        }
    }

    private void CachedScreensManagerlOnScreenChanged(ScreensManager.Screen screen)
    {
        switch(screen)
        {
            case ScreensManager.Screen.Lobby:
            case ScreensManager.Screen.Slots:
                ChangeSpinometerUIState();
                break;
            case ScreensManager.Screen.MiniGame:
                StartCoroutine(WaitUnityAnims(0));
                break;
        }
    }

    IEnumerator WaitUnityAnims(int state)
    {
        _lastAnimState = state;

        if(_waitingAnimator)
            yield break;

    _waitingAnimator = true;
    while(!_uiAnimator.isInitialized)
    {
        yield return new WaitForEndOfFrame();
    }

    _uiAnimator.SetInteger("State", _lastAnimState);
    _waitingAnimator = false;
}

/// <summary>
/// WaitServerData stays true until SpinMeterProgressRespone finishes.
/// </summary>
public void GetData()
{
    WaitServerData = true;
    _timer.text    = "Loading";
    SetupTexts();
    WebRequestManager.Instance.Send<BaseRequest, SpinMeterProgress>(Commands.CheckSpinMeterProgress, new BaseRequest(), SpinMeterProgressRespone);
}

/// <summary>
/// For each UI root, skips it unless some text entry's elementId starts with the root's name. Each
/// TextMeshPro child then takes the entry whose id is root name, dot, child name. For example, root
/// "Panel" and child "Title" match "Panel.Title". Children without a match keep their current text.
/// </summary>
private void SetupTexts()
{
    var placeholderTexts = SharedData.SpinOMeterText.ToList();

    for (int i = 0; i < _UIs.Length; i++)
    {
        List<TextData> textsForUI = placeholderTexts.FindAll(t => t.elementId.StartsWith(_UIs[i].name));

        if(textsForUI == null || textsForUI.Count == 0)
            continue;

        TextMeshProUGUI[] allTxt = _UIs[i].GetComponentsInChildren<TextMeshProUGUI>();

        for (int j = 0; j < allTxt.Length; j++)
        {
            TextData currentPlaceholder = placeholderTexts.Find(t => t.elementId == _UIs[i].name + "." + allTxt[j].name);

            if(currentPlaceholder == null)
                continue;

            allTxt[j].text = currentPlaceholder.text;
        }
    }
}

/// <summary>
/// ShowRules and CloseRules both toggle the rules view and do nothing while the animator is in
/// state 3 or 4.
/// </summary>
public void ShowRules()
{
    int state = _uiAnimator.GetInteger("State");

    if(state == 3 || state == 4)
        return;

    SwitchRulesState();
}

public void CloseRules()
{
    int state = _uiAnimator.GetInteger("State");

    if(state == 3 || state == 4)
        return;

    SwitchRulesState();
}

/// <summary>
/// Leaves the rules view by reapplying the state that matches the current meter data.
/// </summary>
public void ForceCloseRules()
{
    if(!_rulesShowed)
        return;

    ChangeSpinometerUIState();
    _rulesShowed = false;
}

/// <summary>
/// While enabled at the target, it uses state 4 if Tomorrow was chosen and 3 otherwise, and state 1
/// below the target. While disabled, it uses state 5 in the lobby and 0 elsewhere.
/// </summary>
private void ChangeSpinometerUIState()
{
    if(_isEnabled)
    {
        if(_currentSpinsCount == _targetSpinsCount)
            StartCoroutine(_selectedClaimBonusType == ClaimBonusType.Tomorrow ? WaitUnityAnims(4) : WaitUnityAnims(3));
        else
            StartCoroutine(WaitUnityAnims(1));
    }
    else
    {
        StartCoroutine(WaitUnityAnims(_cachedScreensManager.CurrentScreen != ScreensManager.Screen.Lobby ? 0 : 5));
    }
}

private void SwitchRulesState()
{
    if(!_rulesShowed)
    {
        _rulesShowed = true;
        FindObjectOfType<ClicksDetector>().SetActivePopup(gameObject);
        StartCoroutine(WaitUnityAnims(2));
    }
    else
    {
        ForceCloseRules();
        _rulesShowed = false;
    }
}

/// <summary>
/// An "off" response shows the level at which the meter unlocks. An "on" response branches on two
/// things: whether the target is reached and whether untilFinish is zero.
/// </summary>
private void SpinMeterProgressRespone(SpinMeterProgress data)
    {
        if(data.@case.Equals("off"))
        {
            _isEnabled = false;

            PopupManager.Instance.LevelUpPopupClosed += InstanceOnLevelUpPopupClosed;
            _needLevel.text = "Will open\nat level " + SharedData.GetLevels()[data.minLevelIndex].name;
            _avaibleAtLevel = SharedData.GetLevels()[data.minLevelIndex].name;

            StartCoroutine(WaitUnityAnims(_cachedScreensManager.CurrentScreen != ScreensManager.Screen.Lobby ? 0 : 5));
        }

        if(data.@case.Equals("on"))
        {
            _isEnabled = true;

            _targetSpinsCount  = data.targetSpinCount;
            _currentSpinsCount = data.currentSpinCount;

            float fill = (float)_currentSpinsCount / _targetSpinsCount;
            _progress.DOFillAmount(fill, 0.25f);

            for (int i = 0; i < _fullCoinsBonusInPopup.Length; i++)
            { _fullCoinsBonusInPopup[i].text = LocaleHelper.ToCoins(data.fullPotentialPrize); }

            _eagerCoinsBonusInPopup.text = LocaleHelper.ToCoins(data.eagerPotentialPrize);

            // untilFinish is in milliseconds. For example, 90000 sets the deadline 90 seconds from
            // now.
            _bonusTime = DateTime.Now + TimeSpan.FromMilliseconds(data.untilFinish);

            _selectedClaimBonusType = (ClaimBonusType)PlayerPrefs.GetInt("ClaimBonusType", 0);

            // Target reached and time up. With Tomorrow chosen, the lobby shows the collect popup
            // and state 4, while other screens return early without resetting or saving the
            // choice. Otherwise the reward is claimed.
            if(data.targetSpinCount == data.currentSpinCount && data.untilFinish == 0)
            {
                _progress.fillAmount = 1f;
                _timer.text          = "Loading";

                if(_selectedClaimBonusType == ClaimBonusType.Tomorrow)
                {
                    if(_cachedScreensManager.CurrentScreen == ScreensManager.Screen.Lobby)
                        PopupManager.Instance.ShowCollectSpinOMetrBonus();
                    else
                    {
                        WaitServerData = false;
                        return;
                    }

                    StartCoroutine(WaitUnityAnims(4));
                }
                else
                {
                    StartCoroutine(WaitUnityAnims(!_isEnabled ? 5 : 1));
                    RequestBonus();
                }

                _selectedClaimBonusType = ClaimBonusType.None;
            }
            else if(data.targetSpinCount != data.currentSpinCount && data.untilFinish == 0)
            {
                StartCoroutine(WaitUnityAnims(!_isEnabled ? 5 : 1));
                _selectedClaimBonusType = ClaimBonusType.None;
                RequestBonus();
            }
            else if(data.targetSpinCount == data.currentSpinCount && data.untilFinish != 0)
            {
                if(_selectedClaimBonusType != ClaimBonusType.Now)
                    StartCoroutine(WaitUnityAnims(4));
                else
                    StartCoroutine(WaitUnityAnims(3));
            }
            else if(data.targetSpinCount != data.currentSpinCount && data.untilFinish != 0)
            {
                StartCoroutine(WaitUnityAnims(!_isEnabled ? 5 : 1));
            }

            // Saves the choice, including a reset to None.
            PlayerPrefs.SetInt("ClaimBonusType", (int)_selectedClaimBonusType);

            if(data.untilFinish > 0)
            {
                _breakTimer = false;
                // A countdown still running from an earlier response is replaced, so one timer asks
                // again when the time is up.
                if(_timerCoroutine != null)
                    StopCoroutine(_timerCoroutine);
                _timerCoroutine = StartCoroutine(Timer());
            }
        }

    WaitServerData = false;
}

/// <summary>
/// Refreshes once a second and formats total hours, so 26h 5m 3s shows as "26:05:03". At or past
/// zero it stops and calls GetData, unless the counter is at the target with no choice made.
/// </summary>
IEnumerator Timer()
{
    while(!_breakTimer)
    {
        TimeSpan t = _bonusTime - DateTime.Now;
        _time         = string.Format("{0:00}:{1:00}:{2:00}", (int)t.TotalHours, t.Minutes, t.Seconds);
        _timer.text = _time;

        if(t <= TimeSpan.Zero)
        {
            _breakTimer = true;
            Debug.Log("[SpinOMetr] Timer: " + _currentSpinsCount + "/" + _targetSpinsCount + " _selectedClaimBonusType? " + _selectedClaimBonusType);
            if(_currentSpinsCount != _targetSpinsCount || _selectedClaimBonusType == ClaimBonusType.Now || _selectedClaimBonusType == ClaimBonusType.Tomorrow)
                GetData();
        }

        yield return new WaitForSeconds(1);
    }
}

private void RequestBonus()
{
    WebRequestManager.Instance.Send<BaseRequest, ClaimSpinMeterRewardResponse>(Commands.ClaimSpinMeterReward, new BaseRequest(), ClaimSpinMeterRewardCallback);
}

public void ClaimBonusTomorrow()
{
    _selectedClaimBonusType = ClaimBonusType.Tomorrow;
    PlayerPrefs.SetInt("ClaimBonusType", (int)_selectedClaimBonusType);
}

public void ClaimBonusNow()
{
    _selectedClaimBonusType = ClaimBonusType.Now;
    PlayerPrefs.SetInt("ClaimBonusType", (int)_selectedClaimBonusType);
}

/// <summary>
/// Resets the bar and refreshes balance and experience on "success" or "consumed". It calls GetData
/// in every case, so the next cycle's data loads.
/// </summary>
private void ClaimSpinMeterRewardCallback(ClaimSpinMeterRewardResponse data)
{
    _progress.fillAmount = 0.0f;

    if(data.state == "success" || data.state == "consumed")
        FindObjectOfType<PlayerInfoUi>().GetBalanceAndExp();

    GetData();
}

/// <summary>
/// Stored in PlayerPrefs as 0, 1 and 2 in declaration order.
/// </summary>
private enum ClaimBonusType
{
    None,
    Tomorrow,
    Now
}
}

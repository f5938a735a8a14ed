/*
 * Shows the player's coin balance, level and experience progress, animating the changes. Balance
 * changes store the new Balance at once and run a count-up or count-down coroutine. These two wait
 * on each other's flags and give up when Balance moves to yet another target. Experience is
 * measured within the current level: SetExpTxt restarts the percentage count and starts the bar
 * fill. Values come from the server via GetBalanceAndExp or locally via ShowFakeBalanceAndExp.
 * When progress reaches the level's span, _preLvlExp keeps it so UpdateLevel can carry the
 * overflow into the new level.
 */
using Assets.Scripts.Network;
using Assets.Scripts.Network.Protocol;
using Assets.Scripts.UI.SlotsUI.BottomPanel;
using DG.Tweening;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
public class PlayerInfoUi : MonoBehaviour
{
    [SerializeField]
    private TMPro.TextMeshProUGUI[] _balanceTexts;
    [SerializeField]
    private TMPro.TextMeshProUGUI _expText;
    [SerializeField]
    private Image _expProgressBar;
    [SerializeField]
    private TMPro.TextMeshProUGUI _levelText;
    [SerializeField]
    private Animator _cointToExpPartilces;

    [SerializeField]
    private float _increaseCoinsEffectTime = 1f;
    [SerializeField]
    private float _decreaseCoinsEffectTime = 1f;
    [SerializeField]
    private float _increaseExpEffectTime = 1.4f;
    [SerializeField] private float _waitBeforeDecreaseCoins = 0.4f;
    [SerializeField] private float _waitBeforeIncreaseExp = 0.8f;
    [SerializeField] private float _waitBeforeIncreaseCoins = 1.6f;
    /// <summary>
    /// Target value, set before animations finish, while the texts may still show an intermediate
    /// count.
    /// </summary>
    public float Balance { get; private set; }
    /// <summary>
    /// Last target fraction, which is the start point of the next percentage animation.
    /// </summary>
    private float _expInPercent = 0;
    public float Exp { get; private set; }

    /// <summary>
    /// -1 means no level overflow is pending. It is set when progress reaches the level span and
    /// reset by UpdateLevel.
    /// </summary>
    private float _preLvlExp = -1;

    private bool _increaseBalanceInProgress;
    private bool _decreaseBalanceInProgress;
    private bool _fillProgressInProcess;

    /// <summary>
    /// Kept so that a new SetExpTxt can stop the previous percentage count.
    /// </summary>
    private Coroutine _slowIncreaseExpValue;

    public void SetLevelTxt(string level)
    {
        _levelText.text = level;
    }

    /// <summary>
    /// Values at or below 0.5 show "0", e.g. 0.4 shows "0" and 12 shows ToCoins(12).
    /// </summary>
    public void SetBalanceTxt(float balance)
    {
        Balance = balance;
        for (int i = 0; i < _balanceTexts.Length; i++)
        {
            if (Balance > 0.5f)
                _balanceTexts[i].text = LocaleHelper.ToCoins(Balance);
            else
                _balanceTexts[i].text = "0";
        }
    }

    /// <summary>
    /// Only one percentage count runs at a time. The bar fill isn't stopped; FillProgressBar
    /// ignores calls while one is running.
    /// </summary>
    public void SetExpTxt(float current, long max)
    {
        Exp = current;
        // Share of the level filled, e.g. current 30, max 120 gives 1 - 90/120 = 0.25; values
        // outside 0..1 are clamped so the bar and text never overshoot.
        var newExpInPercent = Mathf.Clamp01(1 - (max - current) / max);

        if (_slowIncreaseExpValue != null)
        {
            StopCoroutine(_slowIncreaseExpValue);
            _slowIncreaseExpValue = null;
        }

        _slowIncreaseExpValue = StartCoroutine(SlowIncreaseExpValue(_expInPercent, newExpInPercent));

        StartCoroutine(FillProgressBar(max, current));

        // Stored after the coroutine has taken the old value as its start.
        _expInPercent = newExpInPercent;
    }

    /// <summary>
    /// Sets the bar and text at once, with no animation. E.g. current 30 and max 120 give 0.25. A
    /// negative result, as for current -150 and max 100 (1 - 2.5), becomes a full 1.
    /// </summary>
    public void SetExpTxtNow(float current, long max)
    {
        Exp = current;
        _expInPercent = 1 - Mathf.Abs((max - current) / max);
        if (_expInPercent < 0)
            _expInPercent = 1f;
        _expProgressBar.fillAmount = _expInPercent;
        // "P" formats by culture, e.g. 0.25 as "25.00 %".
        _expText.text = _expInPercent.ToString("P");
    }

    /// <summary>
    /// A call arriving while a fill runs exits at once, so rapid updates animate only the first
    /// target.
    /// </summary>
    private IEnumerator FillProgressBar(long max, float current)
    {
        if (_fillProgressInProcess)
            yield break;

        _fillProgressInProcess = true;

        yield return new WaitForSeconds(_waitBeforeIncreaseExp);

        var targetFill = 1 - (max - current) / max;

        // When the bar is already at or past the target, as after a level-up lowers progress, it
        // snaps to empty and refills instead of draining backwards.
        if (_expProgressBar.fillAmount > 0f && _expProgressBar.fillAmount >= targetFill)
        {
            _expProgressBar.fillAmount = 0f;
            yield return new WaitForSeconds(0.02f);
        }

        // Yielding the tween itself would wait one frame only, so the fill's time is waited.
        _expProgressBar.DOFillAmount(targetFill, 0.8f);
        yield return new WaitForSeconds(0.8f);

        _fillProgressInProcess = false;
    }

    /// <summary>
    /// Negative values and changes below 0.01 are ignored. Balance is updated before the animation
    /// so that readers see the final value.
    /// </summary>
    public void SetBalanceTxtWhithEffects(float newBalance)
    {
        if (newBalance < 0)
            return;
        if (Math.Abs(Balance - newBalance) < 0.01f)
            return;

        float currentBalance = Balance;
        Balance = newBalance;
        float score = newBalance - currentBalance;
        if (score > 0)
            StartCoroutine(SlowIncreaseValue(currentBalance, newBalance));
        else
            StartCoroutine(SlowDecreaseValue(currentBalance, newBalance));
    }

    /// <summary>
    /// After any decrease finishes and the delay passes, each frame adds score * deltaTime / effect
    /// time; e.g. 100 coins over 1 s at 50 fps adds 2 per frame. The texts end on Balance.
    /// </summary>
    private IEnumerator SlowIncreaseValue(float startValue, float maxValue)
    {
        while (_decreaseBalanceInProgress)
        {
            yield return new WaitForEndOfFrame();
        }

        _increaseBalanceInProgress = true;
        float currentValue = startValue;

        float score = maxValue - startValue;

        yield return new WaitForSeconds(_waitBeforeIncreaseCoins);

        while (currentValue < maxValue)
        {
            // Balance no longer equal to this target means a newer change took over, so the count
            // stops and the final write shows the current Balance.
            if (Math.Abs(Balance - maxValue) > 0.01f)
                break;

            float scoreMultiplier = Time.deltaTime / _increaseCoinsEffectTime;
            float scoreAdd = score * scoreMultiplier;
            currentValue += scoreAdd;
            for (int i = 0; i < _balanceTexts.Length; i++)
            {
                _balanceTexts[i].text = LocaleHelper.ToCoins(currentValue);
            }
            yield return new WaitForEndOfFrame();
        }

        for (int i = 0; i < _balanceTexts.Length; i++)
        {
            if (Balance > 0.5f)
                _balanceTexts[i].text = LocaleHelper.ToCoins(Balance);
            else
                _balanceTexts[i].text = "0";
        }

        _increaseBalanceInProgress = false;
    }

    /// <summary>
    /// Mirror of SlowIncreaseValue, counting down and waiting for any increase to finish first.
    /// </summary>
    private IEnumerator SlowDecreaseValue(float startValue, float minValue)
    {
        while (_increaseBalanceInProgress)
        {
            yield return new WaitForEndOfFrame();
        }

        _decreaseBalanceInProgress = true;

        float currentValue = startValue;

        float score = startValue - minValue;

        yield return new WaitForSeconds(_waitBeforeDecreaseCoins);

        while (currentValue > minValue)
        {
            if (Math.Abs(Balance - minValue) > 0.01f)
                break;
            float scoreMultiplier = Time.deltaTime / _decreaseCoinsEffectTime;
            float scoreAdd = score * scoreMultiplier;
            currentValue -= scoreAdd;
            for (int i = 0; i < _balanceTexts.Length; i++)
            {
                _balanceTexts[i].text = LocaleHelper.ToCoins(currentValue);
            }

            yield return new WaitForEndOfFrame();
        }

        for (int i = 0; i < _balanceTexts.Length; i++)
        {
            if (Balance > 0.5f)
                _balanceTexts[i].text = LocaleHelper.ToCoins(Balance);
            else
                _balanceTexts[i].text = "0";
        }

        _decreaseBalanceInProgress = false;
    }

    /// <summary>
    /// If maxValue is not above startValue, the loop is skipped and the text jumps to the target
    /// after the delay.
    /// </summary>
    private IEnumerator SlowIncreaseExpValue(float startValue, float maxValue)
    {
        float currentValue = startValue;

        float score = maxValue - startValue;

        yield return new WaitForSeconds(_waitBeforeIncreaseExp);

        while (currentValue < maxValue)
        {
            float scoreMultiplier = Time.deltaTime / _increaseExpEffectTime;
            float scoreAdd = score * scoreMultiplier;
            currentValue += scoreAdd;
            if (currentValue < 0)
                currentValue = 1;

            _expText.text = currentValue.ToString("P");
            yield return new WaitForEndOfFrame();
        }

        if (maxValue < 0)
            maxValue = 1;

        _expText.text = maxValue.ToString("P");

        // Cleared so that SetExpTxt doesn't try to stop a finished coroutine.
        _slowIncreaseExpValue = null;
    }

    public void GetBalanceAndExp()
    {
        // The reply sets the balance without animation and sends experience through ExpUpdate.
        WebRequestManager.Instance.Send<BaseRequest, BalanceAndExpResponse>(Commands.GetPlayerBalance, new BaseRequest(), BalanceResponseCallback);
    }

    private void BalanceResponseCallback(BalanceAndExpResponse balanceResponse)
    {
        Debug.Log($"BalanceResponeCallback coins {balanceResponse.balance} exp {balanceResponse.experience}");
        SetBalanceTxt(balanceResponse.balance);
        ExpUpdate(balanceResponse.experience);
    }

    private void ExpUpdate(float currentExpValue)
    {
        // Server experience is total; the current level's threshold is subtracted to get progress
        // within the level, the unit of Exp and _preLvlExp.
        currentExpValue -= SharedData.PlayerLevel.needed_experience;
        if (Math.Abs(Exp - currentExpValue) < 0.01f)
            return;

        // Level span is next threshold minus current. E.g. thresholds 1000 and 1500 with 1600
        // total give progress 600, which is at least 500, so 600 is kept and the percentage clamps
        // to 1.
        if (currentExpValue >= SharedData.PlayerNextLevel.needed_experience - SharedData.PlayerLevel.needed_experience)
        {
            _preLvlExp = currentExpValue;
        }

        SetExpTxt(currentExpValue, SharedData.PlayerNextLevel.needed_experience - SharedData.PlayerLevel.needed_experience);
    }

    /// <summary>
    /// Local preview: subtracts the total bet from Balance and adds the same amount, rounded, to
    /// Exp, with the particle trigger.
    /// </summary>
    public void ShowFakeBalanceAndExp()
    {
        if (!_cointToExpPartilces.gameObject.activeInHierarchy)
            _cointToExpPartilces.gameObject.SetActive(true);
        _cointToExpPartilces.SetTrigger("play");
        var currentBetUsed = UnityEngine.Object.FindObjectOfType<BetsBlock>().GetUsedTotalBet();
        var fakeBalance = Balance - currentBetUsed;
        SetBalanceTxtWhithEffects(fakeBalance);
        UpdateFakeExp(Mathf.RoundToInt(Exp + UnityEngine.Object.FindObjectOfType<BetsBlock>().GetUsedTotalBet()));
    }

    private void UpdateFakeExp(float experience)
    {
        if (Math.Abs(Exp - experience) < 0.01f)
            return;

        // The shown value is capped at the level span, while the uncapped amount goes to
        // _preLvlExp.
        var value = experience > SharedData.PlayerNextLevel.needed_experience - SharedData.PlayerLevel.needed_experience ? SharedData.PlayerNextLevel.needed_experience - SharedData.PlayerLevel.needed_experience : experience;

        if (experience >= SharedData.PlayerNextLevel.needed_experience - SharedData.PlayerLevel.needed_experience)
        {
            _preLvlExp = experience;
        }

        SetExpTxt(value, SharedData.PlayerNextLevel.needed_experience - SharedData.PlayerLevel.needed_experience);
    }

    /// <summary>
    /// Expects SharedData to already hold the new level. E.g. _preLvlExp 600 with old threshold
    /// 1000 and new 1500 gives 600 - 1500 + 1000 = 100 into the new level. The level's prize is
    /// added to the balance with effects.
    /// </summary>
    public void UpdateLevel()
    {
        var value = Mathf.Abs(SharedData.PlayerPrevLevel == null ? _preLvlExp - SharedData.PlayerLevel.needed_experience : _preLvlExp - SharedData.PlayerLevel.needed_experience + SharedData.PlayerPrevLevel.needed_experience);
        SetBalanceTxtWhithEffects(Balance + SharedData.PlayerLevel.reachPrizeInCoins);
        SetExpTxt(value, SharedData.PlayerNextLevel.needed_experience - SharedData.PlayerLevel.needed_experience);
        SetLevelTxt(SharedData.PlayerLevel.name);
        // Marks the overflow as consumed.
        _preLvlExp = -1;
    }
}

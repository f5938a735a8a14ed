/*
 * Drives the lobby's periodic bonus widget, switching between a countdown state and a collectable
 * state. InitForTimer, or a successful reward response, stores a deadline and starts the Timer
 * coroutine, which rewrites every timer text once a second and, when the deadline passes, hides
 * the texts and calls InitForGetBonus to show the collect button. GetBonus sends the reward
 * request; the response asks for a balance refresh, takes the new entries from the server's
 * sequence and restarts the countdown from the stored period. _currentBonus, _adsMult,
 * _bonusPeriod and _bonusTxtValue are shared state filled by InitBonusText or the response, so the
 * getters and texts rely on one of those having run first.
 */
using System;
using System.Collections;
using Assets.Scripts.Components;
using Assets.Scripts.Network;
using Assets.Scripts.Network.Protocol;
using Assets.Scripts.UI.Popup;
using TMPro;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;
using Image = UnityEngine.UI.Image;

namespace Assets.Scripts.UI
{
    public class HourlyBonusUi : MonoBehaviour
    {
        [SerializeField]
        private Button _getBonusBtn = null;

        [SerializeField]
        private Image _bonusProgress = null;

        [SerializeField]
        private TextMeshProUGUI[] _timerTexts = null;

        [SerializeField]
        private PlayerInfoUi _balanceEndExpUi = null;

        [SerializeField]
        private Animator _winCoins = null;

        [SerializeField]
        private Animator _bottomPanelAnimator = null;

        [SerializeField]
        private Animator _watchAdsBtnAndMult = null;

        [SerializeField]
        private TextMeshProUGUI _watchAdsBtnAndMultText = null;

        [SerializeField]
        private float _waitBeforeIncreaseCoins = 0.8f;

        /// <summary>
        /// Absolute local-clock deadline that Timer counts down to; set by InitForTimer and by the
        /// reward response.
        /// </summary>
        private DateTime _bonusTime;
        /// <summary>
        /// Loop condition of Timer; cleared before each new coroutine start and set once the
        /// deadline is reached.
        /// </summary>
        private bool _breakTimer = false;
        private string _time;

        private string _currentBonusName = null;
        private string _bonusTxtValue = null;
        /// <summary>
        /// Ads multiplier of the relevant sequence entry; zero keeps the ads button from being
        /// shown in InitForGetBonus and makes AdsMultAvaible false.
        /// </summary>
        private int _adsMult = 1;
        private bool _bonusAvaible;
        private int _bonusIndx;
        /// <summary>
        /// Period taken from BonusTiming.period and treated as seconds when the next deadline is
        /// computed after a collect.
        /// </summary>
        private int _bonusPeriod;

        /// <summary>
        /// Current entry of the server's reward sequence; BonusValue and BonusType read it, so it
        /// must be set by InitBonusText or a reward response before they are used.
        /// </summary>
        private BonusRewardDescription _currentBonus;

        /// <summary>
        /// Raised each time the bonus becomes collectable, before any UI change and whichever
        /// screen is showing.
        /// </summary>
        public event Action OnBonusAvaible;

        public float BonusValue
        {
            // Coin bonuses scale with the player's default bet, other types report their plain
            // count; e.g. defBetMult 5 at default bet 200 gives 1000, while a free-spin entry with
            // count 10 gives 10.
            get
            {
                float value = 0f;
                LevelConfig curLevel = SharedData.PlayerLevel;
                var bet = curLevel.bets[curLevel.defaultBetIndex];

                if (_currentBonus.type == SpinResult.MiniGameResultType.coins)
                {
                    value = _currentBonus.defBetMult * bet;
                }
                else
                {
                    value = _currentBonus.count;
                }

                return value;
            }
        }

        public SpinResult.MiniGameResultType BonusType
        {
            get { return _currentBonus.type; }
        }

        public int AdsMult
        {
            get { return _adsMult; }
        }

        public bool BonusAvaible
        {
            get { return _bonusAvaible; }
        }

        /// <summary>
        /// Only checks for a positive multiplier; ads configuration and availability are checked
        /// separately in InitForGetBonus.
        /// </summary>
        public bool AdsMultAvaible
        {
            get { return _adsMult > 0; }
        }

        public void DisableAdsBtn()
        {
            _watchAdsBtnAndMult.SetBool("IsActive", false);
        }

        /// <summary>
        /// Marks the bonus collectable and, only on the lobby screen, shows the collect button with
        /// the multiplier label. A null bonus, as passed by Timer, keeps the multiplier and texts
        /// stored earlier; outside the lobby the ads button is just hidden.
        /// </summary>
        public void InitForGetBonus(BonusTiming bonus)
        {
            _bonusAvaible = true;

            if (OnBonusAvaible != null)
                OnBonusAvaible();

            if (FindObjectOfType<ScreensManager>().CurrentScreen == ScreensManager.Screen.Lobby)
            {
                // Animator states above 3 leave the panel untouched: the bonus is still flagged
                // available, but the button is not set up.
                if (_bottomPanelAnimator.GetInteger("state") > 3) return;

                if (bonus != null)
                {
                    _adsMult = bonus.reward.sequence[bonus.reward.currentIndex].adsMultiplier;
                    InitBonusText(bonus);
                }

                _watchAdsBtnAndMultText.text = "x" + _adsMult;
                // Clearing listeners first keeps repeated calls from stacking several handlers on
                // one click.
                _getBonusBtn.onClick.RemoveAllListeners();
                _getBonusBtn.onClick.AddListener(() => OnGetBonus());
                _getBonusBtn.gameObject.SetActive(true);

                _bottomPanelAnimator.SetInteger("state", 3);

                if (!SharedData.AdsConfiguration.enableBonusAds)
                {
                    _watchAdsBtnAndMult.SetBool("IsActive", false);
                }
                else
                {
                    // The ads button is shown only for a nonzero multiplier when the rewarded
                    // video controller reports multiplier ads available; otherwise its current
                    // state is left as it is.
                    if (_adsMult != 0 && FindObjectOfType<RewardedVideoController>().IsAvaibleForMults &&
                        !string.IsNullOrEmpty(_watchAdsBtnAndMultText.text))
                    {
                        _watchAdsBtnAndMult.SetBool("IsActive", true);
                    }
                }
            }
            else
            {
                _watchAdsBtnAndMult.SetBool("IsActive", false);
            }
        }

        /// <summary>
        /// The collect button's click closes the current popup and opens the coins purchase popup;
        /// the reward request itself goes through GetBonus.
        /// </summary>
        private void OnGetBonus()
        {
            PopupManager.Instance.OnClickForClose();
            PopupManager.Instance.ShowBuyCoinsPopup();
        }

        /// <summary>
        /// In the lobby the panel returns to state 0 and the button hides; availability is cleared
        /// before the request, so BonusAvaible reads false while it is pending.
        /// </summary>
        private void RequestBonus(bool useMult)
        {
            if (FindObjectOfType<ScreensManager>().CurrentScreen == ScreensManager.Screen.Lobby)
            {
                _bottomPanelAnimator.SetInteger("state", 0);
                _getBonusBtn.gameObject.SetActive(false);
            }

            _bonusAvaible = false;

            RequestData(useMult);
        }

        /// <summary>
        /// Public collect entry; useMult is passed on to the request as adsShown, and the press is
        /// logged to both analytics services.
        /// </summary>
        public void GetBonus(bool useMult)
        {
            _watchAdsBtnAndMult.SetBool("IsActive", false);
            RequestBonus(useMult);

            Analytics.CustomEvent("Lobby.CollectNowBtnPressed");
            GoogleAnalyticsV4.instance.LogEvent(new EventHitBuilder().SetEventCategory("Lobby").SetEventAction("CollectNowBtnPressed"));
        }

        private void RequestData(bool useMult)
        {
            var request = new PeriodicBonusRewardRequest();
            request.userName = SharedData.UserName;
            request.bonusName = _currentBonusName;
            request.adsShown = useMult;

            // The server reply is handled by PeriodicBonusRewardRespone.
            WebRequestManager.Instance.Send<PeriodicBonusRewardRequest, PeriodicBonusReward>(Commands.GetPeriodicBonusReward, request, PeriodicBonusRewardRespone);
        }

        /// <summary>
        /// Plays the coin win animation, activating its object first if needed, and animates the
        /// balance text to the returned balance.
        /// </summary>
        private void BalanceResponseCallback(BalanceAndExpResponse balanceRespone)
        {
            if (!_winCoins.gameObject.activeInHierarchy)
                _winCoins.gameObject.SetActive(true);

            _winCoins.SetTrigger("play");
            _balanceEndExpUi.SetBalanceTxtWhithEffects(balanceRespone.balance);
        }

        /// <summary>
        /// A null reward is only logged; nothing is reset, so _bonusAvaible stays false until a
        /// later InitForGetBonus.
        /// </summary>
        private void PeriodicBonusRewardRespone(PeriodicBonusReward respone)
        {
            if (respone.reward != null)
            {
                WebRequestManager.Instance.Send<BaseRequest, BalanceAndExpResponse>(Commands.GetPlayerBalance, new BaseRequest(), BalanceResponseCallback);
                FindObjectOfType<SoundsForUI>().PlaySound(SoundsForUI.SoundType.PeriodicBonusCollected);

                LevelConfig curLevel = SharedData.PlayerLevel;
                var bet = curLevel.bets[curLevel.defaultBetIndex];
                // The countdown text describes the entry at nextIndex, while _currentBonus becomes
                // the entry at currentIndex.
                var nextBonus = respone.reward.sequence[respone.reward.nextIndex];
                _currentBonus = respone.reward.sequence[respone.reward.currentIndex];

                _bonusTxtValue = (nextBonus.type == SpinResult.MiniGameResultType.coins) ?
                    "Get " + LocaleHelper.ToCoins(nextBonus.defBetMult * bet) + " coins" :
                    "Get " + nextBonus.count + " freespins";

                _bonusIndx = respone.reward.currentIndex;
                // The multiplier follows the next entry, so the next collect screen shows that
                // entry's ads multiplier.
                _adsMult = nextBonus.adsMultiplier;

                InitProgress();

                if (FindObjectOfType<ScreensManager>().CurrentScreen == ScreensManager.Screen.Lobby)
                {
                    _bottomPanelAnimator.SetInteger("state", 2);
                }

                // The period is multiplied into milliseconds; e.g. 3600 gives 3,600,000 ms, a
                // deadline one hour from now.
                _bonusTime = DateTime.Now + new TimeSpan(0, 0, 0, 0, _bonusPeriod * 1000);
                _breakTimer = false;

                for (int i = 0; i < _timerTexts.Length; i++)
                {
                    _timerTexts[i].gameObject.SetActive(true);
                }

                StartCoroutine(Timer());
            }
            else
            {
                Debug.LogError("PeriodicBonusRewardRespone success is false!");
            }
        }

        /// <summary>
        /// Starts the countdown for a bonus not yet collectable; timeout counts seconds, e.g. 90
        /// puts the deadline 1 min 30 s ahead.
        /// </summary>
        public void InitForTimer(BonusTiming bonus)
        {
            int period = bonus.timeout * 1000;
            var time = DateTime.Now + new TimeSpan(0, 0, 0, 0, period);
            InitBonusText(bonus);

            _bottomPanelAnimator.SetInteger("state", 2);
            InitProgress();

            _bonusTime = time;
            _adsMult = bonus.reward.sequence[bonus.reward.currentIndex].adsMultiplier;

            for (int i = 0; i < _timerTexts.Length; i++)
            {
                _timerTexts[i].gameObject.SetActive(true);
            }

            _breakTimer = false;
            StartCoroutine(Timer());
        }

        /// <summary>
        /// Copies the current sequence entry, bonus name, multiplier and period into the shared
        /// fields and builds the "Get ... coins" or "Get ... freespins" line from the default bet.
        /// </summary>
        private void InitBonusText(BonusTiming bonus)
        {
            _bonusIndx = bonus.reward.currentIndex;
            _currentBonusName = bonus.bonusName;
            _adsMult = bonus.reward.sequence[bonus.reward.currentIndex].adsMultiplier;
            _bonusPeriod = bonus.period;

            LevelConfig curLevel = SharedData.PlayerLevel;
            var bet = curLevel.bets[curLevel.defaultBetIndex];

            _bonusTxtValue = (bonus.reward.sequence[bonus.reward.currentIndex].type == SpinResult.MiniGameResultType.coins) ?
                "Get " + LocaleHelper.ToCoins(bonus.reward.sequence[bonus.reward.currentIndex].defBetMult * bet) + " coins" :
                "Get " + bonus.reward.sequence[bonus.reward.currentIndex].count + " freespins";

            _currentBonus = bonus.reward.sequence[bonus.reward.currentIndex];
        }

        /// <summary>
        /// Rebuilds the reward line after a level change, since coin rewards scale with the default
        /// bet; e.g. multiplier 5 at bet 300 gives "Get 1,500 coins".
        /// </summary>
        public void UpdateLevel()
        {
            var curLevel = SharedData.PlayerLevel;
            var bet = curLevel.bets[curLevel.defaultBetIndex];

            _bonusTxtValue = (_currentBonus.type == SpinResult.MiniGameResultType.coins)
                ? "Get " + (_currentBonus.defBetMult * bet).ToString("###,###,###") + " coins"
                : "Get " + _currentBonus.count + " freespins";
        }

        /// <summary>
        /// Maps the sequence index to a fixed fill ratio; index 5 fills the bar, while index 0 or
        /// any index outside 1 to 5 leaves it empty.
        /// </summary>
        private void InitProgress()
        {
            _bonusProgress.fillAmount = 0f;
            if (_bonusIndx == 1)
                _bonusProgress.fillAmount = 0.195f;
            if (_bonusIndx == 2)
                _bonusProgress.fillAmount = 0.39f;
            if (_bonusIndx == 3)
                _bonusProgress.fillAmount = 0.603f;
            if (_bonusIndx == 4)
                _bonusProgress.fillAmount = 0.79f;
            if (_bonusIndx == 5)
                _bonusProgress.fillAmount = 1f;
        }

        /// <summary>
        /// Runs once a second until _breakTimer is set; hours show only while the Hours component
        /// is positive, e.g. 1 h 5 min 3 s reads 01:05:03 and 4 min 7 s reads 04:07.
        /// </summary>
        private IEnumerator Timer()
        {
            while (!_breakTimer)
            {
                TimeSpan timeLeft = _bonusTime - DateTime.Now;
                if (timeLeft.Hours > 0)
                    _time = _bonusTxtValue + "\nin " +
                        string.Format("{0:00}:{1:00}:{2:00}",
                            (int)timeLeft.TotalHours, timeLeft.Minutes, timeLeft.Seconds);
                else
                    _time = _bonusTxtValue + "\nin " + string.Format("{1:00}:{2:00}",
                               (int)timeLeft.TotalHours, timeLeft.Minutes, timeLeft.Seconds);

                for (int i = 0; i < _timerTexts.Length; i++)
                {
                    _timerTexts[i].text = _time;
                }

                // Texts were already written on this tick, so the last tick shows a zero or
                // negative time just before they are hidden.
                if (timeLeft <= TimeSpan.Zero)
                {
                    _breakTimer = true;

                    for (int i = 0; i < _timerTexts.Length; i++)
                    {
                        _timerTexts[i].gameObject.SetActive(false);
                    }

                    // Passing null keeps the stored multiplier and text when switching to the
                    // collectable state.
                    InitForGetBonus(null);
                }
                yield return new WaitForSeconds(1f);
            }
        }
    }
}

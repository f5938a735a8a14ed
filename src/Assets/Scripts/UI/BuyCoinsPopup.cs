/*
 * Runs the coin shop popup: while enabled, it fills the product list from the server's cashier
 * offers, drives the hourly-bonus and ad-multiplier buttons, and shows a rewarded-video button.
 * OnEnable starts up to three coroutines. One waits for the ads configuration to set the ad reward
 * text, one sets up the bonus buttons after a one-second delay, and one waits for the in-app
 * purchase system and then requests the cashier offers. CashierResponseCallback turns the reply
 * into slots through OnProductsRecived. Purchases and the multiplied bonus subscribe to controller
 * or ad-network events for a single attempt and remove them when it ends. The shared spinner is
 * shown by Open and Purchase and hidden by WaitIAPs and EndPurchase.
 */
using System;
using UnityEngine;
using TMPro;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Components;
using Assets.Scripts.Components.BarSpinning;
using Assets.Scripts.Components.IAP;
using Assets.Scripts.UI.Popup;
using UnityEngine.UI;
using UnityEngine.Analytics;
using Assets.Scripts.Network;
using Assets.Scripts.Network.Protocol;
using Assets.Scripts.Network.Protocol.IAPs;
using Assets.Scripts.Offers;
using ChartboostSDK;


namespace Assets.Scripts.UI
{
    public class BuyCoinsPopup : AnimationPopup
    {
        /// <summary>
        /// Maps a coin threshold to an icon. CashierResponseCallback takes the last entry whose
        /// MinCoinsValue is at or below a product's coins, so with ascending thresholds the largest
        /// fitting one wins. If no entry fits, FindLast returns a default struct whose Icon is
        /// null.
        /// </summary>
        [Serializable]
        public struct CoinsIconData
        {
            public int MinCoinsValue;
            public Sprite Icon;
        }

        #region Serialize fields

        /// <summary>
        /// The integer btnState is 0 while a bonus is being collected, 1 when none is ready and 2
        /// when one is ready.
        /// </summary>
        [SerializeField]
        private Animator _getBonusBtn;

        [SerializeField]
        private TextMeshProUGUI _bonusValueText;

        [SerializeField]
        private TextMeshProUGUI _bonusTypeText;

        [SerializeField]
        private RectTransform _productsHolder;

        [SerializeField]
        private IapSlot _iapSlot;

        [SerializeField]
        private GameObject _spinnerObject;

        [SerializeField]
        private GameObject _watchAdsBtn;

        [SerializeField]
        private TextMeshProUGUI _coinsForAds;

        /// <summary>
        /// Its IsActive bool is both the badge's visual state and the gate that GetBonusAndMult
        /// checks before showing a video.
        /// </summary>
        [SerializeField]
        private Animator _watchAdsBtnAndMult;

        [SerializeField]
        private TextMeshProUGUI _watchAdsBtnAndMultText;

        [SerializeField]
        private List<CoinsIconData> _coinsIcons;

        #endregion

        private HourlyBonusUi _cachedHourlyBonusUi;

        private UnityIAPs _cachedIAPs;

        private PurchaseController _cachedPurchaseController;

        /// <summary>
        /// Set true at the end of Open and cleared in OnDisable.
        /// </summary>
        public bool Opened = false;

        /// <summary>
        /// Caches the hourly bonus UI, the IAP wrapper and the purchase controller once. OnEnable
        /// dereferences the bonus UI straight away, so it must already be in the scene when this
        /// popup wakes.
        /// </summary>
        private void Awake()
        {
            _cachedHourlyBonusUi = FindObjectOfType<HourlyBonusUi>();
            _cachedIAPs = FindObjectOfType<UnityIAPs>();
            _cachedPurchaseController = FindObjectOfType<PurchaseController>();
        }

        /// <summary>
        /// Logs the screen the shop was opened from to both analytics services. Start runs once per
        /// object, so reopening the same instance logs nothing more.
        /// </summary>
        private void Start()
        {
            if (FindObjectOfType<ScreensManager>().CurrentScreen == ScreensManager.Screen.Lobby)
            {
                Analytics.CustomEvent("Lobby.BuyCoinsBtnPressed");
                GoogleAnalyticsV4.instance.LogEvent(new EventHitBuilder()
                    .SetEventCategory("Lobby")
                    .SetEventAction("BuyCoinsBtnPressed"));

            }
            else
            {
                Analytics.CustomEvent("In-Game.BuyCoinsBtnPressed");
                GoogleAnalyticsV4.instance.LogEvent(new EventHitBuilder()
                    .SetEventCategory("In-Game")
                    .SetEventAction("BuyCoinsBtnPressed"));
            }
        }

        private void OnEnable()
        {
            // Hidden first, so it reappears only when the video controller reports a video, either
            // by event or by the IsAvaible check below.
            _watchAdsBtn.SetActive(false);
            _cachedHourlyBonusUi.OnBonusAvaible += CachedHourlyBonusUiOnBonusAvaible;
            if (SharedData.AdsConfiguration == null)
            {
                StartCoroutine(WaitAdsConfig());
            }
            else
            {
                // The ad reward is the multiplier times the default bet; for example, multiplier 5
                // with a default bet of 100 passes 500 to ToCoins.
                _coinsForAds.text = LocaleHelper.ToCoins(SharedData.AdsConfiguration.shownRewardMultiplier * SharedData.GetDefaultBet());
            }
            StartCoroutine(InitCollectBtn());
            StartCoroutine(WaitIAPs());
            FindObjectOfType<RewardedVideoController>().OnRewardedVideoAvaible += OnRewardedVideoAvaible;
            FindObjectOfType<RewardedVideoController>().OnRewardedVideoUnAvaible += OnRewardedVideoUnAvaible;
            // Covers a video that became available before these subscriptions were made.
            if (FindObjectOfType<RewardedVideoController>().IsAvaible)
            {
                OnRewardedVideoAvaible();
            }
            OnEnabled();
        }

        /// <summary>
        /// Undoes OnEnable's subscriptions; the controller is looked up again and skipped if none
        /// is found.
        /// </summary>
        private void OnDisable()
        {
            Opened = false;
            _cachedHourlyBonusUi.OnBonusAvaible -= CachedHourlyBonusUiOnBonusAvaible;

            if(FindObjectOfType<RewardedVideoController>() != null)
            {
                FindObjectOfType<RewardedVideoController>().OnRewardedVideoAvaible -= OnRewardedVideoAvaible;
                FindObjectOfType<RewardedVideoController>().OnRewardedVideoUnAvaible -= OnRewardedVideoUnAvaible;
            }
        }

        /// <summary>
        /// Polls once per frame until the ads configuration arrives, then writes the same reward
        /// text as OnEnable.
        /// </summary>
        private IEnumerator WaitAdsConfig()
        {
            while (SharedData.AdsConfiguration == null)
            {
                yield return new WaitForEndOfFrame();
            }
            _coinsForAds.text = LocaleHelper.ToCoins(SharedData.AdsConfiguration.shownRewardMultiplier * SharedData.GetDefaultBet());
        }

        private void OnRewardedVideoAvaible()
        {
            // Before the ads configuration arrives the button stays hidden; the controller reports
            // the video again on its next check.
            if(SharedData.AdsConfiguration == null || !SharedData.AdsConfiguration.enableCashierAds)
                return;
            _watchAdsBtn.SetActive(true);
        }

        private void OnRewardedVideoUnAvaible()
        {
            if(_watchAdsBtn == null)
                return;
            _watchAdsBtn.SetActive(false);
        }

        /// <summary>
        /// Builds display data for each sku in server order. Price and currency come from the local
        /// store wrapper, and coins come from the sku's rule applied to the default bet.
        /// </summary>
        private void CashierResponseCallback(GetCashierResponse offersData)
        {
        	// A null reply or one without skus returns here, so the slots already shown are left
        	// in place.
        	if(offersData == null || offersData.skus == null)
        	{
				Debug.LogError("CashierOfferResponeCallback: no offers!");
				return;
        	}

       	    var recivedIAPDatas = new List<UnityIAPs.IAPData>();
       	    int idx = 0;

       		foreach(var i in offersData.skus)
       		{
				var iapData = new UnityIAPs.IAPData(i.id, _cachedIAPs.GetLocalizedPrice(i.id));
				
				// Coins are default bet × (free multiplier + main multiplier). For example,
				// default bet 100 with multipliers 2 and 10 gives 1200 coins, of which 200 are
				// shown as FreeCoins.
				var coins = (SharedData.GetDefaultBet() * i.rule.freeBetMultiplier) +
       				(SharedData.GetDefaultBet() * i.rule.mainBetMultiplier);

				iapData.Coins = LocaleHelper.ToCoins(coins);
				iapData.FreeCoins = LocaleHelper.ToCoins(SharedData.GetDefaultBet() * i.rule.freeBetMultiplier);
				iapData.CurrencyCode = _cachedIAPs.GetISOCurrencyCode(i.id);
				iapData.CoinsIcon = _coinsIcons.FindLast(l=>l.MinCoinsValue <= coins).Icon;
				// Index is the sku's position in the server list, counting from 0.
				iapData.Index = idx;
				idx++;

				recivedIAPDatas.Add(iapData);
       		}
        
			OnProductsRecived(recivedIAPDatas);
        }

        /// <summary>
        /// Shows the spinner until WaitIAPs hides it, refreshes the ad reward text and pauses a bar
        /// spinner if the scene has one.
        /// </summary>
        public override void Open()
        {
            PopupManager.Instance.OnClickForClose();
            base.Open();
            _spinnerObject.gameObject.SetActive(true);
            // Without the ads configuration yet, WaitAdsConfig, started by OnEnable, sets the text.
            if (SharedData.AdsConfiguration != null)
                _coinsForAds.text = LocaleHelper.ToCoins(SharedData.AdsConfiguration.shownRewardMultiplier *
                                                         SharedData.GetDefaultBet());
            if(FindObjectOfType<BaseBarSpinner>() != null)
            {
                FindObjectOfType<BaseBarSpinner>().PauseSpinning();
            }
            Opened = true;
        }

        /// <summary>
        /// Resets the badge and writes the bonus label, for example "Get " plus the formatted value
        /// and " bonus " plus the type and "!". After one second it sets the button to ready (2) or
        /// waiting (1). The badge turns on only if the video controller allows multiplier videos
        /// and the bonus UI allows the multiplier.
        /// </summary>
        private IEnumerator InitCollectBtn()
        {
            _watchAdsBtnAndMult.SetBool("IsActive", false);
            _bonusValueText.text = "Get " + LocaleHelper.ToCoins(_cachedHourlyBonusUi.BonusValue);
            _bonusTypeText.text = " bonus " + _cachedHourlyBonusUi.BonusType + "!";
            yield return new WaitForSeconds(1f);
            if (_cachedHourlyBonusUi.BonusAvaible)
            {
                _getBonusBtn.SetInteger("btnState", 2);
                _watchAdsBtnAndMultText.text = "x" + _cachedHourlyBonusUi.AdsMult;
                if(FindObjectOfType<RewardedVideoController>().IsAvaibleForMults && _cachedHourlyBonusUi.AdsMultAvaible)
                    _watchAdsBtnAndMult.SetBool("IsActive", true);
            }
            else
            {
                _getBonusBtn.SetInteger("btnState", 1);
            }
        }

        /// <summary>
        /// Waits in half-second steps while initialization runs and gives up after six waits (3
        /// seconds). A store still not initialized then takes the error branch.
        /// </summary>
        private IEnumerator WaitIAPs()
        {
            var iapsManager = FindObjectOfType<UnityIAPs>();
		    float waitTimer = 0;
            while(iapsManager.InitializationInProgress)
            {
                yield return new WaitForSeconds(0.5f);
                waitTimer += 0.5f;
                if(waitTimer >= 3f)//wait for iaps initialization
                    break;
            }
            Debug.Log("WaitIAPs IsInitialized? " + iapsManager.IsInitialized);
            // On this branch no cashier request is sent, so the product list is not rebuilt.
            if(!iapsManager.IsInitialized)
            {
                PopupManager.Instance.ShowErrorPopup(SharedData.UITexts["ERR_ReciveIAPs"]);
                if (FindObjectOfType<ScreensManager>().CurrentScreen == ScreensManager.Screen.Lobby)
                {
                	Analytics.CustomEvent("Lobby.IAP_NotInitialized");
                	GoogleAnalyticsV4.instance.LogEvent(new EventHitBuilder()
                    	.SetEventCategory("Lobby")
                   		.SetEventAction("IAP_NotInitialized"));
				}
                else
                {
                	Analytics.CustomEvent("In-Game.IAP_NotInitialized");
                	GoogleAnalyticsV4.instance.LogEvent(new EventHitBuilder()
                    	.SetEventCategory("In-Game")
                    	.SetEventAction("IAP_NotInitialized"));
				}
            }
            else
            {
                // Offers are requested only once the store is initialized, because
                // CashierResponseCallback asks it for each sku's localized price and currency.
                WebRequestManager.Instance.Send<BaseRequest, GetCashierResponse>(
				   Commands.GetCashier,
				   new BaseRequest(),
				   CashierResponseCallback);                
            }

            // The spinner hides half a second after the request is sent, not when the reply
            // arrives.
            yield return new WaitForSeconds(0.5f);
            _spinnerObject.gameObject.SetActive(false);
        }

        /// <summary>
        /// Applies InitCollectBtn's ready state at once when the bonus becomes ready while the
        /// popup is open. Here the badge is also switched off when multipliers aren't allowed.
        /// </summary>
        private void CachedHourlyBonusUiOnBonusAvaible()
        {
                _watchAdsBtnAndMultText.text = "x" + _cachedHourlyBonusUi.AdsMult;
                _watchAdsBtnAndMult.SetBool("IsActive", FindObjectOfType<RewardedVideoController>().IsAvaibleForMults && _cachedHourlyBonusUi.AdsMultAvaible);
                _getBonusBtn.SetInteger("btnState", 2);
        }

        /// <summary>
        /// Collects the bonus without the multiplier and restarts InitCollectBtn to show the next
        /// state. It also asks the offers shower for a cashier offer tied to the periodic bonus.
        /// </summary>
        public void GetBonus()
        {
            _getBonusBtn.SetInteger("btnState", 0);
            _cachedHourlyBonusUi.GetBonus(false);
            _watchAdsBtnAndMult.SetBool("IsActive", false);
            StartCoroutine(InitCollectBtn());
            FindObjectOfType<OffersShower>().ShowOffer(OfferLocation.Cashier, OfferTrigger.AfterPeriodicBonusRecieved);
        }

        public void GetBonusAndMult()
        {
            // With the badge inactive the tap does nothing.
            if(!_watchAdsBtnAndMult.GetBool("IsActive"))
                return;
            Analytics.CustomEvent("Cashier.rewarded.bonus.badge.pressed");
            GoogleAnalyticsV4.instance.LogEvent(new EventHitBuilder()
                .SetEventCategory("Cashier")
                .SetEventAction("rewarded.bonus.badge.pressed"));

            _getBonusBtn.SetInteger("btnState", 0);
            // Each handler is removed before it is added, so a repeated tap, such as one after an
            // unfinished video, leaves one of each; both are removed when either one fires, so
            // each ad attempt grants the bonus exactly once.
            Chartboost.didFailToLoadRewardedVideo -= ChartboostOnDidFailToLoadRewardedVideo;
            Chartboost.didCompleteRewardedVideo -= ChartboostOnDidCompleteRewardedVideo;
            Chartboost.didFailToLoadRewardedVideo += ChartboostOnDidFailToLoadRewardedVideo;
            Chartboost.didCompleteRewardedVideo += ChartboostOnDidCompleteRewardedVideo;
            Chartboost.showRewardedVideo(CBLocation.Default);
        }

        /// <summary>
        /// When no video loads, the bonus is still paid, without the multiplier.
        /// </summary>
        private void ChartboostOnDidFailToLoadRewardedVideo(CBLocation cbLocation, CBImpressionError cbImpressionError)
        {
            Debug.Log("ChartboostOnDidFailToLoadRewardedVideo: periodic bonus");
            Chartboost.didFailToLoadRewardedVideo -= ChartboostOnDidFailToLoadRewardedVideo;
            Chartboost.didCompleteRewardedVideo -= ChartboostOnDidCompleteRewardedVideo;
            _cachedHourlyBonusUi.GetBonus(false);
            StartCoroutine(InitCollectBtn());
        }

        /// <summary>
        /// A finished video pays the bonus with the multiplier (GetBonus(true)); the reward the ad
        /// network passes in is not used.
        /// </summary>
        private void ChartboostOnDidCompleteRewardedVideo(CBLocation cbLocation, int reward)
        {
            Analytics.CustomEvent("Cashier.rewarded.bonus.badge.shown");
            GoogleAnalyticsV4.instance.LogEvent(new EventHitBuilder()
                .SetEventCategory("Cashier")
                .SetEventAction("rewarded.bonus.badge.shown"));
            
            Chartboost.didFailToLoadRewardedVideo -= ChartboostOnDidFailToLoadRewardedVideo;
            Chartboost.didCompleteRewardedVideo -= ChartboostOnDidCompleteRewardedVideo;
            Debug.Log("ChartboostOnDidCompleteRewardedVideo: periodic bonus x2");
            _cachedHourlyBonusUi.GetBonus(true);
            StartCoroutine(InitCollectBtn());
        }

        /// <summary>
        /// Logs only to Unity Analytics, then hands the sku and slot index to the purchase
        /// controller. The spinner stays visible until EndPurchase.
        /// </summary>
        public void Purchase(string sku, int skuIndx)
        {
            if (FindObjectOfType<ScreensManager>().CurrentScreen == ScreensManager.Screen.Lobby)
            {
                Analytics.CustomEvent("Lobby.BuyCoins_PurchaseBtnPressed");
            }
            else
            {
                Analytics.CustomEvent("In-Game.BuyCoins_PurchaseBtnPressed");
            }

            _spinnerObject.gameObject.SetActive(true);
            // The handlers follow this purchase only.
            _cachedPurchaseController.PurchaseSuccessfull += OnSereverPurchaseOk;
            _cachedPurchaseController.PurchaseFail += OnProductPurchaseFail;
            _cachedPurchaseController.Purchase(sku, skuIndx, string.Empty);
        }

        /// <summary>
        /// Rebuilds the list from scratch: every existing slot object is destroyed and one slot is
        /// cloned from the template for each item.
        /// </summary>
        private void OnProductsRecived(List<UnityIAPs.IAPData> iapDatas)
        { 
            var oldSlots = _productsHolder.GetComponentsInChildren<IapSlot>();
            if(oldSlots != null) 
            {
       	        for(int i = 0; i < oldSlots.Length; i++)
                    Destroy(oldSlots[i].gameObject);
            }
        
            foreach (var iapData in iapDatas)
            {
                var newSlot = Instantiate(_iapSlot);
                newSlot.transform.SetParent(_productsHolder, false);
                newSlot.name = iapData.Sku;
                newSlot.Init(iapData, _cachedIAPs.IsInitialized);
                // The clone is activated here, so the template itself can stay inactive.
                newSlot.gameObject.SetActive(true);
            }
        }

        private void OnProductPurchaseFail()
        {
            EndPurchase();
        }

        /// <summary>
        /// Ends the attempt first, then shows the completion popup and has the player panel reload
        /// balance and experience.
        /// </summary>
        private void OnSereverPurchaseOk()
        {
            EndPurchase();
            PopupManager.Instance.ShowPurchaseCompletePopup();
            FindObjectOfType<PlayerInfoUi>().GetBalanceAndExp();
        }

        /// <summary>
        /// Hides the spinner and stops following the purchase.
        /// </summary>
        private void EndPurchase()
        {
            // Both outcomes run this, so each finished attempt removes the pair of handlers that
            // Purchase added.
            _cachedPurchaseController.PurchaseSuccessfull -= OnSereverPurchaseOk;
            _cachedPurchaseController.PurchaseFail -= OnProductPurchaseFail;
            _spinnerObject.gameObject.SetActive(false);
        }
    }
}

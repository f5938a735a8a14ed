using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Assets.Scripts.Network;
using Assets.Scripts.Network.Protocol;
using Assets.Scripts.Network.Protocol.IAPs;
using UnityEngine.Analytics;
using Assets.Scripts.Components.IAP;
using Assets.Scripts.UI.Offers;
using Assets.Scripts.UI.Popup;

namespace Assets.Scripts.Offers
{
    /// <summary>
    /// This control how ofers will be shown
    /// </summary>
    public class OffersShower : MonoBehaviour
    {
        #region Internal class

        /// <summary>
        /// Describe offer available for showing
        /// </summary>
        private class OfferForShow
        {
            /// <summary>
            /// Offer name
            /// </summary>
            public string OfferName;

            /// <summary>
            /// Trigger event for Offer to be shown
            /// </summary>
            public List<OfferTriggerInfo> Triggers;

            /// <summary>
            /// Location where offer will be shown
            /// </summary>
            public List<OfferLocation> locations;

            /// <summary>
            /// Theme Id where offer will be shown
            /// </summary>
            public string themeId;
        }

        /// <summary>
        /// Contain current trigger info and number of request event occured
        /// </summary>
        private class OfferTriggerInfo
        {
            /// <summary>
            /// Trigger event for Offer to be shown
            /// </summary>
            public OfferTrigger Event;

            /// <summary>
            /// Count event occured
            /// </summary>
            public int EventsCount;

            /// <summary>
            /// Create Instance of OfferTriggerInfo;
            /// </summary>
            /// <param name="event">Trigger</param>
            /// <param name="count">Count events need</param>
            public OfferTriggerInfo(OfferTrigger @event, int count)
            {
                Event = @event;
                EventsCount = count;
            }
        }

        /// <summary>
        /// Save number of event by each trigger for each offer
        /// </summary>
        private class OfferSavedInfo
        {
            /// <summary>
            /// Number of event, which was occured
            /// </summary>
            public int Count;

            /// <summary>
            /// Trigger event witch was occured
            /// </summary>
            public OfferTrigger Event;

            /// <summary>
            /// Offer name
            /// </summary>
            public string OfferName;

            /// <summary>
            /// Create instance of OfferSavedInfo
            /// </summary>
            /// <param name="offerName">Name of Offer</param>
            /// <param name="event">Event type</param>
            /// <param name="count">Number of event</param>
            public OfferSavedInfo(string offerName, OfferTrigger @event, int count)
            {
                OfferName = offerName;
                Event = @event;
                Count = count;
            }
        }

        #endregion

        #region Events

        public event Action<float> OnOffersDownloads;

        #endregion

        #region Fields

        private AssetBundleDownloader _assetBundleDownloader;

        [SerializeField]
        private RectTransform _popupsHolder;

        private int _offersPopupsForDownload;

        private List<OfferData> _offsers;

        private List<OfferForShow> _avaibleOffers;

        private List<OfferSavedInfo> _eventsCounter;

        private bool _needContinueLoading = true;

        private int _offersForDownloads = -1;
        #endregion

        #region Methods

        /// <summary>
        /// Init Offers
        /// </summary>
        public void InitOffers(OfferData[] offsers)
        {
            _assetBundleDownloader = FindObjectOfType<AssetBundleDownloader>();
            LoadEventsCounter();
            if (offsers == null)
            {
                Debug.Log("No offers");
                if (OnOffersDownloads != null)
                {
                    OnOffersDownloads.Invoke(1);
                }
                ContinuGameLoading();
                return;
            }
            _assetBundleDownloader.OnDownloaded += OnPopupDownloaded;
            _assetBundleDownloader.Error += OnError;
            _avaibleOffers = new List<OfferForShow>();

            _offsers = offsers.ToList();

            for (int i = 0; i < offsers.Length; i++)
            {
                if (offsers[i] == null)
                {
                    continue;
                }
                if (offsers[i].origin.ui == null)
                {
#if !PRODUCTION
                    Debug.LogError(offsers[i].offerName + " Offer not have UI");
#endif
                    continue;
                }
                if (string.IsNullOrEmpty(offsers[i].origin.ui.packUrl))
                {
#if !PRODUCTION
                    Debug.LogError(offsers[i].offerName + " Offer not have pack url!");
#endif
                    continue;
                }
                var offersInfo = new OfferForShow();
                offersInfo.OfferName = offsers[i].offerName;
                offersInfo.Triggers = new List<OfferTriggerInfo>();
                var locationOffer = true;
                foreach (var data in offsers[i].origin.triggers)
                {
                    var trigger = new OfferTriggerInfo((OfferTrigger)Enum.Parse(typeof(OfferTrigger), data.@event), data.every);
                    offersInfo.Triggers.Add(trigger);
                    if (trigger.Event == OfferTrigger.OnThemeOpen)
                    {
                        locationOffer = false;
                    }
                }
                if (locationOffer)
                {
                    offersInfo.locations = new List<OfferLocation>();
                    foreach (var loc in offsers[i].origin.locations)
                    {
                        offersInfo.locations.Add((OfferLocation)Enum.Parse(typeof(OfferLocation), loc));
                    }
                }
                else
                {
                    offersInfo.themeId = offsers[i].origin.locations[0];
                }
                _avaibleOffers.Add(offersInfo);

                if (PlayerPrefs.GetInt(offsers[i].offerName + "_downloaded", 0) != 1)
                {
                    var url = SharedData.GetPackUrl(offsers[i].origin.ui.packUrl, SharedData.ResourceFor.popups,
                                                    SharedData.ResourceType.AssetBundles);
                    _offersPopupsForDownload++;
                    _assetBundleDownloader.QueueBundleDownload<OfferPopupData>(url, true, offsers[i].offerName);
                }
            }

            if (_offersPopupsForDownload == 0)
            {
                _assetBundleDownloader.OnDownloaded -= OnPopupDownloaded;
                _assetBundleDownloader.Error -= OnError;
                if (OnOffersDownloads != null)
                {
                    OnOffersDownloads.Invoke(1);
                }
                ContinuGameLoading();
            }
        }

        private void OnError(string error)
        {
            Debug.LogException(new Exception("Can't download offfer:\n" + error));
        }

        private void OnPopupDownloaded(object dTag)
        {
            if (_offersForDownloads == -1)
            {
                _offersForDownloads = _offersPopupsForDownload;
            }
            _offersPopupsForDownload--;
            PlayerPrefs.SetInt((dTag as string) + "_downloaded", 1);
            if (OnOffersDownloads != null)
            {
                OnOffersDownloads.Invoke(1 - ((float)_offersPopupsForDownload / _offersForDownloads));
            }
            if (_offersPopupsForDownload == 0)
            {
                _assetBundleDownloader.OnDownloaded -= OnPopupDownloaded;
                _assetBundleDownloader.Error -= OnError;
                Debug.Log("All offer popups downloaded");
                if (OnOffersDownloads != null)
                {
                    OnOffersDownloads.Invoke(1);
                }
                ContinuGameLoading();
            }
        }

        private void LoadEventsCounter()
        {
            _eventsCounter = new List<OfferSavedInfo>();
            var length = PlayerPrefs.GetInt("eventsCounterLength", 0);
            for (var i = 0; i < length; i++)
            {
                var offerName = PlayerPrefs.GetString("eventsOfferName_" + i, string.Empty);
                var eventType = PlayerPrefs.GetString("eventsCounterEvent_" + i, string.Empty);
                var count = PlayerPrefs.GetInt("eventsCounterCount_" + i, 0);
                if (string.IsNullOrEmpty(eventType))
                {
                    continue;
                }
                _eventsCounter.Add(new OfferSavedInfo(offerName, (OfferTrigger)Enum.Parse(typeof(OfferTrigger), eventType), count));
            }
        }

        private void SaveEventsCounter()
        {
            PlayerPrefs.SetInt("eventsCounterLength", _eventsCounter.Count);
            var index = 0;
            foreach (var data in _eventsCounter)
            {
                PlayerPrefs.SetString("eventsOfferName_" + index, data.OfferName);
                PlayerPrefs.SetString("eventsCounterEvent_" + index, data.Event.ToString());
                PlayerPrefs.SetInt("eventsCounterCount_" + index, data.Count);
                index++;
            }
            PlayerPrefs.Save();
        }

        private void ContinuGameLoading()
        {
            if (!_needContinueLoading)
            {
                return;
            }
            _needContinueLoading = false;
            FindObjectOfType<ScreensManager>().OnRequestComplete();
            _assetBundleDownloader.OnAssetsDownloaded += OnOfferPopupDownloaded;
        }

        public bool HasOffer(OfferLocation location, OfferTrigger trigger)
        {
            if (_avaibleOffers == null)
            {
                return false;
            }

            foreach (var avaibleOffer in _avaibleOffers)
            {
                var triger = avaibleOffer.Triggers.Find(t => t.Event == trigger);
                if (triger == null)
                {
                    continue;
                }
                if (avaibleOffer.locations == null || !avaibleOffer.locations.Contains(location))
                {
                    continue;
                }
                if (triger.EventsCount != 0)
                {
                    var eCount = _eventsCounter.Find(ec => ec.OfferName.Equals(avaibleOffer.OfferName) && ec.Event == trigger);
                    if (eCount == null)
                    {
                        eCount = new OfferSavedInfo(avaibleOffer.OfferName, trigger, 0);
                        _eventsCounter.Add(eCount);
                    }
                    if (eCount.Count < triger.EventsCount)
                    {
                        continue;
                    }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Show offer in location
        /// </summary>
        /// <param name="location">Location where offer is requested</param>
        /// <param name="trigger">Trigger which trigered Offer to Show</param>
        /// <returns>true when an offer was requested from the server</returns>
        public bool ShowOffer(OfferLocation location, OfferTrigger trigger)
        {
            if (_avaibleOffers == null)
            {
                return false;
            }
            var requested = false;
            foreach (var avaibleOffer in _avaibleOffers)
            {
                if (avaibleOffer.locations == null || !avaibleOffer.locations.Contains(location))
                {
                    continue;
                }
                var triger = avaibleOffer.Triggers.Find(t => t.Event == trigger);
                if (triger == null)
                {
                    continue;
                }

                if (triger.EventsCount == -1)
                {
                    Debug.LogError("EventsCount is -1 " + avaibleOffer.OfferName);
                    var enabled = PlayerPrefs.GetInt(avaibleOffer.OfferName + "_isEnabled", 1);
                    if (enabled == 0)
                    {
                        Debug.LogError("User not want show offer " + avaibleOffer.OfferName);
                        continue;
                    }
                }

                if (triger.EventsCount != 0)
                {
                    var eCount = _eventsCounter.Find(ec => ec.OfferName.Equals(avaibleOffer.OfferName) && ec.Event == trigger);
                    if (eCount == null)
                    {
                        eCount = new OfferSavedInfo(avaibleOffer.OfferName, trigger, 0);
                        _eventsCounter.Add(eCount);
                    }
                    eCount.Count++;
                    if (eCount.Count < triger.EventsCount)
                    {
                        continue;
                    }
                    if (eCount.Count >= triger.EventsCount)
                    {
                        eCount.Count = 0;
                    }
                }
                var request = new ShowOfferRequest();
                request.userName = SharedData.UserName;
                request.offerName = avaibleOffer.OfferName;
                request.sessionId = SharedData.SessionId;
                if (!string.IsNullOrEmpty(SharedData.FBUserId))
                {
                    request.userId = SharedData.FBUserId;
                }
                WebRequestManager.Instance.Send<ShowOfferRequest, ShowOfferResponse>(Commands.ShowOffer, request, OfferResponseCallback);
                requested = true;
            }
            SaveEventsCounter();
            return requested;
        }

        /// <summary>
        /// Play Offer for theme
        /// </summary>
        /// <param name="trigger">Trigger which trigered Offer to Show</param>
        public void ShowOffer(OfferTrigger trigger)
        {
            if (_avaibleOffers == null)
            {
                return;
            }
            foreach (var avaibleOffer in _avaibleOffers)
            {
                if (!SharedData.ThemeId.Equals(avaibleOffer.themeId))
                {
                    continue;
                }
                var triger = avaibleOffer.Triggers.Find(t => t.Event == trigger);
                if (triger == null)
                {
                    continue;
                }
                if (triger.EventsCount == -1)
                {
                    var enabled = PlayerPrefs.GetInt(avaibleOffer.OfferName + "_isEnabled", 1);
                    if (enabled == 0)
                    {
                        continue;
                    }
                }
                if (triger.EventsCount != 0)
                {
                    var eCount = _eventsCounter.Find(ec => ec.OfferName.Equals(avaibleOffer.OfferName) && ec.Event == trigger);
                    if (eCount == null)
                    {
                        eCount = new OfferSavedInfo(avaibleOffer.OfferName, trigger, 0);
                        _eventsCounter.Add(eCount);
                    }
                    eCount.Count++;
                    if (eCount.Count < triger.EventsCount)
                    {
                        continue;
                    }
                    if (eCount.Count >= triger.EventsCount)
                    {
                        eCount.Count = 0;
                    }
                }
                var request = new ShowOfferRequest();
                request.userName = SharedData.UserName;
                request.offerName = avaibleOffer.OfferName;
                request.sessionId = SharedData.SessionId;
                WebRequestManager.Instance.Send<ShowOfferRequest, ShowOfferResponse>(Commands.ShowOffer, request, OfferResponseCallback);
            }
            SaveEventsCounter();
        }

        public void Close(string offer, string sku)
        {
            Analytics.CustomEvent("Offer." + offer + "." + sku + ".actionBtnPressed");
            GoogleAnalyticsV4.instance.LogEvent(new EventHitBuilder().SetEventCategory("Offer" + offer).SetEventAction(sku + " actionBtnPressed"));
        }

        /// <summary>
        /// Parse response from server about details of offer and start coroutine for waiting IAP initialization
        /// </summary>
        /// <param name="data">Offer response</param>
        private void OfferResponseCallback(ShowOfferResponse data)
        {
            if (data == null)
            {
                return;
            }
            if (!data.valid)
            {
                return;
            }
            var currentOffer = _offsers.Find(o => o != null && o.offerName.Equals(data.offerName));
            if (currentOffer == null)
            {
                return;
            }
            currentOffer.timeToLive = data.timeToLive;
            StartCoroutine(WaitIAPPrice(currentOffer));
        }

        private IEnumerator WaitIAPPrice(OfferData data)
        {
            var iaps = FindObjectOfType<UnityIAPs>();
            var t = 0f;
            while (!iaps.IsInitialized)
            {
                yield return new WaitForSeconds(0.25f);
                t += 0.25f;
                if (t >= 3f)
                {
                    break;
                }
            }
            t = 0f;
            if (data.origin.skus != null && data.origin.skus.Length > 0)
            {
#if UNITY_EDITOR || !UNITY_IOS
                while (iaps.GetLocalizedPrice(data.origin.skus[0].id) == "NoIAP")
                {
                    yield return new WaitForSeconds(0.25f);
                    t += 0.25f;
                    if (t >= 3f)
                    {
                        break;
                    }
                }
#endif
            }
            var url = SharedData.GetPackUrl(data.origin.ui.packUrl, SharedData.ResourceFor.popups, SharedData.ResourceType.AssetBundles);
            _assetBundleDownloader.QueueBundleDownload<OfferPopupData>(url, false, data);
        }

        private void OnOfferPopupDownloaded(UnityEngine.Object[] assets, object dTag)
        {
            if (!(dTag is OfferData))
            {
                return;
            }
            var popupData = assets[0] as OfferPopupData;
            if (popupData == null)
            {
#if !PRODUCTION
                Debug.LogError("OfferPopupData not loaded!");
#endif
                return;
            }

            var popup = Instantiate(popupData.Prefab);
            popup.transform.SetParent(_popupsHolder, false);
            var offerData = (OfferData)dTag;
            if (string.IsNullOrEmpty(offerData.origin.periodicBonusName))
            {
                popup.GetComponent<OfferPopup>().Init(offerData);
                popup.gameObject.SetActive(false);
            }
            else
            {
                popup.GetComponent<DailyBonusOffer>().Init(offerData);
            }
            PopupManager.Instance.AddOfferToQueu(popup.GetComponent<AnimationPopup>());
        }

        #endregion
    }
}

/*
 * Base popup for server-defined offers. Init matches each configured text to a child text element
 * by object name, fills placeholders for remaining uses and start balance, and prepares a
 * countdown for a text with the time placeholder. It also fills child offer slots in product order
 * with localized prices and coin values scaled by the default bet. The countdown coroutine is
 * built in Init but started only in Open and closes the popup when it expires. Showing and closing
 * are reported to both analytics services, and closing destroys the object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Components.IAP;
using Assets.Scripts.Network.Protocol.IAPs;
using Assets.Scripts.UI.Popup;
using TMPro;
using UnityEngine;
using UnityEngine.Analytics;

namespace Assets.Scripts.UI.Offers
{
    public class OfferPopup : AnimationPopup
    {
        /// <summary>
        /// Child text elements, matched by object name against each configured elementId.
        /// </summary>
        private List<TextMeshProUGUI> _texts;

        /// <summary>
        /// Child slots in hierarchy order; slot i receives product i.
        /// </summary>
        private List<OfferUISlots> _slots;


        /// <summary>
        /// Remaining offer lifetime, built from timeToLive in milliseconds.
        /// </summary>
        private TimeSpan _expireTime;
        private string _offerName;

        private bool _timerActived;
        private string _expiresTimeText;
        private IEnumerator _timer;

        public virtual void Init(OfferData data)
        {
            _offerName = data.offerName;

            _texts = gameObject.GetComponentsInChildren<TextMeshProUGUI>().ToList();
            _slots = gameObject.GetComponentsInChildren<OfferUISlots>().ToList();

            // Each text gets only the first placeholder found in the order %TIME%, %RUC%,
            // %START_BALANCE%; a second placeholder in the same text stays unreplaced.
            foreach (var offerTextData in data.origin.ui.texts)
            {
                var textField = _texts.Find(t => t.name.Equals(offerTextData.elementId));

                if (textField == null)
                {
                    Debug.LogError("OfferPopup not found text by elementId " + offerTextData.elementId);
                    continue;
                }

                if (offerTextData.text.Contains("%TIME%"))
                {
                    _timerActived = true;
                    _expireTime = TimeSpan.FromMilliseconds(data.timeToLive);
                    // If several texts contain %TIME%, only the last keeps a countdown, because
                    // _timer is overwritten.
                    _timer = StartTimer(textField, offerTextData.text);
                }
                else if (offerTextData.text.Contains("%RUC%"))
                {
                    textField.text = offerTextData.text.Replace("%RUC%", data.remainUsageCount.ToString());
                }
                else if (offerTextData.text.Contains("%START_BALANCE%"))
                {
                    textField.text = offerTextData.text.Replace("%START_BALANCE%", LocaleHelper.ToCoins(SharedData.StartBalance));
                }
                else
                {
                    textField.text = offerTextData.text;
                }
            }

            if (data.origin.skus != null)
            {
                // A count mismatch is only logged; slots are still filled when there are at least
                // as many slots as products, and surplus slots stay uninitialised.
                if (_slots == null || _slots.Count != data.origin.skus.Length)
                {
                    Debug.LogError("OfferPopup slots for IAPs not equals skus!");
                }

                if (_slots != null && _slots.Count >= data.origin.skus.Length)
                {
                    int i = 0;
                    foreach (var sku in data.origin.skus)
                    {
                        if (_slots[i] == null)
                        {
                            Debug.LogError("Slots in NULL");
                            i++;
                            continue; 
                        }

                        string price = FindObjectOfType<UnityIAPs>().GetLocalizedPrice(sku.id);
                        // E.g. default bet 100 with free multiplier 50 and main multiplier 20
                        // gives a new value of 5000 and an old value of 2000.
                        float newValue = SharedData.GetDefaultBet() * sku.rule.freeBetMultiplier;
                        float oldValue = SharedData.GetDefaultBet() * sku.rule.mainBetMultiplier;
                        _slots[i].Init(sku.id, data.offerName, i, sku.ui, price, newValue, oldValue);
                        i++;
                    }
                }
            }
            
            Analytics.CustomEvent("Offer." + _offerName + ".shown");
            GoogleAnalyticsV4.instance.LogEvent(new EventHitBuilder().SetEventCategory("Offer."+_offerName).SetEventAction("shown"));
        }

        /// <summary>
        /// The countdown starts here, because the popup waits inactive in the queue after Init.
        /// </summary>
        public override void Open()
        {
            base.Open();
            if (_timer != null)
                StartCoroutine(_timer);
        }

        /// <summary>
        /// A zero or negative lifetime clears the text at once. Otherwise the deadline is fixed
        /// only after a first one-second wait, so the count starts from the full lifetime at that
        /// moment.
        /// </summary>
        private IEnumerator StartTimer(TextMeshProUGUI text, string txt)
        {
            if (_expireTime.Ticks <= 0)
            {
                text.text = string.Empty;
                yield break;
            }

            yield return new WaitForSeconds(1);
            var time = DateTime.Now + _expireTime;
            while (_timerActived)
            {
                TimeSpan raz = time - DateTime.Now;
                // Days are folded back into hours so longer lifetimes read correctly, e.g. 1 day 2
                // h 5 min 9 s shows 26:05:09; under an hour only minutes and seconds show.
                int hOffset = raz.Days * 24;

                if ((int) raz.TotalHours > 0)
                    _expiresTimeText = string.Format("{0:00}:{1:00}:{2:00}", (hOffset + raz.Hours), raz.Minutes, raz.Seconds);
                else
                    _expiresTimeText = string.Format("{1:00}:{2:00}", (int) raz.TotalHours, raz.Minutes, raz.Seconds);

                text.text = txt.Replace("%TIME%", _expiresTimeText);

                // The final text for this tick is already written; the popup then closes itself
                // and the loop ends.
                if (raz <= TimeSpan.Zero)
                {
                    Close(false);
                    _timerActived = false;
                    yield break;
                }

                yield return new WaitForSeconds(1);
            }
        }

        protected override void OnClosed()
        {
            Analytics.CustomEvent("Offer." + _offerName + ".closed");
            GoogleAnalyticsV4.instance.LogEvent(new EventHitBuilder().SetEventCategory("Offer." + _offerName).SetEventAction("closed"));
            Destroy(gameObject);
        }

        /// <summary>
        /// Expects "object.component.method", e.g. "Shop.ShopUi.Open" finds the object named Shop,
        /// gets its ShopUi component and sends it the message Open. Fewer than three parts throw an
        /// index exception, and a missing object or component throws a null reference.
        /// </summary>
        public void CallFunction(string objCompMethod)
        {
            string objectName = objCompMethod.Split('.')[0];
            string componentName = objCompMethod.Split('.')[1];
            string methodName = objCompMethod.Split('.')[2];
            GameObject.Find(objectName).GetComponent(componentName).SendMessage(methodName);
        }

        /// <summary>
        /// Stores 1 or 0 in PlayerPrefs under the offer name followed by "_isEnabled".
        /// </summary>
        public void ShowOfferAgain(bool val)
        {
            PlayerPrefs.SetInt(_offerName + "_isEnabled", val ? 1 : 0);
        }

    }
}

/*
 * Takes one in-app purchase through the server and the store in turn. StartPurchase asks the
 * server for a purchase id, and its response starts the store purchase. When the store reports
 * success, the receipt is sent to the server, and the verification result raises
 * PurchaseSuccessfull or PurchaseFail. Store failures are reported to the server as a cancel or an
 * abort. Only one purchase is tracked at a time: the _last fields are overwritten by each new
 * Purchase, and receipt data stays in PlayerPrefs until verification answers.
 */
namespace Assets.Scripts.Components.IAP
{
    using Network;
    using Network.Protocol;
    using Network.Protocol.IAPs;
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.Purchasing;

    public class PurchaseController : MonoBehaviour
    {
        public event Action PurchaseSuccessfull;
        public event Action PurchaseFail;

        /// <summary>
        /// Kept between the server request and the store purchase it triggers.
        /// </summary>
        private string _lastPurchaseSku;
        /// <summary>
        /// The server's id for the purchase. It keys the stored receipt and is sent with verify,
        /// cancel and abort requests.
        /// </summary>
        private string _lastPurchaseServerId;
        /// <summary>
        /// Used as the analytics affiliation: the offer name, or "Cachier" when no offer is given.
        /// </summary>
        private string _lastPurchase;

        private UnityIAPs _cachedIAPs;

        private void Awake()
        {
            // Success and failure handlers are subscribed once here for the component's lifetime.
            // ProductPurchased is subscribed separately for each purchase.
            _cachedIAPs = FindObjectOfType<UnityIAPs>();
            _cachedIAPs.ProductPurchaseFail += OnProductPurchaseFail;
            _cachedIAPs.ProductPurchaseSuccessful += OnProductPurchaseSuccessful;
        }

        public void Purchase(string sku, int skuIndx, string offerName)
        {
            StartPurchase(sku, skuIndx, offerName);
        }

        private void StartPurchase(string sku, int skuIndx, string offerName)
        {
            _lastPurchaseSku = sku;

            StartPurchaseRequest startPurchaseRequest = new StartPurchaseRequest();

            // The offer name is sent to the server only when one is given.
            if (!string.IsNullOrEmpty(offerName))
            {
                _lastPurchase = offerName;
                startPurchaseRequest.offerName = offerName;
            }
            else
            {
                _lastPurchase = "Cachier";
            }

            startPurchaseRequest.skuId = sku;
            startPurchaseRequest.skuIndex = skuIndx;

            WebRequestManager.Instance.Send<StartPurchaseRequest, StartPurchaseRespone>(Commands.IAPStartPurchase,
                startPurchaseRequest,
                StartPurchaseResponeCallback);
        }

        private void StartPurchaseResponeCallback(StartPurchaseRespone startPurchaseRespone)
        {
            _lastPurchaseServerId = startPurchaseRespone.purchaseId;
            // The id is also saved under "PurchaseServerId" in PlayerPrefs.
            PlayerPrefs.SetString("PurchaseServerId", _lastPurchaseServerId);

            // Subscribes before starting the store purchase, so the event for this purchase is not
            // missed.
            _cachedIAPs.ProductPurchased += OnProductPurchased;
            _cachedIAPs.Purchase(_lastPurchaseSku);
        }

        private void OnProductPurchased(string orderId, double localizedPrice, string isoCurrencyCode)
        {
            Debug.Log("OnProductPurchased by " + localizedPrice + ", SetCurrencyCode " + isoCurrencyCode + " and from " + _lastPurchase);

            // Removes itself after the first call, so each purchase is logged once.
            _cachedIAPs.ProductPurchased -= OnProductPurchased;

            GoogleAnalyticsV4.instance.LogTransaction(new TransactionHitBuilder().SetTransactionID(orderId).SetAffiliation(_lastPurchase).SetRevenue(localizedPrice).SetTax(0.0).SetShipping(0.0).SetCurrencyCode(isoCurrencyCode));

            Dictionary<string, string> purchaseEvent = new Dictionary<string, string>();
            purchaseEvent.Add("af_currency", isoCurrencyCode);
            // The "C" format uses the current culture's currency format, not isoCurrencyCode. For
            // example, 4.99 under en-US gives "$4.99".
            purchaseEvent.Add("af_revenue", localizedPrice.ToString("C"));
            purchaseEvent.Add("af_quantity", "1");
            AppsFlyer.trackRichEvent("af_purchase", purchaseEvent);
        }

        private void OnProductPurchaseSuccessful(string sku, string receipt, string userId, string store)
        {
            // Without a server id nothing can be verified, so the store success is only logged.
            if(string.IsNullOrEmpty(_lastPurchaseServerId))
            {
                Debug.LogError("OnProductPurchaseSuccessful _lastPurchaseServerId is null!");
                return;
            }

            PlayerPrefs.SetString("StoreName", store);
            // The receipt is kept under a key made from the server id until
            // VerifyPurchaseResponeCallback deletes it.
            PlayerPrefs.SetString("ReceptId_" + _lastPurchaseServerId, receipt);
            PlayerPrefs.SetString("StoreUserId", userId);
            // Ads are turned off as soon as the store reports success, before server verification.
            SharedData.SetShowAds(false);

            VerifyPurchaseRequest.VerifyPurchase verifyPurchase = new VerifyPurchaseRequest.VerifyPurchase();
            verifyPurchase.userName = SharedData.UserName;
            verifyPurchase.purchaseId = _lastPurchaseServerId;

            // Only the "google" store gets a payload. Any other store name sends the request
            // without a payload set.
            if (store.Equals("google"))
            {
                verifyPurchase.payload = new VerifyPurchaseRequest.PayloadGoogle();
                verifyPurchase.payload.type = "google";
                verifyPurchase.payload.token = receipt;
                verifyPurchase.payload.packageName = "com.example.slotsgame";
			}

            WebRequestManager.Instance.Send<VerifyPurchaseRequest.VerifyPurchase, VerifyPurchaseRespone>(Commands.IAPVerifyPurchase,
                verifyPurchase,
                VerifyPurchaseResponeCallback);
        }

        private void VerifyPurchaseResponeCallback(VerifyPurchaseRespone verifyPurchaseRespone)
        {
            // Both keys are removed whatever the verification result.
            PlayerPrefs.DeleteKey("ReceptId_" + _lastPurchaseServerId);
            PlayerPrefs.DeleteKey("StoreUserId");

            // Only the exact string "OK" counts as success, and any other value raises
            // PurchaseFail.
            if (verifyPurchaseRespone.purchase.purchaseVerification.Equals("OK"))
            {
                OnSereverPurchaseOk();

                if (PurchaseSuccessfull != null)
                {
                    PurchaseSuccessfull();
                }
            }
            else
            {
                if (PurchaseFail != null)
                {
                    PurchaseFail();
                }

                Debug.LogException(new Exception("Purchase failed: " + verifyPurchaseRespone.purchase.purchaseVerification));
            }
        }

        private void OnProductPurchaseFail(PurchaseFailureReason reason)
        {
            // A user cancel or an unknown reason sends a cancel. Every other reason sends an abort
            // with the reason's name and is logged as an exception. Both paths end in
            // PurchaseFail.
            if (reason == PurchaseFailureReason.UserCancelled || reason == PurchaseFailureReason.Unknown)
            {
                CancelPurchaseRequest cancelPurchase = new CancelPurchaseRequest();
                cancelPurchase.purchaseId = _lastPurchaseServerId;

                WebRequestManager.Instance.Send<CancelPurchaseRequest>(Commands.IAPCancelPurchase, cancelPurchase);
            }
            else
            {
                AbortPurchaseRequest abortPurchase = new AbortPurchaseRequest();
                abortPurchase.purchaseId = _lastPurchaseServerId;
                abortPurchase.abortReason = reason.ToString();

                WebRequestManager.Instance.Send<AbortPurchaseRequest>(Commands.IAPAbortPurchase, abortPurchase);

                Debug.LogException(new Exception("Purchase failed: " + reason));
            }

            if (PurchaseFail != null)
            {
                PurchaseFail();
            }
        }

        private void OnSereverPurchaseOk()
        {

        }
    }
}

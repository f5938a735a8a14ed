namespace Assets.Scripts.Components.IAP
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.Purchasing;

#if UNITY_PURCHASING

    public class UnityIAPs : MonoBehaviour, IStoreListener
    {
        public event Action<string, string, string, string> ProductPurchaseSuccessful;
        public event Action<PurchaseFailureReason> ProductPurchaseFail;
        public event Action<string, double, string> ProductPurchased;

        public class IAPData
        {
            public string Sku;
            public string Coins;
            public string Price;
            public string FreeCoins;
            public string CurrencyCode;

            public Sprite CoinsIcon;
            public List<string> Stickers;
            public bool IsSale;
            public string SalePercent;
            public int Index;

            public IAPData(string sku, string price)
            {
                Sku = sku;
                Price = price;
            }
        }

        private IStoreController controller;
        private IExtensionProvider extensions;

        public bool IsInitialized { get; private set; }

        private bool _initializationInProgress;
        public bool InitializationInProgress { get { return _initializationInProgress; } }

        private void Awake()
        {
            IsInitialized = false;
        }

        public void Init(List<string> skus)
        {
            _initializationInProgress = true;

            // Create a builder, first passing in a suite of Unity provided stores.
            var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

            foreach (var sku in skus)
            {
                builder.AddProduct(sku, ProductType.Consumable);
            }

            UnityPurchasing.Initialize(this, builder);
        }

        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            this.controller = controller;
            this.extensions = extensions;

            IsInitialized = true;
            _initializationInProgress = false;
        }

        public string GetLocalizedPrice(string sku)
        {
            if (controller == null || controller.products == null)
            {
                IsInitialized = false;
                return "NotInit";
            }

            if (controller.products.WithID(sku) == null)
            {
                return "NoIAP";
            }

            var productData = controller.products.WithID(sku).metadata;
            return productData.localizedPriceString;
        }

        public string GetISOCurrencyCode(string sku)
        {
            if (controller == null || controller.products == null)
            {
                IsInitialized = false;
                return "NotInit";
            }

            if (controller.products.WithID(sku) == null)
            {
                return "NoIAP";
            }

            var productData = controller.products.WithID(sku).metadata;
            return productData.isoCurrencyCode;
        }

        public void OnInitializeFailed(InitializationFailureReason error)
        {
            Debug.Log("[UnityIAPs] OnInitializeFailed: " + error);

            IsInitialized = false;
            _initializationInProgress = false;
        }

        [Serializable]
        public class PurchaseData
        {
            public string Store;
            public string TransactionID;
            public string Payload;
        }

        [Serializable]
        public class AmazonPayloadData
        {
            public bool isSandbox;
            public string userId;
            public string receiptId;
        }

        [Serializable]
        public class GoogleMainPayloadData
        {
            public string json;
        }

        [Serializable]
        public class GooglePayloadData
        {
            public string orderId;
            public string productId;
            public int purchaseState;
            public string purchaseToken;
        }

        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
        {
            var purchastInfo = JsonUtility.FromJson<PurchaseData>(e.purchasedProduct.receipt);
            if (purchastInfo != null)
            {
                Debug.Log("[UnityIAPs] ProcessPurchase: " + purchastInfo.Store + ", TransactionID: " + purchastInfo.TransactionID + ", Payload: " + purchastInfo.Payload);
                switch (purchastInfo.Store)
                {
                    case "AmazonApps":
                        var amazonPayload = JsonUtility.FromJson<AmazonPayloadData>(purchastInfo.Payload);
                        if (amazonPayload != null)
                        {
                            Debug.Log("[UnityIAPs] Payload: isSandbox = " + amazonPayload.isSandbox + " userId = " + amazonPayload.userId + " receiptId = " + amazonPayload.receiptId);

                            if (ProductPurchaseSuccessful != null)
                            {
                                ProductPurchaseSuccessful(e.purchasedProduct.definition.id, amazonPayload.receiptId, amazonPayload.userId, "amazon");
                            }

                            var product = controller.products.WithID(e.purchasedProduct.definition.id).metadata;
                            if (ProductPurchased != null)
                            {
                                ProductPurchased(amazonPayload.receiptId, (double)product.localizedPrice, product.isoCurrencyCode);
                            }
                        }
                        break;
                    case "GooglePlay":
                        var googleMainPayload = JsonUtility.FromJson<GoogleMainPayloadData>(purchastInfo.Payload);
                        if (googleMainPayload != null)
                        {
                            Debug.Log("[UnityIAPs] Payload: Sku: " + e.purchasedProduct.definition.id + " json: " + googleMainPayload.json);

                            var googlePayload = JsonUtility.FromJson<GooglePayloadData>(googleMainPayload.json);
                            if (googlePayload != null)
                            {
                                Debug.Log("[UnityIAPs] PayloadAll:  orderId: " + googlePayload.orderId +
                                    " productId: " + googlePayload.productId +
                                    " purchaseState: " + googlePayload.purchaseState +
                                    " purchaseToken: " + googlePayload.purchaseToken);

                                if (ProductPurchaseSuccessful != null)
                                {
                                    ProductPurchaseSuccessful(e.purchasedProduct.definition.id, googlePayload.purchaseToken, googlePayload.orderId, "google");
                                }
                            }

                            var product = controller.products.WithID(e.purchasedProduct.definition.id).metadata;
                            if (ProductPurchased != null)
                            {
                                ProductPurchased(googlePayload.orderId, (double)product.localizedPrice, product.isoCurrencyCode);
                            }
                        }
                        break;
                }
            }

            return PurchaseProcessingResult.Complete;
        }

        public void OnPurchaseFailed(Product i, PurchaseFailureReason p)
        {
            Debug.Log("[UnityIAPs] OnPurchaseFailed: " + i.definition.id + " by " + p);

            if (ProductPurchaseFail != null)
            {
                ProductPurchaseFail(p);
            }
        }

        public void Purchase(string sku)
        {
            Debug.Log("[UnityIAPs] Try Purchase: " + sku);

            controller.InitiatePurchase(sku);
        }
    }

#endif
}

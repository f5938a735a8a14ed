// Stand-in for Unity IAP (UnityEngine.Purchasing) and the app store behind it. The stand-in store
// answers every purchase as not paid (UserCancelled); only a test's own code can make the next
// purchase pay by setting StandInStore.PayNext. All answers are synchronous.
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine.Purchasing
{
    /// <summary>
    /// The stand-in store's catalogue and switches. Prices and Currency are read when the store
    /// initializes.
    /// </summary>
    public static class StandInStore
    {
        /// <summary>
        /// Product id → price. A product not listed here is still sold, at 0.99.
        /// </summary>
        public static Dictionary<string, decimal> Prices = new Dictionary<string, decimal>();

        public static string Currency = "USD";

        /// <summary>
        /// False makes initialization fail with NoProductsAvailable.
        /// </summary>
        public static bool Initializes = true;

        /// <summary>
        /// True makes the next purchase of a known product pay (then it turns false again).
        /// </summary>
        public static bool PayNext;

        public const decimal DefaultPrice = 0.99m;

        internal static string FormatPrice(decimal price, string currency)
        {
            var amount = price.ToString("0.00", CultureInfo.InvariantCulture);
            // Real stores localize this string. Here a price of 1.5 in USD gives "$1.50", and in
            // EUR gives "EUR 1.50".
            return currency == "USD" ? "$" + amount : currency + " " + amount;
        }

        /// <summary>
        /// A Google Play receipt with a fresh order id and purchase token.
        /// </summary>
        internal static string MakeReceipt(string productId)
        {
            var orderId = "GPA.stand-in." + Guid.NewGuid().ToString("N");
            var token = "stand-in-token-" + Guid.NewGuid().ToString("N");
            var json = new JObject
            {
                { "orderId", orderId },
                { "productId", productId },
                { "purchaseState", 0 },
                { "purchaseToken", token }
            }.ToString(Formatting.None);
            // A real Google Play payload also carries a signature beside json. This one holds only
            // json, so receipt validation that checks the signature has nothing to verify.
            var payload = new JObject { { "json", json } }.ToString(Formatting.None);
            return new JObject
            {
                { "Store", "GooglePlay" },
                { "TransactionID", orderId },
                { "Payload", payload }
            }.ToString(Formatting.None);
        }
    }

    public enum ProductType
    {
        Consumable,
        NonConsumable,
        Subscription
    }

    public enum PurchaseProcessingResult
    {
        Complete,
        Pending
    }

    public enum PurchaseFailureReason
    {
        PurchasingUnavailable,
        ExistingPurchasePending,
        ProductUnavailable,
        SignatureInvalid,
        UserCancelled,
        PaymentDeclined,
        DuplicateTransaction,
        Unknown
    }

    public enum InitializationFailureReason
    {
        PurchasingUnavailable,
        NoProductsAvailable,
        AppNotKnown
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(string productId);
    }

    public interface IExtensionProvider
    {
    }

    public interface IPurchasingModule
    {
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        private static readonly StandardPurchasingModule _instance = new StandardPurchasingModule();

        public static StandardPurchasingModule Instance()
        {
            return _instance;
        }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> Products = new List<ProductDefinition>();

        public static ConfigurationBuilder Instance(IPurchasingModule module)
        {
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            Products.RemoveAll(p => p.id == id);
            Products.Add(new ProductDefinition(id, type));
            return this;
        }
    }

    public static class UnityPurchasing
    {
        /// <summary>
        /// Answers the listener at once: OnInitialized, or OnInitializeFailed when
        /// StandInStore.Initializes is false or no product was configured (as the real store does).
        /// </summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            if (!StandInStore.Initializes || builder.Products.Count == 0)
            {
                Debug.Log("[StandInStore] Initialize failed: " + InitializationFailureReason.NoProductsAvailable);
                listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                return;
            }

            var products = new List<Product>();
            foreach (var definition in builder.Products)
            {
                decimal price;
                if (StandInStore.Prices == null || !StandInStore.Prices.TryGetValue(definition.id, out price))
                {
                    price = StandInStore.DefaultPrice;
                }
                var currency = StandInStore.Currency;
                products.Add(new Product(definition,
                    new ProductMetadata(StandInStore.FormatPrice(price, currency), currency, price)));
            }

            Debug.Log("[StandInStore] Initialized with " + products.Count + " products");
            listener.OnInitialized(new StandInStoreController(listener, new ProductCollection(products)),
                                   new StandInExtensionProvider());
        }
    }

    internal sealed class StandInExtensionProvider : IExtensionProvider
    {
    }

    internal sealed class StandInStoreController : IStoreController
    {
        private readonly IStoreListener _listener;
        private readonly ProductCollection _products;

        public StandInStoreController(IStoreListener listener, ProductCollection products)
        {
            _listener = listener;
            _products = products;
        }

        public ProductCollection products
        {
            get { return _products; }
        }

        /// <summary>
        /// Not paid unless StandInStore.PayNext; an id that was not configured is unavailable.
        /// </summary>
        public void InitiatePurchase(string productId)
        {
            var product = _products.WithID(productId);
            if (product == null)
            {
                Debug.Log("[StandInStore] Purchase of unknown product " + productId + ": " + PurchaseFailureReason.ProductUnavailable);
                var unknown = new Product(new ProductDefinition(productId, ProductType.Consumable),
                    new ProductMetadata(string.Empty, StandInStore.Currency, 0m));
                _listener.OnPurchaseFailed(unknown, PurchaseFailureReason.ProductUnavailable);
                return;
            }

            if (!StandInStore.PayNext)
            {
                Debug.Log("[StandInStore] Purchase of " + productId + " not paid: " + PurchaseFailureReason.UserCancelled);
                _listener.OnPurchaseFailed(product, PurchaseFailureReason.UserCancelled);
                return;
            }

            StandInStore.PayNext = false;
            product.receipt = StandInStore.MakeReceipt(productId);
            Debug.Log("[StandInStore] Purchase of " + productId + " paid, receipt " + product.receipt);
            // A Pending result is only logged here. The real store delivers unconfirmed purchases
            // again at the next initialization, but this controller offers no way to confirm them
            // and never redelivers.
            var result = _listener.ProcessPurchase(new PurchaseEventArgs(product));
            Debug.Log("[StandInStore] ProcessPurchase of " + productId + " returned " + result);
        }
    }

    public class ProductCollection
    {
        private readonly List<Product> _products;

        public ProductCollection(IEnumerable<Product> products)
        {
            _products = new List<Product>(products);
        }

        /// <summary>
        /// Null for an id the store was not configured with.
        /// </summary>
        public Product WithID(string id)
        {
            return _products.Find(p => p.definition.id == id);
        }
    }

    public class ProductDefinition
    {
        public ProductDefinition(string id, ProductType type)
        {
            this.id = id;
            this.type = type;
        }

        public string id { get; private set; }
        public ProductType type { get; private set; }
    }

    public class ProductMetadata
    {
        public ProductMetadata(string localizedPriceString, string isoCurrencyCode, decimal localizedPrice)
        {
            this.localizedPriceString = localizedPriceString;
            this.isoCurrencyCode = isoCurrencyCode;
            this.localizedPrice = localizedPrice;
        }

        public string localizedPriceString { get; private set; }
        public string isoCurrencyCode { get; private set; }
        public decimal localizedPrice { get; private set; }
    }

    public class Product
    {
        public Product(ProductDefinition definition, ProductMetadata metadata)
        {
            this.definition = definition;
            this.metadata = metadata;
        }

        public ProductDefinition definition { get; private set; }
        public ProductMetadata metadata { get; private set; }

        /// <summary>
        /// Null until the product is paid.
        /// </summary>
        public string receipt { get; internal set; }
    }

    public class PurchaseEventArgs
    {
        public PurchaseEventArgs(Product purchasedProduct)
        {
            this.purchasedProduct = purchasedProduct;
        }

        public Product purchasedProduct { get; private set; }
    }
}

// Stand-in for Unity IAP (UnityEngine.Purchasing): a billing stand-in, not a store. Initialize hands
// the products to OnInitialized; every purchase fails (PaymentDeclined) unless a test sets
// UnityPurchasing.Pay; a price is empty unless a test puts one in UnityPurchasing.Prices.
// Answers come on the next frame, as a store's would come later.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    /// <summary>
    /// Unlike Unity IAP, where a text Product's price comes from the store, localizedPriceString
    /// here comes only from UnityPurchasing.Prices.
    /// </summary>
    public enum ProductType { Consumable, NonConsumable, Subscription }
    public enum PurchaseProcessingResult { Complete, Pending }
    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

    public interface IExtensionProvider { }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(string productId);
    }

    public class ProductDefinition
    {
        public string id;
        public ProductType type;
    }

    public class ProductMetadata
    {
        public string localizedPriceString = "";
    }

    public class Product
    {
        public ProductDefinition definition;
        public ProductMetadata metadata = new ProductMetadata();
        public string receipt;
    }

    public class ProductCollection
    {
        internal List<Product> list = new List<Product>();
        public Product WithID(string id) { return list.FirstOrDefault(p => p.definition.id == id); }
        public Product[] all { get { return list.ToArray(); } }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct;
    }

    public interface IPurchasingModule { }

    public class StandardPurchasingModule : IPurchasingModule
    {
        public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }
    }

    public class ConfigurationBuilder
    {
        internal List<ProductDefinition> products = new List<ProductDefinition>();
        /// <summary>
        /// The modules passed in are ignored here; in Unity IAP they choose the store that the
        /// builder configures.
        /// </summary>
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) { return new ConfigurationBuilder(); }
        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            products.Add(new ProductDefinition { id = id, type = type });
            return this;
        }
    }

    public static class UnityPurchasing
    {
        public static bool Pay;                                                        // a test's switch: purchases succeed
        public static Dictionary<string, string> Prices = new Dictionary<string, string>(); // product id -> localized price

        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var c = new Controller { listener = listener };
            foreach (var d in builder.products)
            {
                string price;
                c.products.list.Add(new Product
                {
                    definition = d,
                    metadata = new ProductMetadata { localizedPriceString = Prices.TryGetValue(d.id, out price) ? price : "" }
                });
            }
            Loop.later.Add(() => listener.OnInitialized(c, new Extensions()));
        }

        class Extensions : IExtensionProvider { }

        class Controller : IStoreController
        {
            internal IStoreListener listener;
            internal ProductCollection coll = new ProductCollection();
            public ProductCollection products { get { return coll; } }
            public void InitiatePurchase(string productId)
            {
                Product p = coll.WithID(productId);
                Loop.later.Add(() =>
                {
                    if (p == null) listener.OnPurchaseFailed(null, PurchaseFailureReason.ProductUnavailable);
                    else if (!Pay) listener.OnPurchaseFailed(p, PurchaseFailureReason.PaymentDeclined);
                    else
                    {
                        p.receipt = "{\"Store\":\"StandIn\",\"TransactionID\":\"" + Guid.NewGuid().ToString("N") + "\",\"Payload\":\"\"}";
                        // The returned PurchaseProcessingResult is dropped, so Pending changes
                        // nothing here; in Unity IAP, Pending leaves the transaction open until
                        // the app confirms it.
                        listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = p });
                    }
                });
            }
        }
    }
}

// Stands in for Unity IAP (UnityEngine.Purchasing, .Extension), the billing service, which is not rebuilt: Initialize succeeds with
// the ConfigurationBuilder's products, and every purchase answers unpaid (OnPurchaseFailed) unless a test's own call sets
// UnityPurchasing.PurchasesPay. Answers come on the next frame.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing.Extension
{
    public interface IPurchasingModule { }
}

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }
    public enum PurchaseProcessingResult { Complete, Pending }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }
    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }

    public class ProductDefinition
    {
        public ProductDefinition(string id, string storeSpecificId, ProductType type) { this.id = id; this.storeSpecificId = storeSpecificId; this.type = type; }
        public string id { get; private set; }
        public string storeSpecificId { get; private set; }
        public ProductType type { get; private set; }
    }

    // No store answers, so no price is known.
    public class ProductMetadata
    {
        public string localizedPriceString { get; internal set; } = "";
        public string localizedTitle { get; internal set; } = "";
        public string localizedDescription { get; internal set; } = "";
        public string isoCurrencyCode { get; internal set; } = "";
        public decimal localizedPrice { get; internal set; }
    }

    public class Product
    {
        internal Product(ProductDefinition definition) { this.definition = definition; metadata = new ProductMetadata { localizedTitle = definition.id }; }
        public ProductDefinition definition { get; private set; }
        public ProductMetadata metadata { get; private set; }
        public string receipt { get; internal set; }
        public string transactionID { get; internal set; }
    }

    public class ProductCollection
    {
        readonly Dictionary<string, Product> m_byId = new Dictionary<string, Product>();
        internal ProductCollection(IEnumerable<Product> products) { foreach (var p in products) m_byId[p.definition.id] = p; }
        public Product WithID(string id) { Product p; return id != null && m_byId.TryGetValue(id, out p) ? p : null; }
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }
        public Product purchasedProduct { get; private set; }
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
        void InitiatePurchase(string productId);
        void ConfirmPendingPurchase(Product product);
    }

    public interface IExtensionProvider { }

    public class StandardPurchasingModule : IPurchasingModule
    {
        static readonly StandardPurchasingModule s_instance = new StandardPurchasingModule();
        public static StandardPurchasingModule Instance() { return s_instance; }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> m_products = new List<ProductDefinition>();

        /// <summary>
        /// The modules are ignored in this stub; Unity IAP builds the configuration from them.
        /// </summary>
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) { return new ConfigurationBuilder(); }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            m_products.RemoveAll(d => d.id == id);
            m_products.Add(new ProductDefinition(id, id, type));
            return this;
        }
    }

    public static class UnityPurchasing
    {
        /// <summary>Set only by a test's own call: purchases then pay, with a receipt the game's checks still judge.</summary>
        public static bool PurchasesPay;

        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var store = new Store(listener, builder.m_products.ConvertAll(d => new Product(d)));
            Debug.Log("Purchasing: initialised with " + builder.m_products.Count + " products (stand-in billing)");
            PlayerLoop.Schedule(0f, () => listener.OnInitialized(store, store));
        }

        class Store : IStoreController, IExtensionProvider
        {
            readonly IStoreListener m_listener;
            public ProductCollection products { get; private set; }

            public Store(IStoreListener listener, List<Product> products) { m_listener = listener; this.products = new ProductCollection(products); }

            public void InitiatePurchase(string productId) { InitiatePurchase(products.WithID(productId)); }

            public void InitiatePurchase(Product product)
            {
                if (product == null || products.WithID(product.definition.id) != product)
                {
                    PlayerLoop.Schedule(0f, () => m_listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable));
                    return;
                }
                if (!PurchasesPay)
                {
                    Debug.Log("Purchasing: " + product.definition.id + " unpaid (stand-in billing)");
                    PlayerLoop.Schedule(0f, () => m_listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined));
                    return;
                }
                product.transactionID = Guid.NewGuid().ToString("N");
                string purchase = JsonConvert.SerializeObject(new Dictionary<string, object> { ["orderId"] = product.transactionID, ["productId"] = product.definition.storeSpecificId, ["purchaseToken"] = Guid.NewGuid().ToString("N") });
                string payload = JsonConvert.SerializeObject(new Dictionary<string, object> { ["json"] = purchase, ["signature"] = "" });
                product.receipt = JsonConvert.SerializeObject(new Dictionary<string, object> { ["Store"] = "GooglePlay", ["TransactionID"] = product.transactionID, ["Payload"] = payload });
                // The value ProcessPurchase returns is ignored here, so Pending and Complete act
                // alike. Unity IAP keeps a Pending purchase open until it is confirmed.
                PlayerLoop.Schedule(0f, () => m_listener.ProcessPurchase(new PurchaseEventArgs(product)));
            }

            /// <summary>
            /// Does nothing in this stub. In Unity IAP this finishes a purchase that
            /// ProcessPurchase left Pending.
            /// </summary>
            public void ConfirmPendingPurchase(Product product) { }
        }
    }
}

using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

namespace QuameVio.Purchasing
{
    /// <summary>
    /// The game's purchases over Unity IAP: one purchase at a time; a paid product is checked by the
    /// game's receipt validator, handed to the buyer with an action that fulfils it, and stays
    /// unfulfilled (Pending in Unity IAP) until that action or FulfillUnfulfilled runs. Created on
    /// first use and kept across scenes.
    /// </summary>
    public class PurchaseService : MonoBehaviour, IPurchaseService, IStoreListener
    {
        private static PurchaseService s_instance;

        private readonly List<string> m_skus = new List<string>();
        private readonly List<Product> m_unfulfilled = new List<Product>();
        private IReceiptValidator m_validator;
        private Action<bool> m_initResultCallback;
        private IStoreController m_controller;
        private bool m_debugLogging;
        private string m_pendingSku;
        private Action<string, Product, bool, Action> m_pendingCallback;

        public event Action<Product> ProductFulfilled;

        public static PurchaseService Instance
        {
            get
            {
                // A destroyed instance compares equal to null in Unity, so a new one is made then.
                if (s_instance == null)
                {
                    var gameObject = new GameObject("PurchaseService");
                    DontDestroyOnLoad(gameObject);
                    s_instance = gameObject.AddComponent<PurchaseService>();
                }
                return s_instance;
            }
        }

        /// <summary>
        /// The public key stays with the store; receipts are judged by the validator.
        /// </summary>
        public void InitService(string[] skus, string androidPublicKey, IReceiptValidator validator, bool enableDebugLogging, Action<bool> initResultCallback, BasePurchaseServiceInitializer dontDestroyCoroutineRunner)
        {
            m_validator = validator;
            m_debugLogging = enableDebugLogging;
            m_initResultCallback = initResultCallback;
            // InitService replaces the sku list, while AddSKUs only adds skus not listed yet.
            m_skus.Clear();
            m_skus.AddRange(skus);
            // Each call initializes Unity IAP again with the full list; OnInitialized then
            // replaces m_controller.
            Initialize();
        }

        public void AddSKUs(List<string> skusToAdd)
        {
            skusToAdd.ForEach(sku => { if (!m_skus.Contains(sku)) m_skus.Add(sku); });
            Initialize();
        }

        public bool PurchaseEnabled()
        {
            // False until OnInitialized has run; a failed initialization leaves it false.
            return m_controller != null;
        }

        public bool HasProductDataFor(string sku)
        {
            return m_controller != null && m_controller.products.WithID(sku) != null;
        }

        public string GetProductPrice(string itemId)
        {
            Product product = m_controller != null ? m_controller.products.WithID(itemId) : null;
            // An empty string when purchasing is not ready or the sku is unknown.
            return product != null ? product.metadata.localizedPriceString : string.Empty;
        }

        /// <summary>
        /// The callback gets the sku, the product, whether it was paid and passed the receipt check,
        /// and on success the action that fulfils it.
        /// </summary>
        public void PurchaseProduct(string sku, Action<string, Product, bool, Action> callback)
        {
            // Unknown means no error was found; the checks run in order, and the first that fails
            // names the error.
            IapError error = IapError.Unknown;
            Product product = null;
            if (callback == null)
                error = IapError.MissingCallback;
            else if (string.IsNullOrEmpty(sku))
                error = IapError.SkuNotProvided;
            else if (m_pendingCallback != null)
                error = IapError.SimultaneousIaps;
            else if (!PurchaseEnabled())
                error = IapError.PurchasingUnavailable;
            else if ((product = m_controller.products.WithID(sku)) == null)
                error = IapError.MissingProductData;

            if (error != IapError.Unknown)
            {
                LogIt.Error(this, "Purchase of " + sku + " refused: " + error);
                // The callback may be the thing missing, hence the null check.
                callback?.Invoke(sku, product, false, null);
                return;
            }

            Log(IapStep.IapRequested, sku);
            // Held until Finish; while set, any other purchase is refused as SimultaneousIaps.
            m_pendingSku = sku;
            m_pendingCallback = callback;
            Log(IapStep.SendingToUnityIap, sku);
            m_controller.InitiatePurchase(product);
        }

        public List<Product> GetUnfulfilledProducts()
        {
            // A copy, so callers cannot change which products count as unfulfilled.
            return new List<Product>(m_unfulfilled);
        }

        public void FulfillUnfulfilled(Product p)
        {
            // Only a listed product is confirmed, so a second call or the fulfil action after this
            // does nothing.
            if (!m_unfulfilled.Remove(p))
                return;
            Log(IapStep.GameHasFulfilled, p.definition.id);
            // Until confirmed, Unity IAP keeps the purchase pending and hands it to
            // ProcessPurchase again on a later start.
            m_controller.ConfirmPendingPurchase(p);
            Log(IapStep.FulfillmentReportedToUnityIap, p.definition.id);
            ProductFulfilled?.Invoke(p);
        }

        void IStoreListener.OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            m_controller = controller;
            m_initResultCallback?.Invoke(true);
        }

        void IStoreListener.OnInitializeFailed(InitializationFailureReason error)
        {
            LogIt.Error(this, "Unity IAP did not initialize: " + error);
            m_initResultCallback?.Invoke(false);
        }

        void IStoreListener.OnPurchaseFailed(Product product, PurchaseFailureReason reason)
        {
            LogIt.Warn(this, "Purchase of " + (product != null ? product.definition.id : m_pendingSku) + " failed: " + reason);
            // Clears the pending purchase so a new one can start.
            Finish(product, false);
        }

        /// <summary>
        /// A paid product stays pending until it is fulfilled; one paid while nothing waits for it
        /// (restored at start) waits in GetUnfulfilledProducts.
        /// </summary>
        PurchaseProcessingResult IStoreListener.ProcessPurchase(PurchaseEventArgs e)
        {
            Product product = e.purchasedProduct;
            Log(IapStep.UnityIapSuccess, product.definition.id);
            // Without a validator the buyer is told it failed, yet the purchase stays pending in
            // Unity IAP.
            if (m_validator == null)
            {
                LogIt.Error(this, "No receipt validator: " + IapError.MissingVaildator);
                Finish(product, false);
                return PurchaseProcessingResult.Pending;
            }

            Log(IapStep.SendingToValidate, product.definition.id);
            // The validator may answer later; Pending is returned either way, so fulfilment is
            // only ever confirmed through FulfillUnfulfilled.
            m_validator.Validate(product, (isValid, validatedProduct) =>
            {
                if (!isValid)
                {
                    LogIt.Error(this, "Receipt of " + product.definition.id + ": " + IapError.FailedValidation);
                    Finish(product, false);
                    return;
                }
                // A purchase handed over again, for example at start, is listed only once.
                if (!m_unfulfilled.Contains(product))
                    m_unfulfilled.Add(product);
                Log(IapStep.TellGameToFulfill, product.definition.id);
                // With no purchase waiting, Finish only clears state and the product stays in
                // GetUnfulfilledProducts.
                Finish(product, true);
            });
            return PurchaseProcessingResult.Pending;
        }

        private void Initialize()
        {
            ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
            // Every sku is registered as Consumable.
            m_skus.ForEach(sku => builder.AddProduct(sku, ProductType.Consumable));
            UnityPurchasing.Initialize(this, builder);
        }

        private void Finish(Product product, bool success)
        {
            // Cleared before the callback runs, so the callback may start the next purchase.
            Action<string, Product, bool, Action> callback = m_pendingCallback;
            string sku = m_pendingSku;
            m_pendingCallback = null;
            m_pendingSku = null;
            if (callback != null)
                callback(sku, product, success, success ? () => FulfillUnfulfilled(product) : (Action)null);
        }

        private void Log(IapStep step, string sku)
        {
            if (m_debugLogging)
                LogIt.Log(this, step + " " + sku);
        }
    }
}

using UnityEngine.Purchasing;
using System;
using QuameVio.Purchasing;
using System.Collections.Generic;

namespace QuameVio.Purchasing
{
    /// <summary>
    /// Errors which occur before, during and after game tries to make an in-app purchase.
    /// </summary>
    public enum IapError
    {
        /// <summary>
        /// A catch-all value for an unknown error
        /// </summary>
        Unknown,

        /// <summary>
        /// No callback was provided; a callback is expected in this scenario
        /// </summary>
        MissingCallback,

        /// <summary>
        /// Signals that there was more than one request made for an IAP simultaneously
        /// </summary>
        SimultaneousIaps,

        /// <summary>
        /// Problem with invalid SKU
        /// </summary>
        InvalidSku,

        /// <summary>
        /// IAP did not pass validation.
        /// </summary>
        FailedValidation,

        /// <summary>
        /// Timeout has been passed and some request has failed to complete on time
        /// </summary>
        TimeOut,

        ///<summary>
        ///This purchase has already been reported to Google.
        ///</summary>
        DuplicateTransaction,

        /// <summary>
        /// Google has informed you that you have an existing purchase pending.
        /// </summary>
        ExistingPurchasePending,

        /// <summary>
        /// Purchase was declined. This could be due to multiple reasons such as billing issue.
        /// </summary>
        PaymentDeclined,

        /// <summary>
        /// Cannot make purchase. Represents from: StoreSpecificPurchasingErrorCode.ItemUnavailable
        /// and PurchasingUnavailable. Reasons for this varies from country to country and store
        /// implementation, but could mean that IAP is disabled on phone.
        /// </summary>
        ProductUnavailable,
        /// <summary>
        /// Values are implicit, so inserting a member renumbers every later one. For example,
        /// ProductUnavailable is 9 and PurchasingUnavailable is 10.
        /// </summary>
        PurchasingUnavailable,
        SignatureInvalid,
        UserCancelled,
        SkuMismatch,

        /// <summary>
        /// Development error (not end-user-able): validator is missing for validation option
        /// </summary>
        MissingVaildator,
        /// <summary>
        /// Kept apart from FailedValidation and MissingVaildator; MissingProductData ends the list
        /// at 17.
        /// </summary>
        ValidatorException,

        /// <summary>
        /// User or IPurchaseService didn't provide a sku to PurchaseProduct.
        /// </summary>
        SkuNotProvided,

        /// <summary>
        /// AbstractIAPProductService could not find productdata.
        /// </summary>
        MissingProductData
    }

    /// <summary>
    /// Logs each emitted step of in-app purchase process.
    /// </summary>
    public enum IapStep
    {
        /// <summary>
        /// Values run 0 to 4, skip 5, then run 6 to 8 from TellGameToFulfill. Keep explicit numbers
        /// when inserting steps so that logged values keep their meaning.
        /// </summary>
        Unknown,

        /// <summary>
        /// Step will log when an in-app purchase is requested 
        /// </summary>
        IapRequested,
        /// <summary>
        /// IAP process will pass to the Google/Apple store to complete the transaction.
        /// This is the initial sending by Unity IAP.
        /// </summary>
        SendingToUnityIap,
        /// <summary>
        /// A Unity IAP success callback was called. 
        /// This is logged more specifically to know just when a confirmation that a purchase went to Google/Apple successfully.
        /// </summary>
        UnityIapSuccess,
        /// <summary>
        /// Transaction data is sent for validation.
        /// </summary>
        SendingToValidate,
        /// <summary>
        /// Step informing that reward is about to be supplied to player.
        /// </summary>
        TellGameToFulfill = 6,
        /// <summary>
        /// Reward successfully supplied to player.
        /// </summary>
        GameHasFulfilled,
        /// <summary>
        /// Once IAP has delivered a product for purchase, Unity IAP needs to know this so that it knows it no 
        /// longer needs to track the state of this transaction. This gets done by telling Unity IAP that the purchase
        /// was either successful, or that it failed.
        /// </summary>
        FulfillmentReportedToUnityIap
    }

    /// <summary>
    /// Interface for purchasing service.
    /// </summary>
    public interface IPurchaseService
    {
        /// <summary>
        /// Raised with the Unity IAP Product.
        /// </summary>
        event Action<Product> ProductFulfilled;

        /// <summary>
        /// Returns a list of products; each one can be passed to FulfillUnfulfilled.
        /// </summary>
        List<Product> GetUnfulfilledProducts();

        void FulfillUnfulfilled(Product p);

        /// <summary>
        /// Init method to be called during splash.
        /// </summary>
        /// <param name="skus"></param>
        /// <param name="androidPublicKey"></param>
        /// <param name="validator"></param>
        /// <param name="dontDestroyCoroutineRunner"></param>
        void InitService(string[] skus,
                          string androidPublicKey,
                          IReceiptValidator validator,
                          bool enableDebugLogging,
                          Action<bool> initResultCallback,
                          BasePurchaseServiceInitializer dontDestroyCoroutineRunner);

        /// <summary>
        /// Adds skus to the purchase service.
        ///
        /// Used to add skus whenever event service has loaded the latest events latest.
        /// Since we allow remote loading of events, some skus my not be available on purchase startup.
        /// </summary>
        void AddSKUs(List<string> skusToAdd);

        /// <summary>
        /// A wrapper function to tell the game if purchasing is enabled or not.
        /// </summary>
        /// <returns></returns>
        bool PurchaseEnabled();

        /// <summary>
        /// Lets callers check a sku before buying. IapError.MissingProductData covers the case
        /// where no product data is found.
        /// </summary>
        bool HasProductDataFor(string sku);

        /// <summary>
        /// The price comes back as a string, so its formatting is decided by the implementation.
        /// </summary>
        string GetProductPrice(string itemId);

        /// <summary>
        /// The callback receives a string, the Product, a bool and an Action that the handler can
        /// invoke.
        /// </summary>
        void PurchaseProduct(string sku, Action<string, Product, bool, System.Action> callback);
    }
}

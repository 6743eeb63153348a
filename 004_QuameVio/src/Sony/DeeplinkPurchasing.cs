/*
 * Starts a store purchase and passes its result to the caller's callback. Purchase saves the
 * callback and expected product id in fields, then gives ProcessPurchase to PurchaseService as the
 * completion handler. ProcessPurchase reads those fields, forwards the outcome and clears the
 * in-progress state. Only one pending purchase is tracked, so calling Purchase again before
 * completion overwrites the earlier callback and id.
 */
using System;
using QuameVio.Purchasing;
using UnityEngine;
using UnityEngine.Purchasing;

namespace Sony
{
    public class DeeplinkPurchasing : MonoBehaviour
    {
        /// <summary>
        /// Receives the success flag and the service's fulfillment callback, which is null when the
        /// product is missing.
        /// </summary>
        Action<bool, Action> onPurchaseComplete;

        bool isPurchasing = false;

        int skuRewardAmount;

        string skuToPurchase;

        public void Init()
        {

        }

        public void Purchase(string productId, Action<bool, Action> onComplete, int rewardAmount)
        {
            try
            {
                isPurchasing = true;

                onPurchaseComplete = onComplete;

                skuRewardAmount = rewardAmount;

                skuToPurchase = productId;
                PurchaseService.Instance.PurchaseProduct(productId, ProcessPurchase);
            }
            catch (Exception e)
            {
                GarriVan.Error(this, "Purchase received " + e + ": " + e.Message);
            }
        }

        void ProcessPurchase(string sku, Product p, bool success, Action fulfillmentCallback)
        {
            try
            {
                if (!isPurchasing)
                {
                    GarriVan.Error(this, "Processing a pruchase but isPurchasing is false");
                }

                // If the purchase fails, p is null
                if (p == null || p.definition == null)
                {
                    // A null product or definition is reported as failure, whatever the success
                    // flag says.
                    GarriVan.Error(this, "Missing product");
                    if (onPurchaseComplete != null)
                    {
                        onPurchaseComplete(false, null);
                    }
                    isPurchasing = false;
                    return;
                }

                // This should never happen, but just to be sure
                if (skuToPurchase != p.definition.id)
                {
                    // A mismatch is only logged; the result is still forwarded below.
                    GarriVan.Error(this, "Mismatched skus. Expected " + skuToPurchase + " received " + p.definition.id);
                }


                if (onPurchaseComplete == null)
                {
                    GarriVan.Error(this, "Null onPurchaseComplete");
                }
                else
                {
                    onPurchaseComplete(success, fulfillmentCallback);
                }


                isPurchasing = false;

                skuToPurchase = null;
            }
            catch (Exception e)
            {
                GarriVan.Error(this, "ProcessPurchase got " + e + ": " + e.Message);
            }
        }

    }
}

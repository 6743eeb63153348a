/*
 * Bridges the Java in-app purchase listener to C#: when Java calls onInAppPurchaseRequested, the
 * Java result object is wrapped in a CustomInAppPurchase and handed to the processor given at
 * construction.
 */
using GoogleMobileAds.Api;
using UnityEngine;

namespace GoogleMobileAds.Android {
    internal class CustomInAppPurchaseListener : AndroidJavaProxy
    {
        public ICustomInAppPurchaseProcessor inAppPurchaseProcessor = null;


        internal CustomInAppPurchaseListener(ICustomInAppPurchaseProcessor inAppPurchaseProcessor) 
            : base("com.google.android.gms.ads.purchase.InAppPurchaseListener")
        {
            this.inAppPurchaseProcessor = inAppPurchaseProcessor;
        }

        void onInAppPurchaseRequested(AndroidJavaObject result) {
            CustomInAppPurchase inAppPurchase = new CustomInAppPurchase(result);
            // A null processor given to the constructor makes this call throw when Java invokes
            // the callback.
            inAppPurchaseProcessor.ProcessInAppPurchase(inAppPurchase);
        }
    }
}

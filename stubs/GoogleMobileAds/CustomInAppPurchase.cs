// Stands in for the Google Mobile Ads SDK (GoogleMobileAds.Api): ads are not rebuilt, so no ad and no in-app purchase offer ever
// arrives; only the types the repo's Android purchase listener names are here.
using UnityEngine;

namespace GoogleMobileAds.Api
{
    public interface ICustomInAppPurchaseProcessor
    {
        void ProcessInAppPurchase(CustomInAppPurchase purchase);
    }

    public class CustomInAppPurchase
    {
        // The Java purchase object; with no Java VM none ever reaches here.
        public CustomInAppPurchase(AndroidJavaObject purchase) { }
    }
}

// Stands in for the MoPub ads SDK (MoPubAndroid, MoPubBase, MoPubManager, VersionMoPub). Ads are not rebuilt: the SDK initialises,
// no ad is ever ready, and every load answers "no fill" on the next frame; no consent dialog is needed.
using System;
using UnityEngine;

public abstract class VersionMoPub
{
    public abstract string Number { get; }
}

public class MoPubBase
{
    public enum RewardedNetwork { AdColony, AdMob, AppLovin, Facebook, IronSource, Tapjoy, Unity }

    public class SdkConfiguration
    {
        public string AdUnitId;
        public RewardedNetwork[] NetworksToInit;
    }

    public class Consent
    {
        public enum Status { Unknown, Denied, DoNotTrack, PotentialWhitelist, Consented }
    }
}

public class MoPubAndroid : MoPubBase
{
    const string NoFill = "No ad available (stand-in)";

    public static bool IsSdkInitialized { get; private set; }
    public static bool? IsGdprApplicable { get { return false; } }
    public static bool ShouldShowConsentDialog { get { return false; } }

    public static void InitializeSdk(SdkConfiguration sdkConfiguration)
    {
        IsSdkInitialized = true;
        Debug.Log("MoPub: initialised (stand-in, no ads)");
    }

    public static void LoadRewardedVideoPluginsForAdUnits(string[] adUnitIds) { }
    public static void LoadInterstitialPluginsForAdUnits(string[] adUnitIds) { }

    public static void LoadConsentDialog()
    {
        PlayerLoop.Schedule(0f, () => MoPubManager.OnConsentDialogFailedEvent?.Invoke("No consent dialog (stand-in)"));
    }

    public static void ShowConsentDialog() { }

    public static void RequestRewardedVideo(string adUnitId, object mediationSettings = null, string keywords = null, string userDataKeywords = null, double latitude = 99999.0, double longitude = 99999.0, string customerId = null)
    {
        PlayerLoop.Schedule(0f, () => MoPubManager.OnRewardedVideoFailedEvent?.Invoke(adUnitId, NoFill));
    }

    public static bool HasRewardedVideo(string adUnitId) { return false; }
    public static void ShowRewardedVideo(string adUnitId, string customData = null) { }

    public static void RequestInterstitialAd(string adUnitId, string keywords = "", string userDataKeywords = "")
    {
        PlayerLoop.Schedule(0f, () => MoPubManager.OnInterstitialFailedEvent?.Invoke(adUnitId, NoFill));
    }

    public static void ShowInterstitialAd(string adUnitId) { }
}

public class MoPubManager
{
    public static Action<string> OnRewardedVideoLoadedEvent;
    public static Action<string> OnRewardedVideoClosedEvent;
    public static Action<string, string, float> OnRewardedVideoReceivedRewardEvent;
    public static Action<string, string> OnRewardedVideoFailedEvent;
    public static Action<string> OnRewardedVideoExpiredEvent;
    public static Action<string> OnInterstitialLoadedEvent;
    public static Action<string> OnInterstitialExpiredEvent;
    public static Action<string> OnInterstitialDismissedEvent;
    public static Action<string, string> OnInterstitialFailedEvent;
    public static Action OnConsentDialogLoadedEvent;
    public static Action<string> OnConsentDialogFailedEvent;
    public static Action<MoPubBase.Consent.Status, MoPubBase.Consent.Status, bool> OnConsentStatusChangedEvent;
}

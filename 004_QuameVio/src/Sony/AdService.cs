/*
 * Wraps the MoPub Android SDK for a Unity scene. Start initializes the SDK once and subscribes
 * private handlers to MoPubManager events, and the public methods request or show rewarded videos,
 * interstitials and the GDPR consent dialog. Results come back asynchronously through those
 * handlers, which update the public loading and loaded flags and invoke the stored callback for
 * that kind of ad. Each callback slot holds only the latest caller's delegate, so a second request
 * made before the first finishes replaces the earlier callback. A rewarded result is a bool that
 * is true only if a reward event arrived before the close event.
 */
using System;
using System.Collections.Generic;
using QuameVio.Popups;
using UnityEngine;

using RewardedNetwork = MoPubBase.RewardedNetwork;

namespace Sony
{
    public class AdService : MonoBehaviour
    {
        /// <summary>
        /// Only element 0 of each array feeds the location map and the SDK configuration, while the
        /// whole arrays are passed to the plugin loading calls.
        /// </summary>
        private static string[] adUnitIds_rewarded = new string[] { "YOUR_REWARDED_AD_UNIT_ID" };
        private static string[] adUnitIds_interstitial = new string[] { "YOUR_INTERSTITIAL_AD_UNIT_ID" };
        private System.Action<bool> onRewardedAdClosed;
        private System.Action<bool> onRewardedAdLoaded;
        private System.Action<bool> onConsentCompleted;
        private System.Action onInterstitialClosed;
        private System.Action onConsentFailedToLoad;
        /// <summary>
        /// Set by the reward event and read then reset by the close event, so each close reports
        /// whether a reward arrived since the previous close.
        /// </summary>
        private bool didWatchVideo;
        /// <summary>
        /// Stops a second LoadConsentDialog call while one is pending; the failure handler and the
        /// status-change handler clear it.
        /// </summary>
        private bool isConsentDialogLoading;

        /// <summary>
        /// This instance field initializer can read the static arrays because static fields are
        /// initialized first. Indexing with a location missing from the map throws
        /// KeyNotFoundException.
        /// </summary>
        private Dictionary<AdLocation, string> adUnitIds = new Dictionary<AdLocation, string>()
        {
            { AdLocation.ANYREWARDED, adUnitIds_rewarded[0] },
            { AdLocation.INTERSTITIAL_PRELVL, adUnitIds_interstitial[0] }
        };

        public bool IsInitialized
        {
            get { return MoPubAndroid.IsSdkInitialized; }
        }

        public bool IsInterstitialLoaded { get; private set; }
        public bool IsInterstitialLoading { get; private set; }
        public bool IsRewardedAdLoaded { get; private set; }
        public bool IsRewardedAdLoading { get; private set; }

        void Start()
        {
            IsInterstitialLoaded = false;
            IsRewardedAdLoaded = false;
            InitSDK();
        }

        private void InitSDK()
        {
            // The event subscriptions below run only on this path, so handlers are attached only
            // when this instance itself initializes the SDK.
            if (IsInitialized)
                return;

            var sdkConfig = new MoPubBase.SdkConfiguration()
            {
                AdUnitId = adUnitIds_rewarded[0],
                NetworksToInit = new[]
                {
                    RewardedNetwork.AdColony,
                    RewardedNetwork.AdMob,
                    RewardedNetwork.AppLovin,
                    RewardedNetwork.Facebook,
                    RewardedNetwork.IronSource,
                    RewardedNetwork.Tapjoy,
                    RewardedNetwork.Unity,
                }
            };

            MoPubAndroid.InitializeSdk(sdkConfig);
            MoPubAndroid.LoadRewardedVideoPluginsForAdUnits(adUnitIds_rewarded);
            MoPubAndroid.LoadInterstitialPluginsForAdUnits(adUnitIds_interstitial);
            MoPubManager.OnRewardedVideoLoadedEvent += OnVideoLoaded;
            MoPubManager.OnRewardedVideoClosedEvent += OnVideoClosed;
            MoPubManager.OnRewardedVideoReceivedRewardEvent += OnVideoCompleted;
            MoPubManager.OnRewardedVideoFailedEvent += OnVideoFailed;
            MoPubManager.OnRewardedVideoExpiredEvent += OnVideoExpired;
            MoPubManager.OnInterstitialLoadedEvent += OnInterstitialLoaded;
            MoPubManager.OnInterstitialExpiredEvent += OnInterstitialExpired;
            MoPubManager.OnInterstitialDismissedEvent += OnInterstitialDismissed;
            MoPubManager.OnInterstitialFailedEvent += OnInterstitialFailed;
            MoPubManager.OnConsentDialogLoadedEvent += OnConsentDialogLoaded;
            MoPubManager.OnConsentDialogFailedEvent += OnConsentDialogFailedEvent;
            MoPubManager.OnConsentStatusChangedEvent += OnConsentChangedEvent;
        }

        /// <summary>
        /// Both callbacks are stored even when no dialog is loaded. For example, if the SDK reports
        /// that no dialog is needed, neither callback runs from this call.
        /// </summary>
        public void ShowGdprConsentDialog(System.Action onPopupFailed, System.Action<bool> onPopupCompleted)
        {
            onConsentFailedToLoad = onPopupFailed;
            onConsentCompleted = onPopupCompleted;
            if (MoPubAndroid.IsSdkInitialized && MoPubAndroid.ShouldShowConsentDialog && !isConsentDialogLoading)
            {
                isConsentDialogLoading = true;
                MoPubAndroid.LoadConsentDialog();
            }
        }

        private void OnConsentDialogLoaded()
        {
            // The dialog is shown as soon as it loads, and isConsentDialogLoading stays true until
            // the consent status changes or loading fails.
            MoPubAndroid.ShowConsentDialog();
        }

        private void OnConsentDialogFailedEvent(string msg)
        {
            if (onConsentFailedToLoad != null)
                onConsentFailedToLoad();

            isConsentDialogLoading = false;
        }

        private void OnConsentChangedEvent(MoPubBase.Consent.Status prevConsentState, MoPubBase.Consent.Status newConsentState, bool consentGranted)
        {
            // An Unknown status is ignored. The completion callback is cleared after use so it
            // runs once, but the failure callback is kept.
            if (onConsentCompleted != null && newConsentState != MoPubBase.Consent.Status.Unknown)
            {
                onConsentCompleted(consentGranted);
                onConsentCompleted = null;
            }
            isConsentDialogLoading = false;
        }

        /// <summary>
        /// Uses the given unit id instead of the location map and shows the video as soon as it
        /// loads, keeping the loading indicator visible until the load result arrives.
        /// </summary>
        public void RequestSpecificRewardedVideo(string adUnitId, string networkName, System.Action<bool> videoRewardCallback = null)
        {
            if (!IsInitialized)
                return;

            onRewardedAdClosed = videoRewardCallback;

            // This callback clears itself on its first load result, so it runs at most once.
            onRewardedAdLoaded = success =>
            {
                onRewardedAdLoaded = null;
                Debug.Log("\n\n\nRequestSpecificRewardedVideo for network " + networkName + " ended in success: " + success + "\n\n\n");
                NewPopupService.Instance.LoadingIndicatorVisible = false;
                // On failure the indicator is hidden and nothing is shown. onRewardedAdClosed
                // still holds the callback, which runs only when some later video closes.
                if (success)
                    MoPubAndroid.ShowRewardedVideo(adUnitId, null);
            };

            float startTime = Time.time;

            NewPopupService.Instance.LoadingIndicatorVisible = true;

            Debug.Log("\n\n\nRequestSpecificRewardedVideo for network " + networkName + " with adUnitId " + adUnitId + "\n\n\n");

            MoPubAndroid.RequestRewardedVideo(
                adUnitId,
                null,
                null,
                null,
                99999d,
                99999d,
                null);
        }

        public void RequestRewardedVideo(AdLocation location)
        {
            if (!IsInitialized)
                return;

            var adUnitId = adUnitIds[location];

            // When a video is already loaded, no request is sent and IsRewardedAdLoading is left
            // unchanged.
            if (MoPubAndroid.HasRewardedVideo(adUnitId))
            {
                GarriVan.Log(this, "Already have a video loaded. Ignoring Request command.");
            }
            else
            {
                IsRewardedAdLoading = true;

                MoPubAndroid.RequestRewardedVideo(
                    adUnitId,
                    null,
                    null,
                    null,
                    99999d,
                    99999d,
                    null);
            }
        }

        public void PlayRewardedVideo(AdLocation location, Action<bool> callback)
        {
            // The callback is stored before the initialization check, so it replaces the previous
            // one even when nothing is shown.
            onRewardedAdClosed = callback;

            if (!IsInitialized)
                return;

            var adUnitId = adUnitIds[location];

            if (MoPubAndroid.HasRewardedVideo(adUnitId))
                MoPubAndroid.ShowRewardedVideo(adUnitId, null);
            else
                GarriVan.Log(this, "No video loaded. Ignoring Play command.");
        }

        public void RequestInterstitial()
        {
            // Allows at most one interstitial request at a time. The loaded, expired and failed
            // handlers reset these flags.
            if (!IsInterstitialLoaded && !IsInterstitialLoading)
            {
                IsInterstitialLoading = true;
                MoPubAndroid.RequestInterstitialAd(adUnitIds[AdLocation.INTERSTITIAL_PRELVL], string.Empty, string.Empty);
            }
        }

        public void DisplayInterstitial(Action onClosed)
        {
            if (IsInterstitialLoaded)
            {
                onInterstitialClosed = onClosed;
                MoPubAndroid.ShowInterstitialAd(adUnitIds[AdLocation.INTERSTITIAL_PRELVL]);
                // The loaded flag is cleared at show time so RequestInterstitial can preload the
                // next ad. onInterstitialClosed is not cleared after dismissal.
                IsInterstitialLoaded = false;
            }
        }

        private void OnInterstitialLoaded(string adUnitId)
        {
            IsInterstitialLoaded = true;
            IsInterstitialLoading = false;
        }

        private void OnInterstitialExpired(string adUnitId)
        {
            IsInterstitialLoaded = false;
            IsInterstitialLoading = false;
        }

        private void OnInterstitialDismissed(string adUnitId)
        {
            if (onInterstitialClosed != null)
                onInterstitialClosed();
        }

        private void OnInterstitialFailed(string adUnitId, string error)
        {
            IsInterstitialLoaded = false;
            IsInterstitialLoading = false;
        }

        private void OnVideoFailed(string failMsg1, string failMsg2)
        {
            GarriVan.Log(this, "Video failed to load.");
            // IsRewardedAdLoaded is left untouched here, so a video loaded earlier still counts as
            // loaded.
            IsRewardedAdLoading = false;

            if (onRewardedAdLoaded != null)
                onRewardedAdLoaded(false);
        }

        private void OnVideoExpired(string adUnitId)
        {
            // Both flags are cleared, since an expired video can no longer be shown.
            IsRewardedAdLoaded = false;
            IsRewardedAdLoading = false;
        }

        private void OnVideoLoaded(string adUnitId)
        {
            GarriVan.Log(this, "Video successfully loaded.");
            // The flags are set whichever ad unit loaded, because the adUnitId argument is not
            // checked.
            IsRewardedAdLoaded = true;
            IsRewardedAdLoading = false;

            if (onRewardedAdLoaded != null)
                onRewardedAdLoaded(true);
        }

        private void OnVideoCompleted(string rewardData1, string rewardData2, float rewardData3)
        {
            GarriVan.Log(this, "Video completed.");
            didWatchVideo = true;
        }

        /// <summary>
        /// For example, a reward event followed by a close calls the callback with true, and a
        /// close with no reward calls it with false.
        /// </summary>
        private void OnVideoClosed(string adUnitId)
        {
            GarriVan.Log(this, "Video closed.");

            if (onRewardedAdClosed != null)
                onRewardedAdClosed(didWatchVideo);

            IsRewardedAdLoaded = false;
            // Reset after reporting so the next video starts as not watched.
            didWatchVideo = false;
        }
    }
}

/*
 * Decides when rewarded and interstitial ads may load and play, using rule values read from Swrve
 * resources and per-player counters kept in the save data. OnSwrveResourcesUpdated fills the
 * static rule sets and then, only once, starts two polling coroutines that ask the AdService to
 * load an ad whenever the rules allow it. PlayRewardedVideo mutes the music, starts a timeout and
 * hands the ad to the AdService. OnRewardedVideoFinished is reached either by the service callback
 * or by the timeout; it updates and saves the view counters before calling the caller back. Init
 * must run first, because most static members read the instance without a null check.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Sony
{
	/// <summary>
	/// There is one active instance, registered by Init. The static API reaches the AdService and
	/// the coroutines through that instance.
	/// </summary>
	public class Advertising : MonoBehaviour
	{
		public const string TargetedAdsConsentPopupShownPlayerprefsKey = "TargetedAdsConsentPopupShown";
		/// <summary>
		/// Set by the first Init call. Static members other than UseInGameBanners dereference it
		/// directly, so calling them before Init throws NullReferenceException.
		/// </summary>
		private static Advertising instance;
		/// <summary>
		/// Holds the callback of the latest PlayRewardedVideo call. A new play overwrites it.
		/// </summary>
		private Action<bool> onRewardedAdFinished;
		/// <summary>
		/// Makes sure the polling coroutines start only once, however many times the resources
		/// update.
		/// </summary>
		private bool adLoadsInvoked;
		/// <summary>
		/// Set after a rewarded play so that the next pre-level interstitial is skipped.
		/// PlayInterstitial clears it.
		/// </summary>
		private bool doSkipOneInterstitialPlay;
		private float userSavedVolume = 1f;
		/// <summary>
		/// True from PlayRewardedVideo until the first completion path runs. It is the guard that
		/// lets the finish logic run only once.
		/// </summary>
		private bool isWatchingAds;
		private string currentAdReward;
		/// <summary>
		/// The pending timeout coroutine, or null when there is none.
		/// </summary>
		private Coroutine activeCoroutine;
		/// <summary>
		/// Chooses which counter set OnRewardedVideoFinished updates, because every rewarded play
		/// uses the shared ANYREWARDED slot.
		/// </summary>
		private AdLocation currentPlacement;
		/// <summary>
		/// The three rule sets below are static and are written only by OnSwrveResourcesUpdated. If
		/// no resource group is marked in use, the earlier values stay.
		/// </summary>
		private static RewardedAdRules rewardedAdRules;
		private static SmurfberryAdRules smurfberryAdRules;
		private static InterstitialRules interstitialRules;
		private AdService adService;
		/// <summary>
		/// An empty value means "not computed yet". If the lookup itself finds no cohort, the scan
		/// runs again on every analytics event.
		/// </summary>
		private string rewardedAdABCohort = string.Empty;

		private static QuameVio.Lannodex.SmurfsSaveService SaveService => QuameVio.Lannodex.SmurfsSaveService.Instance;
		private static QuameVio.Lannodex.SmurfsPlayerData PlayerData => SaveService.playerData;

		private void Start()
		{
			// MuteBGM writes the saved volume to PlayerPrefs on disk. If a session ended while an
			// ad had the music muted, the key is still there and the volume is put back here.
			RestoreBGM();
		}

		public void Init()
		{
			// Only the first call registers. Later calls, on this object or any other, change
			// nothing.
			if (instance == null)
			{
				instance = this;
				// The AdService must sit on the same GameObject as this component.
				adService = gameObject.GetComponent<AdService>();
				if (adService == null)
				{
					Debug.LogError("Null AdService.");
				}
				return;
			}
		}

		public static void ShowGdprConsentDialog(Action onConsentPopupFailed, Action<bool> onConsentPopupCompleted)
		{
			instance.adService.ShowGdprConsentDialog(onConsentPopupFailed, onConsentPopupCompleted);
		}

		/// <summary>
		/// Polls every 1.13 s. It requests the single shared ANYREWARDED ad as soon as any one of
		/// the three placement groups passes its rules.
		/// </summary>
		private IEnumerator KeepRewardedAdLoaded()
		{
			Debug.Log("Starting KeepRewardedAdLoaded()");
			while (true)
			{
				yield return new WaitForSeconds(1.13f);
				// Skipping while an ad is loaded or loading prevents duplicate load requests.
				if (adService.IsRewardedAdLoaded || adService.IsRewardedAdLoading)
				{
					continue;
				}
				if (AreRewardedAdRequirementsMet(AdLocation.COLLECTIONCOINS) || AreRewardedAdRequirementsMet(AdLocation.ANYREWARDED) || AreRewardedAdRequirementsMet(AdLocation.POSTLEVELDOUBLESMURFBERRY))
				{
					adService.RequestRewardedVideo(AdLocation.ANYREWARDED);
				}
			}
		}

		/// <summary>
		/// Applies one of three rule sets: collection, double-berries, or the general rules for
		/// every other placement. This check also writes to the save data, resetting expired
		/// counters, so it is not a pure query.
		/// </summary>
		private bool AreRewardedAdRequirementsMet(AdLocation placement)
		{
			// The order matters here: SaveService is tested before PlayerData is read, because
			// PlayerData dereferences SaveService.
			if (!QuameVio.Lannodex.SmurfsSaveService.cloudSyncSuccessful || SaveService == null || PlayerData == null || !instance.adService.IsInitialized)
			{
				return false;
			}
			if (placement == AdLocation.COLLECTIONCOINS)
			{
				if (PlayerData.rvLastViewTimeCollection.AddMinutes((double)rewardedAdRules.collectionTimer) < DateTimeOffset.Now)
				{
					PlayerData.rvCollectionViews = 0;
				}
				// The save runs on every collection check, even when nothing has changed, and the
				// loader calls this check every 1.13 s.
				SaveService.Save(false);
				if (rewardedAdRules.collectionMinimumLevel > PlayerData.lastLevelCompleted)
				{
					GarriVan.Log(instance, "Rewarded Ad load aborted: Not past required level for collection ad.");
					return false;
				}
				if (PlayerData.rvCollectionViews >= rewardedAdRules.collectionMaxViews)
				{
					GarriVan.Log(instance, "Rewarded Ad load aborted: Too many collection ad views.");
					return false;
				}
			}
			else
			{
				if (placement == AdLocation.POSTLEVELDOUBLESMURFBERRY)
				{
					TimeSpan berriesTimeSinceInstall = DateTime.Now - PlayerData.timeOfInstall;
					if (berriesTimeSinceInstall.TotalHours < (double)smurfberryAdRules.minHrsSinceInstallToView)
					{
						return false;
					}
					if (smurfberryAdRules.minimumLevel > PlayerData.lastLevelCompleted)
					{
						GarriVan.Log(instance, "Rewarded Ad load aborted: Not past required level.");
						return false;
					}
					DateTime rvLastViewTimeDoubleBerries = PlayerData.rvLastViewTimeDoubleBerries;
					int berriesViewsToday;
					// Views are counted per local calendar date. On a new day the count is zeroed
					// in memory only; this branch does not save it.
					if (rvLastViewTimeDoubleBerries.Date == DateTime.Now.Date)
					{
						berriesViewsToday = PlayerData.rvViewsTodayDoubleBerries;
					}
					else
					{
						berriesViewsToday = 0;
						PlayerData.rvViewsTodayDoubleBerries = 0;
					}
					if (berriesViewsToday >= smurfberryAdRules.sharedViewsPerDay)
					{
						GarriVan.Log(instance, "Rewarded Ad load aborted: Too many views today.");
						return false;
					}
					// The cooldown is sharedTimer minutes after the last view, and the boundary
					// counts as blocked. Example: with 30 minutes and a last view at 14:00, loads
					// pass only after 14:30.
					if (DateTimeOffset.Now <= PlayerData.rvLastViewTimeDoubleBerries.AddMinutes((double)smurfberryAdRules.sharedTimer))
					{
						GarriVan.Log(instance, "Rewarded Ad load aborted: Cooldown not yet completed.");
						return false;
					}
					return true;
				}
				// The general rules cover every other placement, ANYREWARDED included.
				TimeSpan timeSinceInstall = DateTime.Now - PlayerData.timeOfInstall;
				if (timeSinceInstall.TotalHours < (double)rewardedAdRules.minHrsSinceInstallToView)
				{
					return false;
				}
				if (rewardedAdRules.minimumLevel > PlayerData.lastLevelCompleted)
				{
					GarriVan.Log(instance, "Rewarded Ad load aborted: Not past required level.");
					return false;
				}
				DateTimeOffset rvLastViewTime = PlayerData.rvLastViewTime;
				int viewsToday;
				// The last view time is a DateTimeOffset, so its Date is taken in its own stored
				// offset and compared with the local date of now.
				if (rvLastViewTime.Date == DateTimeOffset.Now.Date)
				{
					viewsToday = PlayerData.rvViewsToday;
				}
				else
				{
					viewsToday = 0;
					PlayerData.rvViewsToday = 0;
				}
				if (viewsToday >= rewardedAdRules.sharedViewsPerDay)
				{
					GarriVan.Log(instance, "Rewarded Ad load aborted: Too many views today.");
					return false;
				}
				if (DateTimeOffset.Now <= PlayerData.rvLastViewTime.AddMinutes((double)rewardedAdRules.sharedTimer))
				{
					GarriVan.Log(instance, "Rewarded Ad load aborted: Cooldown not yet completed.");
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// A placement is ready when it is enabled, its rules pass, and the shared rewarded ad is
		/// already loaded. It does not start a load itself.
		/// </summary>
		public static bool IsPlacementReady(AdLocation placement)
		{
			if (!IsPlacementEnabled(placement))
			{
				GarriVan.Log(instance, "Rewarded Ad load aborted: Placement not enabled.");
				return false;
			}
			if (!instance.AreRewardedAdRequirementsMet(placement))
			{
				return false;
			}
			if (instance.adService.IsRewardedAdLoaded)
			{
				return true;
			}
			return false;
		}

		public static bool IsPlacementEnabled(AdLocation placement)
		{
			// ANYREWARDED and the interstitial locations fall through to false.
			switch (placement)
			{
			case AdLocation.PRELEVELBOOSTER:
			case AdLocation.PRERANDOMBOOSTER:
				return rewardedAdRules.allowPrelevelBooster;
			case AdLocation.SECONDCHANCE:
				return rewardedAdRules.allowSecondChance;
			case AdLocation.INGAMEBOOSTER:
				return rewardedAdRules.allowIngameBooster;
			case AdLocation.OUTOFHEARTS:
				return rewardedAdRules.allowOutOfHearts;
			case AdLocation.COLLECTIONCOINS:
				return rewardedAdRules.allowCollectionCoins;
			case AdLocation.POSTLEVELDOUBLESMURFBERRY:
				return rewardedAdRules.allowEndLevelDoubleSmurfberry;
			default:
				return false;
			}
		}

		/// <summary>
		/// Nothing happens if the AdService is not initialized, and then the callback is never
		/// invoked.
		/// </summary>
		public static void PlayRewardedVideo(AdLocation placement, string reward, Action<bool> onVideoFinished)
		{
			if (instance.adService.IsInitialized)
			{
				instance.currentPlacement = placement;
				instance.currentAdReward = reward;
				instance.onRewardedAdFinished = onVideoFinished;
				QuameVio.Popups.NewPopupService.Instance.LoadingIndicatorVisible = true;
				instance.MuteBGM();
				// If neither the service callback nor an app pause arrives within 5 s, the timeout
				// ends the play as not watched.
				instance.StartRewardVideoTimeout(isRewardView: false);
				instance.isWatchingAds = true;
				instance.adService.PlayRewardedVideo(AdLocation.ANYREWARDED, instance.OnRewardedVideoFinished);
				instance.LogAnalyticsEvent(AdEventType.STARTED, instance.currentPlacement);
				instance.doSkipOneInterstitialPlay = true;
			}
		}

		/// <summary>
		/// On mobile, a full-screen ad usually pauses the app. The pause stops the 5 s timer. On
		/// resume, a new 5 s timer reports the view as watched unless the service reports first.
		/// </summary>
		private void OnApplicationPause(bool isPaused)
		{
			if (isWatchingAds)
			{
				if (isPaused)
				{
					if (activeCoroutine != null)
					{
						StopCoroutine(activeCoroutine);
						activeCoroutine = null;
					}
				}
				else
				{
					StartRewardVideoTimeout(isRewardView: true);
				}
			}
		}

		private void StartRewardVideoTimeout(bool isRewardView)
		{
			activeCoroutine = StartCoroutine(RewardVideoTimeoutCoroutine(5f, isRewardView));
		}

		private IEnumerator RewardVideoTimeoutCoroutine(float timeOut, bool isRewardView)
		{
			yield return new WaitForSeconds(timeOut);
			OnRewardedVideoFinished(isRewardView);
			activeCoroutine = null;
		}

		/// <summary>
		/// Reached from the ad service callback or from the timeout, whichever comes first;
		/// the cleared watching flag keeps the other path from running again.
		/// </summary>
		private void OnRewardedVideoFinished(bool didWatch)
		{
			if (!instance.isWatchingAds)
			{
				return;
			}
			instance.isWatchingAds = false;
			if (activeCoroutine != null)
			{
				StopCoroutine(activeCoroutine);
				activeCoroutine = null;
			}
			instance.RestoreBGM();
			if (didWatch)
			{
				if (instance.currentPlacement == AdLocation.COLLECTIONCOINS)
				{
					PlayerData.rvCollectionViews++;
					if (PlayerData.rvCollectionViews == 1)
					{
						PlayerData.rvLastViewTimeCollection = DateTimeOffset.Now;
					}
				}
				else if (instance.currentPlacement == AdLocation.POSTLEVELDOUBLESMURFBERRY)
				{
					PlayerData.rvViewsTodayDoubleBerries++;
					PlayerData.rvLastViewTimeDoubleBerries = DateTime.Now;
				}
				else
				{
					PlayerData.rvViewsToday++;
					PlayerData.rvLastViewTime = DateTimeOffset.Now;
				}
				// The counters are saved before the caller's callback runs, so a granted reward is
				// already counted on disk.
				SaveService.Save(false);
				LogAnalyticsEvent(AdEventType.REWARDED, currentPlacement);
			}
			else
			{
				GarriVan.Log(this, "Video view was not completed. Will not reward. (If in Editor, this is a test)");
				LogAnalyticsEvent(AdEventType.SKIPPED, currentPlacement);
			}
			QuameVio.Popups.NewPopupService.Instance.LoadingIndicatorVisible = false;
			if (onRewardedAdFinished != null)
			{
				onRewardedAdFinished(didWatch);
			}
		}

		/// <summary>
		/// Polls every 1.04 s and backs off when it is blocked: 60 s when interstitials are
		/// disabled, 120 s inside the purchase grace period, and 10 s below the age requirement.
		/// </summary>
		private IEnumerator KeepInterstitialLoaded()
		{
			while (true)
			{
				yield return new WaitForSeconds(1.04f);
				if (!interstitialRules.enabled)
				{
					GarriVan.Log(this, "Interstitial load aborted: Interstitials not enabled");
					yield return new WaitForSeconds(60f);
					continue;
				}
				// Finds the newest purchase. With an empty history the date stays MinValue, so the
				// grace check never blocks. Example: iapGracePeriod 3 and a purchase 2 days ago
				// block loading.
				DateTime mostRecentPurchaseDate = DateTime.MinValue;
				for (int i = 0; i < SaveService.playerData.iapPurchaseHistory.Count; i++)
				{
					if (SaveService.playerData.iapPurchaseHistory[i].date > mostRecentPurchaseDate)
					{
						mostRecentPurchaseDate = SaveService.playerData.iapPurchaseHistory[i].date;
					}
				}
				if (mostRecentPurchaseDate > DateTime.Now.AddDays(-interstitialRules.iapGracePeriod))
				{
					GarriVan.Log(this, "Interstitial load aborted: Within IAP grace period.");
					yield return new WaitForSeconds(120f);
					continue;
				}
				TimeSpan timeSinceInstall = DateTime.Now - PlayerData.timeOfInstall;
				// minimumAgeInDays is converted to hours. For example, 2 days require 48 hours
				// since install.
				if (timeSinceInstall.TotalHours < (float)(interstitialRules.minimumAgeInDays * 24))
				{
					GarriVan.Log(this, "Interstitial load aborted: Player age requirement not reached");
					yield return new WaitForSeconds(10f);
				}
				else if (adService.IsInterstitialLoaded || adService.IsInterstitialLoading)
				{
					GarriVan.Log(this, "Interstial load aborted: Already loaded or currently loading");
				}
				else if (PlayerData.lastLevelCompleted < interstitialRules.minimumLevel)
				{
					GarriVan.Log(this, "Interstitial load aborted: Minumum level requirement not reached");
				}
				else
				{
					// The daily count resets on a new UTC date. The reset happens in memory only;
					// it is saved when a later interstitial succeeds.
					if (PlayerData.interstitialLastViewTime.Date != DateTimeOffset.UtcNow.Date)
					{
						PlayerData.interstitialViewsToday = 0;
					}
					else if (PlayerData.interstitialViewsToday >= interstitialRules.maxViewsPerDay)
					{
						GarriVan.Log(this, "Interstitial load aborted: Too many views today");
						// continue goes straight back to the 1.04 s wait.
						continue;
					}
					// At least playsPerView plays must have passed since the last view. The
					// success handler in PlayInterstitial sets this count back to 0.
					if (PlayerData.interstitialPlaysSinceView < interstitialRules.playsPerView)
					{
						GarriVan.Log(this, "Interstitial load aborted: Cooldown not yet reached");
					}
					else
					{
						adService.RequestInterstitial();
					}
				}
			}
		}

		/// <summary>
		/// Returns true only when display was handed to the AdService. The view counters change
		/// only if the service later invokes the success handler.
		/// </summary>
		public static bool PlayInterstitial(int placement)
		{
			if (!interstitialRules.enabled)
			{
				GarriVan.Log(instance, "Aborting interstitial display: Interstitials not enabled");
				return false;
			}
			// Placement 0 is the pre-level location, any other value the post-level location; it must
			// match the configured location number.
			AdLocation adEvent = ((placement == 0) ? AdLocation.INTERSTITIAL_PRELVL : AdLocation.INTERSTITIAL_POSTLVL);
			if (placement != interstitialRules.location)
			{
				GarriVan.Log(instance, "Aborting interstitial display: Placement not enabled.");
				return false;
			}
			// Only the pre-level location consumes the skip flag set by a rewarded ad, so a post-level
			// interstitial can still play right after one.
			if (placement == 0 && instance.doSkipOneInterstitialPlay)
			{
				GarriVan.Log(instance, "Aborting interstitial display: Just watched a rewarded ad.");
				instance.doSkipOneInterstitialPlay = false;
				instance.LogAnalyticsEvent(AdEventType.SKIPPED, adEvent);
				return false;
			}
			// This grace period is the end date set by UpdateInterstitialGracePeriod. It is
			// separate from the purchase-history grace period that the loader checks.
			if (PlayerData.interstitialGracePeriodEndDate > DateTime.UtcNow)
			{
				GarriVan.Log(instance, "Aborting interstitial display: Within IAP grace period.");
				return false;
			}
			// The handler runs only when the AdService reports a successful display. It resets the
			// plays-since-view count the loader requires and advances the daily count in UTC.
			Action handlePlaySuccessful = delegate
			{
				PlayerData.interstitialPlaysSinceView = 0;
				PlayerData.interstitialViewsToday++;
				PlayerData.interstitialLastViewTime = DateTimeOffset.UtcNow;
				SaveService.Save(false);
			};
			if (instance.adService.IsInterstitialLoaded)
			{
				instance.LogAnalyticsEvent(AdEventType.STARTED, adEvent);
				GarriVan.Log(instance, "Displaying interstitial");
				instance.adService.DisplayInterstitial(handlePlaySuccessful);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Purchases stack. Example: an end date 5 days ahead plus a 7-day product gives 12 days
		/// ahead. If the end date has already passed, the days are counted from now.
		/// </summary>
		public static void UpdateInterstitialGracePeriod(string productID)
		{
			int productIapDays = GameConstants.GetInterstitialGracePeriod(productID);
			DateTime current = PlayerData.interstitialGracePeriodEndDate;
			if (current < DateTime.UtcNow)
			{
				PlayerData.interstitialGracePeriodEndDate = DateTime.UtcNow.AddDays(productIapDays);
			}
			else
			{
				PlayerData.interstitialGracePeriodEndDate = current.AddDays(productIapDays);
			}
			SaveService.Save(false);
		}

		public static bool UseInGameBanners
		{
			get
			{
				// This is the only static member that tolerates a missing instance: it returns
				// false before Init.
				if (!(instance != null))
				{
					return false;
				}
				return rewardedAdRules.useInGameBanners;
			}
		}

		private void MuteBGM()
		{
			// The current volume is written to disk before muting. RestoreBGM deletes the key, so
			// each mute is restored once, even across a restart.
			PlayerPrefs.SetFloat("AdsSavedBgmVolume", AudioManager.instance.bgmVolume);
			PlayerPrefs.Save();
			AudioManager.instance.SetBackgroundMusicVolume(0f);
		}

		private void RestoreBGM()
		{
			if (PlayerPrefs.HasKey("AdsSavedBgmVolume"))
			{
				float savedBGMVolume = PlayerPrefs.GetFloat("AdsSavedBgmVolume");
				AudioManager.instance.SetBackgroundMusicVolume(savedBGMVolume);
				PlayerPrefs.DeleteKey("AdsSavedBgmVolume");
			}
		}

		/// <summary>
		/// adLocation is stored as the enum value, while the trigger is stored as its name string.
		/// The reward and error entries are added only when they are non-empty.
		/// </summary>
		private void LogAnalyticsEvent(AdEventType triggerType, AdLocation adLocation, string rewardType = null, string error = null)
		{
			Dictionary<string, object> analyticsData = new Dictionary<string, object>();
			analyticsData.Add("adLocation", adLocation);
			analyticsData.Add("adEventTrigger", triggerType.ToString());
			analyticsData.Add("abCohort", GetRewardedAdABCohort());
			if (!string.IsNullOrEmpty(rewardType))
			{
				analyticsData.Add("adReward", rewardType);
			}
			if (!string.IsNullOrEmpty(error))
			{
				analyticsData.Add("adError", error);
			}
			Analytics.Custom_Event("advertising", analyticsData);
		}

		/// <summary>
		/// Scans AB_COHORT_1 to 20. The first value containing "Payer" wins at once; otherwise the
		/// last value containing "Nonpayer" is used. Contains is case-sensitive, so "Nonpayer" does
		/// not match "Payer".
		/// </summary>
		private string GetRewardedAdABCohort()
		{
			if (rewardedAdABCohort != string.Empty)
			{
				return rewardedAdABCohort;
			}
			string cohort = string.Empty;
			for (int i = 1; i <= 20; i++)
			{
				string cohortVal = string.Empty;
				if (GameConstants.TryGetString("AB_COHORT_" + i, out cohortVal))
				{
					if (cohortVal.Contains("Payer"))
					{
						cohort = cohortVal;
						break;
					}
					if (cohortVal.Contains("Nonpayer"))
					{
						cohort = cohortVal;
					}
				}
			}
			rewardedAdABCohort = cohort;
			return rewardedAdABCohort;
		}

		/// <summary>
		/// Reads four rule groups, taking in each the first resource whose in-use flag is set, then
		/// starts the polling coroutines once. Any exception skips every later step, including the
		/// coroutine start, until the next update.
		/// </summary>
		public static void OnSwrveResourcesUpdated()
		{
			try
			{
				SwrveUnity.ResourceManager.SwrveResourceManager swrveResources = SwrveComponent.Instance.SDK.ResourceManager;
				string adResourceInUse = string.Empty;
				for (int j = 1; j < 4; j++)
				{
					string interstitialResourceKey = "IAD_RULES_CONDITIONS_" + j;
					// Groups mark "in use" differently: interstitial and general conditions use
					// the int 1, collection uses the string "true", and berries accept "true" or
					// "1".
					if (swrveResources.GetResourceAttribute<int>(interstitialResourceKey, "resourceInUse", 0) == 1)
					{
						adResourceInUse = interstitialResourceKey;
						break;
					}
				}
				if (adResourceInUse != string.Empty)
				{
					interstitialRules.enabled = Convert.ToInt32(swrveResources.GetResourceAttribute(adResourceInUse, "enabled", "0")) == 1;
					interstitialRules.minimumLevel = Convert.ToInt32(swrveResources.GetResourceAttribute(adResourceInUse, "minimumLevel", "0"));
					interstitialRules.minimumAgeInDays = Convert.ToInt32(swrveResources.GetResourceAttribute(adResourceInUse, "minimumAgeInDays", "0"));
					// Missing attributes fall back to these defaults. For example, maxViewsPerDay
					// becomes 999 and playsPerView becomes 3.
					interstitialRules.maxViewsPerDay = Convert.ToInt32(swrveResources.GetResourceAttribute(adResourceInUse, "maxViewsPerDay", "999"));
					interstitialRules.playsPerView = Convert.ToInt32(swrveResources.GetResourceAttribute(adResourceInUse, "playsPerView", "3"));
					interstitialRules.location = Convert.ToInt32(swrveResources.GetResourceAttribute(adResourceInUse, "location", "0"));
					interstitialRules.iapGracePeriod = Convert.ToInt32(swrveResources.GetResourceAttribute(adResourceInUse, "iapGracePeriod", "0"));
				}
				else
				{
					GarriVan.Error(instance, "No interstitial ad rules resource in use!");
				}
				rewardedAdRules.allowIngameBooster = Convert.ToBoolean(swrveResources.GetResourceAttribute("RAD_RULES_STATES", "allowIngameBooster", "false"));
				rewardedAdRules.allowOutOfHearts = Convert.ToBoolean(swrveResources.GetResourceAttribute("RAD_RULES_STATES", "allowOutOfHearts", "false"));
				rewardedAdRules.allowPrelevelBooster = Convert.ToBoolean(swrveResources.GetResourceAttribute("RAD_RULES_STATES", "allowPrelevelBooster", "false"));
				rewardedAdRules.allowSecondChance = Convert.ToBoolean(swrveResources.GetResourceAttribute("RAD_RULES_STATES", "allowSecondChance", "false"));
				rewardedAdRules.allowCollectionCoins = Convert.ToBoolean(swrveResources.GetResourceAttribute("RAD_RULES_STATES", "allowCollectionCoins", "false"));
				rewardedAdRules.allowEndLevelDoubleSmurfberry = Convert.ToBoolean(swrveResources.GetResourceAttribute("RAD_RULES_STATES", "allowEndLevelDoubleSmurfberry", "false"));
				rewardedAdRules.useInGameBanners = Convert.ToBoolean(swrveResources.GetResourceAttribute("RAD_RULES_STATES", "useInGameBanners", "false"));
				adResourceInUse = string.Empty;
				for (int k = 1; k < 5; k++)
				{
					string resourceIndex = "RAD_RULES_CONDITIONS";
					// The first index has no suffix: k = 1 gives "RAD_RULES_CONDITIONS" and k = 2
					// gives "RAD_RULES_CONDITIONS_2".
					if (k != 1)
					{
						resourceIndex = resourceIndex + "_" + k;
					}
					if (swrveResources.GetResourceAttribute(resourceIndex, "resourceInUse", 0) == 1)
					{
						adResourceInUse = resourceIndex;
						break;
					}
				}
				if (adResourceInUse != string.Empty)
				{
					rewardedAdRules.minHrsSinceInstallToView = Convert.ToInt32(swrveResources.GetResourceAttribute(adResourceInUse, "minHrsSinceInstallToView", "0"));
					rewardedAdRules.sharedViewsPerDay = Convert.ToInt32(swrveResources.GetResourceAttribute(adResourceInUse, "sharedMaxViewsPerDay", "0"));
					rewardedAdRules.sharedTimer = Convert.ToInt32(swrveResources.GetResourceAttribute(adResourceInUse, "sharedTimer", "0"));
					rewardedAdRules.minimumLevel = Convert.ToInt32(swrveResources.GetResourceAttribute(adResourceInUse, "minimumLevel", "10"));
				}
				else
				{
					GarriVan.Error(instance, "No general rewarded ad rules resource in use!");
				}
				adResourceInUse = string.Empty;
				for (int l = 1; l < 3; l++)
				{
					string resourceIndex2 = "RAD_RULES_COLLECTION";
					if (l != 1)
					{
						resourceIndex2 = resourceIndex2 + "_" + l;
					}
					if (swrveResources.GetResourceAttribute(resourceIndex2, "resourceInUse", "false") == "true")
					{
						adResourceInUse = resourceIndex2;
						break;
					}
				}
				if (adResourceInUse != string.Empty)
				{
					rewardedAdRules.collectionTimer = Convert.ToInt32(swrveResources.GetResourceAttribute(adResourceInUse, "cadence", 60));
					rewardedAdRules.collectionMaxViews = Convert.ToInt32(swrveResources.GetResourceAttribute(adResourceInUse, "maxViews", 0));
					rewardedAdRules.collectionMinimumLevel = Convert.ToInt32(swrveResources.GetResourceAttribute(adResourceInUse, "minimumLevel", 0));
				}
				else
				{
					GarriVan.Error(instance, "No collection ad rules resource in use!");
				}
				adResourceInUse = string.Empty;
				// This loop has no fixed limit. It stops at the first missing key, so if _1 and _3
				// exist but _2 does not, _3 is never checked.
				for (int i = 1; ; i++)
				{
					string resourceIndex3 = "RAD_RULES_BERRIES_" + i;
					if (!swrveResources.UserResources.ContainsKey(resourceIndex3))
					{
						break;
					}
					string armValue = swrveResources.GetResourceAttribute(resourceIndex3, "resourceInUse", "false");
					if (armValue == "true" || armValue == "1")
					{
						adResourceInUse = resourceIndex3;
						break;
					}
				}
				if (adResourceInUse != string.Empty)
				{
					smurfberryAdRules.minHrsSinceInstallToView = Convert.ToInt32(swrveResources.GetResourceAttribute(adResourceInUse, "minHrsSinceInstallToView", "0"));
					smurfberryAdRules.sharedViewsPerDay = Convert.ToInt32(swrveResources.GetResourceAttribute(adResourceInUse, "sharedMaxViewsPerDay", "0"));
					smurfberryAdRules.sharedTimer = Convert.ToInt32(swrveResources.GetResourceAttribute(adResourceInUse, "sharedTimer", "0"));
					smurfberryAdRules.minimumLevel = Convert.ToInt32(swrveResources.GetResourceAttribute(adResourceInUse, "minimumLevel", "10"));
				}
				else
				{
					GarriVan.Error(instance, "No smurfberry ad rules resource in use!");
				}
				// Later updates only refresh the rules. The running coroutines read the static
				// rules on every tick, so new values take effect without a restart.
				if (instance.adLoadsInvoked)
				{
					return;
				}
				instance.adLoadsInvoked = true;
				// Each ad kind has its own child-lock constant, so one loop can run while the
				// other is blocked for minors.
				if (GameConstants.GetInt("CHILDLOCK_INTERSTITIALS") == 1 && CoppaCompliance.IsMinor)
				{
					Debug.Log("\nCannot show interstitial ads to minors.");
				}
				else
				{
					instance.StartCoroutine(instance.KeepInterstitialLoaded());
				}
				if (GameConstants.GetInt("CHILDLOCK_REWARDED") == 1 && CoppaCompliance.IsMinor)
				{
					Debug.Log("\nCannot show rewarded ads to minors.");
				}
				else
				{
					instance.StartCoroutine(instance.KeepRewardedAdLoaded());
				}
			}
			catch (Exception e)
			{
				GarriVan.Error(instance, "OnSwrveResourcesUpdated received " + e + ": " + e.Message);
			}
		}
	}
}

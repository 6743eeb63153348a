/*
 * Keeps one persistent initializer that calls Init on its sibling service components in a fixed
 * order, then waits for the age gate to be set. Once it is, the coroutine picks the analytics user
 * id and sets up Swrve and Analytics with it. It then starts DataCollection and sends the age and
 * Facebook email details, once each per install. Start opens the Swrve session and checks the
 * device clock against server time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Facebook.Unity;
using QuameVio;

namespace Sony {
	public class SonyInitializer : MonoBehaviour {

		static SonyInitializer instance = default;
		
		/// <summary>
		/// A second copy destroys its own GameObject. The first survives scene loads.
		/// </summary>
		void Awake() {
			if (instance != null) {
				GameObject.Destroy(this.gameObject);
			} else {
				instance = this;
				DontDestroyOnLoad(gameObject);

				//Util
				GetComponent<GarriVan>().Init();
				GetComponent<GameConstants>().Init();
				GetComponent<Advertising>().Init();
				GetComponent<SonyUtility>().Init();
				GetComponent<Deeplinks>().Init();
				GetComponent<IapVerification>().Init();

				GetComponent<IAM>().Init();
				GetComponent<LocalNotifications>().Init();

				GetComponentInChildren<TapjoyOfferwallManager>().Init();

				//Comes before anything involving analytics or tracking

				//Territory
				GDPRCompliance.CheckIfInEU();

				StartCoroutine(InitServices());
			}
		}

		IEnumerator InitServices() { //must come in the order below
			while (!CoppaCompliance.AgeSet) yield return null;

			// The choice is made once and kept. A fresh install, with no LatestPlayedVersion, gets
			// 0. A launch on a new version gets 1. A launch on the same version stores nothing and
			// defaults to 0. This runs before Analytics.Init, so it sees the version from the
			// previous launch.
			if (!PlayerPrefs.HasKey("ShallUseDeprecatedAnalyticsId")) {
				if (!PlayerPrefs.HasKey("LatestPlayedVersion")) {
					PlayerPrefs.SetInt("ShallUseDeprecatedAnalyticsId", 0);
				} else if (PlayerPrefs.GetString("LatestPlayedVersion") != CurrentBundleVersion.version) {
					PlayerPrefs.SetInt("ShallUseDeprecatedAnalyticsId", 1);
				}
			}
			int deprecatedIdMarker = PlayerPrefs.GetInt("ShallUseDeprecatedAnalyticsId", 0);
			// Marker 1 keeps the device's unique identifier; marker 0 uses the hashed device id.
			string idTouse = deprecatedIdMarker == 1 ? UnityEngine.SystemInfo.deviceUniqueIdentifier : QuameVio.Lannodex.SmurfsSaveService.GetHashedDeviceId();

			LogIt.Log("Will use " + (deprecatedIdMarker != 0 ? "OLD" : "NEW") + " ID for analytics.\nUsing: " + idTouse);

			//Analytics
			InitSwrve(idTouse);
			// Swrve and Analytics receive the same id, so both see the same user.
			GetComponent<Analytics>().Init(idTouse);

			while (!DataCollection.IsInitialized) yield return null;
			DataCollection.STAGE stageToUse = DataCollection.STAGE.PROD;
			// DataCollection always gets the hashed device id, whichever id analytics uses.
			DataCollection.Init(QuameVio.Lannodex.SmurfsSaveService.GetHashedDeviceId(), "smurfs", CurrentBundleVersion.version,stageToUse);

			// The minor flag is sent only once per install.
			if (!PlayerPrefs.HasKey("PII_AgeSet")) {
				DataCollection.TrackUserAge(CoppaCompliance.IsMinor);
				PlayerPrefs.SetInt("PII_AgeSet", 1);
				PlayerPrefs.Save();
			}

			// The flag is set only after a valid email arrives, so a launch without one tries
			// again next time.
			if (!PlayerPrefs.HasKey("PII_FacebookInfoSet")) {
				StartCoroutine(GetUserInfoFromFacebook());
			}
		}

		void InitSwrve(string swrveId) {
			var swrveConfig = new SwrveUnity.SwrveConfig();
			swrveConfig.EventsServer = string.Empty;
			swrveConfig.ContentServer = string.Empty;
			swrveConfig.AppStore = string.Empty;
			swrveConfig.UserId = swrveId;
			swrveConfig.GCMSenderId = Keys.SWRVE_GCM_SENDER_ID;
			swrveConfig.AndroidPushNotificationTitle = Keys.SWRVE_GCM_PUSH_TITLE;
			swrveConfig.AndroidPushNotificationIconId = "house_small_icon";
			swrveConfig.PushNotificationEnabled = true;
			swrveConfig.DefaultAndroidChannel = new SwrveUnity.AndroidChannel(Keys.SWRVE_ANDROID_NOTIF_CHANNEL, Keys.SWRVE_ANDROID_NOTIF_CHANNEL, SwrveUnity.AndroidChannel.ImportanceLevel.Default);

			SwrveLog.Level = SwrveLog.LogLevel.Error;
			try {
				// If the disk is full the early return skips the resource callbacks and the
				// listener setup below.
				SwrveComponent.Instance.Init(Keys.SWRVE_APP_ID, Keys.SWRVE_API_KEY, swrveConfig);
			} catch (System.IO.IOException) {
				LogIt.Error(this, "Swrve failed to initialize. Disk full.");
				return;
			}

			SwrveComponent.Instance.SDK.ResourcesUpdatedCallback += GameConstants.OnSwrveResourcesUpdated;
			SwrveComponent.Instance.SDK.ResourcesUpdatedCallback += Advertising.OnSwrveResourcesUpdated;
			SwrveComponent.Instance.SDK.GlobalMessageListener = new SwrveMessageListener();
			SwrveComponent.Instance.SDK.GlobalCustomButtonListener = new SwrveButtonListener();
			SwrveComponent.Instance.SDK.PushNotificationListener = new SwrvePushNotificationListener();
		}

		/// <summary>
		/// The "sessionStart" Swrve event is sent on every launch.
		/// </summary>
		void Start() {
			SwrveComponent.Instance.SDK.NamedEvent("sessionStart", null);
			Analytics.Load_Track(LoadTimeTrackType.LAUNCH_TITLE, Time.time);
			StartCoroutine(CheckIfUserCheatingTime());
		}

		
		IEnumerator CheckIfUserCheatingTime() {
			while (!ServerTime.isServerTimeFetched) {
				yield return new WaitForSeconds(5);
			}

			// Polls every 5 seconds. A device clock 40 minutes ahead gives a difference of -40
			// minutes; its absolute value 40 is above 29, so "timeCheated" is sent.
			TimeSpan timeDiff = ServerTime.GetCurrentServerDateTime() - DateTime.UtcNow;

			//it could be off in the positive or negative direction, inform if either exceeds the tolerance
			if (Mathf.Abs((float)timeDiff.TotalMinutes) > 29f) {
				Analytics.Basic_Event("timeCheated");
			}
		}
		
		//GRAB SORT OF PII FROM USER
		IEnumerator GetUserInfoFromFacebook() {
			//NOTE! This must be requested as user.email in the context of what is asked for in the Call
			//So it must also come after a CallAPI that has the params fields=email
			while (!FbService.instance.IsLoggedIn) {
				yield return null;
			}
			if (string.IsNullOrEmpty(FbService.instance.UserID)) {
				LogIt.Error("FacebookButton", "null UserID");
				yield break;
			}
			LogIt.Log(Time.frameCount + " Attempting to get email for SELRONEX PII with userId " + FbService.instance.UserID);
			// The email arrives only because the request asks for fields=email.
			// HandleEmailCallback handles the result.
			FbService.instance.CallAPI("/" + FbService.instance.UserID + "?fields=email", Facebook.Unity.HttpMethod.GET, HandleEmailCallback);
		}

		void HandleEmailCallback(IGraphResult result) {
			LogIt.Log(Time.frameCount + " Got result from facebook for Sony PII.");
			if (result != null && result.ResultDictionary != null) {
				object emailStringObject = null;
				if (result.ResultDictionary.TryGetValue("email", out emailStringObject)) {
					string emailReturned = emailStringObject as string;
					if (string.IsNullOrEmpty(emailReturned)) {
						LogIt.Error("FacebookButton", "Unable to cast emailStringObject to email");
					} else {
						// Only a loose shape check; anything without both "@" and "." is rejected
						// and not stored.
						if (emailReturned.Contains("@") && emailReturned.Contains(".")) {
							DataCollection.TrackFacebookConnected(emailReturned, FbService.instance.FirstName, FbService.instance.LastName);
							PlayerPrefs.SetInt("PII_FacebookInfoSet", 1);
						} else {
							LogIt.Error("FacebookButton", "received email is missing @ or .");
						}
					}
				}
			}
		}
	}
}

/*
 * Starts the DeltaDNA SDK for one player id, then reports first-install or version-update events
 * and tries once per install to store the Google and Adjust advertising ids. Subclasses supply the
 * standard payload and a hook that runs after start-up. Game events arrive as dictionaries with an
 * "eventName" key and are turned into a GameEvent, logged, and recorded, or queued until the SDK
 * has started. Purchases are built as Transactions, reported to both DeltaDNA and Swrve, and
 * recorded straight away with no queueing.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Text;
using System.Collections;
using System.Globalization;
using DeltaDNA;
using com.adjust.sdk;

namespace Sony {
	// https://developer.deltadna.com
	// https://developer.deltadna.com/sdk/unity/manual/standard-event-parameters
	public abstract class AnalyticsBase : MonoBehaviour {

		[SerializeField]
		bool fireEventsInEditor = default;

		/// <summary>
		/// Set by the first event that is queued before the SDK starts, so only one drain coroutine
		/// is ever launched; it is never reset.
		/// </summary>
		bool isWaitingForDDNA = default;
		/// <summary>
		/// Created lazily on the first event that needs queueing; it stays null while the SDK has
		/// already started when events arrive.
		/// </summary>
		List<GameEvent> queuedEvents = default;

		protected abstract void RunWhenInitialized();
		protected abstract Dictionary<string, object> GetStandardPayload();
		protected abstract Dictionary<string, object> ModifyStandardPayload(Dictionary<string, object> eventData);

		/// <summary>
		/// Refuses to run when there is no SDK instance or it has already started, so a second call
		/// does nothing but log an error.
		/// </summary>
		public virtual void Init(string playerId) {
			if (DDNA.Instance == null) {
				GarriVan.Error(this, "Init has a null DDNA.Instance");
			} else if (DDNA.Instance.HasStarted) {
				GarriVan.Error(this, "Init says DDNA.Instance has already started.");
			} else {
				DDNA.Instance.SetLoggingLevel(DeltaDNA.Logger.Level.ERROR);
				DDNA.Instance.ClientVersion = CurrentBundleVersion.version;
				DDNA.Instance.StartSDK(Keys.DDNA_ENV_KEY, Keys.DDNA_COLLECT_URL, Keys.DDNA_ENGAGE_URL, playerId);

				// Runs after StartSDK. Events sent in the same frame usually find HasStarted
				// false, so they go to the queue.
				RunInitialAnalytics();
				RunWhenInitialized();
			}
		}

		void RunInitialAnalytics() {
			DetermineNewInstallOrUpgrade();

			StartCoroutine(CapturePlatformAdId());
			StartCoroutine(CaptureAdjustAdId());
		}

		protected void Finalize_Game_Event(Dictionary<string, object> eventData) {
			if (eventData == null) {
				GarriVan.Error(this, "Null incoming eventData");
				return;
			}
			if (!eventData.ContainsKey("eventName")) {
				GarriVan.Error(this, "Incoming eventData does not contain required 'eventName' parameter.");
				return;
			}

			// "eventName" becomes the event name and is skipped as a parameter. Every other key is
			// copied as-is.
			GameEvent newEvent = new GameEvent(eventData["eventName"].ToString());
			foreach (var dataEntry in eventData) {
				if (dataEntry.Key != "eventName") {
					newEvent.AddParam(dataEntry.Key, dataEntry.Value);
				}
			}
			// The subclass receives the caller's dictionary and returns extra standard parameters,
			// which are added after the caller's own.
			if (ModifyStandardPayload(eventData) is Dictionary<string, object> standardPayload && standardPayload != null) {
				foreach (var standardData in standardPayload) {
					newEvent.AddParam(standardData.Key, standardData.Value);
				}
			}

			StringBuilder eventLogText = new StringBuilder("Analytics event triggered. Schema: " + newEvent.Name);
			// Reads the parameters back from the built event, so the log shows exactly what will
			// be sent, standard parameters included.
			foreach (var eventParam in (Dictionary<string, object>)newEvent.AsDictionary()["eventParams"]) {
				eventLogText.Append("\n    " + eventParam.Key + " : " + eventParam.Value);
			}
			eventLogText.Append("\n");

			GarriVan.Log(this, eventLogText.ToString());

			// Events raised before the SDK starts are kept in order and replayed by
			// FireQueuedEventsOnceStarted.
			if (DDNA.Instance.HasStarted) {
				DDNA.Instance.RecordEvent(newEvent);
			} else {
				if (queuedEvents == null) {
					queuedEvents = new List<GameEvent>();
				}
				if (!isWaitingForDDNA) {
					isWaitingForDDNA = true;
					StartCoroutine(FireQueuedEventsOnceStarted());
				}
				queuedEvents.Add(newEvent);
			}
		}

		protected void Finalize_Transaction_Event(Transaction t) {
			if (GetStandardPayload() is Dictionary<string, object> standardPayload) {
				foreach (var variable in standardPayload) {
					t.AddParam(variable.Key, variable.Value);
				}
			}

			string str = "Analytics event triggered. Schema: " + t.Name;
			foreach (var variable in (Dictionary<string, object>)t.AsDictionary()["eventParams"]) {
				str += "\n    " + variable.Key + " : " + variable.Value;
			}
			str += "\n\n"; //for an extra break between sets of analytics

			GarriVan.Log(this, str);
			DDNA.Instance.RecordEvent(t);
		}

		// https://developer.deltadna.com/sdk/unity/manual/recording-events
		IEnumerator FireQueuedEventsOnceStarted() {
			// Polls once per frame with no timeout, and waits one more frame after start before
			// replaying.
			while (!DDNA.Instance.HasStarted) {
				yield return null;
			}
			yield return null; //extra delay

			// Replays in the order the events were raised.
			for (int i = 0; i < queuedEvents.Count; ++i)
				DDNA.Instance.RecordEvent(queuedEvents[i]);
		}


		#region General_Event_Payloads
		protected void Finalize_VirtualPurchase_Event(string productName, int productPrice, Dictionary<string, object> extraParams) {
			// The player receives one unit of the named item and spends productPrice premium
			// coins. The same name and price go to Swrve below.
			var transaction = new Transaction(productName, "PURCHASE", new Product().AddItem(productName, "ITEM", 1), new Product().AddVirtualCurrency("coins", "PREMIUM", productPrice));

			if (extraParams != null) {
				foreach (var kvp in extraParams) {
					transaction.AddParam(kvp.Key, kvp.Value);
				}
			}

			Finalize_Transaction_Event(transaction);
			SwrveComponent.Instance.SDK.Purchase(productName, "coins", productPrice, 1);
		}

		protected void Finalize_Iap_Event(UnityEngine.Purchasing.Product p, string rewardName, int rewardAmount, Dictionary<string,object> extraParams) {
			// The receipt is JSON whose "Payload" is itself JSON. Its "json" and "signature"
			// fields replace the raw payload and the transaction id when present.
			var recieptEntry = MiniJSON.jsonDecode(p.receipt) as Hashtable;
			string productId = p.definition.id;
			decimal productPrice = p.metadata.localizedPrice;
			string productCurrencyCode = p.metadata.isoCurrencyCode;
			string recieptPayload = recieptEntry != null ? recieptEntry["Payload"].ToString() : "null";
			string recieptSignature = p.transactionID;
			Hashtable payloadContent = MiniJSON.jsonDecode(recieptPayload) as Hashtable;
			if (payloadContent != null) {
				if (payloadContent.ContainsKey("signature"))
					recieptSignature = payloadContent["signature"].ToString();
				if (payloadContent.ContainsKey("json"))
					recieptPayload = payloadContent["json"].ToString();
			}

			// Turns the decimal price into minor units: 4.99 gives "4.99", then "499", then 499.
			// The invariant culture keeps the separator a "." whatever the device locale is.
			string priceString = productPrice.ToString("0.00", CultureInfo.InvariantCulture).Replace(".", string.Empty);

			var transaction = new Transaction(productId, "PURCHASE",
				new Product().AddVirtualCurrency(rewardName, "PREMIUM", rewardAmount),
				new Product().SetRealCurrency(productCurrencyCode, Convert.ToInt32(priceString)));
			transaction.SetProductId(productId);
			transaction.SetServer("GOOGLE");
			transaction.AddParam("transactionReceipt", recieptPayload); //passed into backend validation
			transaction.AddParam("transactionReceiptSignature", recieptSignature); //passed into backend validation

			SwrveComponent.Instance.SDK.IapGooglePlay(productId, double.Parse(productPrice.ToString()), productCurrencyCode, new IapRewards(rewardName, rewardAmount), recieptPayload, recieptSignature);

			if (extraParams != null) { //add anything last
				foreach (var kvp in extraParams) {
					transaction.AddParam(kvp.Key, kvp.Value); 
				}
			}

			Finalize_Transaction_Event(transaction);
		}

		protected void PerformFirstPurchaseTracking() {
			GarriVan.Log(this, "Now sending First-Purchase events to Adjust and Facebook.");

			AdjustEvent firstPurchaseAdjustEvent = new AdjustEvent("YOUR_ADJUST_EVENT_TOKEN");
			Adjust.trackEvent(firstPurchaseAdjustEvent);

			Facebook.Unity.FB.LogAppEvent("first_purchase");
		}
		#endregion

		#region Install_Update_Payloads
		void DetermineNewInstallOrUpgrade() {
			// A missing key means first launch and gives appInstalled. A stored version that
			// differs gives appUpdated with the previous version. An equal version sends nothing.
			if (!PlayerPrefs.HasKey("LatestPlayedVersion")) {
				//first app launch for this user
				PlayerPrefs.SetString("LatestPlayedVersion", CurrentBundleVersion.version);
				SwrveComponent.Instance.SDK.NamedEvent("appInstalled", new Dictionary<string, string> {
					["version"] = CurrentBundleVersion.version,
				});
				var callbackInfo = new Dictionary<string, object> {
					["eventName"] = "appInstalled",
					["clientVersion"] = CurrentBundleVersion.version,
				};
				Finalize_Game_Event(callbackInfo);
			} else {
				//not the first app launch
				if (PlayerPrefs.GetString("LatestPlayedVersion") != CurrentBundleVersion.version) {
					//app updated, as opposed to already up to date
					string previousVersion = PlayerPrefs.GetString("LatestPlayedVersion");
					// The new version is saved before the event is sent, so the update is reported
					// once per version.
					PlayerPrefs.SetString("LatestPlayedVersion", CurrentBundleVersion.version);
					SwrveComponent.Instance.SDK.NamedEvent("appUpdated", new Dictionary<string, string> {
						["version"] = CurrentBundleVersion.version,
						["previousVersion"] = previousVersion,
					});
					var callbackInfo = new Dictionary<string, object> {
						["eventName"] = "appUpdated",
						["clientVersion"] = CurrentBundleVersion.version,
						["previousVersion"] = previousVersion,
					};
					Finalize_Game_Event(callbackInfo);
				}
			}
		}
		#endregion

		#region Fetch_Player_IDs
		IEnumerator CapturePlatformAdId() {
			// Skips the fetch once an id has been saved. A failed fetch saves nothing, so it is
			// retried on the next launch.
			if (PlayerPrefs.HasKey("Sony_PlatformAdId")) {
				yield break;
			}

			var then = Time.time;
			while (!Adjust.isEnabled()) {
				var grace = Time.time - then;
				// Checks about once a second and stops after roughly 20 seconds if Adjust is still
				// not enabled.
				if (grace > 20f) {
					yield break; //give up
				}

				yield return new WaitForSeconds(1);
			}

			string idType = string.Empty;

			Action<string> onPlatformIdFetched = delegate (string id) {
				if (!string.IsNullOrEmpty(id)) {
					PlayerPrefs.SetString("Sony_PlatformAdId", id);
					PlayerPrefs.Save();
					Finalize_Game_Event(new Dictionary<string, object> {
						["eventName"] = "userStats",
						[idType] = id,
					});
				} else {
					Finalize_Game_Event(new Dictionary<string, object> {
						["eventName"] = "basicEvent",
						["elementName"] = idType + "_fetchFailed",
					});
				}
			};

			// Set before the fetch so that the callback, which captures this variable, names the
			// key "adid_google".
			idType = "adid_google";
			Adjust.getGoogleAdId(onPlatformIdFetched);
		}

		IEnumerator CaptureAdjustAdId() {
			if (PlayerPrefs.HasKey("Sony_AdjustAdId")) {
				yield break;
			}

			var then = Time.time;
			while (!Adjust.isEnabled()) {
				var grace = Time.time - then;
				if (grace > 20f) {
					yield break; //give up
				}

				yield return new WaitForSeconds(1f);
			}

			// Read once, right after Adjust reports enabled. An empty result is reported as a
			// failure and retried next launch.
			string adjustId = Adjust.getAdid();

			if (!string.IsNullOrEmpty(adjustId)) {
				PlayerPrefs.SetString("Sony_AdjustAdId", adjustId);
				PlayerPrefs.Save();
				Finalize_Game_Event(new Dictionary<string, object> {
					["eventName"] = "userStats",
					["adid_adjust"] = adjustId,
				});
			} else {
				Finalize_Game_Event(new Dictionary<string, object> {
					["eventName"] = "basicEvent",
					["elementName"] = "adid_adjust_fetchFailed",
				});
			}
		}
		#endregion
	}
}

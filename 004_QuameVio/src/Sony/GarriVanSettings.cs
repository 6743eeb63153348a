using System;
using UnityEngine;

namespace Sony {
	/// <summary>
	/// Installs the log filter on GarriVan at Start and turns off its editor flag.
	/// </summary>
	public class GarriVanSettings : MonoBehaviour {

		GarriVan logger = default;
		void Start() {
			logger = GetComponent<GarriVan>();
			logger.isLogSourceIgnored = this.CheckIfIgnored;
			logger.isEditor = false;
		}

		/// <summary>
		/// Returns true to hide logs from a source. A type not listed here gets a warning and is
		/// never hidden. The source must not be null, because GetType is called on it.
		/// </summary>
		bool CheckIfIgnored(object source) { //this is where you change which topics you can see the logs of in the console!
			Type sourceType = source.GetType();

			//coverage checker
			if (sourceType != typeof(GarriVanSettings) && sourceType != typeof(Advertising) && sourceType != typeof(AdService) && sourceType != typeof(Analytics) && sourceType != typeof(GameConstants) && sourceType != typeof(IapVerification) && sourceType != typeof(IAM) && sourceType != typeof(SwrveMessageListener) && sourceType != typeof(SwrveButtonListener) && sourceType != typeof(SwrvePushNotificationListener) && sourceType != typeof(Deeplinks) && sourceType != typeof(LocalNotifications) && sourceType != typeof(TransactionalNotification) && sourceType != typeof(TransactionalManager)) {
				GarriVan.Warning(this, "Unaccounted for type: " + sourceType.ToString());
			}

			// Some flags cover several types. IAM, the three Swrve listeners and Deeplinks all
			// follow logLiveOps, and Advertising follows logAdvertising.
			if (
				typeof(Advertising) == sourceType && !logger.logAdvertising ||
				typeof(AdService) == sourceType && !logger.logAnalytics ||
				typeof(Analytics) == sourceType && !logger.logAnalytics ||
				typeof(GameConstants) == sourceType  && !logger.logGameConstants ||
				typeof(IapVerification) == sourceType && !logger.logIapVerification ||
				typeof(IAM) == sourceType && !logger.logLiveOps ||
				typeof(SwrveMessageListener) == sourceType && !logger.logLiveOps ||
				typeof(SwrveButtonListener) == sourceType && !logger.logLiveOps ||
				typeof(SwrvePushNotificationListener) == sourceType && !logger.logLiveOps ||
				typeof(Deeplinks) == sourceType && !logger.logLiveOps ||
				typeof(LocalNotifications) == sourceType && !logger.logLocalNotifications ||
				typeof(TransactionalManager) == sourceType && !logger.logTransNotifications ||
				typeof(TransactionalNotification) == sourceType && !logger.logTransNotifications
			) {
				return true; //ignore this thing if it is one of the track cases and the setting to track it is off
			}
			return false;
		}
	}
}

namespace Sony {
	/// <summary>
	/// The PII event client the SDK start uses, over SELRONEX_PII: Init starts the session of the
	/// hashed user id; the events then go to the PII event store.
	/// </summary>
	public static class DataCollection {

		public enum STAGE {
			PROD
		}

		public static bool IsInitialized {
			get { return SELRONEX.SELRONEX_PII.IsInitialized; }
		}

		public static void Init(string hashedUserId, string appName, string appVersion, STAGE stage) {
			GarriVan.Log("DataCollection", "PII events of " + appName + " " + appVersion + " go to " + stage);
			SELRONEX.SELRONEX_PII.TrackSessionStart(hashedUserId);
		}

		public static void TrackUserAge(bool isMinor) {
			SELRONEX.SELRONEX_PII.TrackUserMinorStatus(isMinor, GDPRCompliance.UserCountry);
		}

		public static void TrackFacebookConnected(string email, string firstName, string lastName) {
			SELRONEX.SELRONEX_PII.TrackFacebookConnected(email, firstName, lastName);
		}
	}
}

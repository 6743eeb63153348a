using System.Globalization;
using UnityEngine;

namespace QuameVio {

	/// <summary>
	/// PlayerPrefs whose values are stored encrypted (Encryption), under the key with a prefix of
	/// their own. A value that does not decrypt reads as the default.
	/// </summary>
	public static class SecurePlayerPrefs {

		private const string KeyPrefix = "secure.";

		public static bool HasKey(string key) {
			return PlayerPrefs.HasKey(KeyPrefix + key);
		}

		public static void DeleteKey(string key) {
			PlayerPrefs.DeleteKey(KeyPrefix + key);
		}

		public static void SetString(string key, string value) {
			PlayerPrefs.SetString(KeyPrefix + key, Encryption.Encrypt(value));
		}

		public static string GetString(string key, string defaultValue = "") {
			if (!HasKey(key)) {
				return defaultValue;
			}
			return Encryption.Decrypt(PlayerPrefs.GetString(KeyPrefix + key)) ?? defaultValue;
		}

		public static void SetInt(string key, int value) {
			SetString(key, value.ToString(CultureInfo.InvariantCulture));
		}

		public static int GetInt(string key, int defaultValue = 0) {
			int value;
			return int.TryParse(GetString(key, null), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
		}

		public static void Save() {
			PlayerPrefs.Save();
		}
	}
}

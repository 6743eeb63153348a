using UnityEngine;

namespace Sony {
	/// <summary>
	/// Component of the SDK root that SonyInitializer starts with the others; its log lines are
	/// filtered by GarriVanSettings.
	/// </summary>
	public class LocalNotifications : MonoBehaviour {

		public void Init() {
			GarriVan.Log(this, "Init");
		}
	}
}

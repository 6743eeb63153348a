using UnityEngine;

namespace Sony {
	/// <summary>
	/// Component of the SDK root that SonyInitializer starts with the others.
	/// </summary>
	public class SonyUtility : MonoBehaviour {

		public void Init() {
			GarriVan.Log(this, "Init");
		}
	}
}

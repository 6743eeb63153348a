/*
 * Routes Swrve callbacks into Deeplinks. Custom in-app message buttons are processed at once. Push
 * notifications only store their "deeplink" value in Deeplinks.savedDeeplink for later handling.
 */
using UnityEngine;
using System.Collections.Generic;
using SwrveUnity.Messaging;
using SwrveUnity;

namespace Sony
{
	public class SwrveButtonListener : ISwrveCustomButtonListener
	{
		public void OnAction (string customAction)
		{
			Deeplinks.Process(customAction);
		}
	}

	public class SwrvePushNotificationListener : ISwrvePushNotificationListener
	{
		public void OnNotificationReceived (Dictionary<string, object> notificationJson)
		{
			GarriVan.Log(this, "Swrve received a notification.");
			object deeplinkObj;
			// A notification without a "deeplink" key leaves any earlier saved link as it is. A
			// later one with the key overwrites it.
			if (notificationJson.TryGetValue("deeplink", out deeplinkObj))
			{
				Deeplinks.savedDeeplink = deeplinkObj.ToString();
			}
		}

		public void OnOpenedFromPushNotification (Dictionary<string, object> notificationJson)
		{
			GarriVan.Log(this, "Opened with a Swrve notification.");
			object deeplinkObj;
			if (notificationJson.TryGetValue("deeplink", out deeplinkObj))
			{
				Deeplinks.savedDeeplink = deeplinkObj.ToString();
			}
		}
	}
}

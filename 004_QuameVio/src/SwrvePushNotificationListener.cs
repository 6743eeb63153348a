using UnityEngine;
using System.Collections.Generic;
using SwrveUnity;

// Our implementation of the Swrve Push Notification Listener.
public class SwrvePushNotificationListener : ISwrvePushNotificationListener
{
    // Constructor.
    public SwrvePushNotificationListener() { }

    // Callback to handle when a push notification is received.
    // <param name="notificationJson">The contents of the push notification.</param>
    public void OnNotificationReceived(Dictionary<string, object> notificationJson)
    {
        Debug.Log("Swrve received a notification.");
		// Only the "deeplink" key is read, and the link is saved rather than opened here. A newer
		// notification overwrites an earlier saved link.
		if (notificationJson.ContainsKey("deeplink"))
		{
			Sony.Deeplinks.savedDeeplink = notificationJson["deeplink"].ToString();
		}
    }

    // Callback to handle when a push notification is opened.
    // <param name="notificationJson">The contents of the push notification.</param>
    public void OnOpenedFromPushNotification(Dictionary<string, object> notificationJson)
    {
        Debug.Log("Opened with a Swrve notification.");
		if (notificationJson.ContainsKey("deeplink"))
		{
			Sony.Deeplinks.savedDeeplink = notificationJson["deeplink"].ToString();
		}
    }
}

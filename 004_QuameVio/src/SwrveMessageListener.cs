/*
 * Reacts to in-app messages being shown and dismissed. On show it enables IAMBlocker and logs a
 * store-open analytics event for each button whose action contains "iap". On dismiss it disables
 * the blocker.
 */
using UnityEngine;
using SwrveUnity;
using SwrveUnity.Messaging;
using System;

public class SwrveMessageListener : ISwrveMessageListener
{
	/// <summary>
	/// Static, so it is shared by all instances; MinValue lets the first show pass the three-second
	/// check.
	/// </summary>
	private static DateTime timeOfLastEvent = DateTime.MinValue;
	
	public SwrveMessageListener() { }

	public void OnShow(SwrveMessageFormat format)
	{
		// A show within three seconds of the last handled one is ignored entirely, so the blocker
		// is not enabled for it.
		if((DateTime.Now - timeOfLastEvent).TotalSeconds < 3.0)
			return;

		timeOfLastEvent = DateTime.Now;

		IAMBlocker.Enable();

		for(int i = 0; i < format.Buttons.Count; i++)
		{
			string action = format.Buttons[i].Action;

			if(action.Contains("iap"))
			{
				// For example, "iap-Gems-5" becomes "Gems-5" and splits into "Gems" and "5"; "5"
				// is then parsed as the item id.
				string classNameAndItemId = action.Replace("iap-", string.Empty);
				string[] seperated = classNameAndItemId.Split('-');
                Sony.Analytics.Store_Event(StoreEffectorEnum.OPEN, seperated[0], int.Parse(seperated[1]), "Deeplink");
			}
		}
	}

    public void OnShowing(SwrveMessageFormat format) { }

	public void OnDismiss(SwrveMessageFormat format)
	{
		IAMBlocker.Disable();
	}
}

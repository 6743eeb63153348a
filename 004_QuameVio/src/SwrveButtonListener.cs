using UnityEngine;
using SwrveUnity;
using SwrveUnity.Messaging;

// Our implementation of the Swrve Custom Button Listener.
public class SwrveButtonListener : ISwrveCustomButtonListener
{
    // Constructor.
    public SwrveButtonListener() { }

    // Callback handler for custom buttons on our in app messages.
	public void OnAction(string customAction)
	{
		// Passes the button's custom action string to the in-game deeplink handler.
		Sony.Deeplinks.Process(customAction);
	}
}

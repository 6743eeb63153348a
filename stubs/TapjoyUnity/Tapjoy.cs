// Stands in for the Tapjoy offerwall SDK (TapjoyUnity). The offerwall service is not rebuilt: Tapjoy never connects, and a
// placement's content request fails on the next frame.
using System;
using UnityEngine;

namespace TapjoyUnity
{
    public static class Tapjoy
    {
        public static bool IsConnected { get { return false; } }

        public static void Connect() { Debug.Log("Tapjoy: not connected (stand-in, no offerwall)"); }

        public static void SetUserID(string userId) { }
    }

    public class TJPlacement
    {
        public static event Action<TJPlacement> OnRequestSuccess;
        public static event Action<TJPlacement, string> OnRequestFailure;
        public static event Action<TJPlacement> OnContentReady;
        public static event Action<TJPlacement> OnContentShow;
        public static event Action<TJPlacement> OnContentDismiss;

        public static TJPlacement CreatePlacement(string placementName) { return new TJPlacement(); }

        public void RequestContent()
        {
            PlayerLoop.Schedule(0f, () => OnRequestFailure?.Invoke(this, "Tapjoy is not connected"));
        }

        public void ShowContent() { }
    }
}

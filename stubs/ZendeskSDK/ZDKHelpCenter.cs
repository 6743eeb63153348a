// Stands in for the Zendesk support SDK (ZendeskSDK): the help centre is a service not rebuilt, so showing it only logs.
using UnityEngine;

namespace ZendeskSDK
{
    public static class ZDKHelpCenter
    {
        public static void ShowHelpCenter() { Debug.Log("Zendesk: help centre not available (stand-in)"); }
    }
}

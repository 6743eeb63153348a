// Stands in for the Adjust attribution SDK (com.adjust.sdk, and the JSON helpers of its purchase add-on). Adjust is not started
// here (its scene object and app token are not part of the source), so it reports disabled and no ad ids; tracked events are
// logged, nothing is sent.
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace com.adjust.sdk
{
    public class AdjustEvent
    {
        public AdjustEvent(string eventToken) { this.eventToken = eventToken; }
        public string eventToken { get; private set; }
    }

    public static class Adjust
    {
        public static bool isEnabled() { return false; }

        public static void trackEvent(AdjustEvent adjustEvent)
        {
            Debug.Log("Adjust: event " + adjustEvent.eventToken + " recorded (stand-in, nothing is sent)");
        }

        public static void getGoogleAdId(Action<string> onDeviceIdsRead) { onDeviceIdsRead(null); }

        public static string getAdid() { return null; }
    }

    public static class JSON
    {
        public static JObject Parse(string json)
        {
            try { return JToken.Parse(json) as JObject; }
            catch (JsonException) { return null; }
        }
    }
}

namespace com.adjust.sdk.purchase
{
    public static class ADJPUtils
    {
        public const string KeyMessage = "message";
        public const string KeyStatusCode = "status_code";
        public const string KeyVerificationState = "verification_state";

        public static string GetJsonString(JObject node, string key)
        {
            JToken value = node[key];
            return value == null || value.Type == JTokenType.Null ? null : (string)value;
        }

        public static ADJPVerificationState? StringToVerificationState(string state)
        {
            ADJPVerificationState parsed;
            return Enum.TryParse(state, out parsed) ? parsed : (ADJPVerificationState?)null;
        }
    }
}

// Stand-in for the Unity engine's UnityEngine.Analytics: events are recorded in memory and logged, nothing is sent.
// Not the engine: a plain host that lets the game's code run headless.
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult
    {
        Ok = 0, NotInitialized = 1, AnalyticsDisabled = 2, TooManyItems = 3, SizeLimitReached = 4, TooManyRequests = 5,
        InvalidData = 6, UnsupportedPlatform = 7
    }

    public static class Analytics
    {
        /// <summary>Every custom event sent during this run, oldest first.</summary>
        public static readonly List<KeyValuePair<string, IDictionary<string, object>>> SentEvents =
            new List<KeyValuePair<string, IDictionary<string, object>>>();

        /// <summary>Records the event; as the engine, refuses one with more than ten values.</summary>
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            if (eventData != null && eventData.Count > 10) return AnalyticsResult.TooManyItems;
            lock (SentEvents) SentEvents.Add(new KeyValuePair<string, IDictionary<string, object>>(customEventName, eventData));
            return AnalyticsResult.Ok;
        }
    }
}

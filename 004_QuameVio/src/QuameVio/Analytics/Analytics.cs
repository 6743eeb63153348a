/*
 * Sends one custom analytics event named CrashResearch that carries the caller's key/value pairs,
 * then turns Unity Analytics' result code into a log line. Null or empty input is rejected before
 * anything is sent. Limit and unavailable-service results are logged as warnings, while bad data,
 * unsupported platforms and unknown codes are logged as errors; nothing is thrown or returned to
 * the caller.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace QuameVio.Analytics
{
    public static class Analytics
    {
        public static void CrashResearch(IDictionary<string, object> keyValues)
        {
            // The guard runs first so an empty event is never submitted; the problem is only
            // logged, so the caller gets no signal that it happened.
            if (keyValues == null || keyValues.Count <= 0)
            {
                LogIt.Error("Analytics", "Nothing to report");
                return;
            }
            
            var result = UnityEngine.Analytics.Analytics.CustomEvent(
                             "CrashResearch",
                             keyValues
                         );
            switch (result)
            {
                // Success needs no log entry.
                case UnityEngine.Analytics.AnalyticsResult.Ok:
                    break;
                case UnityEngine.Analytics.AnalyticsResult.NotInitialized:
                    LogIt.Warn("Analytics", "Analytics is not initialized");
                    break;
                case UnityEngine.Analytics.AnalyticsResult.AnalyticsDisabled:
                    LogIt.Warn("Analytics", "Analytics is disabled");
                    break;
                case UnityEngine.Analytics.AnalyticsResult.TooManyItems:
                    // The count is included so the log shows how many pairs the rejected event
                    // held.
                    LogIt.Warn(
                        "Analytics",
                        "Too many items. keyValues.Count is " +
                        keyValues.Count +
                        "."
                    );
                    break;
                case UnityEngine.Analytics.AnalyticsResult.SizeLimitReached:
                    LogIt.Warn("Analytics", "Size limit reached");
                    break;
                case UnityEngine.Analytics.AnalyticsResult.TooManyRequests:
                    LogIt.Warn("Analytics", "Too many requests");
                    break;
                case UnityEngine.Analytics.AnalyticsResult.InvalidData:
                    LogIt.Error("Analytics", "Invalid data");
                    break;
                case UnityEngine.Analytics.AnalyticsResult.UnsupportedPlatform:
                    // The current runtime platform is logged to show where the event cannot be
                    // sent.
                    string platform = Application.platform.ToString();
                    LogIt.Error(
                        "Analytics",
                        "Unsupported platform. platform is " +
                        platform
                    );
                    break;
                // Catches any result value not listed above and prints it.
                default:
                    LogIt.Error(
                        "Analytics",
                        "Did not recognize the very strange result " +
                        result
                    );
                    break;
            }
        }
    }
}

/*
 * Holds timed minimap event definitions grouped into cohorts; a cohort looks events up by ID and
 * sorts them. Each event carries localization ids, level files, rewards, download lists, and start
 * and end times. The times are stored as strings and parsed lazily to UTC. A copy constructor
 * builds independent containers, and ToString dumps the ID, parsed times and required level for
 * debugging.
 */
namespace QuameVio.MinimapEvent
{
    using System.Collections.Generic;
    using UnityEngine;
    using QuameVio.Minimap;
    using System.Text;
    using System;
    using System.Globalization;

    [Serializable]
    public class MinimapEventCohort
    {
        public string name = "CONTROL";
        public List<MinimapEventData> minimapEvents = new List<MinimapEventData>();

        /// <summary>
        /// Returns null and logs an error for a null or empty id, or when the list is null or
        /// empty. Returns null with a warning when no event matches.
        /// </summary>
        public MinimapEventData GetMinimapEventData(string minimapEventId)
        {
            if (string.IsNullOrEmpty(minimapEventId)) { LogIt.Error(this, "Cannot GetMinimapEventData a missing or null minimapEventId"); return null; }

            if (minimapEvents == null || minimapEvents.Count <= 0)
            {
                string errorMessage = "minimapEvents doesn't seem to have any MinimapEventData for " + name + ". minimapEvents.Count: ";
                errorMessage += minimapEvents != null ? minimapEvents.Count.ToString() : "null";
                LogIt.Error(this, errorMessage);
                return null;
            }

            // Linear scan using case-sensitive ordinal string equality; with duplicate IDs the
            // earliest entry in the list wins.
            int challengeSize = minimapEvents.Count;
            for (int i = 0; i < challengeSize; i++)
            {

                if (minimapEvents[i].ID == minimapEventId)
                {
                    return minimapEvents[i];
                }
            }

            Debug.LogWarning("Cannot find Minimap event info for " + minimapEventId);
            return null;
        }


        /// <summary>
        /// Runs two bubble-sort passes, each repeated until a full sweep makes no swap. The first
        /// puts IDs in descending ordinal order, so "a", "c", "b" becomes "c", "b", "a". The second
        /// moves higher requiredLevel values ahead. Because it swaps only on strictly greater,
        /// entries with equal levels keep the ID order from the first pass. An empty or
        /// single-entry list is left as it is.
        /// </summary>
        public void Sort()
        {

            bool isSorting = true;
            while (isSorting)
            {
                isSorting = false;
                for (int i = 1; i < minimapEvents.Count; i++)
                {
                    // Alphabetize first
                    if (string.CompareOrdinal(minimapEvents[i].ID, minimapEvents[i - 1].ID) > 0)
                    {
                        MinimapEventData swap = minimapEvents[i - 1];
                        minimapEvents[i - 1] = minimapEvents[i];
                        minimapEvents[i] = swap;
                        isSorting = true;
                    }
                }
            }

            // Then sort by level required
            isSorting = true;
            // Example: levels 1, 3, 3 become 3, 3, 1, with the two level-3 entries still in their
            // descending ID order.
            while (isSorting)
            {
                isSorting = false;
                for (int i = 1; i < minimapEvents.Count; i++)
                {
                    if (minimapEvents[i].requiredLevel > minimapEvents[i - 1].requiredLevel)
                    {
                        MinimapEventData swap = minimapEvents[i - 1];
                        minimapEvents[i - 1] = minimapEvents[i];
                        minimapEvents[i] = swap;
                        isSorting = true;
                    }
                }
            }
        }

    }

    /// <summary>
    /// Dates stay as strings and become UTC DateTime values only through the parsedStartTime and
    /// parsedEndTime properties.
    /// </summary>
    [Serializable]
    public class MinimapEventData
    {
        // Use these to poll for the event and get details
        public string ID;
        public string minVersion;

        // Minimap info
        public string header_id = string.Empty;
        public string eventFtueBlurb_id = string.Empty;
        public string eventPreLevelBlurb_id = string.Empty;
        public string eventTimeRunningOutBlurb_id = string.Empty;
        public string facebookWinShare_id = string.Empty;
        public string facebookWinImage_id = string.Empty;
        public int requiredLevel;
        public string startDateTime = @"mm/dd/yyyy hh:mm:ss";
        public string endDateTime = @"mm/dd/yyyy hh:mm:ss";
        /// <summary>
        /// Starts as five null entries, so numberOfLevels reports 5 until the array is replaced.
        /// </summary>
        public string[] levelsFileList = new string[5];
        public string[] rewardPool;
        public string rewardDataId;
        public int hoursBeforeComingSoon;

        public Dictionary<string, string> filesToDownload = new Dictionary<string, string>();

        public Dictionary<string, List<string>> loadFilesBeforeSceneLoad = new Dictionary<string, List<string>>();

        public MinimapEventData()
        {

        }

        /// <summary>
        /// rewardPool (when set), levelsFileList,
        /// filesToDownload and each list in loadFilesBeforeSceneLoad get new containers. The
        /// strings inside are shared, which is harmless because strings are immutable.
        /// </summary>
        public MinimapEventData(MinimapEventData toDeepCopy)
        {
            // The cached parsed times are not copied, so the new object parses its own date
            // strings on first read.
            ID = toDeepCopy.ID;
            minVersion = toDeepCopy.minVersion;

            requiredLevel = toDeepCopy.requiredLevel;
            header_id = toDeepCopy.header_id;
            eventFtueBlurb_id = toDeepCopy.eventFtueBlurb_id;
            eventPreLevelBlurb_id = toDeepCopy.eventPreLevelBlurb_id;
            eventTimeRunningOutBlurb_id = toDeepCopy.eventTimeRunningOutBlurb_id;
            facebookWinShare_id = toDeepCopy.facebookWinShare_id;
            facebookWinImage_id = toDeepCopy.facebookWinImage_id;
            startDateTime = toDeepCopy.startDateTime;
            endDateTime = toDeepCopy.endDateTime;
            levelsFileList = new string[toDeepCopy.levelsFileList.Length];
            toDeepCopy.levelsFileList.CopyTo(levelsFileList, 0);
            hoursBeforeComingSoon = toDeepCopy.hoursBeforeComingSoon;
            rewardPool = toDeepCopy.rewardPool == null ? null : (string[])toDeepCopy.rewardPool.Clone();

            filesToDownload = new Dictionary<string, string>(toDeepCopy.filesToDownload);

            loadFilesBeforeSceneLoad = new Dictionary<string, List<string>>();

            foreach (var levelLoadKey in toDeepCopy.loadFilesBeforeSceneLoad.Keys)
            {
                loadFilesBeforeSceneLoad.Add(levelLoadKey, new List<string>(toDeepCopy.loadFilesBeforeSceneLoad[levelLoadKey]));
            }
        }

        /// <summary>
        /// Returns the array length, counting null entries; returns 0 when the array is null.
        /// </summary>
        public int numberOfLevels
        {
            get
            {
                if (levelsFileList == null) { return 0; }
                return levelsFileList.Length;
            }
        }

        /// <summary>
        /// Null means not parsed yet or the parse failed. A failed parse is retried on each read,
        /// and a successful one is kept even if startDateTime later changes.
        /// </summary>
        DateTime? m_parsedStartTime;
        public DateTime? parsedStartTime
        {
            get
            {
                if (m_parsedStartTime == null)
                {
                    DateTime dttemp;
                    // AdjustToUniversal shifts a value that carries an offset into UTC, so a time
                    // written with +02:00 comes back two hours earlier.
                    if (DateTime.TryParse(startDateTime, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out dttemp))
                    {
                        // TryParse uses the invariant culture, and a value with no offset is taken as
                        // UTC on every device.
                        m_parsedStartTime = dttemp.ToUniversalTime();
                    }
                }
                return m_parsedStartTime;
            }
        }

        DateTime? m_parsedEndTime;
        public DateTime? parsedEndTime
        {
            get
            {
                // Uses the same lazy parse and caching as parsedStartTime, applied to endDateTime.
                if (m_parsedEndTime == null)
                {
                    DateTime dttemp;
                    if (DateTime.TryParse(endDateTime, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out dttemp))
                    {
                        m_parsedEndTime = dttemp.ToUniversalTime();
                    }
                }

                return m_parsedEndTime;
            }
        }


        // Dump data for debugging
        public override string ToString()
        {
            // Reading the parsed times here also fills their caches. A null ID or a failed parse
            // prints as an empty value.
            StringBuilder builder = new StringBuilder();

            builder.Append(Dump("Minimap Event ID:", ID));
            builder.Append(Dump("parsedStartTime:", parsedStartTime));
            builder.Append(Dump("parsedEndTime:", parsedEndTime));
            builder.Append(Dump("requiredLevel:", requiredLevel));

            return builder.ToString();
        }

        // utility func for more easily crafting debug dumps
        string Dump(string name, object value)
        {
            return string.Format("{0}: {1}\n", name, value);
        }
    }
}

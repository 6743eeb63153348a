/*
 * Holds minimap event definitions grouped by cohort and answers lookups by cohort and event ID.
 * The serialized cohorts list is the source. On first access it is folded into a cached two-level
 * dictionary (cohort name, then event ID, then event), leaving out events whose minimum version is
 * above the running app version. Loading new JSON replaces the list and drops the cache, so the
 * next lookup rebuilds it. Saving and loading both pass the JSON through Encryption, so a file
 * written by SaveToJson is in the form LoadFromJsonString expects.
 */
using System;
using System.Collections.Generic;
using FullInspector;
using UnityEngine;
using System.IO;

namespace QuameVio.MinimapEvent
{
    public class MinimapEventDatabase : BaseScriptableObject
    {
        public List<MinimapEventCohort> cohorts = new List<MinimapEventCohort>();

        /// <summary>
        /// Cache built by cohortedTable. Null means it has not been built yet or was dropped by
        /// LoadFromJsonString.
        /// </summary>
        private Dictionary<string, Dictionary<string, MinimapEventData>> m_cohortedTable;

        private static bool _stopLogSpam;

        /// <summary>
        /// Builds the table once. Cohorts with no name or a null event list are skipped. A repeated
        /// cohort name merges into the first entry. Within a cohort, the first event with a given
        /// ID wins and later duplicates are dropped. A cohort whose events all fail the version
        /// check still gets an empty entry.
        /// </summary>
        Dictionary<string, Dictionary<string, MinimapEventData>> cohortedTable
        {
            get
            {
                if (m_cohortedTable == null)
                {
                    m_cohortedTable = new Dictionary<string, Dictionary<string, MinimapEventData>>();
                    foreach (MinimapEventCohort c in cohorts)
                    {
                        if (string.IsNullOrEmpty(c.name))
                        {
                            continue;
                        }
                        if (c.minimapEvents == null)
                        {
                            continue;
                        }
                        if (!m_cohortedTable.ContainsKey(c.name))
                        {
                            m_cohortedTable.Add(c.name, new Dictionary<string, MinimapEventData>());
                        }
                        foreach (MinimapEventData me in c.minimapEvents)
                        {
                            if (!MeetsVersionRequirement(me))
                            {
                                continue;
                            }
                            if (m_cohortedTable[c.name].ContainsKey(me.ID))
                            {
                                continue;
                            }
                            m_cohortedTable[c.name].Add(me.ID, me);
                        }
                    }
                }
                return m_cohortedTable;
            }
        }

        /// <summary>
        /// Returns null for an empty cohort or ID, an unknown cohort, or an ID not in that cohort,
        /// rather than throwing.
        /// </summary>
        public MinimapEventData GetMinimapEventData(string id, string cohort)
        {
            if (string.IsNullOrEmpty(cohort))
            {
                return null;
            }

            if (string.IsNullOrEmpty(id))
            {
                return null;
            }

            if (!cohortedTable.ContainsKey(cohort))
            {
                return null;
            }

            if (!cohortedTable[cohort].ContainsKey(id))
            {
                return null;
            }

            return cohortedTable[cohort][id];
        }

        /// <summary>
        /// Lazy iterator: the table is not touched until enumeration starts, and an empty or
        /// unknown cohort yields nothing. Order follows dictionary enumeration, not necessarily the
        /// order in cohorts.
        /// </summary>
        public IEnumerable<MinimapEventData> GetMinimapEventData(string cohort)
        {
            if (string.IsNullOrEmpty(cohort))
            {
                yield break;
            }

            if (!cohortedTable.ContainsKey(cohort))
            {
                yield break;
            }

            foreach (KeyValuePair<string, MinimapEventData> kvp in cohortedTable[cohort])
            {
                yield return kvp.Value;
            }
        }

        /// <summary>
        /// An event with no minVersion always passes, and one whose minVersion cannot be parsed is
        /// excluded. An empty or unparsable app version is treated as 0.0.0, so such a build drops
        /// every event whose parsable minimum is above it.
        /// </summary>
        private static bool MeetsVersionRequirement(MinimapEventData minimapEventData)
        {
            // Ensure that our app version string is valid and parsable
            string appVersionString = Application.version.Trim();
            if (string.IsNullOrEmpty(appVersionString))
            {
                LogIt.Error("MinimapDatabase", "Unexpected appVersionString " + appVersionString);
                appVersionString = "0.0.0";
            }

            Version appVersion;
            try
            {
                appVersion = new Version(appVersionString);
            }
            catch (Exception ex)
            {
                LogIt.Error("MinimapDatabase", "Unable to parse appVersionString " + appVersionString + ". Received " + ex + ": " + ex.Message);
                appVersion = new Version(0,0,0);
            }

            // Ensure that our minimap version string is valid and parsable
            string minimapMinVersionString = minimapEventData.minVersion;
            if (string.IsNullOrEmpty(minimapMinVersionString))
            {
                return true;
            }

            Version minimapMinVersion;
            try
            {
                minimapMinVersion = new Version(minimapMinVersionString);
            }
            catch (Exception ex)
            {
                LogIt.Error("MinimapDatabase", "Unable to parse minimapMinVersionString. Received " + ex + ": " +
                            ex.Message);
                return false;
            }

            // Compare both
            return (appVersion >= minimapMinVersion);
        }

        /// <summary>
        /// The .json extension is appended here, while LoadFromJsonFile expects the full path
        /// including the extension.
        /// </summary>
        public void SaveToJson(string filename)
        {
            string json = SerializationHelpers.SerializeToContent<List<MinimapEventCohort>, JsonNetSerializer>(cohorts);

            json = Encryption.Encrypt(json);

            File.WriteAllText(filename + ".json", json);
        }

        public void LoadFromJsonFile(string pathToJsonFileWithExtension)
        {
            string json = File.ReadAllText(pathToJsonFileWithExtension);
            LoadFromJsonString(json);
        }
        /// <summary>
        /// Clearing m_cohortedTable after replacing cohorts forces the next lookup to rebuild from
        /// the new data. Without it, events from the old list would keep being served.
        /// </summary>
        public void LoadFromJsonString(string json)
        {
            json = Encryption.Decrypt(json);
            cohorts = SerializationHelpers.DeserializeFromContent<List<MinimapEventCohort>, JsonNetSerializer>(json);
            m_cohortedTable = null;
        }

        public void RetrieveDataFromGoogleSheet()
        {
        }
    }
}

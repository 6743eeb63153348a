/*
 * Keeps track of which seasonal event the player is in and how far along it is. One instance,
 * built by CreateInstance and kept across scenes, holds the event database. That database starts
 * as the bundled resource and is replaced by a JSON copy once the download manager has the file on
 * disk. When the constants, the server time and the database are all ready, Init resolves the
 * player's saved event, or, if none is saved, scans the current cohort for the first unplayed
 * event whose window is open and saves it. Most queries go through GetCurrentSeasonalEventState,
 * which rebuilds state from the saved player data and also sets the shared
 * ActiveSeasonalEvent.seasonalEventData that the popups and the other properties read.
 */
using System;
using System.Collections.Generic;
using QuameVio.Popups;
using UnityEngine;

using QuameVio.BubbleShooter;
using QuameVio.ServerService;

namespace QuameVio.Lannodex
{
    public class SeasonalEventManager : MonoBehaviour
    {
        /// <summary>
        /// Set both by Awake and by CreateInstance; the static properties and Init reach the
        /// database through it and treat null as not ready.
        /// </summary>
        private static SeasonalEventManager m_instance;

        /// <summary>
        /// Starts as the bundled resource loaded in CreateInstance and is replaced by a fresh
        /// object whenever a downloaded JSON copy exists.
        /// </summary>
        private SeasonalEventDatabase m_seasonalEventDatabase;
        /// <summary>
        /// Start uses s_downloadManager straight away, so CreateInstance must assign both services
        /// before the component's Start runs.
        /// </summary>
        private static DownloadManager s_downloadManager;
        private static SmurfsSaveService s_saveService;

        public const string DefaultCohortName = "CONTROL";

        /// <summary>
        /// The one name used for the up-to-date check, the download request, the result filter and
        /// the path lookup.
        /// </summary>
        private const string jsonFileName = "SeasonalEventDatabase.json";

        // get the current active seasonal event cohort from GameConstants
        // if we cant find it or cant match it then return the Default cohort name "CONTROL"
        public static string currentCohort
        {
            // The constant is read again on every access, so a changed value applies at the next
            // call without any reload.
            get
            {
                string cohortName;
                if (GameConstants.TryGetString("SEASONAL_DATA_GROUP", out cohortName))
                {
                    return cohortName;
                }
                else
                {
                    LogIt.Error("SeasonalEventManager", "Unable to find cohort from GameConstants. Using CONTROL");
                    return DefaultCohortName;
                }
            }
        }

        /// <summary>
        /// AddComponent already triggers Awake, which sets m_instance, so the assignment at the end
        /// stores the same object again.
        /// </summary>
        public static void CreateInstance(SmurfsSaveService saveService, DownloadManager downloadManager)
        {
            s_saveService = saveService;
            s_downloadManager = downloadManager;

            GameObject go = new GameObject("SeasonalEventManager");
            SeasonalEventManager instance = go.AddComponent<SeasonalEventManager>();
            // The bundled database serves until LoadJsonFileFromCDN finds a downloaded copy.
            instance.m_seasonalEventDatabase = Resources.Load<SeasonalEventDatabase>("SeasonalEventDatabase");
            // Kept across scene loads so the database and the event subscriptions last for the
            // whole session.
            DontDestroyOnLoad(go);

            m_instance = instance;
        }

        /// <summary>
        /// Checks gameconstants for data group then finds the data for that exact seasonal event
        /// </summary>
        internal SeasonalEventData GetSeasonalEventData(string seasonalId)
        {
            // The cohort comes from the live constants, not from the save, so this can differ from
            // what GetCurrentSeasonalEventState resolves with the saved cohort.
            return GetSeasonalEventData(seasonalId, currentCohort);
        }

        /// <summary>
        /// Returns seasonal event from database that matchs the paramted identifiers
        /// double cohort/string descriptor because callers may want to specify a cohort explicitly
        /// </summary>
        internal SeasonalEventData GetSeasonalEventData(string seasonalId, string cohort)
        {
            // Callers get null while no database is set, so every caller must handle a null
            // result.
            if (m_seasonalEventDatabase == null)
            {
                LogIt.Warn("SeasonalEventManager", "Seasonal Event database is not found.");
                return null;
            }

            return m_seasonalEventDatabase.GetSeasonalEventInfo(seasonalId, cohort);
        }

        /// <summary>
        /// Reads only the shared ActiveSeasonalEvent.seasonalEventData, so it reflects whatever
        /// GetCurrentSeasonalEventState or CheckWhichSeasonalEventIsActive last stored. Unlike
        /// IsSeasonalEventInProgress, it does not check the required level.
        /// </summary>
        public static bool seasonalEventInProgress
        {
            get
            {
                bool hasSeasonalEvent = ServerTime.isServerTimeFetched
                    && ActiveSeasonalEvent.seasonalEventData != null;

                if (hasSeasonalEvent)
                {
                    var now = ServerTime.GetCurrentServerDateTime();
                    // Both bounds are strict: at exactly the start or the end time the event
                    // counts as not in progress.
                    hasSeasonalEvent = now > ActiveSeasonalEvent.seasonalEventData.parsedStartTime &&
                                       now < ActiveSeasonalEvent.seasonalEventData.parsedEndTime;
                }

                if (ActiveSeasonalEvent.seasonalEventData != null)
                {
                    LogIt.Mukul("Is Seasonal Event " + ActiveSeasonalEvent.seasonalEventData.ID + "in progress :" + hasSeasonalEvent);
                }

                return hasSeasonalEvent;
            }
        }

        public static bool HasCompletedSeasonalEvent
        {
            get
            {
                ActiveSeasonalEvent seasonalEventState = GetCurrentSeasonalEventState();
                // Without either the saved state or the instance the answer is false.
                if (seasonalEventState != null && m_instance != null)
                {
                    // get event data that started exactly when player saved this state so that it matches the save
                    // in case the database updates after the state has been saved
                    var savedEventData = m_instance.GetSeasonalEventData(seasonalEventState.seasonalEventId, seasonalEventState.seasonCohort);

                    // The lookup uses the saved cohort only, with no fallback to other cohorts, so
                    // an event resolved only through the fallback in GetCurrentSeasonalEventState
                    // reads as not completed here. Progress 10 against an amount of 10 counts as
                    // complete, and an amount of 0 counts as complete at any progress.
                    if (savedEventData == null)
                    {
                        LogIt.Log("Seasonal event" + seasonalEventState.seasonalEventId + " does not exist.");
                        return false;
                    }
                    else if (seasonalEventState.progress >= savedEventData.amount)
                        return true;
                    else
                        return false;
                }
                else
                {
                    return false;
                }
            }
        }


        /// <summary>
        /// Tells whether the saved event has something new for the player: the first of ended,
        /// completed or unseen that matches gives true.
        /// </summary>
        public static bool HasUpdates
        {
            get
            {
                ActiveSeasonalEvent seasonalEventState = GetCurrentSeasonalEventState();
                if (seasonalEventState != null)
                {
                    // seasonalEventInProgress is true only when the shared data is non-null, and
                    // that data was just refreshed by the call above, so the amount read in the
                    // next branch cannot be null. An event whose data could not be resolved counts
                    // as not running and so reports an update.
                    if (!seasonalEventInProgress) {
                        // event no longer running
                        return true;
                    }
                    else if (seasonalEventState.progress >= ActiveSeasonalEvent.seasonalEventData.amount)
                    {
                        // completed event
                        return true;
                    }
                    else if (!seasonalEventState.playerHasSeen)
                    {
                        // player hasnt seen this one
                        return true;
                    } else
                    {
                        return false;
                    }
                }
                else
                {
                    // No saved state also covers a missing save service or database, because
                    // GetCurrentSeasonalEventState returns null for all of those.
                    LogIt.Log("Seasonal event currently not set");
                }
                return false;
            }
        }

        public void Awake()
        {
            // Set here too so m_instance is valid as soon as the component exists.
            m_instance = this;
        }

        private  void Start()
        {
            // Either event may arrive last, so both re-run the same readiness check, and
            // InitOnceReady ignores calls until constants and server time are both in.
            GameConstants.ConstantsLoadedEvent += InitOnceReady;
            ServerTime.ServerTimeFetchedEvent += InitOnceReady;
            // Uses any copy already on disk before asking for a fresh one; if the download manager
            // is not ready yet, the request waits for its initialized event.
            LoadJsonFileFromCDN();
            if (s_downloadManager.isInitialized)
            {
                TryDownloadFromCDN();
            }
            else
            {
                s_downloadManager.InitializedEvent += HandleDownloadManagerInitializedEvent;
            }
        }

        private void HandleDownloadManagerInitializedEvent()
        {            
            TryDownloadFromCDN();
        }

        private void TryDownloadFromCDN()
        {
            // Only a missing or outdated file triggers a download; an up-to-date copy was already
            // read by the load call in Start.
            if (!s_downloadManager.IsDownloadedAndUpToDate(jsonFileName))
            {
                s_downloadManager.DownloadResultEvent += HandleDownloadEvent;
                s_downloadManager.Download(jsonFileName, DownloadPriority.Normal);
            }
        }

        private void HandleDownloadEvent(string fileName, bool isSuccessful)
        {
            // The result event reports every download, so failures and other file names are
            // ignored.
            if (isSuccessful && fileName == jsonFileName)
            {
                LoadJsonFileFromCDN();
            }
        }

        private void LoadJsonFileFromCDN()
        {
            // Does nothing until the file exists on disk, leaving the current database in place.
            if (s_downloadManager.IsDownloaded(jsonFileName))
            {
                // A new database object is built each time, so the resource loaded in
                // CreateInstance is not loaded into here.
                m_seasonalEventDatabase = ScriptableObject.CreateInstance<SeasonalEventDatabase>();
                string seasonalEventDatabaseJson = s_downloadManager.GetDownloadedFilePath(jsonFileName);
                m_seasonalEventDatabase.LoadFromJson(seasonalEventDatabaseJson);
                // Re-running the readiness check lets Init pick an event as soon as the database
                // arrives, even when the constants and time were ready earlier.
                InitOnceReady();
            }
        }

        /// <summary>
        /// The pick needs the cohort from the constants and the server time for the event windows,
        /// so it runs once the database, the constants and the server time are all in.
        /// </summary>
        private static void InitOnceReady()
        {
            if (GameConstants.ConstantsLoaded && ServerTime.isServerTimeFetched)
            {
                Init();
            }
        }

        public static void Init()
        {
            // Calls before the database exists return quietly; a later InitOnceReady call retries.
            if (m_instance == null || m_instance.m_seasonalEventDatabase == null)
            {
                LogIt.Mukul("Seasonal event database is not updated yet.");
                return;
            }

            ActiveSeasonalEvent seasonalEventState = GetCurrentSeasonalEventState();
            // A scan runs only when no saved event resolves; a saved event that still resolves is
            // kept here even if its window has closed.
            if (seasonalEventState == null)
            {
                LogIt.Log("SeasonalEventManager", "No current seasonal event found. Need to find if there is one.");
                CheckWhichSeasonalEventIsActive();
                LogIt.Log("SeasonalEventManager", "ActiveSeasonalEvent.seasonalEventData is " + ActiveSeasonalEvent.seasonalEventData);
            }
        }

        public static ActiveSeasonalEvent GetCurrentSeasonalEventState()
        {
            // Every missing dependency gives null, which callers treat the same as having no saved
            // event.
            if (s_saveService == null || s_saveService.playerData == null || m_instance == null || m_instance.m_seasonalEventDatabase == null)
            {
                LogIt.Warn("SeasonalEventManager", "Save service or playerData or m_seasonalEventDatabase not found");
                return null;
            }

            // An empty saved id means no event is active, which is the state
            // ResetSeasonalEventData leaves behind.
            string playerActiveEventId = s_saveService.playerData.activeSeasonalEventId;
            if (string.IsNullOrEmpty(playerActiveEventId))
            {
                LogIt.Warn("SeasonalEventManager", "No active season id not found");
                return null;
            }

            // The lookup uses the cohort saved with the event, not currentCohort, so a later
            // change to the constant does not move a running event onto other data.
            string cohortName = s_saveService.playerData.activeSeasonalEventCohortName;

            // now try to find the correct seasonal event for the cohort saved with the player data
            SeasonalEventData seasonalData = m_instance.GetSeasonalEventData(playerActiveEventId, cohortName);

            // If the saved cohort lacks the event, every cohort is searched, so the player keeps
            // the event as long as any cohort still lists its id.
            if (seasonalData == null)
            {
                LogIt.Error("SeasonalEventManager", "Seasonal Event "+playerActiveEventId+" not found in cohort " + currentCohort +".");

                // try to find the seasonal event in ANY cohort.
                var eventsMatchingId = m_instance.m_seasonalEventDatabase.GetSeasonalEventsFromAnyCohort(playerActiveEventId);

                if (eventsMatchingId != null && eventsMatchingId.Count > 0)
                {
                    // Several matches are only logged; the choice still goes through
                    // PickDefaultOrZeroindex.
                    if (eventsMatchingId.Count > 1)
                    {
                        string foundCohorts = string.Empty;
                        foreach (var key in eventsMatchingId.Keys)
                        {
                            foundCohorts += "\n" + key;
                        }
                        LogIt.Error("SeasonalEventManager", "Fallback found " + eventsMatchingId.Count + " eventsMatchingId. cohortKeys: " + foundCohorts);
                    }

                    seasonalData = PickDefaultOrZeroindex(eventsMatchingId);
                }
                else
                {
                    // An id found in no cohort returns null before the shared data is assigned, so
                    // it keeps whatever value it had.
                    return null;
                }
            }

            // This sees null only if the matching entry itself is null. The returned state carries
            // the saved cohort name even when the data came from another cohort through the
            // fallback.
            if (seasonalData == null)
            {
                LogIt.Error("SeasonalEventManager", "Seasonal Event playerActiveEventId " + playerActiveEventId + " not found in cohort " + cohortName + ".");                
            }

            // sets global, can be null
            // null will disallow checking ongoing seasonal event :O
            ActiveSeasonalEvent.seasonalEventData = seasonalData;

            // return active season even object which may or may not have a null seasonalData. 
            return new ActiveSeasonalEvent(s_saveService.playerData.activeSeasonalEventId,
                                            cohortName,
                                            s_saveService.playerData.activeSeasonalEventProgress,
                                            s_saveService.playerData.activeSeasonalEventPlayerHasSeen,
                                            s_saveService.playerData.activeSeasonalEventPaidToWin);
        }

        /// <summary>
        /// Given a list of seasonal events matching the same id in different cohorts,
        /// prefer to pick the default cohort. if the default cohort does not exist pick anything
        /// </summary>
        private static SeasonalEventData PickDefaultOrZeroindex(Dictionary<string, SeasonalEventData> events)
        {
            // Null or empty input gives null.
            if (events == null || events.Count <= 0)
            {
                return null;
            }

            SeasonalEventData fallback = null;

            // With keys A, CONTROL and B, CONTROL's entry is returned whatever its position; with
            // only A and B, the entry the dictionary enumerates first is returned.
            foreach (var kvp in events)
            {
                // always prefer the default cohort
                if (kvp.Key == DefaultCohortName)
                {
                    return kvp.Value;
                }

                // record the first fallback incase there is no default cohort
                if (fallback == null)
                {
                    fallback = kvp.Value;
                }
            }

            // no default cohort found
            // provide an arbitrary event that matches this name
            return fallback;
        }

        /// <summary>
        /// Unlike seasonalEventInProgress, this also applies the level gate and can test any event,
        /// not just the shared one.
        /// </summary>
        public bool IsSeasonalEventInProgress(SeasonalEventData data = null)
        {
            // With no argument the shared data is tested, so the result depends on the last
            // GetCurrentSeasonalEventState call or scan.
            if (data == null)
                data = ActiveSeasonalEvent.seasonalEventData;

            // Level gate: with highestLevelCompletedIndex 8 and requiredLevel 11, 8 + 2 = 10 is
            // below 11, so the answer is false. At index 9 the sum is 11, the gate passes and the
            // time window decides.
            if(data != null && s_saveService.playerData.highestLevelCompletedIndex + 2 <data.requiredLevel)
	            return false;
            
            // Without fetched server time the answer is false, since the window cannot be checked.
            bool hasSeasonalEvent = ServerTime.isServerTimeFetched && data != null;
            if (hasSeasonalEvent)
            {
                var now = ServerTime.GetCurrentServerDateTime();
                hasSeasonalEvent = now > data.parsedStartTime &&
                                    now < data.parsedEndTime;
            }
            return hasSeasonalEvent;
        }

        /// <summary>
        /// The id joins the played list only once, and CheckWhichSeasonalEventIsActive never offers
        /// a listed id again, even after a reset. All other active fields are overwritten from the
        /// given state.
        /// </summary>
        public static void SetNewSeasonalEventData(ActiveSeasonalEvent active, bool shouldSync=false)
        {
            if(!s_saveService.playerData.seasonalEventsPlayed.Contains(active.seasonalEventId))
             s_saveService.playerData.seasonalEventsPlayed.Add(active.seasonalEventId);

            s_saveService.playerData.activeSeasonalEventId = active.seasonalEventId;
            s_saveService.playerData.activeSeasonalEventCohortName = active.seasonCohort;
            s_saveService.playerData.activeSeasonalEventProgress = active.progress;
            s_saveService.playerData.activeSeasonalEventPlayerHasSeen = active.playerHasSeen;
            s_saveService.playerData.activeSeasonalEventPaidToWin = active.paidToWin;

            // shouldSync is passed on to Save; the scan passes true when it starts a new event.
            s_saveService.Save(shouldSync);
        }

        /// <summary>
        /// Clearing the id makes GetCurrentSeasonalEventState return null, so Init scans again.
        /// seasonalEventsPlayed is kept, so an event already played is not picked a second time.
        /// </summary>
        public static void ResetSeasonalEventData()
        {
            s_saveService.playerData.activeSeasonalEventId = string.Empty;
            s_saveService.playerData.activeSeasonalEventCohort = 0;
            s_saveService.playerData.activeSeasonalEventProgress = 0;
            s_saveService.playerData.activeSeasonalEventSeenProgress = 0;
            s_saveService.playerData.activeSeasonalEventPlayerHasSeen = false;
            s_saveService.playerData.activeSeasonalEventPaidToWin = false;
            s_saveService.Save(false);
        }
        
        /// <summary>
        /// Marks the current progress as seen. GetUserViewedProgress then reports it, which lets a
        /// popup animate from the last seen value to the current one.
        /// </summary>
        public static void UpdateUserViewedProgress()
        {
            s_saveService.playerData.activeSeasonalEventSeenProgress = s_saveService.playerData.activeSeasonalEventProgress;
            s_saveService.Save(false);
        }

        public static float GetUserViewedProgress()
        {
            // Called to refresh the shared event data read below; its return value is not needed.
            GetCurrentSeasonalEventState();

            float currentProgress = 0;
            if(s_saveService == null || s_saveService.playerData == null)
            {
                LogIt.Error("SeasonalEventManager", "missing playerData");
            }
            else
            {
                currentProgress = s_saveService.playerData.activeSeasonalEventSeenProgress;
            }

            float totalAmount = 0;
            if( ActiveSeasonalEvent.seasonalEventData == null )
            {
                LogIt.Error("SeasonalEventManager", "null season");
                return 0;
            }
            totalAmount = ActiveSeasonalEvent.seasonalEventData.amount;
            
            // With an amount of 0 the divisor falls back to the seen progress, or to 1 when that
            // is also 0, so the result is 1 for any nonzero progress and 0 otherwise. In the
            // normal case, seen progress 4 of an amount of 10 gives 0.4.
            if(totalAmount == 0)
            {
                LogIt.Error("SeasonalEventManager", "divide by zero attempt");
                totalAmount = currentProgress == 0 ? 1 : currentProgress;
            }

            return (float)currentProgress / totalAmount;
        }

        /// <summary>
        /// Picks the player's next event from the current cohort, in the order the database lists
        /// that cohort's events.
        /// </summary>
        public static void CheckWhichSeasonalEventIsActive()
        {
            if (m_instance == null)
                return;

            if (m_instance.m_seasonalEventDatabase == null)
                return;

            if (m_instance.m_seasonalEventDatabase.cohorts.Count <= 0)
                return;

            // A player with a saved event only has the shared data refreshed; no new event is
            // chosen while one is saved.
            if( !string.IsNullOrEmpty(s_saveService.playerData.activeSeasonalEventId))
            {
                GetCurrentSeasonalEventState();
                return;
            }




            // The cohort comes from the live constants here and is saved with the new event, so
            // later lookups stay on that cohort.
            SeasonalEventData[] seasonalDataList = m_instance.m_seasonalEventDatabase.GetSeasonalEventsForCohort(currentCohort).ToArray();
            if (seasonalDataList != null && seasonalDataList.Length>0) {
				for (int i = 0; i < seasonalDataList.Length; i++) {
					SeasonalEventData seasonalData = seasonalDataList [i];

					// A missing file ends the whole scan, not just this event, so events further
					// down the list are not reached until a later call.
					if (!HaveSeasonalEventFilesDownloaded (seasonalData)) {
						LogIt.Mukul ("Seasonal event files are not downloaded yet for seasonal event id:" + seasonalData.ID);
						return;
					}

					// Played events are skipped, including ones later cleared by
					// ResetSeasonalEventData.
					if ( s_saveService.playerData.seasonalEventsPlayed.Contains (seasonalData.ID) ) {
						LogIt.Warn ("Seasonal event: " + seasonalData.ID + " has already been played by the user");
						// looking for next in list
					} else {
						// The shared data is set before the window check, so if no candidate is
						// running it stays on the last unplayed event examined.
						ActiveSeasonalEvent.seasonalEventData = seasonalData;

						// if seasonal event is not in progress, don't bother setting it.
						if (m_instance.IsSeasonalEventInProgress (seasonalData)) {
							// note that when setinng up brand new seasonal events like this, we do not need to change the cohort underneath that seasonal event
							// the cohort that is used to load the active seasonal event is the same cohort as the seasonal data exists in live 
							// for this event. 
							ActiveSeasonalEvent active = new ActiveSeasonalEvent (seasonalData.ID, currentCohort);
							// Saving with sync requested records the id and cohort as the active
							// event and adds the id to the played list.
							SetNewSeasonalEventData (active, true);

							// Each started event gets a new 10-character random tag in
							// PlayerPrefs.
							PlayerPrefs.SetString ("SeasonalEventGUID", System.Guid.NewGuid ().ToString ().Substring (0, 10));

							// An analytics event reports the start with the new state.
							Sony.Analytics.LevelsChallenge_Event (QuestEffector.STARTED, active);
							s_saveService.playerData.activeSeasonalEventPlayerStartTime = DateTime.UtcNow;
							// One event at a time: later ones wait until this one is done.
							return;
						}
					} // end if seasonal event not already played
				}// end for
            } // end if seasonalDataList contains local datas
        }

        /// <summary>
        /// An event with no listed files counts as ready. Otherwise every listed file must be on
        /// disk, and the loop stops at the first missing one.
        /// </summary>
        private static bool HaveSeasonalEventFilesDownloaded(SeasonalEventData seasonalEventData)
        {
            if (seasonalEventData.filesToDownload.Count == 0)
            {
                return true;
            }

            bool haveFilesBeenDownloaded = false;            
            for (int fileIndex = 0; fileIndex < seasonalEventData.filesToDownload.Count; fileIndex++)
            {
                string fileName = seasonalEventData.filesToDownload[fileIndex];
                if (!s_downloadManager.IsDownloaded(fileName))
                {
                    haveFilesBeenDownloaded = false;
                    break;
                }
                else
                {
                    haveFilesBeenDownloaded = true;
                }
            }

            return haveFilesBeenDownloaded;
        }

        /// <summary>
        /// The reward is the jeweled chest reward for the player's highest completed level index
        /// and does not depend on which event was finished.
        /// </summary>
        public static RewardData GetReward()
        {
            return RewardSystemService.Instance.GetRewardForChestType(s_saveService.playerData.highestLevelCompletedIndex, ChestType.Jeweled);
        }

        /// <summary>
        /// Compares against the shared data just refreshed by GetCurrentSeasonalEventState, so the
        /// amount used is that of whatever data was resolved, including a fallback cohort's.
        /// </summary>
        public static bool ShouldRewardPlayerIfSeasonalEventComplete()
        {
                    ActiveSeasonalEvent seasonalEventState = GetCurrentSeasonalEventState();
                    if (seasonalEventState != null && ActiveSeasonalEvent.seasonalEventData != null)
                    {
                        // Progress 12 against an amount of 12 gives true; progress 11 gives false.
                        if (seasonalEventState.progress >= ActiveSeasonalEvent.seasonalEventData.amount && // player completed seasonal event
                            !string.IsNullOrEmpty(s_saveService.playerData.activeSeasonalEventId)) // player just completed seasonal event
                        {
                            // player should be rewarded for completing seasonal event
                            return true;
                        }
                    }

            return false;
        }

    }
}

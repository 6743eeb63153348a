/*
 * Chooses which minimap event the player sees and keeps that event's progress and popup flags in
 * the player's save data. Init stores the save and download services, then reacts to game
 * constants (which set the cohort), to server time, and to the event database JSON becoming
 * available. isInitialized holds only once the database, server time and constants are all
 * present. GetActiveOrUpcomingEvent reuses the saved active event ID when it still resolves.
 * Otherwise it takes the first unplayed event in its time window, checks level and download
 * requirements, and saves it as active. Each readiness handler re-requests files for events within
 * the next week.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FullInspector;
using QuameVio.Lannodex;
using UnityEngine;
using UnityEngine.Networking;
using QuameVio.ServerService;

namespace QuameVio.MinimapEvent
{
    public class MinimapEventManager : MonoBehaviour
    {
        public const string LEVEL_OUTCOME_WIN_KEY = "WIN";
        public const string LEVEL_OUTCOME_LOSE_KEY = "LOSE";

        /// <summary>
        /// Set by CreateInstance after Init returns. Until then it is null, which the static
        /// accessors below treat as having no event.
        /// </summary>
        public static MinimapEventManager Instance { get; private set; }
  
        [SerializeField]
        SmurfDatabase m_npcDatabase;

        [NonSerialized]
        public string forcedMinimapId;

        /// <summary>
        /// Starts as the Resources asset from CreateInstance and is replaced by a fresh instance
        /// whenever the downloaded JSON file is loaded.
        /// </summary>
        MinimapEventDatabase m_minimapEventDatabase;
        
        /// <summary>
        /// Name of the event database on the download service. The same name is used to check,
        /// download and locate the file.
        /// </summary>
        const string jsonFileName = "MinimapEventDatabase.json";

        SmurfsSaveService m_saveService;
        DownloadManager m_downloadManager;

        /// <summary>
        /// GetActiveOrUpcomingEvent, GetAllMinimapEvents and RequestDownloadOfRequiredFiles all
        /// return early until these three conditions hold.
        /// </summary>
        public bool isInitialized
        {
            get
            {
                return m_minimapEventDatabase != null && ServerTime.isServerTimeFetched &&
                       GameConstants.ConstantsLoaded;
            }
        }

        public bool minimapDataLoaded
        {
            // True as soon as a database is present, without waiting for server time or constants.
            get { return  m_minimapEventDatabase != null; }
        }

        /// <summary>
        /// Returns null before initialization and on low-end devices. A saved active event ID is
        /// honoured while the database still holds it under the current cohort, skipping every
        /// other check. Otherwise a new event is chosen, and only when it passes both the level and
        /// download checks is it saved as active. Many getters below call this, and once an event
        /// is saved they take the saved-ID branch.
        /// </summary>
        public MinimapEventData GetActiveOrUpcomingEvent()
        {
            if (!isInitialized)
            {
                return null;
            }

            // Low-end devices never get an event, even one already saved as active, because this
            // check comes before the saved ID is read.
            if (QualitySettingsManager.IsLowEndDevice)
            {
                LogIt.Warn(this, "No minimap because ramAmount is less than 512 MB");
                return null;
            }

            string activeEventId = m_saveService.playerData.activeMinimapEventId;

            if (!string.IsNullOrEmpty(activeEventId))
            {
                //case for user reopening the game
                //skip download and level requirements since we already have the required files + the client check them
                MinimapEventData activeEvent = m_minimapEventDatabase.GetMinimapEventData(activeEventId, cohort);
                if (activeEvent != null)
                {
                    return activeEvent;
                }
            }

            MinimapEventData minimapEventData = FindCurrentAndLevelRequirementMetEvents();
            if (minimapEventData == null)
            {
                return null;
            }

            if (!LevelRequirementMet(minimapEventData))
            {
                return null;
            }

            // An event whose files are not all downloaded is not activated yet. A later call,
            // after the downloads finish, can pick it up.
            if (!DownloadRequirementMet(minimapEventData))
            {
                return null;
            }

            m_saveService.playerData.activeMinimapEventId = minimapEventData.ID;
            // Analytics fire only here, when a new event becomes active, not when a saved one is
            // reused.
            Sony.Analytics.Minimap_Event(MinimapEffector.STARTED);

            return minimapEventData;
        }

        /// <summary>
        /// Returns null, not an empty sequence, before initialization, so callers must check for
        /// null.
        /// </summary>
        public IEnumerable<MinimapEventData> GetAllMinimapEvents()
        {
            if (!isInitialized)
            {
                return null;
            }

            return m_minimapEventDatabase.GetMinimapEventData(cohort);
        }

        /// <summary>
        /// Loads the manager prefab from Resources, instantiates it, and seeds it with the bundled
        /// database asset before Init. Instance is assigned only after Init returns.
        /// </summary>
        public static void CreateInstance(SmurfsSaveService saveService, DownloadManager downloadManager)
        {
            MinimapEventManager minimapEventManagerResource = Resources.Load<MinimapEventManager>("MinimapEventManager");
            MinimapEventManager minimapEventManager = Instantiate(minimapEventManagerResource);
            minimapEventManager.m_minimapEventDatabase = Resources.Load<MinimapEventDatabase>("MinimapEventDatabase");
            
            minimapEventManager.Init(saveService, downloadManager);
            
            Instance = minimapEventManager;
        }

        /// <summary>
        /// Reads through Instance, so it reflects the singleton. True strictly between start and
        /// end, with both ends excluded. If either parsed time is null, the lifted comparison
        /// yields false.
        /// </summary>
        public bool isActive
        {
            get
            {
                MinimapEventData minimapEventData = Instance.GetActiveOrUpcomingEvent();
                if (minimapEventData == null)
                {
                    return false;
                }
                
                DateTime now = ServerTime.GetCurrentServerDateTime();

                return now > minimapEventData.parsedStartTime && now < minimapEventData.parsedEndTime;
            }
        }

        /// <summary>
        /// Coming soon spans from hoursBeforeComingSoon hours before the start up to the start.
        /// Example: start 12:00 with 6 hours gives true from just after 06:00 until just before
        /// 12:00.
        /// </summary>
        public bool isComingSoon
        {
            get
            {
                MinimapEventData minimapEventData = Instance.GetActiveOrUpcomingEvent();
                if (minimapEventData == null)
                {
                    return false;
                }

                DateTime now = ServerTime.GetCurrentServerDateTime();
                
                return now > minimapEventData.parsedStartTime - new TimeSpan(0, minimapEventData.hoursBeforeComingSoon, 0, 0) && now < minimapEventData.parsedStartTime;
            }
        }

        /// <summary>
        /// True once saved progress reaches the event's level count while the reward flag is still
        /// unset. For example, 10 levels needs progress 10 or more.
        /// </summary>
        public bool ShouldRewardUserForTheCurrentEvent()
        {
            MinimapEventData minimapEventData = Instance.GetActiveOrUpcomingEvent();
            if (minimapEventData == null)
            {
                return false;
            }

            return m_saveService.playerData.activeMinimapEventProgress >=
                   minimapEventData.numberOfLevels && !m_saveService.playerData.activeMinimapEventRewardsGiven;
        }

        /// <summary>
        /// Returns the first ID in rewardPool that the NPC database knows as a decoration or smurf
        /// with matching data and that the player does not already own. Pool order therefore sets
        /// priority. Returns null when the pool is empty or no entry qualifies.
        /// </summary>
        public string GetNpcReward(MinimapEventData minimapEventData)
        {
            if (minimapEventData.rewardPool == null || minimapEventData.rewardPool.Length == 0)
            {
                return null;
            }

            foreach (string npcId in minimapEventData.rewardPool)
            {
                NpcType npcType = m_npcDatabase.GetNpcType(npcId);
                switch (npcType)
                {
                    case NpcType.DECORATION:
                        if (!m_npcDatabase.HasDecorationData(npcId))
                        {
                            continue;
                        }
                        break;
                    case NpcType.SMURF:
                        if (!m_npcDatabase.HasSmurfData(npcId))
                        {
                            continue;
                        }
                        break;
                    default:
                        continue;
                }

                // Ownership means having an entry among the saved placemat positions.
                HashSet<string> ownedNpcIds = GetOwnedNpcs();
                if (ownedNpcIds.Contains(npcId))
                {
                    continue;
                }
                
                return npcId;
            }

            return null;
        }

        /// <summary>
        /// Collects the distinct NPC IDs found in the saved placemat positions.
        /// </summary>
        HashSet<string> GetOwnedNpcs()
        {
            HashSet<string> retVal = new HashSet<string>();
            foreach (var npcPlacematData in m_saveService.playerData.placematPositions.npcs)
            {
                if (retVal.Contains(npcPlacematData.npcId))
                {
                    continue;
                }

                retVal.Add(npcPlacematData.npcId);
            }
            return retVal;
        }

        /// <summary>
        /// Set from game constants in LoadGameConstants. While it is null, database lookups by
        /// cohort return nothing.
        /// </summary>
        public string cohort
        {
            get { return m_cohort; }
            private set { m_cohort = value; }
        }

        string m_cohort;
        string m_rogueLikeCohort;

        /// <summary>
        /// True when the group constant is empty or missing, or equals CONTROL or A. Any other
        /// value gives false.
        /// </summary>
        public bool isRogueLike
        {
            get
            {
                return string.IsNullOrEmpty(m_rogueLikeCohort) || m_rogueLikeCohort == "CONTROL" || m_rogueLikeCohort == "A";
            }
        }

        /// <summary>
        /// Adds the active event ID to the played list once, so FindCurrentEvent will not offer it
        /// again, then resets every active-event field. Init calls this at startup when the reward
        /// flag is already set, so a rewarded event is closed out on the next launch.
        /// </summary>
        public void CompleteCurrentEvent()
        {
            forcedMinimapId = null;
            if (!string.IsNullOrEmpty(m_saveService.playerData.activeMinimapEventId))
            {
                if (m_saveService.playerData.minimapEventsPlayed == null)
                {
                    m_saveService.playerData.minimapEventsPlayed = new List<string>();
                }

                if (!m_saveService.playerData.minimapEventsPlayed.Contains(m_saveService.playerData.activeMinimapEventId))
                {
                    m_saveService.playerData.minimapEventsPlayed.Add(m_saveService.playerData.activeMinimapEventId);
                }
            }
            m_saveService.playerData.activeMinimapEventId = string.Empty;
            m_saveService.playerData.activeMinimapEventFTUEPopupShown = false;
            m_saveService.playerData.activeMinimapEventLastLevelOutcome = string.Empty;
            m_saveService.playerData.activeMinimapLastLevelOutcomeDate = new DateTimeOffset(ServerTime.GetCurrentServerDateTime());
            m_saveService.playerData.activeMinimapEventProgress = 0;
            m_saveService.playerData.activeMinimapEventTimeOutPopupShown = false;
            m_saveService.playerData.activeMinimapEventIntroAnimShown = false;
            m_saveService.playerData.activeMinimapEventStartTime = DateTimeOffset.MinValue;
            m_saveService.playerData.activeMinimapEventRewardsGiven = false;
        }

        public int GetCurrentEventProgress()
        {
            return m_saveService.playerData.activeMinimapEventProgress;
        }

        /// <summary>
        /// The player's event, or null without a manager or an event.
        /// </summary>
        public static MinimapEventData CurrentMinimapEventData
        {
            get { return Instance != null ? Instance.GetActiveOrUpcomingEvent() : null; }
        }

        public static int numberOfLevels
        {
            // Reads CurrentMinimapEventData twice, which means two full event lookups. Returns 0
            // when there is no event.
            get { return CurrentMinimapEventData != null ? CurrentMinimapEventData.numberOfLevels : 0; }
        }

        /// <summary>
        /// Server time left until the event ends; null without an event or an end time.
        /// </summary>
        public static TimeSpan? timeRemaining
        {
            get
            {
                MinimapEventData currentEvent = CurrentMinimapEventData;
                if (currentEvent == null || currentEvent.parsedEndTime == null)
                {
                    return null;
                }
                // Negative once the end time has passed.
                return currentEvent.parsedEndTime.Value - ServerTime.GetCurrentServerDateTime();
            }
        }

        /// <summary>
        /// hh:mm:ss with the days counted into the hours, as the event HUD shows it.
        /// </summary>
        public static string TimeRemainingText
        {
            get
            {
                // Example: 1 day, 2 h, 3 min and 4 s shows 26:03:04. After the end the parts turn
                // negative.
                TimeSpan left = timeRemaining ?? TimeSpan.Zero;
                return string.Format("{0:00}:{1:00}:{2:00}", left.Hours + left.Days * 24, left.Minutes, left.Seconds);
            }
        }

        public bool IsIntroAnimShown()
        {
            return m_saveService.playerData.activeMinimapEventIntroAnimShown;
        }

        public void IntroAnimShownToUser()
        {
            m_saveService.playerData.activeMinimapEventIntroAnimShown = true;
        }

        /// <summary>
        /// LEVEL_OUTCOME_WIN_KEY, LEVEL_OUTCOME_LOSE_KEY or empty when nothing was played since the last reset.
        /// </summary>
        public string GetLastLevelStatus()
        {
            return m_saveService.playerData.activeMinimapEventLastLevelOutcome;
        }

        /// <summary>
        /// Levels are played in order: every level up to the one after the last won is open.
        /// </summary>
        public bool IsUserAllowedToPlayLevel(int levelNumber)
        {
            // Example: progress 3 opens levels 1 to 4. Level 0 or below is never allowed.
            return levelNumber >= 1 && levelNumber <= GetCurrentEventProgress() + 1;
        }

        /// <summary>
        /// The prize of the event: a jeweled chest roll, as handed out when the event is completed.
        /// </summary>
        public RewardData GetRewardDataForCurrentEvent()
        {
            // The roll is driven by the player's highest completed level index and the shared
            // reward service, not by any field of the event.
            return RewardSystemService.Instance.GetRewardForChestType(m_saveService.playerData.highestLevelCompletedIndex, ChestType.Jeweled);
        }

        /// <summary>
        /// Clears the last outcome but keeps progress, and stamps the outcome date with server
        /// time.
        /// </summary>
        public void ResetLevelWinStatus()
        {
            m_saveService.playerData.activeMinimapEventLastLevelOutcome = string.Empty;
            m_saveService.playerData.activeMinimapLastLevelOutcomeDate = new DateTimeOffset(ServerTime.GetCurrentServerDateTime());
        }

        /// <summary>
        /// Progress is set to the won level number, not incremented: winning level 3 records
        /// progress 3 even if the stored value was higher.
        /// </summary>
        public void RecordLevelWin(int levelNumberWon)
        {
            m_saveService.playerData.activeMinimapEventProgress = levelNumberWon;
            m_saveService.playerData.activeMinimapEventLastLevelOutcome = LEVEL_OUTCOME_WIN_KEY;
            m_saveService.playerData.activeMinimapLastLevelOutcomeDate = new DateTimeOffset(ServerTime.GetCurrentServerDateTime());
        }

        public void RecordLevelLoss()
        {
            m_saveService.playerData.activeMinimapEventLastLevelOutcome = LEVEL_OUTCOME_LOSE_KEY;
            m_saveService.playerData.activeMinimapLastLevelOutcomeDate = new DateTimeOffset(ServerTime.GetCurrentServerDateTime());
        }

        /// <summary>
        /// Keeps the active event ID and popup flags; only progress and the last outcome are reset.
        /// </summary>
        public void ResetMinimapLevelProgress()
        {
            m_saveService.playerData.activeMinimapEventProgress = 0;
            m_saveService.playerData.activeMinimapEventLastLevelOutcome = string.Empty;
            m_saveService.playerData.activeMinimapLastLevelOutcomeDate = new DateTimeOffset(ServerTime.GetCurrentServerDateTime());
        }

        /// <summary>
        /// Unlike CompleteCurrentEvent, this does not add the event to the played list, so the same
        /// event can be chosen again. The ID becomes null rather than empty, which the
        /// IsNullOrEmpty checks treat alike.
        /// </summary>
        public void ClearActiveMinimapEvent()
        {
            m_saveService.playerData.activeMinimapEventId = null;
            m_saveService.playerData.activeMinimapEventProgress = 0;
            m_saveService.playerData.activeMinimapEventFTUEPopupShown = false;
            m_saveService.playerData.activeMinimapEventTimeOutPopupShown = false;
            m_saveService.playerData.activeMinimapEventStartTime = DateTimeOffset.MinValue;
            m_saveService.playerData.activeMinimapEventLastLevelOutcome = string.Empty;
            m_saveService.playerData.activeMinimapLastLevelOutcomeDate = new DateTimeOffset(ServerTime.GetCurrentServerDateTime());
            m_saveService.playerData.activeMinimapEventIntroAnimShown = false;
            m_saveService.playerData.activeMinimapEventRewardsGiven = false;
        }

        public bool IsFtuePopupShown()
        {
            return m_saveService.playerData.activeMinimapEventFTUEPopupShown;
        }

        public void SetFtuePopupShownToUserToTrue()
        {
            m_saveService.playerData.activeMinimapEventFTUEPopupShown = true;
        }

        public bool IsTimeRunningOutPopupShown()
        {
            return m_saveService.playerData.activeMinimapEventTimeOutPopupShown;
        }

        public void SetTimeRunningOutPopupShownToTrue()
        {
            m_saveService.playerData.activeMinimapEventTimeOutPopupShown = true;
        }

        /// <summary>
        /// Uses device time through DateTimeOffset.Now, not server time. While the start is left at
        /// MinValue, as both reset methods set it, the span is very large.
        /// </summary>
        public TimeSpan GetTimeSpent()
        {
            return DateTimeOffset.Now.UtcDateTime - m_saveService.playerData.activeMinimapEventStartTime.UtcDateTime;
        }

        /// <summary>
        /// Takes only the single current event for the cohort and drops it if the level requirement
        /// fails. It does not go on to a later event.
        /// </summary>
        private MinimapEventData FindCurrentAndLevelRequirementMetEvents()
        {
            IEnumerable<MinimapEventData> events = m_minimapEventDatabase.GetMinimapEventData(cohort);
            MinimapEventData currentEvent = FindCurrentEvent(events);
            if (currentEvent == null)
            {
                return null;
            }

            if (!LevelRequirementMet(currentEvent))
            {
                return null;
            }

            return currentEvent;
        }

        /// <summary>
        /// Every non-empty entry in the filesToDownload values and in levelsFileList must be
        /// downloaded. Empty entries are ignored, null collections count as satisfied, and the
        /// check stops at the first missing file.
        /// </summary>
        public bool DownloadRequirementMet(MinimapEventData minimapEventData)
        {
            if (minimapEventData.filesToDownload != null)
            {
                foreach (string key in minimapEventData.filesToDownload.Values)
                {
                    if (string.IsNullOrEmpty(key))
                    {
                        continue;
                    }
                    if (!m_downloadManager.IsDownloaded(key))
                    {
                        return false;
                    }
                }
            }

            if (minimapEventData.levelsFileList != null)
            {
                for (int i = 0; i < minimapEventData.levelsFileList.Length; ++i)
                {
                    string downloadedLocation = minimapEventData.levelsFileList[i];
                    if (string.IsNullOrEmpty(downloadedLocation))
                    {
                        continue;
                    }
                    if (!m_downloadManager.IsDownloaded(downloadedLocation))
                    {
                        return false;                    
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Same checks as DownloadRequirementMet, but it collects every missing entry instead of
        /// stopping. An empty list means the requirement is met, and a file listed twice appears
        /// twice.
        /// </summary>
        public List<string> GetMissingFiles(MinimapEventData minimapEventData)
        {
            List<string> missingFiles = new List<string>();
            if (minimapEventData.filesToDownload != null)
            {
                foreach (string downloadedLocation in minimapEventData.filesToDownload.Values)
                {
                    if (string.IsNullOrEmpty(downloadedLocation))
                    {
                        continue;
                    }
                    
                    if (!m_downloadManager.IsDownloaded(downloadedLocation))
                    {
	                    missingFiles.Add(downloadedLocation);
                    }
                }
            }

            if (minimapEventData.levelsFileList != null)
            {
                for (int i = 0; i < minimapEventData.levelsFileList.Length; ++i)
                {
                    string downloadedLocation = minimapEventData.levelsFileList[i];
                    if (string.IsNullOrEmpty(downloadedLocation))
                    {
                        continue;
                    }
                    
                    if (!m_downloadManager.IsDownloaded(downloadedLocation))
                    {
                        missingFiles.Add(downloadedLocation);                    
                    }
                }
            }

            return missingFiles;
        }

        /// <summary>
        /// Example: with highestLevelCompletedIndex 9, events requiring level 10 or lower pass and
        /// 11 does not.
        /// </summary>
        public bool LevelRequirementMet(MinimapEventData minimapEventData)
        {
            return minimapEventData.requiredLevel <= m_saveService.playerData.highestLevelCompletedIndex + 1;
        }

        /// <summary>
        /// Returns the first event, in enumeration order, that is not in the played list and whose
        /// window (from hoursBeforeComingSoon before its start up to its end) contains the current
        /// server time. Events missing a parsed start or end are logged and skipped. The loop works
        /// on a copy of the played list.
        /// </summary>
        private MinimapEventData FindCurrentEvent(IEnumerable<MinimapEventData> events)
        {
            DateTime now = ServerTime.GetCurrentServerDateTime();
            List<string> playedMinimapEvents;
            if (m_saveService.playerData.minimapEventsPlayed == null)
            {
                playedMinimapEvents = new List<string>();
            }
            else
            {
                playedMinimapEvents = new List<string>(m_saveService.playerData.minimapEventsPlayed);
            }

            foreach (MinimapEventData currentEvent in events)
            {
                if (currentEvent.parsedStartTime == null || currentEvent.parsedEndTime == null)
                {
                    Debug.LogError("null parsedStartTime or null parsedEndTime for event " + currentEvent.ID);
                    continue;
                }
                
                DateTime eventComingSoonTime = currentEvent.parsedStartTime.Value - new TimeSpan(0, currentEvent.hoursBeforeComingSoon, 0, 0);
                // The window start is inclusive and the end exclusive, unlike the strict bounds in
                // isActive and isComingSoon. Example: start 12:00 with 6 hours and end 20:00
                // covers 06:00 up to just before 20:00.
                if (eventComingSoonTime <= now && now < currentEvent.parsedEndTime)
                {
                    if (playedMinimapEvents.Contains(currentEvent.ID))
                    {
                        continue;
                    }
                    
                    return currentEvent;
                }
            }

            //there is no eligible event
            return null;
        }

        /// <summary>
        /// Coroutine that loads each atlas listed for the scene in the active event's
        /// loadFilesBeforeSceneLoad, one at a time, waiting for each before the next. A scene with
        /// no entry loads nothing. With no event it only logs.
        /// </summary>
        public IEnumerator LoadAtlasesBeforeMinimapEvent(string sceneName)
        {
            MinimapEventData currentEvent = GetActiveOrUpcomingEvent();
            if (currentEvent == null)
            {
                Debug.LogError("Unexpected null currentEvent");
                yield break;
            }

            List<string> files;
            currentEvent.loadFilesBeforeSceneLoad.TryGetValue(sceneName, out files);
            if (files != null && files.Count > 0)
            {
                for (int i = 0; i < files.Count; ++i)
                {
                    yield return DownloadAtlas(files[i]);
                }
            }
        }

        /// <summary>
        /// Reads the atlas PNG and its TXT data from local downloaded paths through file URLs. Each
        /// failed read is logged. The atlas is registered with TPackManager only when the data text
        /// arrived non-empty.
        /// </summary>
        private IEnumerator DownloadAtlas(string atlasName)
        {
            
            string fileUrl = string.Empty;
            fileUrl = "file://";
            
            string imageDownloadUrl = fileUrl + m_downloadManager.GetDownloadedFilePath(atlasName + ".png");
            string dataDownloadUrl = fileUrl + m_downloadManager.GetDownloadedFilePath(atlasName + ".txt");

            if (!string.IsNullOrEmpty(imageDownloadUrl) && !string.IsNullOrEmpty(dataDownloadUrl))
            {
                WWW wwwObject = new WWW(imageDownloadUrl);
                yield return wwwObject;

                Texture atlasImage = new Texture();
                string atlasData = string.Empty;

                if (string.IsNullOrEmpty(wwwObject.error))
                {
                    atlasImage = wwwObject.texture;
                }
                else
                {
                    Debug.LogError("Not able to download from url :" + imageDownloadUrl + " Error :" + wwwObject.error);
                }
                // Each request is disposed after its result has been copied out.
                wwwObject.Dispose();
                
                wwwObject = new WWW(dataDownloadUrl);
                yield return wwwObject;

                if (string.IsNullOrEmpty(wwwObject.error))
                {
                    atlasData = wwwObject.text;
                }
                else
                {
                    Debug.LogError("Not able to download from url :" + dataDownloadUrl + " Error :" + wwwObject.error);
                }
                wwwObject.Dispose();
                
                if (atlasImage != null && !string.IsNullOrEmpty(atlasData))
                {
                    TPackManager.load(atlasData, atlasImage, atlasName + ".png");
                }
            }
        }

        /// <summary>
        /// The order tolerates any readiness state. Constants are handled now or on their load
        /// event, server time on its fetch event, and the database JSON is loaded from any earlier
        /// download before checking for a newer one. Each of these paths calls
        /// RequestDownloadOfRequiredFiles, which does nothing until isInitialized holds, so
        /// whichever arrives last triggers the file requests.
        /// </summary>
        public void Init(SmurfsSaveService saveService, DownloadManager downloadManager)
        {
            m_saveService = saveService;
            m_downloadManager = downloadManager;

            if (GameConstants.ConstantsLoaded)
            {
                OnGameConstantsLoaded();
            }
            else
            {
                GameConstants.ConstantsLoadedEvent += OnGameConstantsLoaded;
            }
            
            ServerTime.ServerTimeFetchedEvent += OnServerTimeFetched;

            // A rewarded event left over from the previous session is closed before any event is
            // picked.
            if (m_saveService.playerData.activeMinimapEventRewardsGiven)
            {
                CompleteCurrentEvent();
            }

            LoadJsonFileFromCDN();
            if (m_downloadManager.isInitialized)
            {
                TryDownloadFromCDN();
            }
            else
            {
                m_downloadManager.InitializedEvent += HandleDownloadManagerInitializedEvent;
            }
        }

        void LoadGameConstants()
        {
            // The cohort chosen here selects which cohort of the database every later lookup uses.
            m_rogueLikeCohort = GameConstants.GetString("MINIMAP_EVENT_ISROGUELIKE_GROUP");
            cohort = GameConstants.GetString("MINIMAP_EVENT_GROUP");
        }

        void OnGameConstantsLoaded()
        {
            // Unsubscribing first keeps the handler to one run even when Init calls it directly.
            GameConstants.ConstantsLoadedEvent -= OnGameConstantsLoaded;
            
            LoadGameConstants();
            RequestDownloadOfRequiredFiles();
        }

        private void OnServerTimeFetched()
        {
            ServerTime.ServerTimeFetchedEvent -= OnServerTimeFetched;
            
            RequestDownloadOfRequiredFiles();
        }

        void HandleDownloadManagerInitializedEvent()
        {
            TryDownloadFromCDN();
        }

        /// <summary>
        /// Downloads only when the file is missing or out of date. The result handler then receives
        /// every download result and filters by file name.
        /// </summary>
        void TryDownloadFromCDN()
        {
            if (!m_downloadManager.IsDownloadedAndUpToDate(jsonFileName))
            {
                m_downloadManager.DownloadResultEvent += HandleDownloadEvent;
                m_downloadManager.Download(jsonFileName, DownloadPriority.Normal);
            }
        }

        /// <summary>
        /// Only a successful download of the database JSON reloads it; other files and failures are
        /// ignored.
        /// </summary>
        void HandleDownloadEvent(string fileName, bool isSuccessful)
        {
            if (isSuccessful)
            {
                if (fileName == jsonFileName)
                {
                    LoadJsonFileFromCDN();
                }
            }
        }

        /// <summary>
        /// Replaces the database with a new instance built from the downloaded file, which also
        /// discards the old cohort cache, then re-requests event files for the new data. Without a
        /// downloaded file, the database from CreateInstance stays.
        /// </summary>
        void LoadJsonFileFromCDN()
        {
            if (m_downloadManager.IsDownloaded(jsonFileName))
            {
                m_minimapEventDatabase = ScriptableObject.CreateInstance<MinimapEventDatabase>();
                string path = m_downloadManager.GetDownloadedFilePath(jsonFileName);
                m_minimapEventDatabase.LoadFromJsonFile(path);
                
                RequestDownloadOfRequiredFiles();
            }
        }

        /// <summary>
        /// Requests files for each event in the cohort whose run overlaps the coming week: started
        /// by seven days from now and not yet ended. Example: it is day 1; an event from day 6 to
        /// day 9 qualifies, while one starting on day 9 does not. Files are requested without
        /// checking whether they are already present.
        /// </summary>
        void RequestDownloadOfRequiredFiles()
        {
            if (!isInitialized)
            {
                return;
            }

            if (!ServerTime.isServerTimeFetched)
            {
                return;
            }
            
            IEnumerable<MinimapEventData> eventDatas = m_minimapEventDatabase.GetMinimapEventData(cohort);
            List<MinimapEventData> eligibleEvents = new List<MinimapEventData>();
            DateTime now = ServerTime.GetCurrentServerDateTime();
            // An event qualifies if it runs at any time within the next 7 days.
            DateTime nextWeekDate = now.Add(new TimeSpan(7, 0, 0, 0));
            foreach (MinimapEventData eventData in eventDatas)
            {
                // Events with an unset start or end are skipped before their parsed values are
                // read below.
                if (eventData.startDateTime == null || eventData.endDateTime == null)
                {
                    continue;
                }
                
                //Only download required files of the current and the coming events
                if (eventData.parsedStartTime.Value <= nextWeekDate &&
                    eventData.parsedEndTime.Value >= now)
                {                    
                    eligibleEvents.Add(eventData);
                }
            }

            foreach (MinimapEventData eventData in eligibleEvents)
            {
                if (eventData == null)
                {
                    return;
                }

                if (eventData.filesToDownload != null)
                {
                    foreach (string downloadLocation in eventData.filesToDownload.Values)
                    {
                        m_downloadManager.Download(downloadLocation, DownloadPriority.Normal);
                    }
                }
                
                if (eventData.levelsFileList != null)
                {
                    foreach (string downloadLocation in eventData.levelsFileList)
                    {
                        m_downloadManager.Download(downloadLocation, DownloadPriority.Normal);
                    }
                }
            }
        }
        
        /// <summary>
        /// On resume, events that entered the seven-day window while the app was paused get their
        /// files requested.
        /// </summary>
        void OnApplicationPause(bool paused)
        {
            if (!paused)
            {
                RequestDownloadOfRequiredFiles();
            }
        }
    }
}

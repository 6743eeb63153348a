// In charge of Generating, Initializing, and Managing all Quests
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using QuameVio.ServerService;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// Static service that keeps the active quests. It builds them from saved quest statuses, adds
    /// new ones on a cooldown, replaces skipped ones and forwards their progress changes.
    /// Initialize must run first, since most members read the save service, database or active list
    /// it sets up.
    /// </summary>
    public class QuestManager
    {
        /// <summary>
        /// Raised with the quest and its old and new progress, after each change has been reported
        /// to analytics.
        /// </summary>
        public static event Action<Quest, int, int> QuestProgressChangeEvent;
        /// <summary>
        /// Raised only when AttemptRefresh actually added at least one quest.
        /// </summary>
        public static event Action RefreshEvent;

        private static bool s_isInitialized = false;
        private static SmurfsSaveService s_saveService;
        private const string jsonFileName = "QuestDatabaseV2.json";

        /// <summary>
        /// Rebuilt from saved statuses by ReinstantiateActiveQuests; refresh adds to it only while
        /// it holds fewer than three quests.
        /// </summary>
        private static List<Quest> s_activeQuests;
        private static TimeSpan s_refreshCooldown;
        private static int s_requiredLevelToUnlock;
        /// <summary>
        /// Stays true until game constants are first read during Initialize.
        /// </summary>
        private static bool s_isOn = true;
        private static QuestManagerHelper s_coroutineRunner;
        private static QuestDatabase s_questDatabase;

        private static List<QuestDifficulty> s_questDifficultyCadence;
        /// <summary>
        /// Fallback used whenever the configured cadence string has an unparsable entry.
        /// </summary>
        private static readonly QuestDifficulty[] s_defaultQuestDifficultyCadence = new QuestDifficulty[] { QuestDifficulty.easy, QuestDifficulty.easy, QuestDifficulty.easy, QuestDifficulty.easy, QuestDifficulty.medium, QuestDifficulty.medium, QuestDifficulty.hard, QuestDifficulty.easy, QuestDifficulty.medium, QuestDifficulty.medium, QuestDifficulty.hard, QuestDifficulty.hard, QuestDifficulty.hard, QuestDifficulty.hard, QuestDifficulty.easy, QuestDifficulty.medium, QuestDifficulty.hard, QuestDifficulty.easy, QuestDifficulty.medium, QuestDifficulty.hard };

        public static void Initialize(SmurfsSaveService saveService)
        {
            // Repeated calls are ignored, so the helper object, coroutine and event subscriptions
            // are created once.
            if (s_isInitialized)
            {
                return;
            }
            s_isInitialized = true;

            s_saveService = saveService;

            // Create a Runner apart from this class
            var runnnerObject = new GameObject("QuestManagerHelper");
            // The class is static, so a separate GameObject hosts the per-frame coroutine, and
            // DontDestroyOnLoad keeps it running across scene loads.
            s_coroutineRunner = runnnerObject.AddComponent<QuestManagerHelper>();
            UnityEngine.Object.DontDestroyOnLoad(runnnerObject);

            // Load Quest Database
            s_questDatabase = Resources.Load<QuestDatabase>("QuestDatabase");

            // Replaces the built-in database right away if a copy was downloaded earlier, before
            // any newer download finishes.
            LoadJsonFileFromCDN();

            //Check download Status, and Subscribe if needed
            if (DownloadManager.Instance.isInitialized)
            {
                TryDownloadFromCDN();
            }
            else
            {
                DownloadManager.Instance.InitializedEvent += HandleDownloadManagerInitializedEvent;
            }

            // Constants must be loaded before quests are rebuilt, because
            // ReinstantiateActiveQuests and GetNextQuestData read the on switch and the cohort.
            // Later reloads refresh these values through the event.
            OnGameConstantsReloaded();
            GameConstants.ConstantsLoadedEvent += OnGameConstantsReloaded;

            ReinstantiateActiveQuests();
            s_coroutineRunner.StartCoroutine(UpdateRunner());
        }

        private static void HandleDownloadManagerInitializedEvent()
        {
            TryDownloadFromCDN();
        }

        private static void TryDownloadFromCDN()
        {
            // Download Json file
            if (!DownloadManager.Instance.IsDownloadedAndUpToDate(jsonFileName))
            {
                // A successful download of this file triggers a reload; the handler ignores
                // results for other files.
                DownloadManager.Instance.DownloadResultEvent += HandleDownloadEvent;
                DownloadManager.Instance.Download(jsonFileName, DownloadPriority.Normal);
            }
        }
        private static void HandleDownloadEvent(string fileName, bool isSuccessful)
        {
            if (isSuccessful && fileName == jsonFileName)
            {
                LoadJsonFileFromCDN();
            }
        }
        private static void LoadJsonFileFromCDN()
        {
            if (DownloadManager.Instance.IsDownloaded(jsonFileName))
            {
                // The new database is built separately and swapped in only after loading succeeds,
                // so a failed parse keeps whichever database was already in use.
                QuestDatabase questDatabase = ScriptableObject.CreateInstance<QuestDatabase>();
                string filePath = DownloadManager.Instance.GetDownloadedFilePath(jsonFileName);
                try
                {
                    questDatabase.LoadFromJsonFile(filePath);
                    s_questDatabase = questDatabase;
                }
                catch
                {
                    Debug.LogError("Error loading Quest from CDN, using built-in Database");
                }
            }
        }

        private static void OnGameConstantsReloaded()
        {
            LoadQuestDifficultyCadence();
            LoadNewQuestCooldown();
            LoadRequiredLevelToUnlock();
            LoadIsOn();
        }

        private static void LoadQuestDifficultyCadence()
        {
            // Load game constants and split 
            string cadenceString = GameConstants.GetString("PAPAS_QUEST_DIFFICULTY_CADENCE");

            // Split by comma and get rid of empty strings
            var split = cadenceString.Split(',');
            var data = new List<string>(split);
            // Walks backwards so RemoveAt does not shift entries still to be visited; "easy,
            // medium,,hard" becomes easy, medium, hard.
            for (int i = data.Count - 1; i >= 0; i--)
            {
                data[i] = data[i].Trim();
                if (string.IsNullOrEmpty(data[i]))
                {
                    data.RemoveAt(i);
                }
            }

            // Try parsing the data, and report parsing errors
            bool hadParseError = false;
            var toQuestDifficultyConversion = new List<QuestDifficulty>(data.Count);
            for (int i = 0; i < data.Count; i++)
            {
                try
                {
                    // Enum.Parse is case-sensitive here, so a single entry like "Easy" or a
                    // misspelt name discards the whole configured list in favour of the default.
                    QuestDifficulty questDiff = (QuestDifficulty)Enum.Parse(typeof(QuestDifficulty), data[i]);
                    toQuestDifficultyConversion.Add(questDiff);
                }
                catch
                {
                    hadParseError = true;
                    break;
                }
            }

            if (!hadParseError)
                s_questDifficultyCadence = toQuestDifficultyConversion;
            else
            {
                Debug.LogError("There was a parsing error! Setting to default client values.");
                s_questDifficultyCadence = new List<QuestDifficulty>(s_defaultQuestDifficultyCadence);
            }
        }

        private static void LoadNewQuestCooldown()
        {
            // The constant is in hours, so a value of 4 gives a four-hour gap between refreshes.
            s_refreshCooldown = new TimeSpan(GameConstants.GetInt("PAPAS_QUEST_COOLDOWN"), 0, 0);
        }

        private static void LoadRequiredLevelToUnlock()
        {
            s_requiredLevelToUnlock = GameConstants.GetInt("PAPAS_QUEST_REQUIRED_LEVEL");
        }

        private static void LoadIsOn()
        {
            s_isOn = GameConstants.GetInt("PAPAS_QUEST_IS_ON") != 0;
        }

        public static string GetQuestCohort()
        {
            return GameConstants.GetString("PAPAS_QUEST_SHEET_GROUP");
        }

        public static List<Quest> GetActiveQuests()
        {
            return s_activeQuests;
        }

        public static DateTimeOffset GetLastRefreshTime()
        {
            return s_saveService.playerData.lastQuestRefreshTime;
        }

        public static DateTimeOffset GetNextRefreshTime()
        {
            // For example, a last refresh at 10:00 with a 4 hour cooldown gives 14:00.
            return GetLastRefreshTime() + GetRefreshCooldown();
        }

        public static TimeSpan GetRefreshCooldown()
        {
            return s_refreshCooldown;
        }

        public static DateTimeOffset GetLastQuestChangeTime()
        {
            return s_saveService.playerData.lastQuestChangeTime;
        }

        /// <summary>
        /// Returns false when switched off, before a new local day has started, or when no
        /// replacement quest is eligible.
        /// </summary>
        public static bool CanChangeQuest()
        {
            if (!s_isOn)
                return false;

            // The check uses local calendar days rather than elapsed hours: a change at 23:00
            // allows another at 01:00 the next day. A clock set behind the saved time blocks the
            // change.
            DateTime lastTimeSkippedQuest = s_saveService.playerData.lastQuestChangeTime.LocalDateTime;
            DateTime now = DateTime.Now;

            if (now <= lastTimeSkippedQuest)
            {
                return false;
            }

            // Across a new year, December 31 and January 1 give a difference of 364, which still
            // counts as a new day.
            int dayOfTheYearDifference = Mathf.Abs(now.DayOfYear - lastTimeSkippedQuest.DayOfYear);
            if (dayOfTheYearDifference < 1)
            {
                return false;
            }

            var nextQuest = GetNextQuestData();
            if (nextQuest == null)
            {
                return false;
            }

            return true;
        }

        public static bool IsOn()
        {
            return s_isOn;
        }

        public static bool IsUnlocked()
        {
            // Level is the completed index plus one, so with a required level of 5, an index of 3
            // (level 4) stays locked.
            return s_saveService.playerData.highestLevelCompletedIndex + 1 >= GetRequiredLevelToUnlock() && s_isOn;
        }

        public static void ResetSeenFtue()
        {
            s_saveService.playerData.hasSeenQuestFtue = false;
        }

        public static bool HasSeenFtue()
        {
            return s_saveService.playerData.hasSeenQuestFtue;
        }

        public static void SetFtueAsSeen()
        {
            s_saveService.playerData.hasSeenQuestFtue = true;
        }

        public static bool IsQuestSeen(Quest quest)
        {
            foreach (var questStatus in s_saveService.playerData.currentQuestStatusList)
            {
                // Only statuses with a matching id and the seen flag count, so a quest without a
                // saved status reads as unseen.
                if (questStatus.id == quest.questData.id && questStatus.seen)
                {
                    return true;
                }
            }
            return false;
        }

        public static void SetQuestAsSeen(Quest quest)
        {
            QuestStatus qStatus = GetQuestStatus(quest.questData.id);
            // Ids without a saved status are ignored.
            if (qStatus != null)
            {
                qStatus.seen = true;
            }
        }

        public static void CompleteQuest(Quest quest)
        {
            // Removal comes first so the freed slot can be refilled, though AttemptRefresh still
            // waits for the refresh cooldown.
            RemoveQuest(quest);
            AttemptRefresh();
        }

        public static Quest ChangeQuest(Quest quest)
        {
            Sony.Analytics.PapasQuest_Event(PapasQuestEffector.SKIPPED, quest);

            // The replacement is picked while the skipped quest is still active, so it cannot
            // share that quest's id or type. The list briefly holds one extra quest.
            Quest newQuest = AddNewQuest();
            RemoveQuest(quest);
            // Stored in UTC and read back as local time by CanChangeQuest.
            s_saveService.playerData.lastQuestChangeTime = DateTimeOffset.UtcNow;
            return newQuest;
        }

        public static int GetRequiredLevelToUnlock()
        {
            return s_requiredLevelToUnlock;
        }

        public static bool HasNextQuest()
        {
            if (!s_isOn)
                return false;

            QuestData nextQuest = GetNextQuestData();
            return nextQuest != null;
        }


        private static IEnumerator UpdateRunner()
        {
            // Runs for as long as the helper object lives, calling Update once per frame after the
            // first yield.
            while (true)
            {
                yield return null;
                Update();
            }
        }

        private static void Update()
        {
            AttemptRefresh();
        }

        private static void AttemptRefresh()
        {
            if (!IsUnlocked())
                return;

            var currentTime = DateTimeOffset.UtcNow;
            // Nothing is added until the cooldown has passed since the last refresh; completing a
            // quest does not reset this timer.
            if (currentTime - GetLastRefreshTime() < GetRefreshCooldown())
                return;

            var activeCount = s_activeQuests.Count;
            if (activeCount >= 3)
                return;

            bool didChange = false;
            // With no quest history, empty slots are filled in one pass up to three; otherwise one
            // quest is added per cooldown period. IsFirstTime is read once, so the adds inside the
            // loop do not end the fill early.
            if (IsFirstTime())
            {
                while (s_activeQuests.Count < 3 && HasNextQuest())
                {
                    AddNewQuest();
                    didChange = true;
                }
            }
            else if(HasNextQuest())
            {
                AddNewQuest();
                didChange = true;
            }

            if(didChange)
            {
                // The cooldown restarts only when a quest was actually added.
                s_saveService.playerData.lastQuestRefreshTime = DateTimeOffset.UtcNow;
                RefreshEvent?.Invoke();
            }
        }

        private static void RemoveQuest(Quest quest)
        {
            // Ending and unsubscribing stop the quest from raising progress events after it leaves
            // the list, and its saved status is dropped too.
            quest.End();
            quest.ProgressChangeEvent -= OnQuestProgressChangeEvent;
            s_activeQuests.Remove(quest);
            RemoveQuestFromPlayerData(quest.questData.id);
        }

        private static Quest AddNewQuest()
        {
            var chosenQuestData = GetNextQuestData();
            if (chosenQuestData != null)
            {
                // Each new quest starts from a fresh saved status with zero progress, marked
                // unseen. Its id is recorded as encountered, which ends the first-time fill.
                var questStatus = new QuestStatus();
                questStatus.id = chosenQuestData.id;
                questStatus.progress = 0;
                questStatus.seen = false;

                s_saveService.playerData.currentQuestStatusList.Add(questStatus);
                s_saveService.playerData.AddEncounteredQuest(chosenQuestData.id);
                var newQuest = QuestFactory.GetQuest(chosenQuestData, s_saveService);
                s_activeQuests.Add(newQuest);
                newQuest.Begin();

                newQuest.ProgressChangeEvent += OnQuestProgressChangeEvent;

                Sony.Analytics.PapasQuest_Event(PapasQuestEffector.STARTED, newQuest);

                return newQuest;
            }
            // Null when the system is off or no quest is eligible.
            return null;
        }

        private static bool IsFirstTime()
        {
            // A null history counts the same as an empty one.
            return s_saveService.playerData.encounteredQuests == null || s_saveService.playerData.encounteredQuests.Count == 0;
        }

        private static QuestData GetNextQuestData()
        {
            if (!s_isOn)
                return null;

            var cohort = GetQuestCohort();
            Dictionary<string, QuestData> questTable = s_questDatabase.GetTable(cohort);

            List<Quest> activeQuests = GetActiveQuests();

            List<QuestData> eligibleQuests = new List<QuestData>();

            //Search for quests that we can select
            foreach (var kv in questTable)
            {
                var q = kv.Value;
                var level = s_saveService.playerData.highestLevelCompletedIndex + 1;
                // For example, an index of 9 gives level 10, so a quest requiring level 10
                // qualifies.
                bool requiredLevelMet = level >= q.requiredLevel;

                var searchResult = activeQuests.Find(x => x.questData.id == kv.Key);
                bool hasSameIdActiveQuest = searchResult != null;

                var searchTypeResult = activeQuests.Find(x => x.questData.questType == q.questType);
                bool hasSameTypeActiveQuest = searchTypeResult != null;

                // A quest is excluded if any active quest has the same id or the same quest type.
                var questsSame = hasSameIdActiveQuest || hasSameTypeActiveQuest;

                if (!questsSame && requiredLevelMet)
                {
                    eligibleQuests.Add(q);
                }
            }

            //Select from the quests that we can select from
            if (eligibleQuests.Count > 0)
            {
                // The list is passed to Randomize and its first entry is taken.
                eligibleQuests.Randomize();
                return eligibleQuests[0];
            }

            //Should not reach here
            Debug.LogError("Unable to find remaining quests! This should not happen!");
            return null;
        }

        private static QuestStatus GetQuestStatus(string questId)
        {
            foreach (var questStatus in s_saveService.playerData.currentQuestStatusList)
            {
                if (questStatus.id == questId)
                {
                    return questStatus;
                }
            }
            return null;
        }

        private static void RemoveQuestFromPlayerData(string questId)
        {
            for (int i = 0; i < s_saveService.playerData.currentQuestStatusList.Count; i++)
            {
                if (s_saveService.playerData.currentQuestStatusList[i].id == questId)
                {
                    s_saveService.playerData.currentQuestStatusList.RemoveAt(i);
                    break;
                }
            }
        }

        public static void ReinstantiateActiveQuests()
        {
            if (s_activeQuests != null)
            {
                // Existing quests are ended and unsubscribed before clearing, so rebuilding leaves
                // no duplicate event handlers.
                foreach (var quest in s_activeQuests)
                {
                    quest.End();
                    quest.ProgressChangeEvent -= OnQuestProgressChangeEvent;
                }
                s_activeQuests.Clear();
            }

            // Create new list if null
            if (s_activeQuests == null)
            {
                s_activeQuests = new List<Quest>(3);
            }

            // With the system off, the active list stays empty and saved statuses are left
            // untouched.
            if (!s_isOn)
                return;

            // Remove quests that don't exist in the database for the cohort
            for (int i = s_saveService.playerData.currentQuestStatusList.Count - 1; i >= 0; i--)
            {
                // The loop walks backwards so removals do not skip entries; statuses whose ids
                // have no data in the current cohort are dropped.
                var questStatus = s_saveService.playerData.currentQuestStatusList[i];
                var cohort = GetQuestCohort();
                var questData = s_questDatabase.GetQuestData(questStatus.id, cohort);
                if (questData == null)
                {
                    s_saveService.playerData.currentQuestStatusList.RemoveAt(i);
                }
            }

            // Cleanup extra entries in quest history
            if (s_saveService.playerData.currentQuestStatusList.Count > 3)
            {
                // Keeps the first three statuses and drops the rest; five saved statuses leave
                // indices 0 to 2.
                s_saveService.playerData.currentQuestStatusList.RemoveRange(3, s_saveService.playerData.currentQuestStatusList.Count - 3);
            }

            foreach (var questStatus in s_saveService.playerData.currentQuestStatusList)
            {
                var cohort = GetQuestCohort();
                var questData = s_questDatabase.GetQuestData(questStatus.id, cohort);
                // Every remaining status passed the same cohort lookup above, so its quest data is
                // found again here.
                var quest = QuestFactory.GetQuest(questData, s_saveService);
                s_activeQuests.Add(quest);
                quest.Begin();

                quest.ProgressChangeEvent += OnQuestProgressChangeEvent;
            }
        }

        private static void OnQuestProgressChangeEvent(Quest quest, int oldProgress, int newProgress)
        {
            // Progress below the goal is reported as progress, and anything at or above it as
            // completion, before listeners are told.
            if (newProgress < quest.questData.goalAmount)
                Sony.Analytics.PapasQuest_Event(PapasQuestEffector.PROGRESS, quest);
            else
                Sony.Analytics.PapasQuest_Event(PapasQuestEffector.COMPLETED, quest);

            QuestProgressChangeEvent?.Invoke(quest, oldProgress, newProgress);
        }
    }
}

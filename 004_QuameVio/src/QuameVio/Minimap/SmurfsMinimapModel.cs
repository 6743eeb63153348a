/*
 * Backs the minimap's base model with saved player data. Each property reads or writes one field
 * of the save service's player data, so minimap state lives in the save and persists when Save is
 * called. When the service or its player data is null, getters return a fallback and setters,
 * except one, log an error and change nothing. The fallbacks are false, null, 0, -1, the current
 * time or a default DateTimeOffset. Cohort and roguelike flags come from game constants, with a
 * default cohort when those are unavailable, and PlayLevel and LeaveMinimapScene set up and start
 * scene loads.
 */
using System;
using System.Collections.Generic;
using QuameVio.Lannodex;

namespace QuameVio.Minimap
{
    /// <summary>
    /// Minimap model for Smurfs.  This version uses the Smurfs player data save (SmurfsSaveService).
    /// </summary>
    public class SmurfsMinimapModel : BaseMinimapModel
    {
        private readonly SmurfsSaveService _mSaveService;
        /// <summary>
        /// Returned when constants are missing, and IsRogueLikeCohort also counts it as a roguelike
        /// cohort.
        /// </summary>
        private const string DefaultCohortName = "CONTROL";
        private const string RogueLikeCohortName = "A";
        
        /// <summary>
        /// A null service is logged but still kept, and every accessor then takes its null
        /// fallback.
        /// </summary>
        public SmurfsMinimapModel(SmurfsSaveService saveService)
        {
            if (saveService == null)
            {
                LogIt.Error(this, "null saveService!");
            }
            _mSaveService = saveService;
        }
        
        /// <summary>
        /// Read again on every access, so a playerData object replaced in the service is picked up.
        /// </summary>
        private SmurfsPlayerData PlayerData
        {
            get { return _mSaveService == null ? null : _mSaveService.playerData; }
        }
        
        public override int HeartsRemaining
        {
            // Without player data this reports 0 hearts.
            get { return PlayerData != null ? PlayerData.hearts : 0; }
        }


        public override bool RewardsGivenForActiveEvent
        {
            get { return PlayerData != null && PlayerData.activeMinimapEventRewardsGiven; }
            set
            {
                if (PlayerData == null)
                {
                    LogIt.Error(this, "Cannot set RewardsGivenForActiveEvent with a null PlayerData.");
                    return;
                }

                PlayerData.activeMinimapEventRewardsGiven = value;
            }
        }

        public override string ActiveEventId
        {
            get { return PlayerData != null ? PlayerData.activeMinimapEventId : null; }
            set
            {
                if (PlayerData == null)
                {
                    LogIt.Error(this, "Unable to set ActiveEventId with a null PlayerData.");
                    return;
                }

                PlayerData.activeMinimapEventId = value;
            }
        }


        public override bool FtuePopupShown
        {
            get { return PlayerData != null && PlayerData.activeMinimapEventFTUEPopupShown; }
            set
            {
                if (PlayerData == null)
                {
                    LogIt.Error(this, "Null PlayerData. Cannot set FtuePopupShown.");
                    return;
                }

                PlayerData.activeMinimapEventFTUEPopupShown = value;
            }
        }

        public override DateTimeOffset LastLevelOutcomeTime
        {
            get
            {
                if (PlayerData == null)
                {
                    LogIt.Error(this, "null PlayerData.");
                    // Returns the default DateTimeOffset value and logs an error when there is no
                    // player data.
                    return new DateTimeOffset();
                }

                return PlayerData.activeMinimapLastLevelOutcomeDate;
            }
            set
            {
                if (PlayerData == null)
                {
                    LogIt.Error(this, "null PlayerData so cannot set LastLevelOutcomeTime.");
                    return;
                }

                PlayerData.activeMinimapLastLevelOutcomeDate = value;
            }
        }

        public override bool RanOutOfTimePopupShown
        {
            get { return (PlayerData != null && PlayerData.activeMinimapEventTimeOutPopupShown); }
            set
            {
                if (PlayerData == null)
                {
                    LogIt.Error(this, "null PlayerData. Cannot set RanOutOfTimePopupShown.");
                    return;
                }

                PlayerData.activeMinimapEventTimeOutPopupShown = value;
            }
        }

        public override bool HasVisitedMinimapScene
        {
            get { return PlayerData != null && PlayerData.activeMinimapEventIntroAnimShown; }
            set
            {
                if (PlayerData == null)
                {
                    LogIt.Error(this, "Cannot set HasVisitedMinimapScene on a null PlayerData");
                    return;
                }
                PlayerData.activeMinimapEventIntroAnimShown = value;
            }
        }

        public override DateTimeOffset TimePlayerStartedEvent
        {
            // Unlike LastLevelOutcomeTime, the fallback here is the current local time, and
            // nothing is logged.
            get { return PlayerData == null ? DateTimeOffset.Now : PlayerData.activeMinimapEventStartTime; }
            set
            {
                if (PlayerData == null)
                {
                    LogIt.Error(this, "Cannot set TimePlayerStartedEvent on a null PlayerData.");
                    return;
                }
                PlayerData.activeMinimapEventStartTime = value;
            }
        }

        /// <summary>
        /// Without player data the getter returns null rather than an empty array.
        /// </summary>
        public override string[] CompletedEventIds
        {
            // Returns a copy, so changes to the array do not affect saved data. If
            // minimapEventsPlayed is null an empty array is returned; RecordEventIdAsComplete is what
            // creates the list.
            get { return PlayerData != null ? (PlayerData.minimapEventsPlayed != null ? PlayerData.minimapEventsPlayed.ToArray() : new string[0]) : null; }
        }

        /// <summary>
        /// Returns the exclusive highest completed main game level ID.
        /// That is, we return highestLevelCompletedIndex + 1 so if index 13 is
        /// the highest completed, we return 14 because it is unplayed.
        /// </summary>
        public override int HighestMainGameLevelNumberCompleted
        {
            get
            {
                if (PlayerData == null)
                {
                    LogIt.Error(this, "null PlayerData. HighestMainGameLevelNumberCompleted is returning -1.");
                    return -1;
                }

                return PlayerData.highestLevelCompletedIndex + 1;
            }
        }

        public override string Cohort
        {
            get
            {
                // While constants are not loaded, the default cohort is reported.
                if(GameConstants.ConstantsLoaded == false)
                {
                    LogIt.Log(this, "Game constants are not loaded. So do not start any mini map events");
                    return DefaultCohortName;
                }

                string microEventCohort;
                // Whatever string the constant holds is returned as the cohort, with no check.
                if (GameConstants.TryGetString("MINIMAP_EVENT_GROUP", out microEventCohort))
                {
                    return microEventCohort;
                }

                return DefaultCohortName;
            }
        }

        public override bool RogueLike
        {
            get
            {
                if(GameConstants.ConstantsLoaded == false)
                {
                    LogIt.Log(this, "Game constants are not loaded. So do not start any mini map events");
                    return IsRogueLikeCohort(DefaultCohortName);
                }

                string microEventCohort;
                // Read from a different constant than Cohort, so the roguelike flag and the cohort
                // can differ.
                if (GameConstants.TryGetString("MINIMAP_EVENT_ISROGUELIKE_GROUP", out microEventCohort))
                {
                    return IsRogueLikeCohort(microEventCohort);
                }

                return IsRogueLikeCohort(DefaultCohortName);
            }
        }

        private bool IsRogueLikeCohort(string rogueLikeCohort)
        {
            // Both the default cohort and cohort A count as roguelike, so RogueLike is true when
            // constants are missing or lack the key. Any other string, such as B, gives false.
            return rogueLikeCohort == DefaultCohortName || rogueLikeCohort == RogueLikeCohortName;
        }

        public override void RecordEventIdAsComplete(string currentEventId)
        {
            if (PlayerData == null)
            {
                LogIt.Error(this, "Cannot RecordEventIdAsComplete on a null PlayerData");
                return;
            }

            if (PlayerData.minimapEventsPlayed == null)
            {
                PlayerData.minimapEventsPlayed = new List<string>();
            }

            // Duplicate ids are skipped, so recording an event twice leaves one entry but still
            // saves.
            if (!PlayerData.minimapEventsPlayed.Contains(currentEventId))
            {
                PlayerData.minimapEventsPlayed.Add(currentEventId);
            }

            // Saves with true right away, whereas the property setters only change memory until
            // Save is called. PlayerData being non-null here implies _mSaveService is non-null.
            _mSaveService.Save(true);
        }

        public override void Save(bool shouldSync = false)
        {
            if (_mSaveService == null)
            {
                LogIt.Error(this, "Cannot save. null _mSaveService.");
                return;
            }

            // shouldSync defaults to false, while RecordEventIdAsComplete passes true.
            _mSaveService.Save(shouldSync);
        }

        public override void EditorCheatResetCompletedEvents()
        {
        }

        public override void PlayLevel(string levelFilename, int levelNumber)
        {
            BubbleShooter.ILevelData levelData;
            // If the level can't be loaded from the download manager, nothing happens and nothing
            // is logged.
            if (BubbleShooter.LevelLoader.Instance.TryLoadFromDownloadManager(levelFilename, out levelData) && levelData != null)
            {
                // levelNumber is 1-based and levelIndex is 0-based, so level 5 is stored as index
                // 4.
                BubbleShooter.BaseGameInitializer.SetLevelConfiguration("levelIndex", levelNumber - 1);
                BubbleShooter.BaseGameInitializer.SetLevelConfiguration("isInfinity", false);
                BubbleShooter.BaseGameInitializer.SetLevelConfiguration("isMiniMapLevel", true);
				// Saves through the static SmurfsSaveService.Instance rather than the service
				// given to the constructor, and skips the save when Instance is null.
				if(SmurfsSaveService.Instance != null)
				{
					SmurfsSaveService.Instance.Save(false);
				}
                BubbleShooter.BaseGameInitializer.SetLevelConfiguration("replayLevel", false);
                BubbleShooter.BaseGameInitializer.PlayLevel("SmurfsGameplay");
                
                // Load-time tracking starts after the scene load has been requested.
                Sony.Analytics.BeginTrackLoadTime(LoadTimeTrackType.MINIMAP_GAME);
            }
        }

        public override void LeaveMinimapScene()
        {
            BubbleShooter.LoadingScreen.LoadLevel("Collection");

            Sony.Analytics.BeginTrackLoadTime(LoadTimeTrackType.MINIMAP_COLLECTION);
        }

        public override int LevelNumberCompleted
        {
            get
            {
                if (PlayerData == null)
                {
                    // Returns 0 without player data and, unlike the setter, logs nothing.
                    return 0;
                }

                return PlayerData.activeMinimapEventProgress;
            }
            set
            {
                if (PlayerData == null)
                {
                    LogIt.Error(this, "Cannot set LevelNumberCompleted on a null PlayerData.");
                    return;
                }

                PlayerData.activeMinimapEventProgress = value;
            }
        }
        public override string LastLevelOutcome
        {
            get
            {
                return PlayerData != null ? PlayerData.activeMinimapEventLastLevelOutcome : null;
            }
            set
            {
                if (PlayerData == null)
                {
                    LogIt.Error(this, "Cannot set LastLevelOutcome on a null PlayerData");
                    return;
                }

                PlayerData.activeMinimapEventLastLevelOutcome = value;
            }
        }
    }
}

/*
 * Turns game actions into named analytics events and user-attribute updates. Most public static
 * methods build a dictionary whose EVENT_NAME_KEY entry names the event, add context such as
 * hefty-level or minimap state, and pass it to a Finalize_* method of AnalyticsBase through the
 * static instance. Awake sets that instance. Coins, berry and NPC-request events are queued until
 * Awake runs; the other senders use the instance directly. The GetStandardPayload and
 * ModifyStandardPayload overrides add client version and player currency, which come from the save
 * data. Load-time tracking shares one static stopwatch, so BeginTrackLoadTime must come before
 * EndTrackLoadTime. Attribute updates go straight to the Swrve SDK and do not use the instance.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using System.Collections.Generic;
using System;
using QuameVio.Lannodex;
using System.Diagnostics;
using System.Text;
using Facebook.Unity;

namespace Sony
{
    public class Analytics : AnalyticsBase
    {
        /// <summary>
        /// Checked only by SmurfUnlocked_Event, which logs an error and sends nothing while this
        /// reference is unset.
        /// </summary>
        [SerializeField]
        private SmurfDatabase m_smurfDatabase = null;

        /// <summary>
        /// Prefix for the SecurePlayerPrefs keys that mark one-time funnel events as sent.
        /// Funnel_event appends the enum name to it, so each FunnelEvents value gets its own key.
        /// </summary>
        private const string ONETIMEFUNNEL_KEY = "ANALYTICS_ONETIMEFUNNEL";
        /// <summary>
        /// Formatting the SKU format with an empty string leaves only the fixed text around the
        /// placeholder. The event methods remove that text from SKUs with Replace, so an item is
        /// reported by its short name. Replace strips every occurrence of the text, not just a
        /// leading one.
        /// </summary>
        private static readonly string PRODUCT_ID_PREFIX = string.Format(QuameVio.Lannodex.CoinStorePopupV2.SKU_FORMAT, string.Empty);
        // Event and parameter names: EVENT_NAME_KEY is the key AnalyticsBase requires; each other
        // name is its constant in lower camel case without the _KEY or _EVENT ending.
        private const string PINNED_QUEST_EVENT = "pinnedQuest", AB_TEST_EVENT = "abTest", AMOUNT_KEY = "amount", BASIC_EVENT_EVENT = "basicEvent";
        private const string BONUS_MISSION_EVENT = "bonusMission", BOOSTER_REWARD_KEY = "boosterReward", CHEST_EFFECTOR_KEY = "chestEffector", CHEST_EVENT = "chest";
        private const string CHEST_MISSION_CADENCE = "chestMissionCadence", CHEST_MISSION_VISUAL = "chestMissionVisual", CHEST_TYPE_KEY = "chestType", CLIENT_VERSION_KEY = "clientVersion";
        private const string COINS_EVENT = "coins", COINS_KEY = "coins", COINS_REWARD_KEY = "coinsReward", COLOR_CLEAR_PURCHASED_KEY = "colorClearPurchased";
        private const string DEVICENAME_KEY = "devicename", ELEMENT_NAME_KEY = "elementName", EVENT_GUID_KEY = "eventGuid", EVENT_NAME_KEY = "eventName";
        private const string FIRST_PURCHASE_MADE_KEY = "firstPurchaseMade", HZAP_PURCHASED_KEY = "hzapPurchased", IAP_EVENT = "iap", LEVELS_CHALLENGE_EVENT = "levelsChallenge";
        private const string LIVES_EVENT = "lives", LIVES_KEY = "lives", LOAD_TIME_EVENT = "loadTime", LOAD_TRACK_TYPE_KEY = "loadTrackType";
        private const string MINIMAP_EVENT = "minimap", MINIMAP_ID_KEY = "minimapId", MINIMAP_LEVEL_NUMBER_KEY = "minimapLevelNumber", MORE_BUBBLES_PURCHASED_KEY = "moreBubblesPurchased";
        private const string NPC_REWARD_KEY = "npcReward", PAPAS_QUESTV2_COHORT_KEY = "questv2Cohort", PAPAS_QUESTV2_DIFFICULTY_KEY = "questv2Difficulty", PAPAS_QUESTV2_EFFECTOR_KEY = "questv2Effector";
        private const string PAPAS_QUESTV2_EVENT = "questv2", PAPAS_QUESTV2_GOALAMOUNT_KEY = "questv2Goalamount", PAPAS_QUESTV2_GROUP_KEY = "questv2Group", PAPAS_QUESTV2_ID_KEY = "questv2Id";
        private const string PAPAS_QUESTV2_PROGRESS_AMOUNT_KEY = "questv2ProgressAmount", PAPAS_QUESTV2_REWARDTYPE_KEY = "questv2Rewardtype", PRICE_KEY = "price", PROGRESS_KEY = "progress";
        private const string RAINBOW_PURCHASED_KEY = "rainbowPurchased", SMURFBERRIES_KEY = "berries", SMURFBERRY_EVENT = "berry", SMURFBERRY_REWARD_KEY = "berryReward";
        private const string SMURF_KEY = "npc", SMURF_REQUEST_EVENT = "npcRequest", SMURF_UNLOCKED_EVENT = "npcUnlocked", STARSHOWER_PURCHASED_KEY = "starshowerPurchased";
        private const string STORE_EFFECTOR = "storeEffector", STORE_EVENT = "store", STREAK_EVENT = "streak", SUPERFILL_PURCHASED_KEY = "superfillPurchased";
        private const string TESTING_COHORT_KEY = "testingCohort", TIMESPENT_KEY = "timespent", TIME_SPENT_KEY = "timeSpent", TUTORIAL_EVENT = "tutorial";
        private const string USER_STATS_EVENT = "userStats", VZAP_PURCHASED_KEY = "vzapPurchased";
        /// <summary>
        /// The first Analytics component to wake becomes this shared instance, and the static entry
        /// points route events through it. Senders that do not queue need it to be set before they
        /// are called.
        /// </summary>
        private static Analytics instance;

        /// <summary>
        /// Shared by BeginTrackLoadTime and EndTrackLoadTime, so only one load is timed at a time.
        /// Beginning a new load overwrites the type and restarts the clock. EndTrackLoadTime sets
        /// it back to NONE after sending.
        /// </summary>
        private static LoadTimeTrackType currentLoadTrackType;
        /// <summary>
        /// Created lazily on the first BeginTrackLoadTime and reused afterwards through Reset.
        /// </summary>
        private static Stopwatch currentLoadTrackStopWatch;

        /// <summary>
        /// Reads SmurfsSaveService.Instance on every access, so callers always see the current save
        /// service rather than a cached one.
        /// </summary>
        private static SmurfsSaveService SaveService
        {
            get
            {
                return SmurfsSaveService.Instance;
            }
        }

        //Allow to trigger any queue game event
        static Queue<Dictionary<string, object>> s_queuedGameEventAnalytics = new Queue<Dictionary<string, object>>();
        /// <summary>
        /// Set to true only once the purchase service instance exists. Later calls to
        /// BindToPurchaseService then skip the check.
        /// </summary>
        static bool _sBoundToPurchaseService = false;

        /// <summary>
        /// Later copies of the component return at once and keep the existing instance. The first
        /// copy flushes the queue in arrival order, so events raised before it woke are sent in the
        /// order they happened.
        /// </summary>
        void Awake()
        {
            //if yes just return
            if (instance != null)
            {
                return;
            }

            instance = this;

            while (s_queuedGameEventAnalytics.Count > 0)
            {
                Dictionary<string, object> analyticsArgs = s_queuedGameEventAnalytics.Dequeue();
                instance.Finalize_Game_Event(analyticsArgs);
            }
        }

        /// <summary>
        /// Does nothing beyond the base initialisation.
        /// </summary>
        public override void Init(string playerId)
        {
            base.Init(playerId);
        }

        /// <summary>
        /// Runs the start-up steps: it sends a userStats event with no extra payload, marks the
        /// purchase service binding, and subscribes OnFBLoginSuccess to the login event.
        /// </summary>
        protected override void RunWhenInitialized()
        {
            Custom_Event(USER_STATS_EVENT, null);
            BindToPurchaseService();

            FbService.instance.LoginSuccessEvent += OnFBLoginSuccess;
        }

        /// <summary>
        /// Builds fresh fields for each event. The client version is always added. Lives, coins,
        /// berries and levelNumber are added only when save data exists. levelNumber is the last
        /// completed level plus one: with 11 completed it reports 12.
        /// </summary>
        protected override Dictionary<string, object> GetStandardPayload()
        {
            Dictionary<string, object> newPayload = new Dictionary<string, object>();
            newPayload.Add(CLIENT_VERSION_KEY, CurrentBundleVersion.version);


            if ((SaveService != null) && (SaveService.playerData != null))
            {
                newPayload.Add(LIVES_KEY, SaveService.playerData.hearts);
                newPayload.Add(COINS_KEY, SaveService.playerData.GetCoins());
                newPayload.Add(SMURFBERRIES_KEY, SaveService.playerData.GetSmurfBerries());
                newPayload.Add("levelNumber", SaveService.playerData.lastLevelCompleted + 1);
            }

            return newPayload;
        }

        /// <summary>
        /// Begins from a new standard payload. For an event named "chestEvent" that carries
        /// coinsReward, it reports the coin total including that reward: 100 coins plus a reward of
        /// 50 gives 150. Both unboxing casts require the values to be boxed ints.
        /// </summary>
        protected override Dictionary<string, object> ModifyStandardPayload(Dictionary<string, object> eventData)
        {
            Dictionary<string, object> newPayload = GetStandardPayload();

            if (eventData != null && eventData.ContainsKey(EVENT_NAME_KEY))
            {
                string eventName = eventData[EVENT_NAME_KEY].ToString();
                if (eventName.Equals("chestEvent"))
                {
                    if (eventData.ContainsKey("coinsReward"))
                    {
                        newPayload[COINS_KEY] = ((int)newPayload[COINS_KEY]) + ((int)eventData["coinsReward"]);
                    }
                }
            }

            return newPayload;
        }

        /// <summary>
        /// Sends the given element name under a basicEvent event. Funnel_event also uses it for
        /// one-time funnel markers.
        /// </summary>
        public static void Basic_Event(string elementName)
        {
            Dictionary<string, object> analyticsArgs = new Dictionary<string, object>();
            analyticsArgs.Add(EVENT_NAME_KEY, BASIC_EVENT_EVENT);
            analyticsArgs.Add(ELEMENT_NAME_KEY, elementName);

            instance.Finalize_Game_Event(analyticsArgs);
        }

        /// <summary>
        /// Copies the payload after the event name. Dictionary.Add throws on a duplicate key, so
        /// the payload must not contain EVENT_NAME_KEY. After a levelComplete event, a userStats
        /// inventory snapshot follows. That snapshot goes back through this method under a
        /// different name, so the calls stop there.
        /// </summary>
        public static void Custom_Event(string eventName, Dictionary<string, object> payload = null)
        {
            Dictionary<string, object> analyticsArgs = new Dictionary<string, object>();
            analyticsArgs.Add(EVENT_NAME_KEY, eventName);

            if (payload != null)
            {
                foreach (KeyValuePair<string, object> entry in payload)
                {
                    analyticsArgs.Add(entry.Key, entry.Value);
                }
            }

            instance.Finalize_Game_Event(analyticsArgs);

            if (eventName == "levelComplete")
            {
                LogPlayerInventory();
            }
        }

        /// <summary>
        /// Adds hefty-level and minimap context when the player is on such a level. Product name,
        /// price and context then go to the base virtual-purchase finalizer.
        /// </summary>
        public static void VirtualPurchase_Event(string productName, int productPrice, int levelNumber = -1)
        {
            Dictionary<string, object> analyticsArgs = new Dictionary<string, object>();
            if (UserLevelStats.isHeftyLevel)
            {
                analyticsArgs.Add("heftyLevelDifficulty", UserLevelStats.heftyLevelDifficulty);
                analyticsArgs.Add("heftyLevelNumer", UserLevelStats.heftyLevelNumber);
            }
            if (UserLevelStats.isMinimapLevel)
            {
                analyticsArgs.Add("miniMapLevelNumber", UserLevelStats.minimapLevelNumber);
                analyticsArgs.Add("minimapId", UserLevelStats.minimapId);
            }

            instance.Finalize_VirtualPurchase_Event(productName, productPrice, analyticsArgs);
        }

        /// <summary>
        /// Deeplink reward data takes priority: if it has any boosters, the method returns it
        /// unchanged. Otherwise it appends to the same result from the store item data. Coins and
        /// berries are added as single boosters when positive, then the helper's boosters follow.
        /// For example, an item with coinValue 500 and smurfberryValue 0 yields CoinsSingle 500
        /// followed by the helper's list. With no store data, the empty deeplink result is
        /// returned.
        /// </summary>
        public static RewardData GetRewardDataForIAP(string productId)
        {
            var result = Deeplinks.GetRewardData(productId);

            //was able to get the reward from the deeplink logic, avoidign using the constants
            if (result.boosters.Count > 0)
            {
                return result;
            }

            var data = GameConstants.GetStoreItemDataInfo(productId);

            if(data != null)
            {
                if(data.coinValue > 0)
                {
                    result.boosters.Add(new BoosterTouple(BoosterType.CoinsSingle, data.coinValue, string.Empty));
                }

                if(data.smurfberryValue > 0)
                {
                    result.boosters.Add(new BoosterTouple(BoosterType.SmurfberrySingle, data.smurfberryValue, string.Empty));
                }
                result.boosters.AddRange(GameConstantsUtils.CreateBoosterToupleInStoreItemData(data));
            }

            return result;
        }

        /// <summary>
        /// Records a real-money purchase. It reports the coin amount from the reward data, then
        /// flags the first purchase and notifies IAM with the purchase-history count. When the
        /// price is higher than any recorded before, it updates the highestIap user attribute.
        /// </summary>
        public static void Iap_Event(Product p)
        {
            var result = GetRewardDataForIAP(p.definition.id);
            int amountOfCoins = 0;
            if(result.boosters.Count > 0)
            {
                // When several CoinsSingle entries exist, the last one wins, because each match
                // overwrites the amount. Rewards [CoinsSingle 100, CoinsSingle 300] report 300.
                for(int i = 0; i < result.boosters.Count; i++)
                {
                    if(result.boosters[i].booster == BoosterType.CoinsSingle)
                    {
                        amountOfCoins = result.boosters[i].quantity;
                    }
                }
            }
            // A zero amount is logged as an error, but the purchase event is still sent with 0
            // coins.
            if (amountOfCoins == 0)
            {
                LogIt.Error("Analytics", "Not able to get the amount of coins for product :" + p.definition.id);
            }

            Dictionary<string, object> analyticsArgs = new Dictionary<string, object>();
            if (UserLevelStats.isHeftyLevel)
            {
                analyticsArgs.Add("heftyLevelDifficulty", UserLevelStats.heftyLevelDifficulty);
                analyticsArgs.Add("heftyLevelNumer", UserLevelStats.heftyLevelNumber);
            }
            if (UserLevelStats.isMinimapLevel)
            {
                analyticsArgs.Add("miniMapLevelNumber", UserLevelStats.minimapLevelNumber);
                analyticsArgs.Add("minimapId", UserLevelStats.minimapId);
            }
            if (PlayerPrefs.HasKey("Sony_PlatformAdId"))
            {
                analyticsArgs.Add("adid_google", PlayerPrefs.GetString("Sony_PlatformAdId"));
            }
            // Reads save data with no null check, so the save service must be loaded before a
            // purchase is reported.
            analyticsArgs.Add("isTester", SaveService.playerData.isTester);
            string currency = "coins";
            instance.Finalize_Iap_Event(p, currency, amountOfCoins, analyticsArgs);

            // Uses plain PlayerPrefs, so first-purchase tracking runs once per stored flag.
            // Clearing prefs runs it again.
            if (!PlayerPrefs.HasKey(FIRST_PURCHASE_MADE_KEY))
            {
                PlayerPrefs.SetInt(FIRST_PURCHASE_MADE_KEY, 1);
                instance.PerformFirstPurchaseTracking();
            }

            var iamArgs = new Dictionary<string, string>();
            iamArgs.Add("amount", SaveService.playerData.iapPurchaseHistory.Count.ToString());
            IAM.Request("iam.shop.purchaseMade", iamArgs, null, null);

            // The stored maximum is read back with float.Parse, default "0". Suppose 4.99 is
            // stored and a 9.99 item is bought: the new price is written back and the product's
            // short name becomes highestIap. A cheaper or equal purchase leaves both unchanged.
            float price = (float)p.metadata.localizedPrice;
            if (price > float.Parse(PlayerPrefs.GetString("Sony_BiggestUserPurchase", "0")))
            {
                string productName = p.definition.storeSpecificId.Replace(PRODUCT_ID_PREFIX, string.Empty);
                PlayerPrefs.SetString("Sony_BiggestUserPurchase", price.ToString());
                PlayerPrefs.Save();

                var attributes = new Dictionary<string, string>();
                attributes.Add("highestIap", productName);
                SwrveSDK sdk = SwrveComponent.Instance.SDK;
                sdk.UserUpdate(attributes);
            }
        }

        /// <summary>
        /// Sends current counts of seven booster types plus userLevel, the last completed level
        /// plus one. These go under a userStats event through Custom_Event.
        /// </summary>
        public static void LogPlayerInventory()
        {
            Dictionary<string, object> newPayload = new Dictionary<string, object>();
            newPayload.Add(RAINBOW_PURCHASED_KEY, SaveService.playerData.boosterInventory.GetQuantity(BoosterType.RainbowBubble));
            newPayload.Add(SUPERFILL_PURCHASED_KEY, SaveService.playerData.boosterInventory.GetQuantity(BoosterType.SuperFill));
            newPayload.Add(HZAP_PURCHASED_KEY, SaveService.playerData.boosterInventory.GetQuantity(BoosterType.HorizontalZap));
            newPayload.Add(VZAP_PURCHASED_KEY, SaveService.playerData.boosterInventory.GetQuantity(BoosterType.VerticalZap));
            newPayload.Add(COLOR_CLEAR_PURCHASED_KEY, SaveService.playerData.boosterInventory.GetQuantity(BoosterType.ColorClear));
            newPayload.Add(MORE_BUBBLES_PURCHASED_KEY, SaveService.playerData.boosterInventory.GetQuantity(BoosterType.MoreBubbles));
            newPayload.Add(STARSHOWER_PURCHASED_KEY, SaveService.playerData.boosterInventory.GetQuantity(BoosterType.StarShower));
            newPayload.Add("userLevel", SaveService.playerData.lastLevelCompleted + 1);
            Custom_Event(USER_STATS_EVENT, newPayload);
        }

        /// <summary>
        /// The retry count is read from PlayerPrefs under the mission id followed by
        /// "_retryAmount", and is 0 when never stored. The effector is sent by its enum name.
        /// </summary>
        public static void BonusMission_Event(string missionId, BonusMissionEffector effector, int progress, int goal)
        {
            Dictionary<string, object> analyticsArgs = new Dictionary<string, object>();
            analyticsArgs.Add("missionID", missionId);
            analyticsArgs.Add("missionEffector", effector.ToString());
            analyticsArgs.Add("missionProgress", progress);
            analyticsArgs.Add("missionGoal", goal);
            analyticsArgs.Add("retryAmount", PlayerPrefs.GetInt(missionId + "_retryAmount", 0));

            Custom_Event(BONUS_MISSION_EVENT, analyticsArgs);
        }

        /// <summary>
        /// Reports a coin change. Details are sent as itemName with the SKU prefix removed, and
        /// only when non-empty. Hefty and minimap context are added as for purchases. Before Awake
        /// has set the instance, the event is queued and sent when Awake runs.
        /// </summary>
        public static void Coins_Event(CoinEffector effector, int amount, string details = "")
        {
            Dictionary<string, object> analyticsArgs = new Dictionary<string, object>();
            analyticsArgs.Add(EVENT_NAME_KEY, COINS_EVENT);
            analyticsArgs.Add("coinsEffector", effector.ToString());
            analyticsArgs.Add("amount", amount);
            if(!string.IsNullOrEmpty(details))
            {
                details = details.Replace(PRODUCT_ID_PREFIX, string.Empty);
                analyticsArgs.Add("itemName", details);
            }
            if (UserLevelStats.isHeftyLevel)
            {
                analyticsArgs.Add("heftyLevelDifficulty", UserLevelStats.heftyLevelDifficulty);
                analyticsArgs.Add("heftyLevelNumer", UserLevelStats.heftyLevelNumber);
            }
            if (UserLevelStats.isMinimapLevel)
            {
                analyticsArgs.Add("miniMapLevelNumber", UserLevelStats.minimapLevelNumber);
                analyticsArgs.Add("minimapId", UserLevelStats.minimapId);
            }

            if (instance != null)
            {
                instance.Finalize_Game_Event(analyticsArgs);
            }
            else
            {
                // Queued event will be sent once the analytics script wakes
                s_queuedGameEventAnalytics.Enqueue(analyticsArgs);
            }
        }

        /// <summary>
        /// Same shape and queuing rule as Coins_Event, but for berries, with berryEffector as the
        /// effector key.
        /// </summary>
        public static void Smurfberries_Event(BerryEffector effector, int amount, string details = "")
        {
            Dictionary<string, object> analyticsArgs = new Dictionary<string, object>();
            analyticsArgs.Add(EVENT_NAME_KEY, SMURFBERRY_EVENT);
            analyticsArgs.Add("berryEffector", effector.ToString());
            analyticsArgs.Add("amount", amount);
            if (!string.IsNullOrEmpty(details))
            {
                details = details.Replace(PRODUCT_ID_PREFIX, string.Empty);
                analyticsArgs.Add("itemName", details);
            }
            if (UserLevelStats.isHeftyLevel)
            {
                analyticsArgs.Add("heftyLevelDifficulty", UserLevelStats.heftyLevelDifficulty);
                analyticsArgs.Add("heftyLevelNumer", UserLevelStats.heftyLevelNumber);
            }
            if (UserLevelStats.isMinimapLevel)
            {
                analyticsArgs.Add("miniMapLevelNumber", UserLevelStats.minimapLevelNumber);
                analyticsArgs.Add("minimapId", UserLevelStats.minimapId);
            }

            if (instance != null)
            {
                instance.Finalize_Game_Event(analyticsArgs);
            }
            else
            {
                // Queued event will be sent once the analytics script wakes
                s_queuedGameEventAnalytics.Enqueue(analyticsArgs);
            }
        }

        /// <summary>
        /// Sends the request state by enum name, with the NPC id as "smurf" and the decor id as
        /// itemName. The event is queued when no instance exists yet.
        /// </summary>
        public static void SmurfRequest_Event(SmurfRequestStateEnum requestState, string smurfId, string decorId)
        {
            Dictionary<string, object> analyticsArgs = new Dictionary<string, object>();
            analyticsArgs.Add(EVENT_NAME_KEY, SMURF_REQUEST_EVENT);
            analyticsArgs.Add("smurfRequestState", requestState.ToString());
            analyticsArgs.Add("smurf", smurfId);
            analyticsArgs.Add("itemName", decorId);

            if (instance != null)
            {
                instance.Finalize_Game_Event(analyticsArgs);
            }
            else
            {
                // Queued event will be sent once the analytics script wakes
                s_queuedGameEventAnalytics.Enqueue(analyticsArgs);
            }
        }

        /// <summary>
        /// Fires at most once per funnel value. The flag is written and saved before the event is
        /// sent, so a crash between the two steps loses the event rather than repeating it. The
        /// event goes out as a basic event named "Funnel_" plus the enum name.
        /// </summary>
        public static void Funnel_event(FunnelEvents funnelEvent)
        {

            string event_key = ONETIMEFUNNEL_KEY + funnelEvent.ToString();

            //if the funnel event has not been triggered before
            if (QuameVio.SecurePlayerPrefs.GetInt(event_key, 0) == 0)
            {
                QuameVio.SecurePlayerPrefs.SetInt(event_key, 1);
                QuameVio.SecurePlayerPrefs.Save();
                Basic_Event("Funnel_" + funnelEvent.ToString());
            }
        }

        /// <summary>
        /// Reports a levels challenge. The effector is added first, but a null active event only
        /// logs an error and returns, so nothing is sent. The goal is added only when the static
        /// seasonal data exists; otherwise the event is still sent without it.
        /// </summary>
        public static void LevelsChallenge_Event(QuestEffector effector, ActiveSeasonalEvent activeEvent)
        {
            Dictionary<string, object> analyticsArgs = new Dictionary<string, object>();
            analyticsArgs.Add(EVENT_NAME_KEY, LEVELS_CHALLENGE_EVENT);
            analyticsArgs.Add("questEffector", effector);

            if (activeEvent == null)
            {
                GarriVan.Error(instance, "Null activeQuest");
                return;
            }

            analyticsArgs.Add("seasonalEventId", activeEvent.seasonalEventId);
            analyticsArgs.Add(PROGRESS_KEY, activeEvent.progress);

            //all quest effectors but the start one should have time spent registered
            if (effector != QuestEffector.STARTED)
            {
                // Convert.ToInt32 rounds minutes to the nearest integer, with halves going to the
                // even number: 2.5 becomes 2, 3.5 becomes 4.
                analyticsArgs.Add(TIME_SPENT_KEY, System.Convert.ToInt32(activeEvent.TimeSpent().TotalMinutes));
            }

            //always register a cost, it may be 0
            analyticsArgs.Add(PRICE_KEY, activeEvent.PayToWinCost());

            // The GUID is added only when the stored value is present and is not the literal
            // "none". "none" is also the default for a missing key.
            if (PlayerPrefs.GetString("SeasonalEventGUID", "none") != "none")
            {
                analyticsArgs.Add(EVENT_GUID_KEY, PlayerPrefs.GetString("SeasonalEventGUID"));
            }

            if (!string.IsNullOrEmpty(activeEvent.seasonCohort))
            {
                analyticsArgs.Add(TESTING_COHORT_KEY, activeEvent.seasonCohort);
            }

            if (ActiveSeasonalEvent.seasonalEventData == null)
            {
                GarriVan.Error(instance, "Null seasonal event");
            }
            else
            {
                analyticsArgs.Add("goal", ActiveSeasonalEvent.seasonalEventData.amount);
            }

            instance.Finalize_Game_Event(analyticsArgs);
        }


        /// <summary>
        /// Group, difficulty and reward type are sent as upper-cased enum names. The quest and its
        /// questData must be non-null.
        /// </summary>
        public static void PapasQuest_Event(PapasQuestEffector effector, Quest quest)
        {
            Dictionary<string, object> analyticsArgs = new Dictionary<string, object>();
            analyticsArgs.Add(EVENT_NAME_KEY, PAPAS_QUESTV2_EVENT);
            analyticsArgs.Add(PAPAS_QUESTV2_ID_KEY, quest.questData.id);
            analyticsArgs.Add(PAPAS_QUESTV2_GROUP_KEY, quest.questData.questGroup.ToString().ToUpper());
            analyticsArgs.Add(PAPAS_QUESTV2_EFFECTOR_KEY, effector.ToString());
            analyticsArgs.Add(PAPAS_QUESTV2_COHORT_KEY, quest.questData.cohort);
            analyticsArgs.Add(PAPAS_QUESTV2_PROGRESS_AMOUNT_KEY, quest.progress);
            analyticsArgs.Add(PAPAS_QUESTV2_GOALAMOUNT_KEY, quest.questData.goalAmount);
            analyticsArgs.Add(PAPAS_QUESTV2_DIFFICULTY_KEY, quest.questData.questDifficulty.ToString().ToUpper());
            analyticsArgs.Add(PAPAS_QUESTV2_REWARDTYPE_KEY, quest.questData.rewardType.ToString().ToUpper());

            instance.Finalize_Game_Event(analyticsArgs);
        }


        /// <summary>
        /// Reuses the questv2 id, effector, progress and goal keys under the pinnedQuest event
        /// name, so both quest kinds share one set of parameter names.
        /// </summary>
        public static void PinnedQuest_Event(PinnedQuestEffector effector, PinnedQuestData questData, int progress)
        {
            Dictionary<string, object> analyticsArgs = new Dictionary<string, object>();
            analyticsArgs.Add(EVENT_NAME_KEY, PINNED_QUEST_EVENT);
            analyticsArgs.Add(PAPAS_QUESTV2_ID_KEY, questData.Id);
            analyticsArgs.Add(PAPAS_QUESTV2_EFFECTOR_KEY, effector.ToString());
            analyticsArgs.Add(PAPAS_QUESTV2_PROGRESS_AMOUNT_KEY, progress);
            analyticsArgs.Add(PAPAS_QUESTV2_GOALAMOUNT_KEY, questData.PinnedQuestAmount);

            instance.Finalize_Game_Event(analyticsArgs);
        }

        /// <summary>
        /// An amount of -1 means none: the amount is omitted. The SKU is sent without the prefix
        /// when given. After the main event, a second EMPTIED lives event follows whenever saved
        /// hearts are exactly 0.
        /// </summary>
        public static void Lives_Event(LifeEffector effector, int amount = -1, string skuId = "")
        {
            Dictionary<string, object> analyticsArgs = new Dictionary<string, object>();
            analyticsArgs.Add(EVENT_NAME_KEY, LIVES_EVENT);
            analyticsArgs.Add("lifeEffector", effector.ToString());
            if (amount != -1)
            {
                analyticsArgs.Add("amount", amount);
            }
            if (!string.IsNullOrEmpty(skuId))
            {
                skuId = skuId.Replace(PRODUCT_ID_PREFIX, string.Empty);
                analyticsArgs.Add("itemName", skuId);
            }


            instance.Finalize_Game_Event(analyticsArgs);

            if (SaveService.playerData.hearts == 0)
            {
                Dictionary<string, object> emptyAnalyticsArgs = new Dictionary<string, object>();
                emptyAnalyticsArgs.Add(EVENT_NAME_KEY, LIVES_EVENT);
                emptyAnalyticsArgs.Add("lifeEffector", LifeEffector.EMPTIED.ToString());
                instance.Finalize_Game_Event(emptyAnalyticsArgs);
            }
        }

        /// <summary>
        /// Starts or restarts timing for the given load type. Starting again before
        /// EndTrackLoadTime discards the earlier measurement.
        /// </summary>
        public static void BeginTrackLoadTime(LoadTimeTrackType type)
        {
            currentLoadTrackType = type;
            if (currentLoadTrackStopWatch == null)
            {
                currentLoadTrackStopWatch = new Stopwatch();
            }
            else
            {
                currentLoadTrackStopWatch.Reset();
            }
            currentLoadTrackStopWatch.Start();
        }

        /// <summary>
        /// Sends the elapsed time since BeginTrackLoadTime, then resets the type to NONE. A second
        /// call without a new Begin therefore logs an error and returns without sending.
        /// </summary>
        public static void EndTrackLoadTime()
        {
            if (currentLoadTrackType == LoadTimeTrackType.NONE)
            {
                GarriVan.Error(instance, "Trying to finish tracking a load type that has not begun. Aborting.");
                return;
            }

            currentLoadTrackStopWatch.Stop();
            // The value is in seconds, not milliseconds: a 2.35 second load sends 2.35.
            float msTillLoaded = (float)currentLoadTrackStopWatch.Elapsed.TotalSeconds;

            Dictionary<string, object> analyticsArgs = new Dictionary<string, object>();
            analyticsArgs.Add(EVENT_NAME_KEY, LOAD_TIME_EVENT);
            analyticsArgs.Add(LOAD_TRACK_TYPE_KEY, currentLoadTrackType.ToString());
            analyticsArgs.Add(TIMESPENT_KEY, msTillLoaded);
            analyticsArgs.Add(DEVICENAME_KEY, DeltaDNA.ClientInfo.DeviceName);
            instance.Finalize_Game_Event(analyticsArgs);
            currentLoadTrackType = LoadTimeTrackType.NONE;
        }

        /// <summary>
        /// Reports a time measured elsewhere. Convert.ToInt32 rounds it, halves to even, so 2.5
        /// becomes 2. The track type is added as the enum value itself, while EndTrackLoadTime adds
        /// its name as a string.
        /// </summary>
        public static void Load_Track(LoadTimeTrackType type, float timeToLoad)
        {
            Dictionary<string, object> analyticsArgs = new Dictionary<string, object>();
            analyticsArgs.Add(EVENT_NAME_KEY, LOAD_TIME_EVENT);
            analyticsArgs.Add(LOAD_TRACK_TYPE_KEY, type);
            analyticsArgs.Add(TIMESPENT_KEY, Convert.ToInt32(timeToLoad));
            analyticsArgs.Add(DEVICENAME_KEY, DeltaDNA.ClientInfo.DeviceName);
            instance.Finalize_Game_Event(analyticsArgs);
        }

        /// <summary>
        /// Builds the minimap event from the manager's active or upcoming event. The minimap id and
        /// goal are added only when that event exists. Progress, the cohort from game constants and
        /// whole minutes spent are always sent.
        /// </summary>
        public static void Minimap_Event(MinimapEffector effector)
        {
            Dictionary<string, object> analyticsArgs = new Dictionary<string, object>();
            analyticsArgs.Add(EVENT_NAME_KEY, MINIMAP_EVENT);
            analyticsArgs.Add("minimapEffector", effector.ToString());

            var currentEventData = QuameVio.MinimapEvent.MinimapEventManager.Instance.GetActiveOrUpcomingEvent();
            if (currentEventData == null)
            {
                LogIt.Error("Analytics", "Unexpected null currentEventdata.");
            }
            else
            {
                analyticsArgs.Add(MINIMAP_ID_KEY, currentEventData.ID);
            }       

            analyticsArgs.Add(MINIMAP_LEVEL_NUMBER_KEY, QuameVio.MinimapEvent.MinimapEventManager.Instance.GetCurrentEventProgress());
            if (currentEventData != null)
            {
                analyticsArgs.Add("goal", currentEventData.numberOfLevels);
            }
            analyticsArgs.Add(TESTING_COHORT_KEY, GameConstants.GetString(GameConstants.MINIMAP_EVENT_GROUP));
            analyticsArgs.Add(TIMESPENT_KEY, Convert.ToInt32(QuameVio.MinimapEvent.MinimapEventManager.Instance.GetTimeSpent().TotalMinutes));

            instance.Finalize_Game_Event(analyticsArgs);
        }

        /// <summary>
        /// Sends the NPC name with the current count of unlocked NPCs as amount. It sends nothing
        /// while the serialized database reference is unset.
        /// </summary>
        public static void SmurfUnlocked_Event(string smurfName)
        {
            if (instance.m_smurfDatabase == null)
            {
                GarriVan.Error(instance, "null m_smurfDatabase");
                return;
            }

            int userLevel = SaveService.playerData.highestLevelCompletedIndex + 1;
            int numberOfUnlockedSmurfs = SaveService.playerData.unlockedNPCs.Count;

            Custom_Event(SMURF_UNLOCKED_EVENT, new Dictionary<string, object> { { SMURF_KEY, smurfName }, { AMOUNT_KEY, numberOfUnlockedSmurfs }, });
        }

        /// <summary>
        /// Reports a store action. The item name loses the SKU prefix and is added when non-null.
        /// An amount of 0 is treated as none. When no placement is given, the active scene's name
        /// is used.
        /// </summary>
        public static void Store_Event(StoreEffectorEnum effector, string rewardName = null, int rewardAmount = 0, string placement = null)
        {
            Dictionary<string, object> analyticsArgs = new Dictionary<string, object>();
            analyticsArgs.Add(EVENT_NAME_KEY, STORE_EVENT);
            analyticsArgs.Add(STORE_EFFECTOR, effector);

            if (rewardName != null)
            {
                rewardName = rewardName.Replace(PRODUCT_ID_PREFIX, string.Empty);
                analyticsArgs.Add("itemName", rewardName);
            }
            if (rewardAmount != 0)
            {
                analyticsArgs.Add("itemAmount", rewardAmount);
            }
            if (placement == null)
            {
                placement = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
            }
            analyticsArgs.Add("placement", placement);

            instance.Finalize_Game_Event(analyticsArgs);
        }

        /// <summary>
        /// Uses the questEffector key for the effector, and the shared amount key carries the
        /// streak level.
        /// </summary>
        public static void Streak_Event(StreakEffector effector, string streakEventId, string rewardId, int streakLevel)
        {
            Dictionary<string, object> analyticsArgs = new Dictionary<string, object>();
            analyticsArgs.Add(EVENT_NAME_KEY, STREAK_EVENT);
            analyticsArgs.Add("questEffector", effector);
            analyticsArgs.Add("streakEventId", streakEventId);
            analyticsArgs.Add("rewardId", rewardId);
            analyticsArgs.Add(AMOUNT_KEY, streakLevel);

            instance.Finalize_Game_Event(analyticsArgs);
        }

        /// <summary>
        /// Splits the reward map into a coin total, a berry total and a text list of other
        /// boosters. The list uses the form name_count followed by a comma, in the dictionary's
        /// enumeration order. For example, {ColorClear: 2, SuperFill: 1} gives
        /// "ColorClear_2,SuperFill_1,". None entries are skipped. A null map reports 0, 0 and an
        /// empty list.
        /// </summary>
        public static void Chest_Event(RewardSequenceType chestEffector, ChestType chestType, Dictionary<BoosterType, int> rewardData, string npcReward, MissionRewardVisual missionRewardVisual, MissionRewardCadence missionRewardCadence, string skuId = "")
        {
            int coins = 0;
            int smurfberries = 0;
            StringBuilder powerups = new StringBuilder();

            if (rewardData != null)
            {
                foreach (KeyValuePair<BoosterType, int> item in rewardData)
                {
                    if (item.Key == BoosterType.CoinsSingle)
                    {
                        coins = item.Value;
                    }
                    else if (item.Key == BoosterType.SmurfberrySingle)
                    {
                        smurfberries = item.Value;
                    }
                    else if (item.Key != BoosterType.None)
                    {
                        powerups.Append(item.Key.ToString()).Append("_").Append(item.Value).Append(",");
                    }
                }
            }

            Dictionary<string, object> analyticsArgs = new Dictionary<string, object>();
            analyticsArgs.Add(EVENT_NAME_KEY, CHEST_EVENT);
            analyticsArgs.Add(CHEST_EFFECTOR_KEY, chestEffector.ToString());
            analyticsArgs.Add(CHEST_TYPE_KEY, chestType.ToString());
            analyticsArgs.Add(COINS_REWARD_KEY, coins);
            analyticsArgs.Add(SMURFBERRY_REWARD_KEY, smurfberries);
            analyticsArgs.Add(CHEST_MISSION_VISUAL, missionRewardVisual.ToString());
            analyticsArgs.Add(CHEST_MISSION_CADENCE, missionRewardCadence.ToString());

            if (!string.IsNullOrEmpty(npcReward))
            {
                analyticsArgs.Add(NPC_REWARD_KEY, npcReward);
            }
            analyticsArgs.Add(BOOSTER_REWARD_KEY, powerups.ToString());

            if (!string.IsNullOrEmpty(skuId))
            {
                skuId = skuId.Replace(PRODUCT_ID_PREFIX, string.Empty);
                analyticsArgs.Add("itemName", skuId);
            }

            instance.Finalize_Game_Event(analyticsArgs);
        }

        /// <summary>
        /// Minutes since install are cut down to a whole number by the int cast: 90.8 becomes 90.
        /// </summary>
        public static void Tutorial_Event(string name)
        {
            Dictionary<string, object> analyticsArgs = new Dictionary<string, object>();
            analyticsArgs.Add(EVENT_NAME_KEY, TUTORIAL_EVENT);
            analyticsArgs.Add("tutorialName", name);
            TimeSpan span = DateTimeOffset.Now - SaveService.playerData.timeOfInstall;
            analyticsArgs.Add("timeSinceFirstLaunch", (int)span.TotalMinutes);

            instance.Finalize_Game_Event(analyticsArgs);
        }

        /// <summary>
        /// Each purchase-funnel step is sent as an iap event. The attempt id ties steps together,
        /// and the step name goes under placement.
        /// </summary>
        public static void IAP_STEP(string purchaseAttemptId, string sku, QuameVio.Purchasing.IapStep iapFunnelStep)
        {
            Dictionary<string, object> analyticsArgs = new Dictionary<string, object>();
            analyticsArgs.Add(EVENT_NAME_KEY, IAP_EVENT);
            analyticsArgs.Add("guid", purchaseAttemptId);
            analyticsArgs.Add("placement", iapFunnelStep.ToString());
            analyticsArgs.Add("productID", sku);

            instance.Finalize_Game_Event(analyticsArgs);
        }

        /// <summary>
        /// Shares the iap event name and keys with IAP_STEP. The step that did not finish goes
        /// under placement, and the error name goes under adError.
        /// </summary>
        public static void IAP_FAILED(string purchaseAttemptId, string sku, QuameVio.Purchasing.IapStep currentStepNotCompleted, QuameVio.Purchasing.IapError error)
        {
            Dictionary<string, object> analyticsArgs = new Dictionary<string, object>();
            analyticsArgs.Add(EVENT_NAME_KEY, IAP_EVENT);
            analyticsArgs.Add("guid", purchaseAttemptId);
            analyticsArgs.Add("adError", error.ToString());
            analyticsArgs.Add("productID", sku);
            analyticsArgs.Add("placement", currentStepNotCompleted.ToString());

            instance.Finalize_Game_Event(analyticsArgs);
        }

        /// <summary>
        /// Checks twenty cohort keys in order and sends one abTest event per key that is configured
        /// and not the control value.
        /// </summary>
        public static void ABTest_Event()
        {
            InternalABTestEvent(GameConstants.AB_COHORT_1);
            InternalABTestEvent(GameConstants.AB_COHORT_2);
            InternalABTestEvent(GameConstants.AB_COHORT_3);
            InternalABTestEvent(GameConstants.AB_COHORT_4);
            InternalABTestEvent(GameConstants.AB_COHORT_5);
            InternalABTestEvent(GameConstants.AB_COHORT_6);
            InternalABTestEvent(GameConstants.AB_COHORT_7);
            InternalABTestEvent(GameConstants.AB_COHORT_8);
            InternalABTestEvent(GameConstants.AB_COHORT_9);
            InternalABTestEvent(GameConstants.AB_COHORT_10);
            InternalABTestEvent(GameConstants.AB_COHORT_11);
            InternalABTestEvent(GameConstants.AB_COHORT_12);
            InternalABTestEvent(GameConstants.AB_COHORT_13);
            InternalABTestEvent(GameConstants.AB_COHORT_14);
            InternalABTestEvent(GameConstants.AB_COHORT_15);
            InternalABTestEvent(GameConstants.AB_COHORT_16);
            InternalABTestEvent(GameConstants.AB_COHORT_17);
            InternalABTestEvent(GameConstants.AB_COHORT_18);
            InternalABTestEvent(GameConstants.AB_COHORT_19);
            InternalABTestEvent(GameConstants.AB_COHORT_20);
        }

        /// <summary>
        /// A key missing from game constants, or one set to Constants.CONTROL, sends nothing.
        /// </summary>
        static void InternalABTestEvent(string key)
        {
            string value = string.Empty;
            if (GameConstants.TryGetString(key, out value))
            {
                if (value == Constants.CONTROL)
                    return;

                Dictionary<string, object> analyticsArgs = new Dictionary<string, object>();
                analyticsArgs.Add(EVENT_NAME_KEY, AB_TEST_EVENT);
                analyticsArgs.Add("abCohort", value);

                instance.Finalize_Game_Event(analyticsArgs);
            }
        }

        /// <summary>
        /// Sets the flag the first time the purchase service instance is found. If the service does
        /// not exist yet, a later call can still set it.
        /// </summary>
        private static void BindToPurchaseService()
        {
            if (_sBoundToPurchaseService == false)
            {
                if (QuameVio.Purchasing.PurchaseService.Instance != null)
                {
                    _sBoundToPurchaseService = true;
                }
            }
        }

        /// <summary>
        /// Pushes the level as a string attribute straight to the Swrve SDK, without the analytics
        /// instance.
        /// </summary>
        public static void SetUserLevel(int level)
        {
            var attributes = new Dictionary<string, string>();
            attributes.Add("userCurrentLevel", level.ToString());
            SwrveSDK sdk = SwrveComponent.Instance.SDK;
            sdk.UserUpdate(attributes);
        }

        /// <summary>
        /// Joins unlocked NPC ids with commas: ["a", "b"] becomes "a,b", and an empty list gives an
        /// empty string.
        /// </summary>
        public static void UpdatePlayerInventory()
        {
            string s = String.Join(",", SmurfsSaveService.Instance.playerData.unlockedNPCs.ToArray());
            var attributes = new Dictionary<string, string>();
            attributes.Add("playerInventory", s);
            SwrveSDK sdk = SwrveComponent.Instance.SDK;
            sdk.UserUpdate(attributes);
        }

        /// <summary>
        /// Pushes seven booster counts as string attributes in a single UserUpdate call.
        /// </summary>
        public static void UpdateBoosterInventory()
        {
            var attributes = new Dictionary<string, string>();
            attributes.Add("Booster_ColorClear_Count", SaveService.playerData.boosterInventory.GetQuantity(BoosterType.ColorClear).ToString());
            attributes.Add("Booster_HorizontalZap_Count", SaveService.playerData.boosterInventory.GetQuantity(BoosterType.HorizontalZap).ToString());
            attributes.Add("Booster_VerticalZap_Count", SaveService.playerData.boosterInventory.GetQuantity(BoosterType.VerticalZap).ToString());
            attributes.Add("Booster_RainbowBubble_Count", SaveService.playerData.boosterInventory.GetQuantity(BoosterType.RainbowBubble).ToString());
            attributes.Add("Booster_StarShower_Count", SaveService.playerData.boosterInventory.GetQuantity(BoosterType.StarShower).ToString());
            attributes.Add("Booster_SuperFill_Count", SaveService.playerData.boosterInventory.GetQuantity(BoosterType.SuperFill).ToString());
            attributes.Add("Booster_MoreBubbles_Count", SaveService.playerData.boosterInventory.GetQuantity(BoosterType.MoreBubbles).ToString());

            SwrveSDK sdk = SwrveComponent.Instance.SDK;
            sdk.UserUpdate(attributes);

        }

        public static void UpdateCoinCurrency()
        {
            var attributes = new Dictionary<string, string>();
            attributes.Add("coins", SmurfsSaveService.Instance.playerData.GetCoins().ToString());

            SwrveSDK sdk = SwrveComponent.Instance.SDK;
            sdk.UserUpdate(attributes);
        }

        public static void UpdateSmurfberryCurrency()
        {
            var attributes = new Dictionary<string, string>();
            attributes.Add("smurfberries", SmurfsSaveService.Instance.playerData.GetSmurfBerries().ToString());

            SwrveSDK sdk = SwrveComponent.Instance.SDK;
            sdk.UserUpdate(attributes);
        }

        /// <summary>
        /// Sends both an event and an attribute. The event's isThirteenOrOlder is the negation of
        /// IsMinor. The attribute isMinor is the bool's text, "True" or "False".
        /// </summary>
        public static void SetUserAge()
        {
            Dictionary<string, object> analyticsArgs = new Dictionary<string, object>();
            analyticsArgs.Add(EVENT_NAME_KEY, USER_STATS_EVENT);
            analyticsArgs.Add("isThirteenOrOlder", !CoppaCompliance.IsMinor);
            instance.Finalize_Game_Event(analyticsArgs);
            var attributes = new Dictionary<string, string>();
            attributes.Add("isMinor", CoppaCompliance.IsMinor.ToString());
            SwrveSDK sdk = SwrveComponent.Instance.SDK;
            sdk.UserUpdate(attributes);
        }

        /// <summary>
        /// Subscribed in RunWhenInitialized. It reports the Facebook user id under userStats and
        /// logs a facebook_connected app event with the Facebook SDK. It reads the current access
        /// token, so it relies on a successful login having set one.
        /// </summary>
        void OnFBLoginSuccess()
        {
            Dictionary<string, object> analyticsArgs = new Dictionary<string, object>();
            analyticsArgs.Add(EVENT_NAME_KEY, USER_STATS_EVENT);
            analyticsArgs.Add("facebookId", AccessToken.CurrentAccessToken.UserId);
            instance.Finalize_Game_Event(analyticsArgs);
            FB.LogAppEvent(
                "facebook_connected"
            );
        }
    }
}

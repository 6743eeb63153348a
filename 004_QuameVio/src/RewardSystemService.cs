/*
 * Picks and grants chest rewards from a reward database that can be replaced by a downloaded JSON
 * file. CreateInstance builds the single persistent instance from a Resources prefab and calls
 * Init. Init loads any copy already downloaded, then asks for a fresh download, either at once or
 * once the download manager reports it is initialized. GetRewardForChestType draws a reward: hefty
 * chests are built from random boosters plus unlimited hearts, while other chests run a weighted
 * raffle over database entries filtered by pool and level, with fixed defaults when none remain.
 * GetPossibleRewardsForChestType summarizes what a chest can give, and UpdateInventory applies
 * each rolled booster entry to currencies, boosters, hearts or unlocked characters.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using QuameVio.Lannodex;
using QuameVio.ExampleProject;
using System.Text;
using QuameVio.ServerService;

/// <summary>
/// Range summary of what one chest type can give, filled by GetPossibleRewardsForChestType; each
/// min/max pair is zero when no entry of the chest offers that kind, and the booster pair counts
/// plain boosters summed within one reward.
/// </summary>
public struct PossibleRewards
{
    public int minCoins { get; set; }
    public int maxCoins { get; set; }
    public int minAnyBooster { get; set; }
    public int maxAnyBooster { get; set; }
    public int minUnlimitedHearts { get; set; }
    public int maxUnlimitedHearts { get; set; }
    public bool hasNpc { get; set; }
    public int minSmurfberries { get; set; }
    public int maxSmurfberries { get; set; }

    /// <summary>
    /// Lists every field in one line for logging.
    /// </summary>
    public override string ToString()
    {
        return string.Format("[PossibleRewards: minCoins={0}, maxCoins={1}, minAnyBooster={2}, maxAnyBooster={3}, minUnlimitedHearts={4}, maxUnlimitedHearts={5}, hasNpc={6}, minSmurfberries={7}, maxSmurfberries={8}]", minCoins, maxCoins, minAnyBooster, maxAnyBooster, minUnlimitedHearts, maxUnlimitedHearts, hasNpc, minSmurfberries, maxSmurfberries);
    }
}

/// <summary>
/// Persistent singleton component; Instance stays null until CreateInstance has run.
/// </summary>
public class RewardSystemService : MonoBehaviour
{
    /// <summary>
    /// Pool numbers are compared with RewardData.pool to select the database entries for a chest;
    /// GetPoolForChestType maps the six non-hefty chest types onto them.
    /// </summary>
    public const int woodChestPoolNumber = 0;
    public const int silverChestPoolNumber = 1;
    public const int goldChestPoolNumber = 2;
    public const int jeweledChestPoolNumber = 3;
    public const int rainbowChestPoolNumber = 4;
    public const int hefty1ChestPoolNumber = 5;
    public const int hefty2ChestPoolNumber = 6;
    public const int hefty3ChestPoolNumber = 7;
    public const int smurfInBubblePoolNumber = 8;

    /// <summary>
    /// Gives access to playerData, whose booster inventory and unlocked character list
    /// UpdateInventory changes.
    /// </summary>
    private SmurfsSaveService m_saveService;
    private DownloadManager m_downloadManager;

    private static RewardSystemService s_instance;

    /// <summary>
    /// Set on the prefab and used as is until a downloaded JSON copy is loaded into it.
    /// </summary>
    [SerializeField]
    private RewardDatabase m_rewardDatabase;

    /// <summary>
    /// Found in Init and looked up again on scene loads; every hearts reward in UpdateInventory
    /// goes through it.
    /// </summary>
    private HeartService m_heartService;

    /// <summary>
    /// Scratch list shared by the raffle draw and the range summary; each clears and refills it
    /// from the cohort's database entries, then filters it in place.
    /// </summary>
    private List<RewardData> options = new List<RewardData>();

    /// <summary>
    /// Scratch booster-to-quantity table reused by GetRewardForHeftyChest, which clears it on each
    /// call.
    /// </summary>
    private Dictionary<BoosterType, int> s_heftyRewardsTable = new Dictionary<BoosterType, int>(10);
    /// <summary>
    /// The seven boosters a hefty chest draws from, each with equal chance per draw.
    /// </summary>
    private BoosterType[] m_boosterTypePool = { BoosterType.StarShower, BoosterType.SuperFill, BoosterType.MoreBubbles, BoosterType.RainbowBubble, BoosterType.HorizontalZap, BoosterType.VerticalZap, BoosterType.ColorClear };

    /// <summary>
    /// Loads the prefab named RewardSystemService from Resources, instantiates and initializes it,
    /// then marks it to survive scene loads; a second call points s_instance at a new object.
    /// </summary>
    public static void CreateInstance(SmurfsSaveService saveService, DownloadManager downloadManager)
    {
        RewardSystemService prefab = Resources.Load<RewardSystemService>("RewardSystemService");
        s_instance = Instantiate(prefab);
        s_instance.Init(saveService, downloadManager);
        DontDestroyOnLoad(Instance.gameObject);
    }

    public static RewardSystemService Instance
    {
        get { return s_instance; }
    }

    /// <summary>
    /// Read from GameConstants on every access, so each lookup uses the current sheet group to
    /// choose database entries.
    /// </summary>
    public string cohort
    {
        get { return GameConstants.GetString("CHEST_REWARD_SHEET_GROUP"); }
    }

    /// <summary>
    /// The local copy is loaded before any download check so rewards can use a previously
    /// downloaded database right away; if the manager is not ready, the check waits for its
    /// InitializedEvent.
    /// </summary>
    public void Init(SmurfsSaveService saveService, DownloadManager downloadManager)
    {
        m_saveService = saveService;
        m_downloadManager = downloadManager;
        m_heartService = GameObject.FindObjectOfType<HeartService>();
        SceneManager.sceneLoaded += SceneManagerOnSceneLoaded;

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

    /// <summary>
    /// Ignores the scene named EmptyScene; on other scenes it looks up HeartService again, because
    /// this object survives scene loads. If none is found, the old reference is kept and an error
    /// is logged.
    /// </summary>
    void SceneManagerOnSceneLoaded(Scene sceneObject, LoadSceneMode arg1)
    {
        if (sceneObject.name != "EmptyScene")
        {
            var heartService = FindObjectOfType<HeartService>();
            if (heartService != null)
            {
                m_heartService = heartService;
            }
            else
            {
                LogIt.Error(this, "Not able to find heart service on this scene. Reward database wont update heart related rewards properly");
            }
        }
    }

    void HandleDownloadManagerInitializedEvent()
    {
        TryDownloadFromCDN();
    }

    /// <summary>
    /// Requests the database file only when the manager reports the local copy missing or outdated;
    /// the result arrives through DownloadResultEvent.
    /// </summary>
    private void TryDownloadFromCDN()
    {
        // It is not downloaded and we're online
        if (!m_downloadManager.IsDownloadedAndUpToDate("RewardDatabaseV3.json"))
        {
            m_downloadManager.DownloadResultEvent += HandleDownloadEvent;
            m_downloadManager.Download("RewardDatabaseV3.json", DownloadPriority.Normal);
        }
    }

    /// <summary>
    /// DownloadResultEvent reports every file the manager downloads, so only a successful result
    /// for the reward database triggers a reload.
    /// </summary>
    void HandleDownloadEvent(string fileName, bool isSuccessful)
    {
        // Load the JSON files from the downloaded copy.
        if (isSuccessful && fileName == "RewardDatabaseV3.json")
        {
            LoadJsonFileFromCDN();
        }
    }

    /// <summary>
    /// Does nothing when no downloaded copy exists, which leaves the prefab's database in place.
    /// </summary>
    private void LoadJsonFileFromCDN()
    {
        if (m_downloadManager.IsDownloaded("RewardDatabaseV3.json"))
        {
            var path = m_downloadManager.GetDownloadedFilePath("RewardDatabaseV3.json");
            m_rewardDatabase.LoadFromJsonFile(path);
        }
    }

    /// <summary>
    /// Returns null when no entry survives filtering. Otherwise one entry is chosen by weight, and
    /// Roll is called on a new RewardData constructed from it rather than on the database entry.
    /// </summary>
    private RewardData GetWeightedRandomRewardFromPool(int highestLevel, int pool)
    {
        // Cleared first because options is shared and still holds entries from the previous call.
        options.Clear();
  
        options.AddRange(m_rewardDatabase.GetRewards(cohort));

        // Passing highestLevel + 1 keeps entries that need up to one level beyond the player's
        // highest: with highestLevel 10, an entry requiring 11 stays and one requiring 12 is
        // removed.
        GetRefinedRewards(highestLevel + 1, pool);

        Raffle<RewardData> raffle = new Raffle<RewardData>();

        for (int i = 0; i < options.Count; i++)
        {
            raffle.SetWeight(options[i], options[i].weight);
        }

        if(options.Count == 0)
        {
            return null;
        }

        var winner = options[0];
        // With a single candidate the raffle is skipped, and that entry wins whatever its weight.
        if (options.Count > 1)
        {
            winner = raffle.PickWinner();
        }

        //no winner possible
        if (winner == null)
            return null;

        winner = new RewardData(winner);
        winner.Roll();

        return winner;
    }

    /// <summary>
    /// Maps any streak day onto a repeating seven-day cycle: days 1–4 give Wood, 5–6 Silver and 7
    /// Gold. Day 8 becomes (7 % 7) + 1 = 1, Wood, and day 14 becomes (13 % 7) + 1 = 7, Gold.
    /// </summary>
    public ChestType GetBoxTypeForDay(int streakDay)
    {
        // C# keeps the sign of the remainder, so day 0 becomes (-1 % 7) + 1 = 0 and negative days
        // stay below 1; these reach the default branch, log an error and return ChestType.None.
        streakDay -= 1;
        streakDay %= 7;
        streakDay += 1;

        switch (streakDay)
        {
            case 1:
            case 2:
            case 3:
            case 4:
                return ChestType.Wood;
            case 5:
            case 6:
                return ChestType.Silver;
            case 7:
                return ChestType.Gold;
            default:
                {
                    LogIt.Error("DailyGiveCalculator", "GetBoxTypeForDay(" + streakDay + ") got a bad streak");
                    return ChestType.None;
                }
        }
    }

    /// <summary>
    /// Hefty chests ignore highestLevel and are built by GetRewardForHeftyChest with fixed counts.
    /// Every other chest type draws from its database pool and falls back to
    /// GetDefaultRewardForChestType when the draw returns null.
    /// </summary>
    public RewardData GetRewardForChestType(int highestLevel, ChestType chestType)
    {
        RewardData reward = null;

        //hefty special rewards
        if (chestType == ChestType.Hefty3)
        {
            // Hefty3 gets 4 random boosters and 2 hours of unlimited hearts, Hefty2 gets 5 and 5,
            // Hefty1 gets 6 and 9; GetPossibleRewardsForChestType repeats these numbers, so both
            // must change together.
            reward = GetRewardForHeftyChest(4, 2);
        }
        else if (chestType == ChestType.Hefty2)
        {
            reward = GetRewardForHeftyChest(5, 5);
        }
        else if (chestType == ChestType.Hefty1)
        {
            reward = GetRewardForHeftyChest(6, 9);
        }
        else
        {
            int pool = GetPoolForChestType(chestType);
            reward = GetWeightedRandomRewardFromPool(highestLevel, pool);
            if (reward == null)
            {
                reward = GetDefaultRewardForChestType(chestType);
            }
        }

        // Every path ends with Roll on a new RewardData constructed from the chosen reward, and
        // UpdateInventory later reads those rolled quantities.
        reward = new RewardData(reward);
        reward.Roll();

        return reward;
    }

    /// <summary>
    /// Draws randomBoosterCount boosters from m_boosterTypePool, merging repeats into one entry,
    /// then adds UnlimitedHearts with unlimitedHeartsHours as its quantity. For example, four draws
    /// of StarShower, ColorClear, StarShower and SuperFill give StarShower 2, ColorClear 1,
    /// SuperFill 1, plus UnlimitedHearts 2 for Hefty3. The booster quantities always sum to
    /// randomBoosterCount.
    /// </summary>
    private RewardData GetRewardForHeftyChest(int randomBoosterCount, int unlimitedHeartsHours)
    {
        // The table is a shared field, so without this step counts left from an earlier chest
        // would be added to this one.
        s_heftyRewardsTable.Clear();

        for (int i = 0; i < randomBoosterCount; ++i)
        {
            // Range with int arguments excludes the upper bound, so the index stays within 0 to
            // Length - 1.
            int randomBoosterIndex = UnityEngine.Random.Range(0, m_boosterTypePool.Length);
            BoosterType randomBooster = m_boosterTypePool[randomBoosterIndex];

            if (s_heftyRewardsTable.ContainsKey(randomBooster))
            {
                s_heftyRewardsTable[randomBooster] += 1;
            }
            else
            {
                // Hefty rewards table does NOT contain random booster
                // => add it.
                s_heftyRewardsTable.Add(randomBooster, 1);
            }
        }

        // Last slot reserved for unlimited hearts (number of hours will be evaluated
        // by caller based on hefty chest type)
        s_heftyRewardsTable.Add(BoosterType.UnlimitedHearts, unlimitedHeartsHours);

        // Entries follow the dictionary's enumeration order, so the list order is not tied to the
        // order of the draws.
        RewardData reward = new RewardData();
        reward.boosters = new List<BoosterTouple>(s_heftyRewardsTable.Count);

        foreach (var kvp in s_heftyRewardsTable)
        {
            BoosterType rewardBooster = kvp.Key;
            int rewardQuantity = kvp.Value;
            BoosterTouple boosterTouple = new BoosterTouple(rewardBooster, rewardQuantity, null);
            reward.boosters.Add(boosterTouple);
        }

        return reward;
    }

    /// <summary>
    /// Fixed fallback rewards. Wood, Silver and Gold give random coin and berry amounts with rising
    /// ranges. Jeweled gives 3 StarShower, 1 UnlimitedHearts and 101–150 berries. Rainbow and
    /// SmurfInBubble give a fixed 100 coins, and any other type, hefty ones included, gives 1 coin.
    /// </summary>
    private RewardData GetDefaultRewardForChestType(ChestType chestType)
    {
        RewardData reward = new RewardData();
        if (chestType == ChestType.Wood)
        {
            BoosterTouple b1 = new BoosterTouple();
            b1.booster = BoosterType.CoinsSingle;
            b1.isQuantityRandom = true;
            b1.minQuantity = 25;
            b1.maxQuantity = 50;
            reward.boosters.Add(b1);

            BoosterTouple b2 = new BoosterTouple();
            b2.booster = BoosterType.SmurfberrySingle;
            b2.isQuantityRandom = true;
            b2.minQuantity = 20;
            b2.maxQuantity = 50;
            reward.boosters.Add(b2);
        }
        else if (chestType == ChestType.Silver)
        {
            BoosterTouple b1 = new BoosterTouple();
            b1.booster = BoosterType.CoinsSingle;
            b1.isQuantityRandom = true;
            b1.minQuantity = 51;
            b1.maxQuantity = 100;
            reward.boosters.Add(b1);

            BoosterTouple b2 = new BoosterTouple();
            b2.booster = BoosterType.SmurfberrySingle;
            b2.isQuantityRandom = true;
            b2.minQuantity = 51;
            b2.maxQuantity = 80;
            reward.boosters.Add(b2);
        }
        else if (chestType == ChestType.Gold)
        {
            BoosterTouple b1 = new BoosterTouple();
            b1.booster = BoosterType.CoinsSingle;
            b1.isQuantityRandom = true;
            b1.minQuantity = 101;
            b1.maxQuantity = 150;
            reward.boosters.Add(b1);

            BoosterTouple b2 = new BoosterTouple();
            b2.booster = BoosterType.SmurfberrySingle;
            b2.isQuantityRandom = true;
            b2.minQuantity = 81;
            b2.maxQuantity = 100;
            reward.boosters.Add(b2);
        }
        else if (chestType == ChestType.Jeweled)
        {
            BoosterTouple b1 = new BoosterTouple();
            b1.booster = BoosterType.StarShower;
            b1.quantity = 3;
            reward.boosters.Add(b1);

            BoosterTouple b2 = new BoosterTouple();
            b2.booster = BoosterType.UnlimitedHearts;
            b2.quantity = 1;
            reward.boosters.Add(b2);

            BoosterTouple b3 = new BoosterTouple();
            b3.booster = BoosterType.SmurfberrySingle;
            b3.isQuantityRandom = true;
            b3.minQuantity = 101;
            b3.maxQuantity = 150;
            reward.boosters.Add(b3);
        }
        else if (chestType == ChestType.Rainbow)
        {
            BoosterTouple b1 = new BoosterTouple();
            b1.booster = BoosterType.CoinsSingle;
            b1.isQuantityRandom = false;
            b1.quantity = 100;
            reward.boosters.Add(b1);
        }
        else if (chestType == ChestType.SmurfInBubble)
        {
            BoosterTouple b1 = new BoosterTouple();
            b1.booster = BoosterType.CoinsSingle;
            b1.isQuantityRandom = false;
            b1.quantity = 100;
            reward.boosters.Add(b1);
        }
        else
        {
            BoosterTouple b1 = new BoosterTouple();
            b1.booster = BoosterType.CoinsSingle;
            b1.quantity = 1;
            reward.boosters.Add(b1);
        }

        reward.Roll();
        return reward;
    }

    /// <summary>
    /// Hefty chest types are not mapped; like any other unlisted type they get -1, so only database
    /// entries whose pool is -1 would pass the pool filter.
    /// </summary>
    private int GetPoolForChestType(ChestType chestType)
    {
        switch (chestType)
        {
            case ChestType.Wood: return woodChestPoolNumber;
            case ChestType.Silver: return silverChestPoolNumber;
            case ChestType.Gold: return goldChestPoolNumber;
            case ChestType.Jeweled: return jeweledChestPoolNumber;
            case ChestType.Rainbow: return rainbowChestPoolNumber;
            case ChestType.SmurfInBubble: return smurfInBubblePoolNumber;
			default: return -1;
        }
    }

    /// <summary>
    /// Hefty chests report the fixed counts used by GetRewardForChestType. Other chests scan every
    /// entry of their pool, or the default reward if the pool is empty. For coins, unlimited hearts
    /// and berries they keep the smallest and largest amount seen, using minQuantity and
    /// maxQuantity for random amounts and quantity for fixed ones.
    /// </summary>
    public PossibleRewards GetPossibleRewardsForChestType(ChestType chestType)
    {
        PossibleRewards possibleRewards = new PossibleRewards();

        //hefty special rewards
        if (chestType == ChestType.Hefty3)
        {
            possibleRewards.minCoins = 0;
            possibleRewards.maxCoins = 0;
            possibleRewards.minAnyBooster = 4;
            possibleRewards.maxAnyBooster = 4;
            possibleRewards.minUnlimitedHearts = 2;
            possibleRewards.maxUnlimitedHearts = 2;
            possibleRewards.hasNpc = false;
            possibleRewards.minSmurfberries = 0;
            possibleRewards.maxSmurfberries = 0;
        }
        else if (chestType == ChestType.Hefty2)
        {
            possibleRewards.minCoins = 0;
            possibleRewards.maxCoins = 0;
            possibleRewards.minAnyBooster = 5;
            possibleRewards.maxAnyBooster = 5;
            possibleRewards.minUnlimitedHearts = 5;
            possibleRewards.maxUnlimitedHearts = 5;
            possibleRewards.hasNpc = false;
            possibleRewards.minSmurfberries = 0;
            possibleRewards.maxSmurfberries = 0;
        }
        else if (chestType == ChestType.Hefty1)
        {
            possibleRewards.minCoins = 0;
            possibleRewards.maxCoins = 0;
            possibleRewards.minAnyBooster = 6;
            possibleRewards.maxAnyBooster = 6;
            possibleRewards.minUnlimitedHearts = 9;
            possibleRewards.maxUnlimitedHearts = 9;
            possibleRewards.hasNpc = false;
            possibleRewards.minSmurfberries = 0;
            possibleRewards.maxSmurfberries = 0;
        }
        else
        {
            // Min trackers start at int.MaxValue and max trackers at int.MinValue so the first
            // value seen replaces both; the has flags turn any sentinel left untouched into zero
            // at the end.
            bool hasCoins = false;
            int minCoins = int.MaxValue;
            int maxCoins = int.MinValue;
            bool hasBoosters = false;
            int minBoosters = int.MaxValue;
            int maxBoosters = int.MinValue;
            bool hasUnlimitedHearts = false;
            int minUnlimitedHearts = int.MaxValue;
            int maxUnlimitedHearts = int.MinValue;
            bool hasSmurfberries = false;
            int minSmurfberries = int.MaxValue;
            int maxSmurfberries = int.MinValue;

            options.Clear();
            options.AddRange(m_rewardDatabase.GetRewards(cohort));
            int pool = GetPoolForChestType(chestType);
            // Only the pool filter is applied here, not the level filter used when drawing, so the
            // ranges cover every entry in the pool.
            RemoveRewardsOutsidePool(pool);

            // An empty pool falls back to the default reward, the same fallback
            // GetRewardForChestType uses when its draw finds nothing.
            if (options.Count <= 0)
            {
                options.Add(GetDefaultRewardForChestType(chestType));
            }

            foreach (RewardData rewardData in options)
            {
                // Plain boosters are summed within one entry before entries are compared. An entry
                // with 2 fixed StarShower and 1–3 ColorClear counts as 3 to 5. An entry with no
                // plain boosters counts as 0, which pulls minAnyBooster down to 0 whenever another
                // entry has boosters.
                int boostersCountMin = 0;
                int boostersCountMax = 0;
                foreach (BoosterTouple reward in rewardData.boosters)
                {
                    BoosterType boosterType = reward.booster;
                    if (boosterType == BoosterType.CoinsSingle)
                    {
                        hasCoins = true;
                        if (reward.isQuantityRandom == true)
                        {
                            minCoins = Mathf.Min(minCoins, reward.minQuantity);
                            maxCoins = Mathf.Max(maxCoins, reward.maxQuantity);
                        }
                        else
                        {
                            minCoins = Mathf.Min(minCoins, reward.quantity);
                            maxCoins = Mathf.Max(maxCoins, reward.quantity);
                        }
                    }
                    else if (boosterType == BoosterType.UnlimitedHearts)
                    {
                        hasUnlimitedHearts = true;
                        if (reward.isQuantityRandom == true)
                        {
                            minUnlimitedHearts = Mathf.Min(minUnlimitedHearts, reward.minQuantity);
                            maxUnlimitedHearts = Mathf.Max(maxUnlimitedHearts, reward.maxQuantity);
                        }
                        else
                        {
                            minUnlimitedHearts = Mathf.Min(minUnlimitedHearts, reward.quantity);
                            maxUnlimitedHearts = Mathf.Max(maxUnlimitedHearts, reward.quantity);
                        }
                    }
                    else if (boosterType == BoosterType.SmurfberrySingle)
                    {
                        hasSmurfberries = true;
                        if (reward.isQuantityRandom == true)
                        {
                            minSmurfberries = Mathf.Min(minSmurfberries, reward.minQuantity);
                            maxSmurfberries = Mathf.Max(maxSmurfberries, reward.maxQuantity);
                        }
                        else
                        {
                            minSmurfberries = Mathf.Min(minSmurfberries, reward.quantity);
                            maxSmurfberries = Mathf.Max(maxSmurfberries, reward.quantity);
                        }
                    }
                    else if (boosterType == BoosterType.NPCUnlock)
                    {
                        // Nothing to do. Handled below
                    }
                    else
                    {
                        hasBoosters = true;
                        if (reward.isQuantityRandom == true)
                        {
                            boostersCountMin += reward.minQuantity;
                            boostersCountMax += reward.maxQuantity;
                        }
                        else
                        {
                            boostersCountMin += reward.quantity;
                            boostersCountMax += reward.quantity;
                        }
                    }
                    
                }

                minBoosters = Mathf.Min(minBoosters, boostersCountMin);
                maxBoosters = Mathf.Max(maxBoosters, boostersCountMax);
            }

            possibleRewards.minCoins = hasCoins ? minCoins : 0;
            possibleRewards.maxCoins = hasCoins ? maxCoins : 0;
            possibleRewards.minAnyBooster = hasBoosters ? minBoosters : 0;
            possibleRewards.maxAnyBooster = hasBoosters ? maxBoosters : 0;
            possibleRewards.minUnlimitedHearts = hasUnlimitedHearts ? minUnlimitedHearts : 0;
            possibleRewards.maxUnlimitedHearts = hasUnlimitedHearts ? maxUnlimitedHearts : 0;
            // hasNpc depends only on the chest type; NPCUnlock entries are skipped in the scan
            // above.
            possibleRewards.hasNpc = (chestType == ChestType.SmurfInBubble);
            possibleRewards.minSmurfberries = hasSmurfberries ? minSmurfberries : 0;
            possibleRewards.maxSmurfberries = hasSmurfberries ? maxSmurfberries : 0;
        }

        return possibleRewards;
    }

    /// <summary>
    /// Applies each booster entry of the reward, in list order, through UpdateInventory.
    /// </summary>
    public void UpdateRewardDataInInventory(RewardData data, RewardSequenceType rewardSequenceType)
    {
        for(int i = 0; i < data.boosters.Count; i++)
        {
            BoosterTouple booster = data.boosters[i];
            UpdateInventory(booster, rewardSequenceType);
        }
    }

    /// <summary>
    /// A null entry only logs an error. Coins and berries are credited with an effector chosen by
    /// the sequence type, and types without a branch use OTHER. Berries have no MISSION branch, so
    /// mission berries are recorded as OTHER. Every amount is read with GetRolledQuantity.
    /// </summary>
    public void UpdateInventory(BoosterTouple reward, RewardSequenceType type, string skuId = "")
    {
        if(reward == null)
        {
            UnityEngine.Debug.LogError("null reward");
            return;
        }
        switch (reward.booster)
        {
            case BoosterType.CoinsSingle:
                if (type == RewardSequenceType.HEFTYSCHALLENGE)
                {
                    SmurfInventory.AddCoins(reward.GetRolledQuantity(), CoinEffector.HEFTYCHALLENGE);
                }
                else if (type == RewardSequenceType.SEASONAL)
                {
                    SmurfInventory.AddCoins(reward.GetRolledQuantity(), CoinEffector.GIFTSEASONAL);
                }
                else if (type == RewardSequenceType.DAILYGIFT)
                {
                    SmurfInventory.AddCoins(reward.GetRolledQuantity(), CoinEffector.DAILYGIFT);
                }
                else if (type == RewardSequenceType.PAPAQUEST)
                {
                    SmurfInventory.AddCoins(reward.GetRolledQuantity(), CoinEffector.NORMALPAPAQUESTV2REWARD);
                }
                else if (type == RewardSequenceType.MINIMAP)
                {
                    SmurfInventory.AddCoins(reward.GetRolledQuantity(), CoinEffector.MINIMAP);
                }
                else if (type == RewardSequenceType.IAP)
                {
                    SmurfInventory.AddCoins(reward.GetRolledQuantity(), CoinEffector.BUYCOINS);
                }
                else if (type == RewardSequenceType.VIDEO_AD)
                {
                    SmurfInventory.AddCoins(reward.GetRolledQuantity(), CoinEffector.VIDEO_AD);
                }
                else if(type == RewardSequenceType.MISSION)
                {
                    SmurfInventory.AddCoins(reward.GetRolledQuantity(), CoinEffector.MISSION);
                }
                else
                {
                    SmurfInventory.AddCoins(reward.GetRolledQuantity(), CoinEffector.OTHER);
                }
                break;
            case BoosterType.SmurfberrySingle:
                if (type == RewardSequenceType.HEFTYSCHALLENGE)
                {
                    SmurfInventory.AddBerries(reward.GetRolledQuantity(), BerryEffector.HEFTYCHALLENGE);
                }
                else if (type == RewardSequenceType.SEASONAL)
                {
                    SmurfInventory.AddBerries(reward.GetRolledQuantity(), BerryEffector.GIFTSEASONAL);
                }
                else if (type == RewardSequenceType.DAILYGIFT)
                {
                    SmurfInventory.AddBerries(reward.GetRolledQuantity(), BerryEffector.DAILYGIFT);
                }
                else if (type == RewardSequenceType.PAPAQUEST)
                {
                    SmurfInventory.AddBerries(reward.GetRolledQuantity(), BerryEffector.NORMALPAPAQUESTV2REWARD);
                }
                else if (type == RewardSequenceType.MINIMAP)
                {
                    SmurfInventory.AddBerries(reward.GetRolledQuantity(), BerryEffector.MINIMAP);
                }
                else if (type == RewardSequenceType.IAP)
                {
                    SmurfInventory.AddBerries(reward.GetRolledQuantity(), BerryEffector.BUYBERRIES);
                }
                else if (type == RewardSequenceType.VIDEO_AD)
                {
                    SmurfInventory.AddBerries(reward.GetRolledQuantity(), BerryEffector.VIDEO_AD);
                }
                else
                {
                    SmurfInventory.AddBerries(reward.GetRolledQuantity(), BerryEffector.OTHER);
                }
                break;
            // Plain boosters go into the saved player's booster inventory under the same booster
            // type.
            case BoosterType.MoreBubbles:
                m_saveService.playerData.boosterInventory.Add(BoosterType.MoreBubbles, reward.GetRolledQuantity());
                break;
            case BoosterType.RainbowBubble:
                m_saveService.playerData.boosterInventory.Add(BoosterType.RainbowBubble, reward.GetRolledQuantity());
                break;
            case BoosterType.SuperFill:
                m_saveService.playerData.boosterInventory.Add(BoosterType.SuperFill, reward.GetRolledQuantity());
                break;
            // The rolled quantity is taken as a number of hours of unlimited hearts; only IAP
            // passes the skuId and the purchased effector.
            case BoosterType.UnlimitedHearts:
                if(type == RewardSequenceType.IAP){
                    m_heartService.GrantUnlimitedHeartsBooster(new TimeSpan(reward.GetRolledQuantity(), 0, 0), LifeEffector.PURCHASED_UNLIMITED, skuId);
                }else{
                    m_heartService.GrantUnlimitedHeartsBooster(new TimeSpan(reward.GetRolledQuantity(), 0, 0), LifeEffector.START_UNLIMITED_BOOSTER);
                }
                break;
            case BoosterType.ExtraHearts:
                if(type == RewardSequenceType.IAP){
                    m_heartService.AddExtraHeart(reward.GetRolledQuantity(), LifeEffector.PURCHASED, skuId);
                }else{
                    m_heartService.AddExtraHeart(reward.GetRolledQuantity(), LifeEffector.RECEIVED);
                }
                break;
            // A character that is already unlocked is not added twice and triggers no analytics. A
            // new unlock updates the analytics inventory and, for IAP only, also reports a chest
            // event carrying the skuId.
            case BoosterType.NPCUnlock:
                if (m_saveService.playerData.unlockedNPCs.Contains(reward.NPCID) == false)
                {
                    m_saveService.playerData.unlockedNPCs.Add(reward.NPCID);
                    Sony.Analytics.UpdatePlayerInventory();
                    if(type == RewardSequenceType.IAP){
                        Sony.Analytics.Chest_Event(RewardSequenceType.IAP, ChestType.None, null, reward.NPCID, MissionRewardVisual.NA, MissionRewardCadence.NA, skuId);
                    }
                }
                break;

            case BoosterType.None:
                UnityEngine.Debug.LogError("Unexpected BoosterType.None");
                break;
            case BoosterType.HorizontalZap:
                m_saveService.playerData.boosterInventory.Add(BoosterType.HorizontalZap, reward.GetRolledQuantity());
                break;
            case BoosterType.VerticalZap:
                m_saveService.playerData.boosterInventory.Add(BoosterType.VerticalZap, reward.GetRolledQuantity());
                break;
            case BoosterType.ColorClear:
                m_saveService.playerData.boosterInventory.Add(BoosterType.ColorClear, reward.GetRolledQuantity());
                break;
            case BoosterType.StarShower:
                m_saveService.playerData.boosterInventory.Add(BoosterType.StarShower, reward.GetRolledQuantity());
                break;
            // SuperFillInLevel is accepted without changing any state, unlike None and unknown
            // types, which log errors.
            case BoosterType.SuperFillInLevel:
                break;
            default:
                UnityEngine.Debug.LogError("Did not recognize award " + reward);
                break;
        }
    }

    /// <summary>
    /// Adds the cohort's database entries to options, then keeps only those in the given pool whose
    /// required level is at most the given level.
    /// </summary>
    private void GetRefinedRewards(int highestLevel, int pool)
    {
        options.AddRange(m_rewardDatabase.GetRewards(cohort));

        RemoveRewardsOutsidePool(pool);
        RemoveRewardsAboveLevel(highestLevel);
    }

    /// <summary>
    /// Both filters walk backwards so that RemoveAt does not shift entries still waiting to be
    /// checked.
    /// </summary>
    private void RemoveRewardsOutsidePool(int pool)
    {
        for(int i = options.Count - 1; i >= 0; i--)
        {
            if(options[i].pool != pool)
            {
                options.RemoveAt(i);
            }
        }
    }

    private void RemoveRewardsAboveLevel(int level)
    {
        for (int i = options.Count - 1; i >= 0; i--)
        {
            if (options[i].GetRequiredLevel() > level)
            {
                options.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Int32.MaxValue - 1 keeps the level filter from removing anything, and the + 1 inside the
    /// pool draw then reaches exactly Int32.MaxValue without overflowing. Ranks outside 1–1000 map
    /// to Wood, which draws from pool 0.
    /// </summary>
    public RewardData GetRewardBasedOnRankForHeftysChallenge(int rank)
    {
        // Evaluate the best reward for the given rank.
        RewardData reward = null;        

        ChestType chestType = GetChestTypeForHeftyRank(rank);    
        reward = GetRewardForChestType(Int32.MaxValue - 1, chestType);            

        if (reward == null)
        {
            reward = GetDefaultRewardForChestType(chestType);                  
        }

        return reward;
    }
		
    /// <summary>
    /// Ranks 1–100 give Hefty1, 101–500 give Hefty2 and 501–1000 give Hefty3; rank 0, negative
    /// ranks and ranks above 1000 give Wood. For example, rank 250 gives Hefty2, worth 5 random
    /// boosters and 5 hours of unlimited hearts.
    /// </summary>
    public ChestType GetChestTypeForHeftyRank(int rank){
        ChestType chestType;
        if(rank >= 1 && rank <= 100){
            chestType = ChestType.Hefty1;
        }else if(rank >= 101 && rank <= 500){
            chestType = ChestType.Hefty2;
        }else if(rank >= 501 && rank <= 1000){
            chestType = ChestType.Hefty3;
        }else{
            chestType = ChestType.Wood;
        }
        return chestType;
    }

}

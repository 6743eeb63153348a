/*
 * Decides which character a mission level rewards, tracks mission item goals, and picks the icon
 * shown for the next reward. The single instance reads and writes player data through a statically
 * shared save service. CreateInstance must run first, because it stores that save service and
 * nearly every method reads it. GetNextMissionLevelIndex finds the next mission level whose reward
 * is not yet collected, and GetNpcRewardForMission turns it into a reward id: a fixed unlock
 * first, else a random roll filtered by IsSmurfAllowedToBeRewarded and persisted in PlayerPrefs.
 * GetMissionRewardIconId maps that id to an icon, while item goals come from the mission database
 * and the counts stored per mission id in player data.
 */
using System.Collections.Generic;
using System.Linq;
using QuameVio.Lannodex;
using UnityEngine;

public class MissionService : MonoBehaviour
{
    public static MissionService Instance { get; private set; }
    public const string smurfetteNpcId = "Smurfette";
    public const string heftySmurfNpcId = "HeftySmurf";
    public const string brainySmurfNpcId = "BrainySmurf";
    public const string clumsySmurfNpcId = "ClumsySmurf";

    private const string beachPapaSmurfId = "BeachPapaSmurf";
    private const string winterSmurfetteId = "WinterSmurfette";
    private const string jungleHeftySmurfId = "JungleHeftySmurf";
    private const string theatreClumsySmurfId = "TheatreClumsySmurf";
    private const string moonAlienSmurfId = "MoonAlienSmurf";
    

    /// <summary>
    /// Level indices are zero-based, as GetNextMissionLevelIndex shows (level number = index + 1),
    /// so index 14 is level 15; the Smurfette entry of -1 matches only when -1 is passed in.
    /// </summary>
    private const int smurfetteUnlockLevelIndex = -1;
    private const int heftySmurfUnlockLevelIndex = 14;
    private const int brainySmurfUnlockLevelIndex = 24;
    private const int clumsySmurfUnlockLevelIndex = 44;


    [SerializeField]
    private IconDatabase m_iconDatabase;
    [SerializeField]
    private SmurfDatabase s_npcDatabase;
    [SerializeField]
    private MissionDatabase m_missionDatabase;
    private static SmurfsSaveService saveService;
    private HashSet<int> missionLevels;
    private string m_cachedNpcReward;
    private int? m_rolledNpcRewardLevelIndex;

    /// <summary>
    /// The level index whose random reward is held in cachedNpcReward; the setter writes through to
    /// PlayerPrefs. With nothing stored it reads as -2, which equals neither -1 nor any index from
    /// 0 up, so the first GetNpcRewardForMission call always rolls.
    /// </summary>
    private int rolledNpcRewardLevelIndex
    {
        get
        {
            if (this.m_rolledNpcRewardLevelIndex == null)
            {
                this.m_rolledNpcRewardLevelIndex = PlayerPrefs.GetInt("missionService_rolledNpcRewardLevelIndex", -2);
            }
            return (int)this.m_rolledNpcRewardLevelIndex;
        }
        set
        {
            this.m_rolledNpcRewardLevelIndex = value;
            PlayerPrefs.SetInt("missionService_rolledNpcRewardLevelIndex", (int)this.m_rolledNpcRewardLevelIndex);
        }
    }

    /// <summary>
    /// The last random reward, persisted so that repeated calls for the same level, even in later
    /// sessions, return the same id. It reads "uninitialized" when nothing has been stored yet.
    /// </summary>
    private string cachedNpcReward
    {
        get
        {
            if (this.m_cachedNpcReward == null)
            {
                this.m_cachedNpcReward = PlayerPrefs.GetString("missionService_cachedNpcReward", "uninitialized");
            }
            return this.m_cachedNpcReward;
        }
        set
        {
            this.m_cachedNpcReward = value;
            PlayerPrefs.SetString("missionService_cachedNpcReward", this.m_cachedNpcReward);
        }
    }

    /// <summary>
    /// Must be called before Instance or any method that reads saveService is used. It instantiates
    /// the prefab named "MissionService" from a Resources folder and keeps it across scene loads. A
    /// second call makes another instance and repoints both Instance and saveService.
    /// </summary>
    public static void CreateInstance(SmurfsSaveService saveService)
    {
        MissionService.saveService = saveService;
        var resource = Resources.Load<MissionService>("MissionService");
        MissionService.Instance = Instantiate(resource);
        DontDestroyOnLoad(MissionService.Instance.gameObject);
    }

    public bool IsMissionLevel(int levelIndex)
    {
        return LevelMetaDatabase.IsMissionLevel(levelIndex);
    }

    /// <summary>
    /// Compares level indices: with the last collected reward at 14 and the highest completed level
    /// at 14 this is true, and once level index 15 is completed it is false until a newer reward is
    /// recorded.
    /// </summary>
    public bool HasCollectedLastMissionReward()
    {
        return saveService.playerData.levelIndexOfLastCollectedMissionReward >= saveService.playerData.highestLevelCompletedIndex;
    }

    public void SetMissionRewardCollected(int levelIndex)
    {
        saveService.playerData.levelIndexOfLastCollectedMissionReward = levelIndex;
    }

    public bool HasNextMission()
    {
        return this.GetNextMissionLevelIndex() != null;
    }

    /// <summary>
    /// Walks the metadata list in order and stops at the first entry whose level number (index + 1)
    /// exceeds MaxPlayableLevel.MaxLevelNumber, so later entries are never checked. Example: last
    /// collected reward at 14, missions at 14 and 24, cap 30 gives 24; with cap 20 the loop breaks
    /// at index 20, and it returns null if no mission lies between them.
    /// </summary>
    public int? GetNextMissionLevelIndex()
    {
        List<LevelMetaData> allLevelMetaData = LevelMetaDatabase.GetAllLevelMetaData();
        int maxLevelNumber = MaxPlayableLevel.MaxLevelNumber;
        for (int i = 0; i < allLevelMetaData.Count; i++)
        {
            LevelMetaData data = allLevelMetaData[i];
            int levelNumber = data.levelIndex + 1;
            if (levelNumber > maxLevelNumber)
            {
                break;
            }
            if (data.isMissionLevel && (data.levelIndex > saveService.playerData.levelIndexOfLastCollectedMissionReward))
            {
                return data.levelIndex;
            }
        }
        return null;
    }

    /// <summary>
    /// Checks the stored roll first, then the four fixed unlock levels (each only while that
    /// character is not owned), then rolls. Only rolls are stored, so fixed unlocks are recomputed
    /// each call, and a roll can be null when no candidate remains.
    /// </summary>
    public string GetNpcRewardForMission(int levelIndex)
    {
        if (levelIndex == this.rolledNpcRewardLevelIndex)
        {
            return this.cachedNpcReward;
        }
        var ownedNpcs = this.GetOwnedNpcs();
        var unlockedLocations = this.GetUnlockedLocations();
        if (levelIndex == smurfetteUnlockLevelIndex && !ownedNpcs.Contains(smurfetteNpcId))
        {
            return smurfetteNpcId;
        }
        if (levelIndex == heftySmurfUnlockLevelIndex && !ownedNpcs.Contains(heftySmurfNpcId))
        {
            return heftySmurfNpcId;
        }
        if (levelIndex == brainySmurfUnlockLevelIndex && !ownedNpcs.Contains(brainySmurfNpcId))
        {
            return brainySmurfNpcId;
        }
        if (levelIndex == clumsySmurfUnlockLevelIndex && !ownedNpcs.Contains(clumsySmurfNpcId))
        {
            return clumsySmurfNpcId;
        }

        // The index is saved before the roll, and RollForRandomNpc still sees the previous
        // cachedNpcReward because the new value is assigned only after it returns.
        this.rolledNpcRewardLevelIndex = levelIndex;
        this.cachedNpcReward = this.RollForRandomNpc(ownedNpcs, unlockedLocations);
        return this.cachedNpcReward;
    }

    /// <summary>
    /// Candidates come from GetPossibleSmurfRewards, and an empty list gives null. Random.Range
    /// with ints excludes the upper bound, so the picked index stays inside the list.
    /// </summary>
    private string RollForRandomNpc(HashSet<string> ownedNpcs, HashSet<string> unlockedLocations)
    {
        var possibleSmurfRewards = this.GetPossibleSmurfRewards(ownedNpcs);

        if (possibleSmurfRewards.Count == 0)
        {
            return null;
        }

        // Below completed index 329 every roll is a uniform pick with no further condition.
        var isTutorial = saveService.playerData.highestLevelCompletedIndex < 329;
        int randomIndex;
        if (isTutorial)
        {
            randomIndex = Random.Range(0, possibleSmurfRewards.Count);
            return possibleSmurfRewards[randomIndex];
        }
        

        // From index 329 on, a SMURF-type previous roll makes this roll null, so a smurf reward is
        // followed by no reward on the next rolled level.
        if (s_npcDatabase.GetNpcType(this.cachedNpcReward) == NpcType.SMURF)
        {
            return null;
        }

        randomIndex = Random.Range(0, possibleSmurfRewards.Count);

        return possibleSmurfRewards[randomIndex];
    }
    
    /// <summary>
    /// Keeps database order and drops, in turn, the four fixed unlock characters, those rejected by
    /// IsSmurfAllowedToBeRewarded, those not marked isRainbowChestable, and those already owned.
    /// </summary>
    private List<string> GetPossibleSmurfRewards(HashSet<string> ownedNpcs)
    {
        List<string> possibleSmurfRewards = new List<string>();
        var smurfs = s_npcDatabase.smurfDataCollection;
        foreach (var smurfData in smurfs)
        {
            if (smurfData.id == smurfetteNpcId ||
                smurfData.id == heftySmurfNpcId ||
                smurfData.id == brainySmurfNpcId ||
                smurfData.id == clumsySmurfNpcId)
            {
                continue;
            }
            if (!this.IsSmurfAllowedToBeRewarded(smurfData.id))
            {
                continue;
            }
            if (!smurfData.isRainbowChestable)
            {
                continue;
            }
            if (ownedNpcs.Contains(smurfData.id))
            {
                continue;
            }

            possibleSmurfRewards.Add(smurfData.id);
        }

        return possibleSmurfRewards;
    }

    public List<string> GetPossibleSmurfRewards()
    {
        return this.GetPossibleSmurfRewards(this.GetOwnedNpcs());
    }

    /// <summary>
    /// A character counts as owned when its id appears on any placemat entry in player data;
    /// several entries with the same id collapse into one.
    /// </summary>
    private HashSet<string> GetOwnedNpcs()
    {
        HashSet<string> ownedNpcs = new HashSet<string>();
        foreach (var placematData in saveService.playerData.placematPositions.npcs)
        {
            if (!ownedNpcs.Contains(placematData.npcId))
            {
                ownedNpcs.Add(placematData.npcId);
            }
        }
        return ownedNpcs;
    }

    private HashSet<string> GetUnlockedLocations()
    {
        return new HashSet<string>(saveService.playerData.UnlockedCollectionLocations);
    }

    /// <summary>
    /// Gates five location characters by level number (highest completed index + 1). Up to 35 all
    /// five are blocked, up to 100 all but winter, up to 200 jungle, theatre and moon, up to 300
    /// theatre and moon, and up to 400 moon alone. Example: index 150 gives level 151, which hits
    /// the 200, 300 and 400 checks, so winter and beach pass. Characters other than these five are
    /// never blocked here.
    /// </summary>
    private bool IsSmurfAllowedToBeRewarded(string smurfId)
    {
        
        if(saveService.playerData.highestLevelCompletedIndex + 1 <= 35)
        {
            if (smurfId == winterSmurfetteId || 
                smurfId == beachPapaSmurfId || 
                smurfId == jungleHeftySmurfId ||
                smurfId == theatreClumsySmurfId ||
                smurfId == moonAlienSmurfId)
            {
                return false;
            }
        }

        if (saveService.playerData.highestLevelCompletedIndex + 1 <= 100)
        {
            if (smurfId == beachPapaSmurfId || 
                smurfId == jungleHeftySmurfId ||
                smurfId == theatreClumsySmurfId ||
                smurfId == moonAlienSmurfId)
            {
                return false;
            }
        }

        if (saveService.playerData.highestLevelCompletedIndex + 1 <= 200)
        {
            if ( smurfId == jungleHeftySmurfId ||
                smurfId == theatreClumsySmurfId ||
                smurfId == moonAlienSmurfId)
            {
                return false;
            }
        }

        if (saveService.playerData.highestLevelCompletedIndex + 1 <= 300)
        {
            if ( smurfId == theatreClumsySmurfId ||
                smurfId == moonAlienSmurfId)
            {
                return false;
            }
        }

        if (saveService.playerData.highestLevelCompletedIndex + 1 <= 400)
        {
            if (smurfId == moonAlienSmurfId)
            {
                return false;
            }
        }

        // After the level checks, a character is also held back while its own location is the one
        // offered for sale, whatever the level.
        if ((saveService.playerData.NewLocationIdForSale == "winterLocation") && smurfId == winterSmurfetteId)
        {
            return false;
        }

        if ((saveService.playerData.NewLocationIdForSale == "beachLocation") && smurfId == beachPapaSmurfId)
        {
            return false;
        }

        if ((saveService.playerData.NewLocationIdForSale == "jungleLocation") && smurfId == jungleHeftySmurfId)
        {
            return false;
        }

        if ((saveService.playerData.NewLocationIdForSale == "theatreLocation") && smurfId == theatreClumsySmurfId)
        {
            return false;
        }

        if ((saveService.playerData.NewLocationIdForSale == "moonLocation") && smurfId == moonAlienSmurfId)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// The first mission, in database order, whose character the player does not own yet; null
    /// once every mission's character is owned.
    /// </summary>
    public MissionInfo GetCurrentMissionInfo()
    {
        var ownedNpcs = this.GetOwnedNpcs();
        return this.m_missionDatabase.FindMissionInfo(x => !ownedNpcs.Contains(x.unlocksSmurfId));
    }

    /// <summary>
    /// Marks the mission accepted (the save's current mission id) and starts its item counts at
    /// zero; a mission accepted before keeps its counts.
    /// </summary>
    public void AcceptMission(string missionId)
    {
        // This is set before the early return, so accepting an earlier mission again switches back
        // to it and leaves its counts untouched.
        saveService.playerData.currentMissionId = missionId;
        if (saveService.playerData.missionProgress.ContainsKey(missionId))
        {
            return;
        }
        var progress = new QuameVio.Lannodex.MissionProgress();
        // No progress is stored for this id yet, so GetItemGoals returns the database goals, and
        // each new entry sets only stringId and totalQuantity.
        foreach (var goal in this.GetItemGoals(missionId))
        {
            progress.items.Add(new ItemProgress { stringId = goal.itemName, totalQuantity = goal.totalQuantity });
        }
        saveService.playerData.missionProgress[missionId] = progress;
    }

    /// <summary>
    /// The mission's goals with the player's current count of each; zero counts before it is
    /// accepted.
    /// </summary>
    public HashSet<ItemGoal> GetItemGoals(string missionId)
    {
        var goals = new HashSet<ItemGoal>();
        MissionInfo info = this.m_missionDatabase.GetMissionInfo(missionId);
        if (info == null || info.itemGoals == null)
        {
            return goals;
        }
        QuameVio.Lannodex.MissionProgress progress;
        // TryGetValue leaves progress null for a mission that was never accepted, and the null
        // check below turns that into a count of 0.
        saveService.playerData.missionProgress.TryGetValue(missionId, out progress);
        foreach (var itemGoal in info.itemGoals)
        {
            var goal = new ItemGoal(itemGoal);
            // Adds up afterQuantity over every entry with the goal's item name, so duplicate
            // entries add together, and a goal with no entry gets 0.
            goal.currentQuantity = progress == null ? 0 : progress.items.Where(x => x.stringId == goal.itemName).Sum(x => x.afterQuantity);
            goals.Add(goal);
        }
        return goals;
    }

    /// <summary>
    /// Sums the current mission's goals; counts above a goal do not make up for another goal.
    /// </summary>
    public void GetAllItemsProgress(out int playerNumber, out int goalNumber)
    {
        playerNumber = 0;
        goalNumber = 0;
        MissionInfo info = this.GetCurrentMissionInfo();
        if (info == null)
        {
            return;
        }
        foreach (var goal in this.GetItemGoals(info.missionId))
        {
            // Each goal is capped at its total: goals of 5 and 3 with counts 7 and 1 give 6 of 8,
            // not 8 of 8.
            playerNumber += Mathf.Min(goal.currentQuantity, goal.totalQuantity);
            goalNumber += goal.totalQuantity;
        }
    }

    public bool GetAllItemsAreCollected()
    {
        int playerNumber;
        int goalNumber;
        this.GetAllItemsProgress(out playerNumber, out goalNumber);
        // The goalNumber > 0 check stops a mission with no goals, or the case of no current
        // mission, from counting as complete.
        return goalNumber > 0 && playerNumber >= goalNumber;
    }

    /// <summary>
    /// True when an item count of the current mission went up since the player last saw it.
    /// </summary>
    public bool GetItemsWereJustCollected()
    {
        QuameVio.Lannodex.MissionProgress progress;
        MissionInfo info = this.GetCurrentMissionInfo();
        return info != null && saveService.playerData.missionProgress.TryGetValue(info.missionId, out progress)
            && progress.items.Any(x => x.afterQuantity > x.beforeQuantity);
    }

    public Sprite GetMissionRewardIcon()
    {
        string id = this.GetMissionRewardIconId();
        return this.m_iconDatabase.GetIcon(id);
    }

    /// <summary>
    /// Calls GetNpcRewardForMission, which may roll and persist a random reward, so reading the
    /// icon id also fixes the reward for the next mission.
    /// </summary>
    public string GetMissionRewardIconId()
    {
        int? nextMissionLevelIndex = this.GetNextMissionLevelIndex();
        if (nextMissionLevelIndex == null)
        {
            return null;
        }

        var npcReward = this.GetNpcRewardForMission((int)nextMissionLevelIndex);
        // Rewards whose type is not SMURF show the chest icon.
        if (this.s_npcDatabase.GetNpcType(npcReward) != NpcType.SMURF)
        {
            return "RainbowChest";
        }

        SmurfData smurfData;
        this.s_npcDatabase.TryGetSmurfData(npcReward, out smurfData);
        // Male smurfs get TrappedSmurf and female ones TrappedSmurfGirl, with Smurfette having her
        // own icon. Smurf-type characters of any other gender reach the named chest cases and
        // otherwise fall back to TrappedSmurf.
        if (smurfData.modelData.gender == NpcGender.MALE)
        {
            return "TrappedSmurf";
        }
        if (smurfData.modelData.gender == NpcGender.FEMALE)
        {
            if (npcReward == "Smurfette")
            {
                return "TrappedSmurfette";
            }
            return "TrappedSmurfGirl";
        }
        if (npcReward == "DragonflySmurf" || npcReward == "BabyDragonfly")
        {
            return "RainbowChest";
        }
        if (npcReward == "GlowBunnyNpc")
        {
            return "RainbowChest";
        }
        if (npcReward == "ShutterBug")
        {
            return "RainbowChest";
        }
        return "TrappedSmurf";
    }
}

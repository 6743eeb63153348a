using QuameVio.Lannodex;
using UnityEngine;

public static class MaxPlayableLevel {
    
    // This number should never go lower than the number of levels included with the client build
    // or the game will soft lock.
    public const int MaxLevelNumberIncludedWithClient = 1370;
    
    // This is the max level number played with cloud config before content updates are released.
    public const int LevelsUnlockedOnPublish = 1340;

    /// <summary>
    /// The config max is capped at the levels shipped in the client and never returned below
    /// LevelsUnlockedOnPublish; for example config 1400 gives 1370, and config 1200 gives 1340.
    /// </summary>
    public static int MaxLevelNumber {
        get {
            int configMaxLevel = GameConstants.GetMaxLevel();
            int playableLevelsWithOutdatedClient = Mathf.Min(MaxLevelNumberIncludedWithClient, configMaxLevel);

            if (playableLevelsWithOutdatedClient < LevelsUnlockedOnPublish) {
                // This means there are a lot of new levels built into the latest client already
                // which should never happen if the cloud config is not set up for QC testing
                LogIt.Warn("MaxPlayableLevel", $"maxLevel {playableLevelsWithOutdatedClient} is expected to be higher than {LevelsUnlockedOnPublish}");
                playableLevelsWithOutdatedClient = LevelsUnlockedOnPublish;
            }

            return playableLevelsWithOutdatedClient;
        }
    }
}

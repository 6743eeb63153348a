/*
 * Picks levels for endless play from three difficulty pools stored under Resources. A static
 * constructor reads the per-difficulty level counts once and fills one bag per difficulty with
 * level numbers. GetInfinityLevel takes one of two routes: it maps the player's progress onto a
 * fixed 20-step difficulty pattern and draws an unplayed level, or it reloads the level named by a
 * saved "Difficulty,number" string. Both routes end in GetLoadedLevelData, which builds the
 * Resources path, records the pick in loadedInfinityLevelInfo and asks the level loader for it.
 * The result is kept for GetCurrentInfinityLevelData.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// JsonUtility fills these fields by name, so they must match the JSON keys, and a missing key
    /// leaves its count at 0.
    /// </summary>
    [System.Serializable]
    public class InfinityLevelsJsonInfo
    {
        public int easyLevelsCount;
        public int mediumLevelsCount;
        public int hardLevelsCount;
    }

    public static class InfinityModeLevelDatabase
    {
        public const string infinityLevelsInfoResourcesLoadPath = "LevelData/EndlessPlaylist/InfinityLevelsInfo";
        /// <summary>
        /// Last requested level in the form "Difficulty,number", e.g. "Hard,12". It is the format
        /// GetInfinityLevel accepts back as currentInfinityLevelInfo.
        /// </summary>
        public static string loadedInfinityLevelInfo;

        private static QuameVio.BubbleShooter.ILevelData m_currentLevelData;
        private static readonly Dictionary<InfinityLevelDifficulty, ShuffleBag<int>> shuffleBags;

        /// <summary>
        /// Runs once, before the type's first use. If the TextAsset is missing, Resources.Load
        /// returns null and infoAsset.text throws, which leaves the whole type unusable.
        /// </summary>
        static InfinityModeLevelDatabase()
        {
            shuffleBags = new Dictionary<InfinityLevelDifficulty, ShuffleBag<int>>();
            TextAsset infoAsset = Resources.Load<TextAsset>(infinityLevelsInfoResourcesLoadPath);
            InfinityLevelsJsonInfo info = JsonUtility.FromJson<InfinityLevelsJsonInfo>(infoAsset.text);
            int easyLevelsCount = info.easyLevelsCount;
            int mediumLevelsCount = info.mediumLevelsCount;
            int hardLevelsCount = info.hardLevelsCount;

            shuffleBags.Add(InfinityLevelDifficulty.Easy, new ShuffleBag<int>(easyLevelsCount));
            shuffleBags.Add(InfinityLevelDifficulty.Medium, new ShuffleBag<int>(mediumLevelsCount));
            shuffleBags.Add(InfinityLevelDifficulty.Hard, new ShuffleBag<int>(hardLevelsCount));

            // Level numbers start at 1 to match the file names, so a count of 3 adds 1, 2 and 3
            // and expects files level_1 to level_3.
            for (int levelIdx = 0; levelIdx < easyLevelsCount; levelIdx++)
            {
                shuffleBags[InfinityLevelDifficulty.Easy].Add(levelIdx + 1, 1);
            }
            for (int levelIdx = 0; levelIdx < mediumLevelsCount; levelIdx++)
            {
                shuffleBags[InfinityLevelDifficulty.Medium].Add(levelIdx + 1, 1);
            }
            for (int levelIdx = 0; levelIdx < hardLevelsCount; levelIdx++)
            {
                shuffleBags[InfinityLevelDifficulty.Hard].Add(levelIdx + 1, 1);
            }
        }

        /// <summary>
        /// levelsPlayed must already hold a list for Easy, Medium and Hard, because GetLevelData
        /// indexes it unchecked; those lists are changed in place. A non-empty
        /// currentInfinityLevelInfo reloads that exact level and leaves levelsPlayed alone.
        /// </summary>
        public static QuameVio.BubbleShooter.ILevelData GetInfinityLevel(int highestInfinityLevelPlayed, ref Dictionary<InfinityLevelDifficulty, List<int>> levelsPlayed, string currentInfinityLevelInfo = "")
        {
            QuameVio.BubbleShooter.ILevelData mivilinLevelData = null;

	        if (string.IsNullOrEmpty(currentInfinityLevelInfo))
	        {
		        // Maps progress to a step of a 20-step cycle: 0 gives step 1 (Easy), 24 gives 5
		        // (Hard), 39 gives 20 (Hard). One cycle holds 4 Easy, 9 Medium and 7 Hard steps. A
		        // negative value such as -3 gives -2 and falls to the final Easy branch.
		        int levelToBeLoaded = (highestInfinityLevelPlayed % 20) + 1;

		        if (levelToBeLoaded == 1)
		        {
			        mivilinLevelData = GetLevelData(InfinityLevelDifficulty.Easy, ref levelsPlayed);
		        }
		        else if (levelToBeLoaded == 2)
		        {
			        mivilinLevelData = GetLevelData(InfinityLevelDifficulty.Easy, ref levelsPlayed);
		        }
		        else if (levelToBeLoaded == 3)
		        {
			        mivilinLevelData = GetLevelData(InfinityLevelDifficulty.Medium, ref levelsPlayed);
		        }
		        else if (levelToBeLoaded == 4)
		        {
			        mivilinLevelData = GetLevelData(InfinityLevelDifficulty.Medium, ref levelsPlayed);
		        }
		        else if (levelToBeLoaded == 5)
		        {
			        mivilinLevelData = GetLevelData(InfinityLevelDifficulty.Hard, ref levelsPlayed);
		        }
		        else if (levelToBeLoaded == 6)
		        {
			        mivilinLevelData = GetLevelData(InfinityLevelDifficulty.Medium, ref levelsPlayed);
		        }
		        else if (levelToBeLoaded == 7)
		        {
			        mivilinLevelData = GetLevelData(InfinityLevelDifficulty.Hard, ref levelsPlayed);
		        }
		        else if (levelToBeLoaded == 8)
		        {
			        mivilinLevelData = GetLevelData(InfinityLevelDifficulty.Easy, ref levelsPlayed);
		        }
		        else if (levelToBeLoaded == 9)
		        {
			        mivilinLevelData = GetLevelData(InfinityLevelDifficulty.Medium, ref levelsPlayed);
		        }
		        else if (levelToBeLoaded == 10)
		        {
			        mivilinLevelData = GetLevelData(InfinityLevelDifficulty.Medium, ref levelsPlayed);
		        }
		        else if (levelToBeLoaded == 11)
		        {
			        mivilinLevelData = GetLevelData(InfinityLevelDifficulty.Hard, ref levelsPlayed);
		        }
		        else if (levelToBeLoaded == 12)
		        {
			        mivilinLevelData = GetLevelData(InfinityLevelDifficulty.Medium, ref levelsPlayed);
		        }
		        else if (levelToBeLoaded == 13)
		        {
			        mivilinLevelData = GetLevelData(InfinityLevelDifficulty.Hard, ref levelsPlayed);
		        }
		        else if (levelToBeLoaded == 14)
		        {
			        mivilinLevelData = GetLevelData(InfinityLevelDifficulty.Easy, ref levelsPlayed);
		        }
		        else if (levelToBeLoaded == 15)
		        {
			        mivilinLevelData = GetLevelData(InfinityLevelDifficulty.Medium, ref levelsPlayed);
		        }
		        else if (levelToBeLoaded == 16)
		        {
			        mivilinLevelData = GetLevelData(InfinityLevelDifficulty.Medium, ref levelsPlayed);
		        }
		        else if (levelToBeLoaded == 17)
		        {
			        mivilinLevelData = GetLevelData(InfinityLevelDifficulty.Hard, ref levelsPlayed);
		        }
		        else if (levelToBeLoaded == 18)
		        {
			        mivilinLevelData = GetLevelData(InfinityLevelDifficulty.Medium, ref levelsPlayed);
		        }
		        else if (levelToBeLoaded == 19)
		        {
			        mivilinLevelData = GetLevelData(InfinityLevelDifficulty.Hard, ref levelsPlayed);
		        }
		        else if (levelToBeLoaded == 20)
		        {
			        mivilinLevelData = GetLevelData(InfinityLevelDifficulty.Hard, ref levelsPlayed);
		        }
		        else
		        {
			        mivilinLevelData = GetLevelData(InfinityLevelDifficulty.Easy, ref levelsPlayed);
		        }  
	        }
	        else
	        {	
		        // Expects the format of loadedInfinityLevelInfo, e.g. "Medium,7". Without a comma
		        // the result stays null. Enum.Parse throws on an unknown difficulty name, and
		        // Int32.Parse throws on a non-numeric number.
		        string[] splittedInfo = currentInfinityLevelInfo.Split(',');
		        
		        if (splittedInfo.Length > 1)
		        {
			        string difficulty = splittedInfo[0];
			        string levelNumber = splittedInfo[1];
			        mivilinLevelData = GetLoadedLevelData((InfinityLevelDifficulty)Enum.Parse(typeof(InfinityLevelDifficulty), difficulty), Int32.Parse(levelNumber));
		        }
	        }
	        
	        // === Set current level data ===
	        m_currentLevelData = mivilinLevelData;

            return mivilinLevelData;
        }

        /// <summary>
        /// Returns what the last GetInfinityLevel call chose. If nothing was chosen yet, or that
        /// call produced null, it logs an error and returns null.
        /// </summary>
        public static QuameVio.BubbleShooter.ILevelData GetCurrentInfinityLevelData()
        {
	        if (m_currentLevelData == null)
	        {
		        LogIt.Error(typeof(InfinityModeLevelDatabase).Name, "The current level data value is not assigned.");
		        return null;
	        }
	            
	        return m_currentLevelData;
        }
	        

        private static QuameVio.BubbleShooter.ILevelData GetLevelData(InfinityLevelDifficulty difficulty, ref Dictionary<InfinityLevelDifficulty, List<int>> levelsPlayed)
		{
			QuameVio.BubbleShooter.ILevelData levelData = null;
			// When the played list is as long as the pool, every level has been played, so the
			// history resets. For example, a pool of 4 resets once the list holds 4 numbers.
			if (shuffleBags[difficulty].Size == levelsPlayed[difficulty].Count)
			{
				levelsPlayed[difficulty].Clear();
			}
			// Redraws are capped at the pool size plus 10, so a pool of 15 allows 25 redraws. At
			// the cap the history is cleared, which makes the last drawn number count as unplayed.
			int breakCounter = (shuffleBags[difficulty].Size + 10);
			int index = 0;
			int level = shuffleBags[difficulty].Next();
			while (levelsPlayed[difficulty].Contains(level))
			{
				level = shuffleBags[difficulty].Next();
				index++;
				if (index >= breakCounter)
				{
					levelsPlayed[difficulty].Clear();
					break;
				}
			}
			// After either loop exit the number is absent from the list, so it is loaded and
			// recorded here. It is recorded even when loading returns null.
			if (!levelsPlayed[difficulty].Contains(level))
			{
				if (shuffleBags[difficulty] != null)
				{
					levelData = GetLoadedLevelData(difficulty, level);
				}
				levelsPlayed[difficulty].Add(level);
			}
			
			LogIt.Log("Loaded Infinity level :" + level + "---- Difficulty:" + difficulty.ToString());
			
			return levelData;
		}

        /// <summary>
        /// Hard level 12 gives LevelData/EndlessPlaylist/HardLevels/level_12. The info string is
        /// set before loading, so it names the requested level even when null is returned.
        /// </summary>
        private static QuameVio.BubbleShooter.ILevelData GetLoadedLevelData(InfinityLevelDifficulty difficulty, int level)
        {
			string levelPath = InfinityLevelsPath;
			if (difficulty == InfinityLevelDifficulty.Easy )
			{
				levelPath += EasyLevelsPath;
			}
			else if (difficulty == InfinityLevelDifficulty.Medium)
			{
				levelPath += MediumLevelsPath;
			}
			else if (difficulty == InfinityLevelDifficulty.Hard)
			{
				levelPath += HardLevelsPath;
			}
			
			loadedInfinityLevelInfo = difficulty + "," + level;
			
			levelPath += "level_" + level;
			
            QuameVio.BubbleShooter.ILevelData levelData;
            var loader = QuameVio.BubbleShooter.LevelLoader.Instance;
            if (loader.TryLoadFromResourcesPath(levelPath, out levelData))
            {
                return levelData;
            }

            return null;
        }

        private const string InfinityLevelsPath = "LevelData/EndlessPlaylist/";
		private const string EasyLevelsPath = "EasyLevels/";
		private const string MediumLevelsPath = "MediumLevels/";
		private const string HardLevelsPath = "HardLevels/";
    }
}

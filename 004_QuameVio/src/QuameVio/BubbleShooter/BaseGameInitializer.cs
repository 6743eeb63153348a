using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using JetBrains.Annotations;
using QuameVio.Lannodex;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// Base for a scene's game start-up: on Start it reads the shared level configuration and hands
    /// the loaded level to the normal or the test entry point.
    /// </summary>
    public abstract class BaseGameInitializer : MonoBehaviour
    {
        public const string levelIndexKey = "levelIndex";
        public const string levelAbsoluteFilepathKey = "levelAbsoluteFilepathKey";
        public const string isTestingKey = "isTesting";
        public const string isInfinityMode = "isInfinity";
        public const string isMiniMapLevel = "isMiniMapLevel";

        /// <summary>
        /// Key used to store level configuration if the player has chosen to play a Gym level (i.e. Log a hole of wood, etc.).
        /// </summary>
        public const string isGymLevel = "isGymLevel";
        /// <summary>
        /// Key used to store every needed bits of data that came from the gym data panel (e.g. Gym ID, High score, Reward, etc.).
        /// </summary>
        public const string gymDataKey = "gymDataKey";
        
        [SerializeField]
        private LannodexGameplayHud m_hud;

        public LannodexGameplayHud hud
        {
            get { return m_hud; }
        }

        private void Start()
        {
            // A missing key or a value that is not a bool both count as false, so only an explicit
            // true starts a test game.
            bool isTesting = GetLevelConfiguration(isTestingKey, false);
            // The level is fetched before the branch so both entry points receive the same data,
            // which may be null if the subclass finds none.
            var levelData = this.GetLevelData();

            if (isTesting) { 
                InitalizeTestGame(levelData);
            } else
            {
                InitializeGame(levelData);
            }
        }

        protected abstract void InitializeGame(ILevelData loadedLevel);
        protected abstract void InitalizeTestGame(ILevelData loadedLevel);
        protected abstract ILevelData GetLevelData();

        /// <summary>
        /// Options for the next game are expected to be set through SetLevelConfiguration before
        /// this call, since the static store outlives the scene change.
        /// </summary>
        public static void PlayLevel(string sceneName)
        {
            LoadingScreen.LoadLevel(sceneName);
        }


        /// <summary>
        /// Static, so values survive scene loads for the whole process and are never cleared here;
        /// stale keys stay until overwritten.
        /// </summary>
        private static Dictionary<string, object> s_levelConfiguration;

        private static Dictionary<string, object> levelConfiguration
        {
            get
            {
                // Created lazily so that set and get work before any initializer instance exists.
                if (s_levelConfiguration == null)
                {
                    s_levelConfiguration = new Dictionary<string, object>();
                }

                return s_levelConfiguration;
            }
        }

        /// <summary>
        /// A bit of syntax sugar and code safety
        /// Sets a value in a dictionary
        /// First checks if the key already exists, if it doesn't - creates it
        /// If it does just sets the existing spot with the new value
        /// 
        /// The idea is to avoid using things with string keys and having to make sure they exist if they are empty or change
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public static void SetLevelConfiguration(string key, object value)
        {
            if (!levelConfiguration.ContainsKey(key))
            {
                levelConfiguration.Add(key, null);
            }

            levelConfiguration[key] = value;
        }

        /// <summary>
        /// A bit of syntax sugar and code safety
        /// Gets a value from our dictionary
        /// Handles it not being there or being the wrong type by returning the defaultValue
        /// 
        /// To combat convience techniques of caching the value in a local before sharing it and it changing on us
        /// </summary>
        /// <param name="key"></param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static T GetLevelConfiguration<T>(string key, T defaultValue = default(T))
        {
            if (levelConfiguration.ContainsKey(key))
            {
                // A stored null fails this type test, so a null value always yields defaultValue
                // even for reference types.
                if (levelConfiguration[key] is T)
                {
                    return (T) levelConfiguration[key];
                }
                else
                {
                    return defaultValue;
                }
            }
            else
            {
                return defaultValue;
            }
        }
    }
}

/*
 * A static lookup that turns a level number into level data. It prefers a downloaded file matching
 * the client version, falls back to a level bundled in Resources, and caches the last level it
 * returned. Initialize parses the application version. If that succeeds, it downloads every
 * manifest entry that matches this version's level naming pattern and is missing or outdated.
 * Downloads wait until both the download manager and the game constants are ready, so Initialize
 * subscribes to whichever readiness event has not fired yet. Without Initialize, GetLevelData
 * searches only Resources.
 */
using System;
using System.Text.RegularExpressions;

using QuameVio.BubbleShooter;
using UnityEngine;
using QuameVio.ServerService;

namespace QuameVio.Lannodex
{
    public static class LevelDatabase
    {
        static ILevelData s_lastLevelLoaded;
        /// <summary>
        /// int.MinValue marks that nothing has been cached yet.
        /// </summary>
        static int s_lastLevelNumberLoaded = int.MinValue;
        static Version s_clientVersion;
        static DownloadManager s_downloadManager;

        public static ILevelData GetLevelData(int levelNumber)
        {
            ILevelData mData = null;
            // A repeated request for the same number returns the cached object without reloading
            // it.
            if (s_lastLevelNumberLoaded == levelNumber)
                return s_lastLevelLoaded;
            var mLevelItem = "";
            if (GameConstants.ConstantsLoaded)
            {
                // If constants are not loaded or the lookup fails, the group adds nothing to the
                // file name.
                if (GameConstants.TryGetString("LEVEL_STRUCTURE_GROUP", out mLevelItem))
                {
                }
            }
            // The downloaded name carries the structure group and client version, e.g. level 12
            // with group "B" on version 3.4 gives "level_12B_3.4.bytes". Without a client version
            // set by Initialize the disk lookup is skipped.
            var lname = s_clientVersion == null ? null : string.Format("level_{0}{1}_{2}.{3}.bytes", levelNumber, mLevelItem, s_clientVersion.Major, s_clientVersion.Minor);
            if (lname != null && TryGetFromDisk(lname, out mData))
            {
                s_lastLevelLoaded = mData;
                s_lastLevelNumberLoaded = levelNumber;
                return mData;
            }
            if (TryGetFromResources(levelNumber, out mData))
            {
                s_lastLevelLoaded = mData;
                s_lastLevelNumberLoaded = levelNumber;
                return mData;
            }
            // Neither source had the level, and the cache is left unchanged.
            Debug.LogError("Unable to find level for levelNumber " + levelNumber);
            return null;
        }

        public static void Initialize(DownloadManager downloadManager)
        {
            s_downloadManager = downloadManager;
            var versionString = Application.version.Trim();
            try
            {
                s_clientVersion = new Version(versionString);
            }
            catch (Exception)
            {
                Debug.LogError("Can't parse client version: " + versionString);
                s_clientVersion = null;
            }

            if (s_clientVersion != null)
            {
                // Both readiness paths may call TryDownloadFromCDN, which returns early until both
                // conditions hold. The manifest scan therefore proceeds only once both are ready,
                // and it can run more than once.
                if (s_downloadManager.isInitialized)
                {
                    TryDownloadFromCDN();
                }
                else
                {
                    s_downloadManager.InitializedEvent += HandleDownloadManagerInitializedEvent;
                }
                if (GameConstants.ConstantsLoaded)
                {
                    TryDownloadFromCDN();
                }
                else
                {
                    GameConstants.ConstantsLoadedEvent += HandleGameConstantsLoadedEvent;
                }
            }
        }

        private static void HandleDownloadManagerInitializedEvent()
        {
            TryDownloadFromCDN();
        }

        private static void HandleGameConstantsLoadedEvent()
        {
            TryDownloadFromCDN();
        }

        static void TryDownloadFromCDN()
        {
            if (!s_downloadManager.isInitialized || !GameConstants.ConstantsLoaded)
            {
                return;
            }

            // Matches names like level_12B_3.4.bytes. The group letter is required here, so file
            // names without one are not downloaded.
            var pattern = string.Format(@"^(level_)([0-9])*[A-Z]_{0}.{1}(.bytes)$", s_clientVersion.Major, s_clientVersion.Minor);
            var manifest = s_downloadManager.GetManifest();
            foreach (var path in manifest)
            {
                var key = path.Key;
                var isMatch = Regex.IsMatch(key, pattern);
                // Only missing or outdated files are requested, at high priority.
                if (isMatch && !s_downloadManager.IsDownloadedAndUpToDate(key))
                {
                    s_downloadManager.Download(key, DownloadPriority.High);
                }
            }
        }

        static public bool TryGetFromResources(int levelNumber, out ILevelData lData)
        {
            // Bundled levels are looked up as level_ plus the number, with no group or version.
            var cname = "level_" + levelNumber;
            var lLoader = LevelLoader.Instance;
            ILevelData lCreated;
            if (lLoader.TryLoadFromResources(cname, out lCreated))
            {
                lData = lCreated;
                // A load that succeeds but yields null still counts as not found.
                return lData != null;
            }
            lData = null;
            return false;
        }

        private static bool TryGetFromDisk(string levelFileName, out ILevelData lData)
        {
            var lLoader = LevelLoader.Instance;
            ILevelData lCreated;
            if (lLoader.TryLoadFromDownloadManager(levelFileName, out lCreated))
            {
                lData = lCreated;
                return lData != null;
            }
            lData = null;
            return false;
        }
    }
}

/*
 * Serves collection locations and themes from one ScriptableObject asset loaded through Resources.
 * Locations are looked up by id, and themes group location ids, so lookups work in both directions
 * between the two arrays. Unlock checks compare a location's RequiredLevelNumber against a
 * completed level index plus 2. Single-item lookups return nullable structs and log when nothing
 * matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace QuameVio.Lannodex.Collection
{
    public class CollectionLocationDatabase : ScriptableObject
    {
        public const string INVENTORYLOCATION = "INVENTORY";
        public const string DEFAULTLOCATION = "villageLocation";

        [SerializeField]
        CollectionLocationData[] m_locations;

        [SerializeField]
        CollectionThemeData[] m_themes;

        static CollectionLocationDatabase s_instance;

        /// <summary>
        /// Loads the asset named "CollectionLocationDatabase" on first access and caches it; if no
        /// such asset exists the field stays null and the load is tried again on the next access.
        /// </summary>
        public static CollectionLocationDatabase Instance
        {
            get
            {
                if (s_instance == null) 
                {
                    s_instance = Resources.Load<CollectionLocationDatabase>("CollectionLocationDatabase");
                }

                return s_instance;
            }
        }

        /// <summary>
        /// Unlocked when highestLevelCompletedIndex + 2 reaches RequiredLevelNumber. For example,
        /// index 3 gives 5, so locations requiring 5 or less are unlocked.
        /// TryGetLocationUnlockedAtLevelIndex and GetUnlockedLocations use the same +2 offset.
        /// </summary>
        public static bool IsUnlocked(CollectionLocationData location, SmurfsPlayerData pData)
        {
            int levelIndex = pData.highestLevelCompletedIndex;
            int requiredLevelNumber = levelIndex + 2;
            if (requiredLevelNumber >= location.RequiredLevelNumber)
                return true;
            return false;
        }

        /// <summary>
        /// Ids come back in array order, and a repeated id would be listed twice, unlike the set
        /// from GetUnlockedLocations.
        /// </summary>
        public List<string> GetAllUnlockedLocationIds(SmurfsPlayerData pData)
        {
            List<string> ids = new List<string>();
            for (int i = 0; i < m_locations.Length; ++i)
            {
                if(IsUnlocked(m_locations[i], pData))
                    ids.Add(m_locations[i].Id);
            }
            return ids;
        }

        /// <summary>
        /// Linear search in which the first entry with an exactly equal id wins. The result is a
        /// copy of the struct, so changing it does not change the database.
        /// </summary>
        public CollectionLocationData? GetLocationData(string locationId)
        {
            if (string.IsNullOrEmpty(locationId))
            {
                LogIt.Error(this, "Cannot find LocationData for a null or empty locationId");
                return null;
            }


            for (int i = 0; i < m_locations.Length; ++i)
            {
                if (m_locations[i].Id == locationId)
                    return m_locations[i];
            }

            LogIt.Error(this, "Cannot find LocationData for locationId " + locationId);
            return null;
        }

        public CollectionLocationData[] GetAllLocations()
        {
            if (m_locations == null)
            {
                LogIt.Error(this, "null m_locations");
                return null;
            }
            else
            {
                // Hands out a new array so callers cannot replace entries in the serialized one.
                CollectionLocationData[] result = new CollectionLocationData[m_locations.Length];
                if (m_locations.Length > 0)
                    m_locations.CopyTo(result, 0);

                return result;
            }
        }

        public string[] GetThemes()
        {
            // Callers get null, not an empty array, when no themes are defined.
            if (m_themes == null || m_themes.Length == 0)
                return null;

            string[] result = new string[m_themes.Length];
            for (int i = 0; i < result.Length; ++i)
            {
                CollectionThemeData theme = m_themes[i];
                result[i] = theme.Id;
            }
            return result;
        }

        /// <summary>
        /// Only the first theme with a matching id is considered. If its list is empty the search
        /// ends with null. The theme's own array is returned, not a copy.
        /// </summary>
        public string[] GetLocationInTheme(string themeId)
        {
            if (m_themes == null || m_themes.Length == 0)
                return null;

            foreach (CollectionThemeData theme in m_themes)
            {
                if (theme.Id != themeId)
                    continue;

                if (theme.locationIds == null || theme.locationIds.Length == 0)
                    return null;

                return theme.locationIds;
            }

            return null;
        }
        
        /// <summary>
        /// Reverse lookup that returns the first theme whose list contains the location id, or null
        /// if none does.
        /// </summary>
        public string GetThemeByLocationId(string locationId)
        {
            if (m_themes == null || m_themes.Length == 0)
                return null;

            foreach (CollectionThemeData theme in m_themes)
            {
                if (theme.locationIds == null || theme.locationIds.Length == 0)
                    continue;
                
                int index = Array.IndexOf(theme.locationIds, locationId);
                if(index < 0)
                    continue;
                
                return theme.Id;
            }

            return null;
        }

        /// <summary>
        /// Same first-match search as GetLocationData, applied to themes.
        /// </summary>
        public CollectionThemeData? GetThemeData(string themeId)
        {
            if (string.IsNullOrEmpty(themeId))
            {
                LogIt.Error(this, "Cannot find ThemeData for a null or empty themeId");
                return null;
            }


            for (int i = 0; i < m_themes.Length; ++i)
            {
                if (m_themes[i].Id == themeId)
                    return m_themes[i];
            }

            LogIt.Error(this, "Cannot find ThemeData for locationId " + themeId);
            return null;
        }

        public CollectionLocationData[] GetLocationsDataInTheme(string themeId)
        {
            string[] locations = GetLocationInTheme(themeId);
            if (locations == null || locations.Length == 0)
                return null;
            // The result keeps the theme's length and order. An id with no location data leaves a
            // default struct at its index instead of being dropped.
            CollectionLocationData[] result = new CollectionLocationData[locations.Length];
            for (int i = 0; i<locations.Length; ++i)
            {
                CollectionLocationData? locationData = GetLocationData(locations[i]);
                if (locationData == null)
                    continue;
                result[i] = locationData.Value;
            }
            return result;
        }

        /// <summary>
        /// Finds the location whose RequiredLevelNumber equals exactly levelIndex + 2. For example,
        /// levelIndex 3 matches RequiredLevelNumber 5. If several match, the first in the array is
        /// returned; if none do, the out value is default.
        /// </summary>
        public bool TryGetLocationUnlockedAtLevelIndex(int levelIndex, out CollectionLocationData locationData)
        {
            for (int i = 0; i < m_locations.Length; ++i)
            {
                CollectionLocationData mLocation = m_locations[i];
                if (mLocation.RequiredLevelNumber == levelIndex + 2)
                {
                    locationData = mLocation;
                    return true;
                }
            }

            locationData = default(CollectionLocationData);
            return false;
        }

        /// <summary>
        /// Takes the level index directly but applies the same rule as IsUnlocked; the set keeps
        /// each id once.
        /// </summary>
        public HashSet<string> GetUnlockedLocations(int highestCompletedLevelIndex)
        {
            HashSet<string> locations = new HashSet<string>();
            int levelNumber = highestCompletedLevelIndex + 2;

            for (int i = 0; i < m_locations.Length; ++i)
            {
                CollectionLocationData mLocation = m_locations[i];
                if (levelNumber >= mLocation.RequiredLevelNumber)
                {
                    if (!locations.Contains(mLocation.Id))
                        locations.Add(mLocation.Id);
                }
            }

            return locations;
        }
    }
}

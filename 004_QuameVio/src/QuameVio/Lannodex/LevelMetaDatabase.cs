/*
 * Loads per-level metadata from a JSON text asset in Resources once at runtime start. It keeps a
 * list sorted by level index and a table keyed by that index. IsMissionLevel answers from the
 * table, returning false for unknown levels or before loading. GetAllLevelMetaData returns the
 * sorted list.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

using UnityEngine;

namespace QuameVio.Lannodex
{
    public class LevelMetaDatabase
    {
        static Dictionary<int, LevelMetaData> s_metaDataTable;
        static List<LevelMetaData> s_metaDataList;

        [RuntimeInitializeOnLoadMethod]
        static void Initialize()
        {
            // The table is created before any early return, so IsMissionLevel never finds it null
            // once this has run.
            s_metaDataTable = new Dictionary<int, LevelMetaData>();

            var text = Resources.Load<TextAsset>("LevelData/LevelMetaData");
            // When the asset is missing, the table stays empty and the list is never assigned, so
            // GetAllLevelMetaData returns null.
            if (text == null)
            {
                Debug.LogWarning("Couldn't find LevelMetaData from disk.");
                return;
            }

            if (string.IsNullOrEmpty(text.text))
            {
                s_metaDataList = new List<LevelMetaData>();
                Debug.LogWarning("LevelMetaData file is null or empty.");
                return;
            }

            try
            {
                s_metaDataList = JsonConvert.DeserializeObject<List<LevelMetaData>>(text.text);
            }
            catch
            {
                s_metaDataList = new List<LevelMetaData>();
                Debug.LogWarning("Couln't parse LevelMetaData file.");
                return;
            }
			
            // Sorting by levelIndex gives GetAllLevelMetaData its ascending order.
            s_metaDataList.Sort(new LevelMetaDataComparer());

            foreach (var data in s_metaDataList)
            {
                // For a repeated index, only the first entry reached goes into the table, while
                // the list still holds every entry.
                if (s_metaDataTable.ContainsKey(data.levelIndex))
                {
                    Debug.LogWarning("Found duplicate level index " + data.levelIndex + " when parsing LevelMetaData.");
                    continue;
                }
                s_metaDataTable.Add(data.levelIndex, data);
            }
        }

        public static bool IsMissionLevel(int levelIndex)
        {
            if (s_metaDataTable == null)
            {
                Debug.LogWarning("Accessing LevelMetaDatabase before it was initialized.");
                return false;
            }
            return s_metaDataTable.ContainsKey(levelIndex) ? s_metaDataTable[levelIndex].isMissionLevel : false;
        }

        public static List<LevelMetaData> GetAllLevelMetaData()
        {
            return s_metaDataList;
        }
    }

    [System.Serializable]
    public class LevelMetaData
    {
        public int levelIndex;
        public bool isMissionLevel;
    }

    public class LevelMetaDataComparer : IComparer<LevelMetaData>
    {
        public int Compare(LevelMetaData x, LevelMetaData y)
        {
            // Orders by levelIndex ascending, so index 3 comes before 10.
            return x.levelIndex.CompareTo(y.levelIndex);
        }
    }
}

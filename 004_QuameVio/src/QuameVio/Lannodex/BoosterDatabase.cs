/*
 * Holds the booster list authored in the editor and answers queries about each booster type:
 * display text through Localization, coin prices from GameConstants, and the level that unlocks
 * it. Every query calls Init first. Init builds a type-to-data map and an unlock-level-to-type map
 * from the array once, and later calls reuse them. Prices are not stored in the data but read from
 * config keys built from the upper-cased enum name.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using QuameVio.Frameworks.Localization;

namespace QuameVio.Lannodex
{
    public class BoosterDatabase : ScriptableObject
    {
        public BoosterData[] boosters;

        /// <summary>
        /// Built lazily by Init. A non-null map marks both lookups as built.
        /// </summary>
        Dictionary<BoosterType, BoosterData> m_boosterDictionary;
        /// <summary>
        /// Keyed by unlock level, so each level maps to at most one booster.
        /// </summary>
        Dictionary<int, BoosterType> m_boostersByUnlock;

        public int GetCoinCost(BoosterType boost)
        {
            Init();
            const string key = "BOOSTERPRICE_";
            // A type named X reads the key BOOSTERPRICE_X. A missing key returns int.MaxValue
            // rather than a price of zero.
            string configName = key + boost.ToString().ToUpper();
            Int32 cost = 0;
            if (GameConstants.TryGetInt(configName, out cost))
            {
                return cost;
            }
            else
            {
                LogIt.Error("BoosterDatabase", "Cannot GetCoinCost for " + boost);
                return int.MaxValue;
            }
        }

        public int GetCoinCostSale(BoosterType boost)
        {
            Init ();

            // Sale keys add a suffix, as in BOOSTERPRICE_X_SALE. A missing key returns 0 and logs
            // no error.
            string key = string.Format ("BOOSTERPRICE_{0}_SALE", boost.ToString().ToUpper ());
            Int32 cost = 0;
            if (GameConstants.TryGetInt (key, out cost)) {
                return cost;
            } 

            return 0;
        }

        public string GetLocalizedName(BoosterType boost)
        {
            Init();
            BoosterData bData;
            if(m_boosterDictionary.TryGetValue(boost, out bData))
            {
                return Localization.GetText(bData.nameLocalizationId);
            }
            else
            {
                LogIt.Error("BoosterDatabase", "Cannot find bData for " + boost);
                return string.Empty;
            }
        }

        public int GetRequiredLevelToComplete(BoosterType boost)
        {
            Init ();

            BoosterData bData;
            if (m_boosterDictionary.TryGetValue (boost, out bData)) {
                return bData.levelNumberCompletedToUnlock;
            } else {
                LogIt.Error ("BoosterDatabase", "Unable to find bData for " + boost);
                // -1 marks a booster that has no data.
                return -1;
            }
        }

        void Init()
        {
            // With no array, nothing is built and both maps stay null.
            if (this.boosters == null)
            {
                return;
            }
            if (m_boosterDictionary != null)
            {
                return;
            }

            m_boosterDictionary = new Dictionary<BoosterType, BoosterData>();
            m_boostersByUnlock = new Dictionary<int, BoosterType>();

            if (boosters == null || boosters.Length <= 0)
            {
                LogIt.Error ("BoosterDatabase", "Received null or empty boosters");
            }
            for (int i = 0; i < boosters.Length; i++)
            {
                BoosterData data = boosters[i];
                // Entries of type None are logged and skipped, so None never appears in either
                // map.
                if (data.boosterType == BoosterType.None)
                {
                    LogIt.Error("BoosterDatabase", "Encountered BoosterType.None");
                    continue;
                }

                // Indexer assignment lets a later entry with the same type or unlock level replace
                // an earlier one instead of throwing.
                m_boosterDictionary[data.boosterType] = data;
                m_boostersByUnlock[data.levelNumberCompletedToUnlock] = data.boosterType;
            }
        }

        public string GetLocalizedDescription(BoosterType boost)
        {
            Init();
            BoosterData bData;
            if(m_boosterDictionary.TryGetValue(boost, out bData))
            {
                return Localization.GetText(bData.descriptionLocalizationId);
            }
            else
            {
                // An unknown booster gets an empty description with no log, unlike
                // GetLocalizedName.
                return string.Empty;
            }
        }

        public bool HasBoosterData(BoosterType booster)
        {
            Init();
            return m_boosterDictionary.ContainsKey(booster);
        }

        public bool BoosterIsLocked(BoosterType booster, int highestLevelNumberCompleted)
        {
            Init();
            BoosterData bData;
            bData = new BoosterData();
            if (m_boosterDictionary.TryGetValue(booster, out bData))
            {
                // Locked while the highest completed level is below the requirement. With a
                // requirement of 10, nine completed levels leave it locked and ten unlock it.
                return highestLevelNumberCompleted < bData.levelNumberCompletedToUnlock;
            }
            else
            {
                LogIt.Error("BoosterDatabase", "Cannot find bData for " + booster);
                // A booster without data counts as locked.
                return true;
            }
        }

        public BoosterType GetBoosterTypeByUnlockLevel(int unlockLevel)
        {
            Init();
            BoosterType unlockedBooster;
            // Only an exact unlock-level match counts. Any other level gives BoosterType.None.
            if (!m_boostersByUnlock.TryGetValue(unlockLevel, out unlockedBooster))
            {
                unlockedBooster = BoosterType.None;
            }
            return unlockedBooster;
        }

        public int[] GetRequiredLevelArrayForAllBoosters()
        {
            Init();
            // One entry per distinct booster type, in the map's enumeration order rather than
            // array order. Two boosters with the same requirement put that value in twice.
            int[] levelRequirements = new int[m_boosterDictionary.Count];

            int idx = 0;
            foreach(KeyValuePair<BoosterType, BoosterData> kvp in m_boosterDictionary)
            {
                levelRequirements[idx] = kvp.Value.levelNumberCompletedToUnlock;
                idx++;
            }

            return levelRequirements;
        }
    }
}

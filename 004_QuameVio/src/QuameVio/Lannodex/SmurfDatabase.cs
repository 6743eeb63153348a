/*
 * Holds the character and decoration records as a ScriptableObject, which is loaded once from
 * Resources as a copy. Lookups by id use dictionaries built from the lists on first use. The class
 * also filters the lists by unlock rules: characters by completed level count, and decorations by
 * purchasability, location, level and theme. The dictionaries are caches of the lists, so
 * decorationDataCollection must be changed through UpdateDecorationData, which clears that cache;
 * the character cache is never cleared.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using QuameVio;
using UnityEngine;

namespace QuameVio.Lannodex {
    public class SmurfDatabase : ScriptableObject {
        /// <summary>
        /// Holds the Instantiate copy, so runtime edits do not change the loaded asset.
        /// </summary>
        private static SmurfDatabase s_instance;

        public DefaultAnimationData DefaultMaleSmurfAnimationData = new DefaultAnimationData();
        public DefaultAnimationData DefaultFemaleSmurfAnimationData = new DefaultAnimationData();
        public SharedDecorationData SharedDecorationData = new SharedDecorationData();

        public List<SmurfData> smurfDataCollection;
        public List<DecorationData> decorationDataCollection;

        private Dictionary<string, SmurfData> m_smurfDictionary;
        private Dictionary<string, DecorationData> m_decorationDictionary;

        public static SmurfDatabase Instance {
            get {
                if (s_instance == null) {
                    SmurfDatabase smurfDatabaseAsset =
                        Resources.Load<SmurfDatabase>("NpcDatabase");

                    if (smurfDatabaseAsset == null) {
                        LogIt.Error("SmurfDatabase", "error loading from Resources.");
                        // Returns null without caching anything, so the next access tries loading
                        // again.
                        return null;
                    }

                    s_instance = Instantiate(smurfDatabaseAsset);
                    if (s_instance == null) {
                        LogIt.Error("SmurfDatabase", "error Instantiating MInstance.");
                    }
                }
                return s_instance;
            }
        }

        private Dictionary<string, SmurfData> smurfDictionary {
            get {
                if (m_smurfDictionary == null) {
                    // Add throws on a duplicate or null id, so every record needs a unique
                    // non-null id. The built dictionary stays cached for good.
                    m_smurfDictionary = new Dictionary<string, SmurfData>(smurfDataCollection.Count);

                    foreach (SmurfData smurfData in smurfDataCollection) {
                        m_smurfDictionary.Add(smurfData.id, smurfData);
                    }
                }

                return m_smurfDictionary;
            }
        }

        private Dictionary<string, DecorationData> decorationDictionary {
            get {
                if (m_decorationDictionary == null) {
                    // Same rule as the character table: ids must be unique and non-null. This
                    // cache is reset only by UpdateDecorationData.
                    m_decorationDictionary = new Dictionary<string, DecorationData>(decorationDataCollection.Count);

                    foreach (DecorationData decorationData in decorationDataCollection) {
                        m_decorationDictionary.Add(decorationData.id, decorationData);
                    }
                }

                return m_decorationDictionary;
            }
        }

        public ReadOnlyCollection<SmurfData> GetAllSmurfs() {
            // The wrapper reads through to the live list, so later changes to the list show up in
            // it.
            return smurfDataCollection.AsReadOnly();
        }

        public ReadOnlyCollection<DecorationData> GetAllDecorations() {
            return decorationDataCollection.AsReadOnly();
        }

        public bool TryGetSmurfData(string id, out SmurfData smurfData) {
            return smurfDictionary.TryGetValue(id, out smurfData);
        }

        public bool TryGetDecorationData(string id, out DecorationData decorationData) {
            return decorationDictionary.TryGetValue(id, out decorationData);
        }

        public bool HasSmurfData(string id) {
            return smurfDictionary.ContainsKey(id);
        }

        public bool HasDecorationData(string id) {
            return decorationDictionary.ContainsKey(id);
        }

        public bool NpcExists(string id) {
            return HasSmurfData(id) || HasDecorationData(id);
        }

        /// <summary>
        /// Counts characters only, not decorations.
        /// </summary>
        public int Count => smurfDataCollection.Count;

        public string GetBubbleIconName(string id) {
            SmurfData smurfData;
            // Returns null both for unknown ids and for decoration ids.
            return TryGetSmurfData(id, out smurfData) ? smurfData.bubbleIconName : null;
        }

        /// <summary>
        /// Ids of the characters that completing levelsCompleted levels unlocks.
        /// </summary>
        public List<string> GetCollectedNpcIds(int levelsCompleted) {
            List<string> ids = new List<string>();
            foreach (SmurfData smurfData in smurfDataCollection) {
                // Example: with levelsCompleted 5, a BASEGAME record needing 5 is included and one
                // needing 6 is not. SEASONALEVENT records never appear here.
                if (smurfData.smurfUnlockType == SmurfData.SmurfUnlockType.BASEGAME && smurfData.requiredLevelNumberCompleted <= levelsCompleted) {
                    ids.Add(smurfData.id);
                }
            }
            return ids;
        }

        public int GetCollectedNpcCount(int levelsCompleted) {
            return GetCollectedNpcIds(levelsCompleted).Count;
        }

        /// <summary>
        /// The player's unlocked NPCs together with those their completed levels grant.
        /// </summary>
        public HashSet<string> GetUnlockedNpcIds(SmurfsPlayerData playerData) {
            // Copies into a new set so that the union does not change the player's list.
            HashSet<string> ids = playerData.unlockedNPCs == null ? new HashSet<string>() : new HashSet<string>(playerData.unlockedNPCs);
            // The stored value is an index, so adding 1 gives a count: an index of 4 means 5
            // levels completed.
            ids.UnionWith(GetCollectedNpcIds(playerData.highestLevelCompletedIndex + 1));
            return ids;
        }

        public bool TryGetBasePlaceableData(string id, out BasePlaceableData npcData) {
            if (smurfDictionary.ContainsKey(id)) {
                npcData = smurfDictionary[id];
                return true;
            }

            if (decorationDictionary.ContainsKey(id)) {
                npcData = decorationDictionary[id];
                return true;
            }

            // On a miss the out value is a new empty record rather than null, so callers that
            // ignore the result still get default values.
            npcData = new BasePlaceableData();
            return false;
        }

        public NpcType GetNpcType(string id) {
            // Characters take precedence when an id is in both tables, as in
            // TryGetBasePlaceableData.
            if (smurfDictionary.ContainsKey(id)) {
                return NpcType.SMURF;
            }

            if (decorationDictionary.ContainsKey(id)) {
                return NpcType.DECORATION;
            }

            return NpcType.OTHER;
        }

        public DecorationData GetDecorationUnlockedAtLevel(int levelIndex) {
            foreach (DecorationData decorationData in decorationDataCollection) {
                if (!decorationData.isAvailable) {
                    continue;
                }

                // levelUnlock is offset by 2 from the zero-based index, so levelIndex 3 matches
                // levelUnlock 5. Only the first available match in list order is returned.
                if (decorationData.levelUnlock == levelIndex + 2) {
                    return decorationData;
                }
            }
            return null;
        }

        public List<string> GetBuyableDecorationIds(List<string> unlockedLocationIds, int currentLevelNumber,
            bool onlyMysteryItems = false) {
            List<string> decorationIds = new List<string>();
            foreach (DecorationData decorationData in decorationDataCollection) {
                // Unlike GetDecorationUnlockedAtLevel, this compares levelUnlock directly with
                // currentLevelNumber, so levelUnlock 5 qualifies at level 5 and above. The
                // location must appear exactly in unlockedLocationIds.
                if (decorationData.isPurchaseable
                    && unlockedLocationIds.Contains(decorationData.npcUnlockLocation)
                    && decorationData.levelUnlock <= currentLevelNumber) {
                    // When onlyMysteryItems is set, the continue skips non-mystery matches;
                    // otherwise every match is added.
                    if (onlyMysteryItems) {
                        if (decorationData.isMysteryItem
                                                && onlyMysteryItems != false) {
                            decorationIds.Add(decorationData.id);
                        }

                        continue;
                    }
                    decorationIds.Add(decorationData.id);
                }
            }

            return decorationIds;
        }

        /// <summary>
        /// Same filter as GetBuyableDecorationIds but without the location check, and it returns
        /// records instead of ids.
        /// </summary>
        public List<DecorationData> GetBuyableDecorationData(int currentLevel,
            bool onlyMysteryItems = false) {
            List<DecorationData> decorations = new List<DecorationData>();
            foreach (DecorationData decorationData in decorationDataCollection) {
                if (decorationData.isPurchaseable
                    && decorationData.levelUnlock <= currentLevel) {
                    if (onlyMysteryItems) {
                        if (decorationData.isMysteryItem
                            && onlyMysteryItems != false) {
                            decorations.Add(decorationData);
                        }

                        continue;
                    }
                    decorations.Add(decorationData);
                }
            }

            return decorations;
        }

        public Dictionary<string, List<string>> GetBuyableDecorationIdsInTheme(string themeType) {
            Dictionary<string, List<string>> decorationIds = new Dictionary<string, List<string>>();
            foreach (DecorationData decorationData in decorationDataCollection) {
                if (decorationData.isPurchaseable
                    && decorationData.npcThemeType == themeType) {
                    // Groups matches by unlock location and creates each list on first use. A
                    // location with no purchasable match in the theme gets no key.
                    if (!decorationIds.ContainsKey(decorationData.npcUnlockLocation)) {
                        decorationIds.Add(decorationData.npcUnlockLocation, new List<string>());
                    }

                    decorationIds[decorationData.npcUnlockLocation].Add(decorationData.id);
                }
            }

            return decorationIds;
        }

        public void RetrieveDecorationsDataFromGoogleSheet(string spreadSheetId, string tableName) {
        }

        /// <summary>
        /// Replaces the whole list; the decoration lookup table is rebuilt on next use.
        /// </summary>
        public void UpdateDecorationData(List<DecorationData> decorationDataList) {
            // Keeps the existing list object and refills it, so read-only wrappers from
            // GetAllDecorations see the new items.
            decorationDataCollection.Clear();

            decorationDataCollection.AddRange(decorationDataList);
            m_decorationDictionary = null;
        }
        [ContextMenu("Convert to 1.2x Smurfs Scaling")]
        private void ConvertSmurfScaling() {
            ReadOnlyCollection<SmurfData> smurfs = GetAllSmurfs();
            foreach(SmurfData smurf in smurfs) {
                // Reads the animation data, edits its scale and assigns it back to the model.
                SpineAnimationData animData = smurf.modelData.spineAnimationData;
                float previousValue = smurf.modelData.spineAnimationData.modelScale;
                float newValue = 1.2f;
                float epsilon = 0.01f;

                // A scale near zero is treated as unset and becomes 1.2. Any other scale is
                // multiplied, so 1.0 becomes 1.2 and 0.5 becomes 0.6.
                if(Mathf.Abs(previousValue) < epsilon) {
                    newValue = 1.2f;
                }
                else {
                    newValue = previousValue * 1.2f;
                }
                animData.modelScale = newValue;
                smurf.modelData.spineAnimationData = animData;
                // Logs every character whose new scale is not about 1.2, that is, any whose
                // previous scale was neither near 0 nor roughly 1.
                if (Mathf.Abs(newValue - 1.2f) > epsilon) {
                    Debug.LogError("before: " + previousValue + " after: " + newValue + " name: " + smurf.id);
                }
            }
        }

        [ContextMenu("Sort Decoration Data")]
        private void Sort()
        {
            // Orders by id with string.CompareTo, which is culture-sensitive; a null id on the
            // left side throws.
            decorationDataCollection.Sort(new DecorationSortById());
        }


        public class DecorationSortById : IComparer<DecorationData>
        {
            public int Compare(DecorationData x, DecorationData y)
            {
                return x.id.CompareTo(y.id);
            }
        }
    }
}

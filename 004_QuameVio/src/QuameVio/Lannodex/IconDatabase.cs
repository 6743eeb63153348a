/*
 * Looks up sprites by string id. A serialized list of id and sprite pairs is turned into a
 * dictionary on the first request. Ids missing from that list are loaded from
 * Resources/MissionItemSprites, and any sprite found there is cached. Booster, streak and chest
 * lookups map their values to fixed ids and go through the same string lookup, so every path
 * shares one cache.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QuameVio.Lannodex
{
    public class IconDatabase : ScriptableObjectIconDatabase
    {
        #region Private Fields

        /// <summary>
        /// Built lazily by Init; null means the table has not been built yet.
        /// </summary>
        private Dictionary<string, Sprite> m_iconDictionary;

        [SerializeField]
        private IconData[] icons;

        #endregion Private Fields

        #region Public Methods

        public override Sprite GetIcon(string iconId)
        {
            // Builds the table on the first call, and later calls return at once.
            Init();

            if (string.IsNullOrEmpty(iconId))
            {
                LogIt.Error("IconDatabase", "Cannot GetIcon of a null or empty iconId");
                return null;
            }

            Sprite iconSprite;
            if (m_iconDictionary.TryGetValue(iconId, out iconSprite))
            {
                return iconSprite;
            }

            // Example: an id "Gem" that is absent from the list loads "MissionItemSprites/Gem". A
            // hit is cached, so the next call skips Resources, but a miss is not cached, so every
            // failed call loads again.
            iconSprite = Resources.Load<Sprite>("MissionItemSprites/" + iconId);
            if (iconSprite != null)
            {
                LogIt.Warn("Getting icon " + iconId + " from resources!");
                m_iconDictionary[iconId] = iconSprite;
                return iconSprite;
            }

            LogIt.Warn("Could not GetIcon(" + iconId + ")");
            return null;
        }

        public Sprite GetIcon(BoosterType booster)
        {
            // Uses the enum member's name as the id, so booster icons must be registered under
            // exactly those names.
            return GetIcon(booster.ToString());
        }

        public Sprite GetIconForStreak(int streakLevel)
        {
            // Only levels 1 to 3 have crowns; 0, negative values or values above 3 return null
            // without logging.
            if (streakLevel == 1) { return GetIcon("Streak1Crown"); }
            if (streakLevel == 2) { return GetIcon("Streak2Crown"); }
            if (streakLevel == 3) { return GetIcon("Streak3Crown"); }

            return null;
        }

        public Sprite GetIconForChest(ChestType _chestType)
        {
            switch (_chestType)
            {
                case ChestType.None:
                    LogIt.Error(this, "Icon for chest type not found :" + _chestType);
                    // None breaks out to the log and null return after the switch.
                    break;

                case ChestType.Wood:
                    return GetIcon("WoodChest");

                case ChestType.Silver:
                    return GetIcon("SilverChest");

                case ChestType.Gold:
                    return GetIcon("GoldChest");

                case ChestType.Rainbow:
                    return GetIcon("RainbowChest");

                case ChestType.Jeweled:
                    return GetIcon("EventChest");

                case ChestType.Hefty1:
                // All three hefty levels share one icon.
                case ChestType.Hefty2:
                case ChestType.Hefty3:
                    return GetIcon("HeftyChest");

                default:
                    LogIt.Error(this, "Icon for chest type not found :" + _chestType);
                    return null;
            }

            LogIt.Error(this, "Icon for chest type not found :" + _chestType);
            return null;
        }

        #endregion Public Methods

        #region Private Methods

        private void Init()
        {
            if (m_iconDictionary != null)
            {
                return;
            }

            m_iconDictionary = new Dictionary<string, Sprite>();

            // An empty list leaves the table empty but non-null, so Init does not retry and every
            // lookup goes on to Resources.
            if (icons == null || icons.Length <= 0)
            {
                LogIt.Error("IconDatabase", "Received a null or empty icons");
                return;
            }

            for (var i = 0; i < icons.Length; i++)
            {
                if (string.IsNullOrEmpty(icons[i].id))
                {
                    LogIt.Error("IconDatabase", "Encountered a null or empty id.");
                    continue;
                }

                // A duplicate id overwrites the earlier one, so the last entry wins. A null sprite
                // is stored too, and GetIcon returns it as a hit.
                m_iconDictionary[icons[i].id] = icons[i].icon;
            }
        }

        #endregion Private Methods
    }
}

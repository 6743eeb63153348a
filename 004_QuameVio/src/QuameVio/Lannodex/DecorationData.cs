/*
 * Serializable decoration record that adds price, rewards, unlock level and location, theme, sort
 * order and flags to the placeable base; purchasable, requestable and available default to true.
 */
using System;

namespace QuameVio.Lannodex {
    [Serializable]
    public class DecorationData : BasePlaceableData {
        public int price;
        public int coinBonus;
        public int levelUnlock;
        public int coinRewardValue;
        public bool isMysteryItem;
        public int sortingIndex;
        public string npcUnlockLocation = string.Empty;
        public bool isPurchaseable = true;
        public string npcThemeType = string.Empty;
        public bool isRequestable = true;
        public bool isAvailable = true;
    }
}

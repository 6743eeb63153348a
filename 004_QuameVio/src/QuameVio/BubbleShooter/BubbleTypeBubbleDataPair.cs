/*
 * Serializable records that pair a bubble's integer type with its save data; FromBubble fills the
 * current dictionary-based record from an IBubble, while the obsolete variant keeps the data as
 * one string.
 */
using System;
using System.Collections.Generic;

namespace QuameVio.BubbleShooter {
    [Serializable]
    public class BubbleTypeBubbleDataPair {
        public int bubbleType;
        public Dictionary<string, object> bubbleData;

        public static BubbleTypeBubbleDataPair FromBubble(IBubble b) {
            var pair = new BubbleTypeBubbleDataPair();
            pair.bubbleType = b.bubbleType;
            pair.bubbleData = b.GetSaveData();
            return pair;
        }
    }
    
    [Serializable]
    [Obsolete("This used to be the format, but now obsolete. Use BubbleTypeBubbleDataPair.")]
    public class OldBubbleTypeBubbleDataPair {
        public int bubbleType;
        public string bubbleData;
    }
}

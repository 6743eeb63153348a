/*
 * Packs a bubble's type number and its save-data dictionary into one serializable record, read
 * straight from the given IBubble.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class BubbleTypeBubbleDataPair {
    public int bubbleType;
    public Dictionary<string, object> bubbleData;

    public static BubbleTypeBubbleDataPair FromBubble(QuameVio.BubbleShooter.IBubble b) {
        var data = new BubbleTypeBubbleDataPair();
        data.bubbleType = b.bubbleType;
        data.bubbleData = b.GetSaveData();
        return data;
    }
}

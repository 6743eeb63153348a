// Add monobehaviour as demo purposes / to see the values of the static properties 
using UnityEngine;

/// <summary>
/// Holds one-shot flags that tell a caller to skip the next increment of a given booster; the
/// MonoBehaviour itself carries no instance state.
/// </summary>
public class RewardedBoosterHelper : MonoBehaviour
{
    /// <summary>
    /// Static, so every instance and caller shares the same flags.
    /// </summary>
    private static bool blockAimlineIncrement;
    private static bool blockMoreBubblesIncrement;
    private static bool blockQueueExtendIncrement;
    private static bool blockSuperFillIncremenet;
    private static bool blockRainbowBubbleIncrement;

    /// <summary>
    /// Reads and clears the flag in one call. After SetBlockincrement(MoreBubbles), the first
    /// ShouldBlockIncrement(MoreBubbles) returns true and the next returns false until the flag is
    /// set again. Types without a case here return false.
    /// </summary>
    public static bool ShouldBlockIncrement(BoosterType type)
    {
        switch (type)
        {
            case BoosterType.MoreBubbles:
                bool blockMoreBubbles = blockMoreBubblesIncrement;
                blockMoreBubblesIncrement = false;

                return blockMoreBubbles;
            case BoosterType.QueueExtend:
                bool blockQueueExtend = blockQueueExtendIncrement;
                blockQueueExtendIncrement = false;

                return blockQueueExtend;
            case BoosterType.RainbowBubble:
                bool blockRainbowBubble = blockRainbowBubbleIncrement;
                blockRainbowBubbleIncrement = false;

                return blockRainbowBubble;
            case BoosterType.SuperFill:
                bool blockSuperFill = blockSuperFillIncremenet;
                blockSuperFillIncremenet = false;

                return blockSuperFill;
        }

        return false;
    }

    public static void SetBlockincrement(BoosterType type)
    {
        // Types other than these four are ignored, so asking about them afterwards still returns
        // false.
        switch (type)
        {
            case BoosterType.MoreBubbles:
                blockMoreBubblesIncrement = true;
                break;
            case BoosterType.QueueExtend:
                blockQueueExtendIncrement = true;
                break;
            case BoosterType.RainbowBubble:
                blockRainbowBubbleIncrement = true;
                break;
            case BoosterType.SuperFill:
                blockSuperFillIncremenet = true;
                break;
        }
    }
}

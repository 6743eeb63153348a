namespace QuameVio.Lannodex
{
    /// <summary>
    /// The rainbow booster bubble (BubbleType.RainbowBubble). It is shot without a colour and, where
    /// it lands, pops as a rainbow rock does: every same-coloured group touching its cell, the six
    /// cells its impact aim line marks.
    /// </summary>
    public class RainbowBubble : RainbowRockBubble
    {
    }
}

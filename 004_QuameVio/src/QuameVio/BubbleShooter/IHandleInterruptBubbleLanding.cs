/*
 * A handler is asked about a bubble landing at a hex position and answers with a bool.
 */
namespace QuameVio.BubbleShooter
{
    public interface IHandleInterruptBubbleLanding
    {
        bool OnInterruptBubbleLanding(IBubble landingBubble, VectorHex position);
    }
}

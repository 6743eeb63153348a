/*
 * Callbacks for a bubble's pop and for the end of that pop.
 */
namespace QuameVio.BubbleShooter
{
    public interface IHandleBubblePop
    {
        void OnBubblePopped(IBubble bubble);

        void OnBubblePopEnded(IBubble bubble);
    }
}

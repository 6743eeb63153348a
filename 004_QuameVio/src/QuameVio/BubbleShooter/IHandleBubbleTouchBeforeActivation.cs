/*
 * Callback for a bubble touch that comes before activation.
 */
namespace QuameVio.BubbleShooter
{
	public interface IHandleBubbleTouchBeforeActivation
	{
		void OnBubbleTouchBeforeActivation(IBubble bubble);
	}
}

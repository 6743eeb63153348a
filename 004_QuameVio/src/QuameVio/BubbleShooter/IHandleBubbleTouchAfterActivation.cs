/*
 * Callback for a bubble touch that comes after activation.
 */
namespace QuameVio.BubbleShooter
{
	public interface IHandleBubbleTouchAfterActivation
	{
		void OnBubbleTouchAfterActivation(IBubble bubble);
	}
}

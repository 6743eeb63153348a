/*
 * Hooks a bubble manager receives when a thrown bubble lands and on each update.
 */
namespace QuameVio.BubbleShooter
{
	public interface IBubbleManager
	{
		void OnBubbleLandedOnBoard(IBubble thrownBubble, IBubble hitBubble, IBoard board);

		void OnUpdate(IBoard board);
	}
}

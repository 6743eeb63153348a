using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// Adds nothing to ColoredBubble; only its type sets it apart.
	/// </summary>
	public class MorphBubble : ColoredBubble
	{
	}
}

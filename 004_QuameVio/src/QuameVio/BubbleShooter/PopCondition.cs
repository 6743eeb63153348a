/*
 * Why a bubble popped; Unknown is 0, so it is the default value.
 */
namespace QuameVio.BubbleShooter
{
	public enum PopCondition
	{
		Unknown,
		Match,
		Destroyed
	}
}

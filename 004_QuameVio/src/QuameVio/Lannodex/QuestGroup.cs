/*
 * Quest categories, numbered 0 to 3 in declaration order.
 */
namespace QuameVio.Lannodex
{
	public enum QuestGroup
	{
		gameplay,
		social,
		decoration,
		ads
	}
}

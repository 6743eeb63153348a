/*
 * Quest difficulty levels, with easy as the default value 0.
 */
namespace QuameVio.Lannodex
{
	public enum QuestDifficulty
	{
		easy,
		medium,
		hard
	}
}

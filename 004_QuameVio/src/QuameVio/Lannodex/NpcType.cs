/*
 * NPC categories, stored as their integer values.
 */
namespace QuameVio.Lannodex
{
	public enum NpcType
	{
		SMURF,
		DECORATION,
		/// <summary>
		/// Value 2 is skipped, so the members after this continue at 4, 5 and 6.
		/// </summary>
		OTHER = 3,
		RAINBOW,
		PURCHASABLE,
		GOLDENGIFTBOX
	}
}

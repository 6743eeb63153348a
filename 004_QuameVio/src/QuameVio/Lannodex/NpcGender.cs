/*
 * NPC gender values; MALE is 0 and the default.
 */
namespace QuameVio.Lannodex
{
	public enum NpcGender
	{
		MALE,
		FEMALE,
		OTHER
	}
}

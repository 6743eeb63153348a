/*
 * Placemat model contract: NPC array and location id are settable, while player data and the
 * pick-up permission are read-only.
 */
namespace QuameVio.Lannodex
{
	public interface IPlacematModel
	{
		NpcPlacematData[] Npcs { get; set; }
		string LocationId { get; set; }
		bool PickUpAndStorageAllowed { get; }
		SmurfsPlayerData PlayerData { get; }
		string DumpDebugString();
	}
}

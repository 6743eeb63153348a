using System;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// Saved placemat state; the flag records whether tile spaces have already been assigned.
	/// </summary>
	[Serializable]
	public struct PlacematPlayerData
	{
		public NpcPlacematData[] npcs;
		public bool TileSpacesHaveBeenAssigned;
	}
}

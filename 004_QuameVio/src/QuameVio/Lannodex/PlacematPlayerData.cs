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

		/// <summary>
		/// A zero mat position reads as never placed; null or empty input has none.
		/// </summary>
		public static bool ContainsVectorZeroPosition(PlacematPlayerData model)
		{
			if (model.npcs == null)
			{
				return false;
			}
			for (int i = 0; i < model.npcs.Length; i++)
			{
				if (model.npcs[i].matPosition == UnityEngine.Vector2.zero)
				{
					return true;
				}
			}
			return false;
		}
	}
}

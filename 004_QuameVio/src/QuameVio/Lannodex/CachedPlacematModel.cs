using System.Text;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// Placemat model over a given player record, such as a friend's village: the characters can
	/// be looked at but not picked up or stored. The location starts at the record's current one.
	/// </summary>
	public class CachedPlacematModel : IPlacematModel
	{
		private readonly SmurfsPlayerData m_playerData;

		public CachedPlacematModel(SmurfsPlayerData playerData)
		{
			m_playerData = playerData;
			LocationId = PlayerData.CurrentCollectionLocationId;
		}

		public virtual SmurfsPlayerData PlayerData { get { return m_playerData; } }

		public virtual bool PickUpAndStorageAllowed { get { return false; } }

		public string LocationId { get; set; }

		public NpcPlacematData[] Npcs
		{
			get { return PlayerData.placematPositions.npcs; }
			set { PlayerData.placematPositions.npcs = value; }
		}

		public string DumpDebugString()
		{
			StringBuilder sb = new StringBuilder("LocationId: ").Append(LocationId).Append('\n');
			if (Npcs != null)
			{
				foreach (NpcPlacematData npc in Npcs)
				{
					sb.Append(npc).Append(", Tile:").Append(npc.tilePosition).Append('\n');
				}
			}

			return sb.ToString();
		}
	}
}

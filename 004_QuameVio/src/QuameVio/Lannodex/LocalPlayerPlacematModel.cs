namespace QuameVio.Lannodex
{
	/// <summary>
	/// Placemat model over the local player's saved record, which it reads live from the save
	/// service; its characters can be picked up and stored.
	/// </summary>
	public class LocalPlayerPlacematModel : CachedPlacematModel
	{
		public LocalPlayerPlacematModel() : base(SmurfsSaveService.Instance.playerData)
		{
		}

		public override SmurfsPlayerData PlayerData { get { return SmurfsSaveService.Instance.playerData; } }

		public override bool PickUpAndStorageAllowed { get { return true; } }
	}
}

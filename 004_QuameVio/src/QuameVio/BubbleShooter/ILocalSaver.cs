namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// Interface for anything that saves data locally, e.g. filesystem, filesystem database, PlayerPrefs, etc...
	/// </summary>
	public interface ILocalSaver<T> where T : class, IPlayerData
	{
		void Save(string userId, T playerData);

		/// <summary>
		/// T is a class, so Load can return null.
		/// </summary>
		T Load(string userId);

		bool HasSaveData(string userId);
	}
}

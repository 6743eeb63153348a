using QuameVio.ServerService;

namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// Interface for local saver.
	/// </summary>
	public interface ISaveService<T> where T : class, IPlayerData
	{
		/// <summary>
		/// Read-only here; use SetUser to change which user later saves apply to.
		/// </summary>
		string userId { get; }

		/// <summary>
		/// Returns a reference to the current player data.
		/// </summary>
		T playerData { get; }

		/// <summary>
		/// Saves everything in PlayerData. If shouldSync = false, only save to local saver.
		/// if shouldSync = true, save to local saver *and* sync with server.
		/// </summary>
		void Save(bool shouldSync = false);

		/// <summary>
		/// Causes all future save operations to act on a specified user.
		/// </summary>
		/// <param name="userId">Player ID.</param>
		void SetUser(string userId);

		/// <summary>
		/// Returns an empty save data. Can be used to wipe out previouse save data with new save data
		/// </summary>
		/// <returns></returns>
		T GetNewSave();
	}
}

using System;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// Common interface for saver. Saves a generic type to a user id. Can be implemented
	/// as an http request to a server, along with ILocalSaver, which can be any local saving
	/// method.
	/// </summary>
	public interface ISaver<T> where T : class, IPlayerData
	{
		void Save(string userId, T playerData);
		/// <summary>
		/// Callback overloads suit savers that finish later, such as a server request.
		/// </summary>
		void Save(string userId, T playerData, Action<string, bool> callback);

		T Load(string userId);
		/// <summary>
		/// Delivers a string, a bool and the loaded T through the callback instead of returning
		/// them.
		/// </summary>
		void Load(string userId, Action<string, bool, T> callback);

		bool HasSaveData(string userId);
	}
}

using System;
using Newtonsoft.Json;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// Keeps the player data of the current user in PlayerPrefs as JSON: loaded on Awake (a new
	/// save when there is none), written back by Save.
	/// </summary>
	public abstract class BaseSaveService<T> : MonoBehaviour, ISaveService<T> where T : class, IPlayerData
	{
		private const string userIdKey = "SaveService.userId";
		private const string playerDataKeyPrefix = "SaveService.playerData.";

		public string userId { get; private set; }

		public T playerData { get; protected set; }

		protected virtual void Awake()
		{
			Init();
		}

		protected virtual void Init()
		{
			userId = PlayerPrefs.GetString(userIdKey, SystemInfo.deviceUniqueIdentifier);
			playerData = LoadLocal(userId) ?? GetNewSave();
		}

		public abstract T GetNewSave();

		/// <summary>
		/// Saves locally; syncing with a server when shouldSync is set is left to subclasses.
		/// </summary>
		public virtual void Save(bool shouldSync = false)
		{
			try
			{
				PlayerPrefs.SetString(playerDataKeyPrefix + userId, JsonConvert.SerializeObject(playerData));
				PlayerPrefs.Save();
			}
			catch (Exception e)
			{
				LogIt.Error(this, "Save received " + e + ": " + e.Message);
			}
		}

		/// <summary>
		/// Later saves go to this user; the data in hand is kept.
		/// </summary>
		public void SetUser(string userId)
		{
			this.userId = userId;
			PlayerPrefs.SetString(userIdKey, userId);
			PlayerPrefs.Save();
		}

		private T LoadLocal(string user)
		{
			string json = PlayerPrefs.GetString(playerDataKeyPrefix + user, null);
			if (string.IsNullOrEmpty(json))
			{
				return null;
			}

			try
			{
				return JsonConvert.DeserializeObject<T>(json);
			}
			catch (Exception e)
			{
				LogIt.Error(this, "Could not read the saved player data: " + e.Message);
				return null;
			}
		}
	}
}

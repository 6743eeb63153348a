using System;
using UnityEngine;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// The leaderboard friend whose collection is visited, carried across the scene load in
	/// PlayerPrefs, and the mark that the friend's collection was left for the Collection scene.
	/// </summary>
	[Serializable]
	public class LeaderboardUserInfoData
	{
		private const string DataPrefKey = "LeaderboardUserInfoData";
		private const string SceneChangePrefKey = "LeaderboardUserInfoSceneChange";

		public string FacebookId;
		public string FbUserName;
		public int Rank;
		public int Level;

		public static LeaderboardUserInfoData GetInstance(string facebookId, string fbUserName, int rank, int level)
		{
			return new LeaderboardUserInfoData { FacebookId = facebookId, FbUserName = fbUserName, Rank = rank, Level = level };
		}

		public static void SaveDataToPref(LeaderboardUserInfoData data)
		{
			PlayerPrefs.SetString(DataPrefKey, JsonUtility.ToJson(data));
			PlayerPrefs.Save();
		}

		/// <summary>
		/// Null when nothing was saved.
		/// </summary>
		public static LeaderboardUserInfoData LoadDataFromPref()
		{
			return PlayerPrefs.HasKey(DataPrefKey) ? JsonUtility.FromJson<LeaderboardUserInfoData>(PlayerPrefs.GetString(DataPrefKey)) : null;
		}

		public static void SavePrefForSceneChange()
		{
			PlayerPrefs.SetInt(SceneChangePrefKey, 1);
			PlayerPrefs.Save();
		}

		public static bool PrefSetForSceneChange()
		{
			return PlayerPrefs.GetInt(SceneChangePrefKey, 0) == 1;
		}

		public static void ClearPrefForSceneChange()
		{
			PlayerPrefs.DeleteKey(SceneChangePrefKey);
		}
	}
}

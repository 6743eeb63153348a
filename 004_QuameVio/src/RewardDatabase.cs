/*
 * A ScriptableObject that holds the reward list, groups it by cohort for lookup, and saves or
 * loads it as encrypted JSON. The grouping is built lazily on first access and discarded whenever
 * a load succeeds, so it follows the current m_rewards. Saving serializes with FullInspector's
 * JsonNetSerializer and then encrypts, and loading reads, decrypts and deserializes.
 */
using System.Collections.Generic;
using FullInspector;
using UnityEngine;
using FullSerializer;
using JetBrains.Annotations;
using System.IO;

public class RewardDatabase : ScriptableObject
{
	public const string jsonFile = "RewardDatabaseV3.json";
	[SerializeField] private string m_googleSpreadsheetId = "YOUR_SPREADSHEET_ID";
	[SerializeField] private string m_googleSpreadsheetTable = "For CDN: Rewards (2.03)";
	
	[SerializeField] private List<RewardData> m_rewards = new List<RewardData>();
	private Dictionary<string, List<RewardData>> m_cohortedRewards;
	/// <summary>
	/// Every reward's cohort must be non-null, because a null key makes ContainsKey throw. Rewards
	/// keep their list order within each cohort.
	/// </summary>
	private Dictionary<string, List<RewardData>> cohortedRewards {
		get {
			if(m_cohortedRewards == null) {
				m_cohortedRewards = new Dictionary<string, List<RewardData>>();
				foreach(var rd in m_rewards) {
					if(!m_cohortedRewards.ContainsKey(rd.cohort)) {
						m_cohortedRewards.Add(rd.cohort, new List<RewardData>());
					}
					m_cohortedRewards[rd.cohort].Add(rd);
				}
			}
			return m_cohortedRewards;
		}
	}

	/// <summary>
	/// Returns the cached list itself, so changes to it alter the grouping. An unknown cohort gets
	/// a fresh empty list.
	/// </summary>
	public List<RewardData> GetRewards(string cohort) {
		if(cohortedRewards.ContainsKey(cohort)) {
			return cohortedRewards[cohort];
		}
		else {
			return new List<RewardData>();
		}
	}

	public void SaveToJson(string filename) {
		string json = SerializationHelpers.SerializeToContent<
			List<RewardData>,
			FullInspector.JsonNetSerializer
		>(this.m_rewards);

		json = QuameVio.Encryption.Encrypt(json);
		File.WriteAllText(filename, json);
	}

	public bool LoadFromJsonFile(string pathToJsonFileWithExtension) {
		string json = null;
		
		try {
			json = File.ReadAllText(pathToJsonFileWithExtension);
		}
		catch {
			json = null;
			return false;
		}
		
		return LoadFromJsonString(json);
	}

	private bool LoadFromJsonString(string json) {
		// Decrypt runs outside the try, so an exception from it reaches the caller.
		json = QuameVio.Encryption.Decrypt(json);
		
		List<RewardData> rewards = null;
		try {
			rewards = SerializationHelpers.DeserializeFromContent<
				List<RewardData>, 
				FullInspector.JsonNetSerializer
			>(json);
			
		}
		catch {
			rewards = null;
		}

		// On failure the previous rewards and grouping stay unchanged.
		if(rewards != null) {
			m_rewards = rewards;
			m_cohortedRewards = null;
			return true;
		}
		return false;
	}
}

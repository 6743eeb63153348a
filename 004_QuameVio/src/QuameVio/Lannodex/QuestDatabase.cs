using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// The quest table of every cohort. The built-in copy is the Resources asset "QuestDatabase";
	/// the CDN copy is the same fields, encrypted with Encryption.
	/// </summary>
	public class QuestDatabase : ScriptableObject
	{
		[Serializable]
		public class CohortQuests
		{
			public string cohort;
			public List<QuestData> quests = new List<QuestData>();
		}

		[SerializeField]
		List<CohortQuests> m_cohorts = new List<CohortQuests>();

		/// <summary>
		/// The cohort's quests by id; empty for an unknown cohort.
		/// </summary>
		public Dictionary<string, QuestData> GetTable(string cohort)
		{
			var table = new Dictionary<string, QuestData>();
			foreach (var cohortQuests in m_cohorts)
			{
				if (cohortQuests.cohort != cohort)
					continue;
				foreach (var quest in cohortQuests.quests)
				{
					quest.cohort = cohort;
					table[quest.id] = quest;
				}
			}
			return table;
		}

		public QuestData GetQuestData(string id, string cohort)
		{
			QuestData questData;
			return GetTable(cohort).TryGetValue(id, out questData) ? questData : null;
		}

		/// <summary>
		/// Throws when the file does not decrypt or parse, leaving the table as it was.
		/// </summary>
		public void LoadFromJsonFile(string pathToJsonFileWithExtension)
		{
			string json = Encryption.Decrypt(File.ReadAllText(pathToJsonFileWithExtension));
			var loaded = CreateInstance<QuestDatabase>();
			JsonUtility.FromJsonOverwrite(json, loaded);
			m_cohorts = loaded.m_cohorts ?? throw new InvalidDataException("No quest cohorts in " + pathToJsonFileWithExtension);
		}
	}
}

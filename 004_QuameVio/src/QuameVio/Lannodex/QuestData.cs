using System;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// One quest of the quest table: what it counts (questType, and for decoration quests the
	/// decorationId), how much, from which level, and the chest it rewards.
	/// </summary>
	[Serializable]
	public class QuestData
	{
		public string id;
		public string cohort;
		public QuestType questType;
		public QuestGroup questGroup;
		public QuestDifficulty questDifficulty;
		public int goalAmount;
		public int requiredLevel;
		public ChestType rewardType;
		public string titleLocalizationId;
		public string descriptionLocalizationId;
		public string decorationId;
	}
}

namespace QuameVio.Lannodex
{
	/// <summary>
	/// The quest board (QuestManager) as the mission tally reads it.
	/// </summary>
	public class PapaQuestService
	{
		public static readonly PapaQuestService instance = new PapaQuestService();

		/// <summary>
		/// True while an active quest is unseen or waits for its reward.
		/// </summary>
		public static bool papaQuestHasMissionUpdates
		{
			get { return QuestManager.GetActiveQuests()?.Exists(q => q.isCompleted || !QuestManager.IsQuestSeen(q)) ?? false; }
		}

		public bool hasCompletedQuest
		{
			get { return QuestManager.GetActiveQuests()?.Exists(q => q.isCompleted) ?? false; }
		}

		/// <summary>
		/// Builds the active quests when nothing has built them yet.
		/// </summary>
		public void RerollPapaQuestIfNull()
		{
			if (QuestManager.GetActiveQuests() == null)
			{
				QuestManager.Initialize(SmurfsSaveService.Instance);
			}
		}
	}
}

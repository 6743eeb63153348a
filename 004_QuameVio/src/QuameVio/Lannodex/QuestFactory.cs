namespace QuameVio.Lannodex
{
	/// <summary>
	/// Builds the running quest of a table entry over its saved status in the player data, adding
	/// the status when the player data has none.
	/// </summary>
	public static class QuestFactory
	{
		public static Quest GetQuest(QuestData questData, SmurfsSaveService saveService)
		{
			var statusList = saveService.playerData.currentQuestStatusList;
			QuestStatus status = statusList.Find(x => x.id == questData.id);
			if (status == null)
			{
				status = new QuestStatus { id = questData.id };
				statusList.Add(status);
			}
			return new Quest(questData, status);
		}
	}
}

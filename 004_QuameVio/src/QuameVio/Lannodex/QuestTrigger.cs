namespace QuameVio.Lannodex
{
	/// <summary>
	/// Collection happenings published on the QuestEventBus; each value is the QuestType it advances.
	/// </summary>
	public enum QuestTrigger
	{
		DECOR_STORE = QuestType.placeDecoration,
		COLLECTION_FULFILL = QuestType.smurfRequest
	}
}

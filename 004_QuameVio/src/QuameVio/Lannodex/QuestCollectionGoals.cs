namespace QuameVio.Lannodex
{
	/// <summary>
	/// Goals met outside the levels, published on the QuestEventBus; each value is the QuestType it
	/// advances.
	/// </summary>
	public enum QuestCollectionGoals
	{
		RewardedVideo = QuestType.watchAd
	}
}

namespace QuameVio.Lannodex
{
	/// <summary>
	/// Gameplay happenings the shooter publishes on the QuestEventBus; each value is the QuestType
	/// that the happening advances.
	/// </summary>
	public enum EQuestCategory
	{
		FuzzlesObtained = QuestType.collectItem,
		CompletedLevels = QuestType.beatLevel,
		BubblesRemoved = QuestType.popAnyBubble,
		RedBubblePopped = QuestType.popRedBubble,
		BlueBubblePopped = QuestType.popBlueBubble,
		GreenBubblePopped = QuestType.popGreenBubble,
		UsedStarShowerBooster = QuestType.useStarShower,
		UsedSpareBubbleBooster = QuestType.useExtraBubbles,
		UsedSuperChargedBooster = QuestType.useSuperFill,
		UsedRainbowBubble = QuestType.useRainbowBubble,
		UsedVerticalZapBubble = QuestType.useVerticalClear,
		UsedHorizontalZapBubble = QuestType.useHorizontalZap,
		UsedColorClearBubble = QuestType.usePaintBucket,
		CompletedBossLevel = QuestType.beatBossLevel
	}
}

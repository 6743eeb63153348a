namespace QuameVio.Lannodex
{
	/// <summary>
	/// Happenings published on the QuestEventBus that no QuestType counts; their ids lie above the
	/// QuestType ranges.
	/// </summary>
	public static class QuestEvent
	{
		public enum Type
		{
			TAP_TO_CONTINUE_POPUP_COMPLETED = 10000
		}

		public enum Id
		{
			FreeSmurfBerryWin = 11000
		}
	}
}

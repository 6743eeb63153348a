/*
 * Declares the abstract base for minimap player state: level progress, hearts, event ids, popup
 * and visit flags, outcome and start times, and the cohort. It also declares actions to record a
 * completed event, save, play a level and leave the minimap scene. It holds no state itself; every
 * member is abstract, so a concrete subclass supplies all storage and behavior.
 */
namespace QuameVio.Minimap
{
	using System;

	public abstract class BaseMinimapModel : IMinimapModel
	{
		public abstract int LevelNumberCompleted { get; set; }
		public abstract int HeartsRemaining { get; }
		public abstract string LastLevelOutcome { get; set; }
		public abstract bool RewardsGivenForActiveEvent { get; set; }
		public abstract string ActiveEventId { get; set; }
		public abstract bool FtuePopupShown { get; set; }
		public abstract DateTimeOffset LastLevelOutcomeTime { get; set; }
		public abstract bool RanOutOfTimePopupShown { get; set; }
		public abstract bool HasVisitedMinimapScene { get; set; }
		public abstract DateTimeOffset TimePlayerStartedEvent { get; set; }
		public abstract string[] CompletedEventIds { get; }
		public abstract int HighestMainGameLevelNumberCompleted { get; }
		public abstract string Cohort { get; }

		public abstract bool RogueLike { get; }

		public abstract void RecordEventIdAsComplete(string currentEventId);
		/// <summary>
		/// A default parameter value is taken from the type declared at the call site, so a caller
		/// holding this base type gets false when it omits shouldSync.
		/// </summary>
		public abstract void Save(bool shouldSync = false);
		public abstract void EditorCheatResetCompletedEvents();
		public abstract void PlayLevel(string levelFilename, int levelNumber);
		public abstract void LeaveMinimapScene();
	}
}

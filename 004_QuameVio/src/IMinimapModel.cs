/*
 * Declares the minimap player model: cohort, event progress, popup flags, completed event ids, and
 * actions to play a level, leave the scene, save and reset events.
 */
using System;

public interface IMinimapModel
{
	string Cohort
	{
		get;
	}

	bool RogueLike
	{
		get;
	}

	int HeartsRemaining
	{
		get;
	}

	int LevelNumberCompleted
	{
		get; set;
	}

	string LastLevelOutcome
	{
		get;set;
	}

	bool RewardsGivenForActiveEvent
	{
		get;set;
	}

	string ActiveEventId
	{
		get; set;
	}

	bool FtuePopupShown
	{
		get; set;
	}

	/// <summary>
	/// Write-only: callers can set this time, but the interface offers no getter.
	/// </summary>
	DateTimeOffset LastLevelOutcomeTime
	{
		set;
	}

	bool RanOutOfTimePopupShown
	{
		get; set;
	}

	bool HasVisitedMinimapScene
	{
		get; set;
	}

	DateTimeOffset TimePlayerStartedEvent
	{
		get; set;
	}

	string[] CompletedEventIds
	{
		get;
	}

	int HighestMainGameLevelNumberCompleted
	{
		get;
	}

	void RecordEventIdAsComplete( string currentEventId );
	/// <summary>
	/// Calling Save() with no argument passes shouldSync as false.
	/// </summary>
	void Save( bool shouldSync = false );

	void PlayLevel(string levelFilename, int levelNumber);
	void LeaveMinimapScene();
	void EditorCheatResetCompletedEvents();

}

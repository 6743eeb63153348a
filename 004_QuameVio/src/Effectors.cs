/*
 * Lists the tracked states of quests, lives, the store, the minimap, level challenges and streaks,
 * along with purchase categories, level outcomes and mission reward settings. The System import
 * supplies the Obsolete attribute.
 */
using System;

// Enums that represent all possible states of a resource.

public enum PapasQuestEffector
{
    STARTED,
    SKIPPED,
    PROGRESS,
    COMPLETED,
    REWARDED
}

/// <summary>
/// Members take implicit values, so STARTED is 0 and REWARDED is 5. Inserting or reordering members
/// renumbers every later member, which changes any value already stored or sent as an integer.
/// </summary>
public enum QuestEffector
{
    STARTED,
    EXTEND,
    PAYWIN,
    WIN,
    FAIL,
	REWARDED
}

public enum LifeEffector
{
    REGENERATED,
    BOOSTER,
    PURCHASED,
    USED,
    LEVELLOST,
    LEVELQUIT,
    SENT,
    RECEIVED,
    VIDEO,
    EMPTIED,
    START_UNLIMITED,
    START_UNLIMITED_BOOSTER,
    START_UNLIMITED_EVENT,
    PURCHASED_UNLIMITED
}

public enum StoreEffectorEnum
{
    OPEN,
    CLOSE,
    ATTEMPT,
    FAIL,
    EXTEND,
    SHORTEN,
    PURCHASE
}

public enum IAPType {
	Coins,
	Hearts,
	Booster,
	Bundle
}

public enum MinimapEffector
{
    STARTED,
    SENT_BACK,
    FAILED,
    WON,
	REWARDED
}

public enum LevelOutcome
{
	WON, LOST, QUIT, CLOSED
}

public enum SmurfRequestStateEnum
{
    REQUESTED,
    BOUGHTHERE,
    COMPLETED,
    REWARDED
}

public enum MissionRewardVisual
{
    NA, BUBBLE, CHEST
}

public enum MissionRewardCadence
{
	NA, RANDOM, FIXED
}

public enum LevelsChallengeEffector
{
    STARTED,
    FAILED,
    WON,
    PAID_TO_WIN,
    REWARDED
}

/// <summary>
/// Obsolete makes the compiler warn wherever this enum is still used.
/// </summary>
[Obsolete]
public enum PinnedQuestEffector
{
    STARTED,
    PROGRESS,
    COMPLETED,
    REWARDED
}

public enum StreakEffector
{
    STARTED,
    ENDED,
    LEVELWON,
    LEVELLOST,
    IN_PROGRESS,
    MISSIONCOMPLETE
}

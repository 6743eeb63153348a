/// <summary>
/// Names the states of a bonus mission, from accepted through progress to completed or failed.
/// </summary>
public enum BonusMissionEffector
{
    ACCEPTED,
    PROGRESS,
    COMPLETED,
    FAILED,
}

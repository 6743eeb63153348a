/*
 * Declares a heart service with current, extra and maximum counts, unlimited-heart and
 * regeneration timers, and add, remove and fill operations. HeartCountChanged carries an int.
 */
using System;

/// <summary>
/// Heart service interface.
/// </summary>
public interface IHeartService
{
    event Action<int> HeartCountChanged;

    int heartsRemaining { get; }
    int extraHearts { get; }
    int maxHearts { get; }

    bool isUnlimitedHeartsActive { get; }

    TimeSpan? unlimitedHeartsTimeLeft { get; }
    TimeSpan? timeUntilNextHeart { get; }
    TimeSpan totalHeartRegenTime { get; }

    bool RemoveHeart ();
    bool AddHeart ();
    void FillHearts ();
}

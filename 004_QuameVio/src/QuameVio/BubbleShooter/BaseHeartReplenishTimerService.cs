/*
 * Keeps a player's lives in saved player data: a regular count that regenerates over time up to a
 * configured limit, a separate capped pool of extra hearts, and a timed window of unlimited
 * hearts. The component stores nothing itself apart from the save service reference; every read
 * and write goes through the IHeart view of that service's player data. Spending and granting
 * methods raise HeartCountChanged with the combined count when they change it. Each frame Update
 * runs UpdateTimer, which turns the time elapsed since heartReplenishStartTime into whole
 * regenerated hearts, moves that start time forward, and saves.
 */
namespace QuameVio.BubbleShooter
{
  using System;

  using UnityEngine;

  /// <summary>
  /// Required setup: MonoBehavior required; Requires valid savedata (PlayerData).
  /// </summary>
  public abstract class BaseHeartReplenishTimerService<T>: MonoBehaviour, IHeartService
    where T : class, IPlayerData
  {
    #region Events
    public event Action<int> HeartCountChanged;
    #endregion
    #region Fields
    /// <summary>
    /// Only AddExtraHeart applies this limit to the extra pool.
    /// </summary>
    private const int MAX_EXTRA_HEARTS = 10;
    #endregion
    #region Properties
    private int minutesToReplenishOneHeart => GameConstants.GetInt("HEART_REGEN_TIME");
    public int extraHearts { get; private set; }
    public int maxHearts { get => GameConstants.GetInt("HEART_LIMIT"); }
    /// <summary>
    /// unlimitedHeartsTimeLeft is already null once the end time has passed, so the pattern covers
    /// both a missing and an expired window.
    /// </summary>
    public bool isUnlimitedHeartsActive => unlimitedHeartsTimeLeft is { } timeLeft && timeLeft > TimeSpan.Zero;
    public int heartsRemaining
    {
      get
      {
        // A missing data source yields -1, which every comparison with maxHearts treats as below
        // the cap.
        if (heartData == null)
        {
          Debug.LogError("BaseHeartReplenishTimerService.heartsRemaining could not find PlayerData.");
          return -1;
        }
        return heartData.hearts + heartData.extraHearts;
      }

      // Writes only the regular hearts field, while the getter adds extraHearts on top.
      private set
      {
        if (heartData != null)
        {
          heartData.hearts = value;
        }
        else
        {
          Debug.LogError("Cannot set heartsRemaining without access to PlayerData!");
        }
      }
    }
    public TimeSpan? timeUntilNextHeart
    {
      get
      {
        // Null here means no regeneration timer, because the count is already at or above the cap.
        if (heartData == null || heartsRemaining >= maxHearts)
        {
          return null;
        }

        try
        {
          // The result is the start time plus one regeneration period minus now. For example, with
          // a 30-minute period that started 20 minutes ago it is 10 minutes. A negative value
          // means at least one heart is overdue.
          var totalReplenishTimeRemaining = heartData.heartReplenishStartTime + totalHeartRegenTime - DateTimeOffset.UtcNow;
          return totalReplenishTimeRemaining;
        }
        catch (ArgumentException)
        {
          // If the offset arithmetic throws an ArgumentException, the same sum is retried on UTC
          // DateTime values. A second failure is logged and returns null.
          try
          {
            var nextHeartReplenishDate = heartData.heartReplenishStartTime.UtcDateTime + totalHeartRegenTime;
            var totalReplenishTimeRemaining = nextHeartReplenishDate - DateTimeOffset.UtcNow.UtcDateTime;
            return totalReplenishTimeRemaining;
          }
          catch (Exception e)
          {
            LogIt.Error(this, $"Received {e}: {e.Message}");
            return null;
          }
        }
      }
    }
    public bool HasHearts => heartsRemaining > 0 || isUnlimitedHeartsActive;
    public TimeSpan totalHeartRegenTime => new TimeSpan(0, minutesToReplenishOneHeart, 0);
    protected virtual BaseSaveService<T> saveService { get; set; }
    #endregion

    /// <summary>
    /// On first use, takes the save service from the shared instance and caches it in saveService,
    /// which subclasses may override. It yields null when the player data does not implement
    /// IHeart.
    /// </summary>
    private IHeart heartData
    {
      get
      {
        if (saveService == null)
        {
          saveService = QuameVio.Lannodex.SmurfsSaveService.Instance as BaseSaveService<T>;
          if (saveService == null)
          {
            Debug.LogError("Please inject a SaveService into the BaseHeartReplenishTimerService!");
            return null;
          }
        }
        return saveService.playerData as IHeart;
      }
    }
    public TimeSpan? unlimitedHeartsTimeLeft
    {
      get
      {
        if (heartData == null)
        {
          Debug.LogError("BaseHeartReplenishTimerService.heartsRemaining could not find PlayerData.");
          return null;
        }

        var timeLeft = heartData.unlimitedHeartsEndTime - DateTimeOffset.UtcNow;
        if (timeLeft <= TimeSpan.Zero)
          return null;

        return timeLeft;
      }
    }

    #region Methods
    /// <summary>
    /// Extra hearts are spent before regular ones. The timer is restarted only when a regular heart
    /// leaves a full count. Any exception returns false.
    /// </summary>
    public bool RemoveHeart()
    {
      try
      {
        // No need to check for something unlimited, we can just keep playing
        if (isUnlimitedHeartsActive)
          return true;

        if (heartData == null)
        {
          LogIt.Error(this, $"RemoveHeart has null heartData");
          return false;
        }

        Debug.Log("Removing a heart.");

        if (heartData.extraHearts > 0)
        {
          heartData.extraHearts--;
          DispatchHeartCountChanged();
          return true;
        }
        else
        {
          if (heartsRemaining <= 0)
          {
            LogIt.Error(nameof(BaseHeartReplenishTimerService<T>), "RemoveHeart was called when the player had no hearts.");
            return false;
          }
          // Enables the human to see exact time the hearts will replenish.
          if (heartsRemaining == maxHearts)
          {
            Debug.Log("Was at max hearts so now starting timer.");
            heartData.heartReplenishStartTime = DateTimeOffset.UtcNow;
          }

          heartsRemaining--;
          DispatchHeartCountChanged();
          return true;
        }
      }
      catch (Exception e)
      {
        LogIt.Error(this, $"Received {e}: {e.Message}");
        return false;
      }
    }
    /// <summary>
    /// Refuses at the cap. FillHearts and UpdateTimer both rely on that false result.
    /// </summary>
    public bool AddHeart()
    {
      Debug.Log("Adding a heart.");
      if (heartsRemaining >= maxHearts)
      {
        return false;
      }

      heartsRemaining++;
      DispatchHeartCountChanged();

      Sony.Analytics.Lives_Event(LifeEffector.REGENERATED, -1, string.Empty);
      return true;
    }
    /// <summary>
    /// Units past the cap go into the extra pool. For example, with a cap of 5, a count of 4 and
    /// count 3, one regular and two extra hearts are added. A count of zero or less still raises
    /// the event.
    /// </summary>
    public bool AddExtraHeart(int count)
    {
      for (int i = 0; i < count; i++)
      {
        if (heartsRemaining >= maxHearts)
        {
          heartData.extraHearts++;

          if (heartData.extraHearts > MAX_EXTRA_HEARTS)
          {
            heartData.extraHearts = MAX_EXTRA_HEARTS;
          }
        }
        else
        {
          heartsRemaining++;
        }
      }

      DispatchHeartCountChanged();
      return true;
    }
    public void FillHearts()
    {
      // The shortfall is computed once. A zero or negative value skips the loop.
      int heartsMissing = maxHearts - heartsRemaining;
      for (int i = 0; i < heartsMissing; i++)
      {
        bool addedHeart = AddHeart();
        if (!addedHeart)
        {
          LogIt.Error(nameof(BaseHeartReplenishTimerService<T>), "FillHearts experienced an error.");
          break;
        }
      }
    }
    internal void GrantUnlimitedHeartsBooster(TimeSpan duration)
    {
      AddUnlimitedHearts(duration);
    }
    public void SetUnlimitedHeartsEvent(DateTimeOffset eventStartTime, TimeSpan eventDuration)
    {
      // An event that began 2 hours ago and lasts 3 hours grants 1 hour. An event that is already
      // over gives a non-positive duration, which AddUnlimitedHearts ignores.
      var timeElapsed = DateTimeOffset.UtcNow - eventStartTime;
      var timeRemaining = eventDuration - timeElapsed;

      AddUnlimitedHearts(timeRemaining);
    }

    private void AddUnlimitedHearts(TimeSpan duration)
    {
      if (duration <= TimeSpan.Zero)
        return;

      FillHearts();

      // An active window is lengthened rather than restarted.
      if (heartData.unlimitedHeartsEndTime <= DateTimeOffset.UtcNow)
      {
        heartData.unlimitedHeartsEndTime = DateTimeOffset.UtcNow + duration;
      }
      else
      {
        heartData.unlimitedHeartsEndTime = heartData.unlimitedHeartsEndTime + duration;
      }
    }

    protected void UpdateTimer()
    {
      var shouldRunTimer = heartsRemaining < maxHearts;
      if (!shouldRunTimer)
      {
        return;
      }

      // A null timer while below the cap resets the start time, so the next frame counts from now.
      var isRunning = timeUntilNextHeart != null;
      if (!isRunning)
      {
        Debug.LogError("How is our timer not running when we do not have max hearts?");
        heartData.heartReplenishStartTime = DateTimeOffset.UtcNow;
        return;
      }

      var timerFinished = timeUntilNextHeart.Value <= TimeSpan.Zero;
      if (timerFinished)
      {
        Debug.Log(heartData.heartReplenishStartTime.ToString());
        // Counts whole periods elapsed. With a 30-minute period and 75 minutes elapsed this is 2,
        // and the result is capped at maxHearts.
        var heartsToRecover = (int)((DateTimeOffset.UtcNow - heartData.heartReplenishStartTime).Ticks / totalHeartRegenTime.Ticks);

        heartsToRecover = Mathf.Min(heartsToRecover, maxHearts);

        if (heartsToRecover > 0)
        {
          if (heartsToRecover >= int.MaxValue)
          {
            Debug.LogError("Wow that's a lot of hearts to recover! Possible overflow error!");
          }

          for (var i = 0; i < heartsToRecover; i++)
          {
            AddHeart();
          }

          var totalReplenishTimeDisplaced = new TimeSpan(heartsToRecover * totalHeartRegenTime.Ticks);
          // While still below the cap, the start time advances only by the periods consumed. In
          // the 75-minute example it keeps the 15 leftover minutes. At the cap the start time
          // becomes now.
          var nextHeartReplenishStartTime = heartsRemaining < maxHearts
                                            ? heartData.heartReplenishStartTime + totalReplenishTimeDisplaced
                                            : DateTimeOffset.UtcNow;
          // Hello Hacky McHackerson! Unity serializes Date Times out of order by 1 second, and sometimes 1 ms, rendering them unusable to us!
          if (nextHeartReplenishStartTime > DateTimeOffset.UtcNow)
          {
            nextHeartReplenishStartTime = DateTimeOffset.UtcNow;
          }
          heartData.heartReplenishStartTime = nextHeartReplenishStartTime;

          // Saves only after at least one heart was recovered.
          saveService.Save(false);
        }
      }

    }
    /// <summary>
    /// Overrides must keep calling UpdateTimer, or regeneration stops.
    /// </summary>
    protected virtual void Update()
    {
      if (heartData == null)
      {
        return;
      }
      UpdateTimer();
    }
    #endregion
    private void DispatchHeartCountChanged()
    {
      // Subscribers receive the regular and extra hearts together.
      HeartCountChanged?.Invoke(heartsRemaining);
    }
  }
}

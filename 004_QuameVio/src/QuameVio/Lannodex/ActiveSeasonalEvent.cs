/*
 * Tracks one player's progress in a seasonal event and derives the values the UI shows for it.
 * Instance fields hold per-player state: event id, cohort, progress, and the seen and paid flags.
 * The static seasonalEventData holds the event definition shared by every instance, so it must be
 * set before the progress, ratio and cost methods run. Gameplay calls BubblePopped, SuperActivated
 * and WinLevel to add progress, while the UI reads GetProgressRatio, TimeRemainingText and
 * PayToWinCost.
 */
using System;

using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// All props saved/loaded from SaveService
	/// </summary>
	public class ActiveSeasonalEvent
	{
		public string seasonalEventId;
		/// <summary>
		/// Shared by all instances; while it is null, timeRemaining returns null, and BubblePopped,
		/// GetProgressRatio and TimeSpent log an error and return early.
		/// </summary>
		public static SeasonalEventData seasonalEventData;

		public string seasonCohort = "CONTROL";

		// Constructors
		public ActiveSeasonalEvent(ActiveSeasonalEvent original)
		{
			// Copies every instance field, while the static event data stays shared.
			this.seasonalEventId = original.seasonalEventId;
			this.seasonCohort = original.seasonCohort;
			this.progress = original.progress;
			this.playerHasSeen = original.playerHasSeen;
			this.paidToWin = original.paidToWin;
		}

		public ActiveSeasonalEvent(string seasonId, string cohort)
		{
			seasonalEventId = seasonId;
			seasonCohort = cohort;
	}

		public ActiveSeasonalEvent(string seasonId, string cohort, int aProgress, bool playerAccepted, bool aPaidToWin)
		{
			seasonalEventId = seasonId;
			seasonCohort = cohort;
			this.progress = aProgress;
			this.playerHasSeen = playerAccepted;
			this.paidToWin = aPaidToWin;
		}

		public int progress { set; get; }
		public bool playerHasSeen { set; get; }
		public bool paidToWin { set; get; }

		/// <summary>
		/// Null until both the event data and the server time are available, and negative once the
		/// end time has passed.
		/// </summary>
		public static TimeSpan? timeRemaining
		{
			get
			{
				if (seasonalEventData == null || !ServerTime.isServerTimeFetched)
				{
					return null;
				}

				DateTime Now = ServerTime.GetCurrentServerDateTime();
				return seasonalEventData.parsedEndTime - Now;
			}
		}

		public void BubblePopped(IBubble bubble)
		{
			if (seasonalEventData == null)
			{
				LogIt.Error(this, "null seasonalEventData");
				return;
			}

			if (seasonalEventData.missionType == EventMissionType.PopBubbles)
			{
				ColoredBubbleBase colorBubble = bubble as ColoredBubbleBase;
				if (colorBubble != null)
				{
					if (seasonalEventData.color.Count == 0)
					{
						progress += 1;
					}
					else
					{
						// Progress rises once for each list entry whose mask matches, so two
						// matching entries add 2 for one bubble.
						for (int i = 0; i < seasonalEventData.color.Count; ++i)
						{
							if (seasonalEventData.color[i].IsColor(colorBubble.bubbleColorMask))
							{
								progress += 1;
							}
						}
					}
				}
			}
		}

		public void SuperActivated(string super)
		{
			if (seasonalEventData.missionType == EventMissionType.UseSuper)
			{
				if (seasonalEventData.superType.Count == 0)
				{
					progress += 1;
				}
				else
				{
					for (int i = 0; i < seasonalEventData.superType.Count; ++i)
					{
						if (seasonalEventData.superType[i] == super)
						{
							progress += 1;
						}
					}
				}
			}
		}

		/// <summary>
		/// Counts wins only for WinLevels events and filters on the superType list the same way
		/// SuperActivated does.
		/// </summary>
		public void WinLevel(string super)
		{
			if (seasonalEventData.missionType == EventMissionType.WinLevels)
			{
				if (seasonalEventData.superType.Count == 0)
				{
					progress += 1;
				}
				else
				{
					for (int i = 0; i < seasonalEventData.superType.Count; ++i)
					{
						if (seasonalEventData.superType[i] == super)
						{
							progress += 1;
						}
					}
				}
			}
		}

		public override string ToString()
		{
			string strDebug = string.Empty;
			strDebug += "seasonalEventId '" + seasonalEventId + "'";
			strDebug += ", progress '" + progress + "'";
			strDebug += ", playerHasSeen '" + playerHasSeen + "'";
			strDebug += ", seasonCohort '" + this.seasonCohort + "'";
			return strDebug;
		}

		public float GetProgressRatio()
		{
			float amount = 0;
			if (seasonalEventData == null)
			{
				LogIt.Error(this, "GetProgressRatio has a null seasonal event");
				return 0;
			}
			amount = seasonalEventData.amount;

			if (amount == 0)
			{
				LogIt.Error(this, "GetProgressRatio divide by zero");
				// With no target amount, the ratio becomes 1 when there is any progress and 0
				// otherwise; for example, progress 4 gives 4/4.
				amount = progress != 0 ? progress : 1;
			}
			return progress / (float)amount;
		}

		public string TimeRemainingText()
		{
			string timeStr = string.Empty;
			if (timeRemaining != null && timeRemaining.Value.TotalSeconds > 0)
			{
				// Days are folded into hours, so 1 day 2h 5m 9s shows as 26:05:09.
				timeStr = string.Format("{0:00}:{1:00}:{2:00}",
										(timeRemaining.Value.Hours + (timeRemaining.Value.Days * 24)),
										timeRemaining.Value.Minutes,
										timeRemaining.Value.Seconds);
			}
			else
			{
				timeStr = "00:00:00";
			}

			return timeStr;
		}

		public int PayToWinCost()
		{
			// The cost falls linearly from the full base cost at zero progress to half of it at
			// full progress, then rounds down to a multiple of 10; for example, progress 30 of 60
			// with base 100 gives 0.75, then 75, then 70.
			float cur = 1.0f - (float)(progress) / (float)seasonalEventData.amount * 0.5f;
			cur *= seasonalEventData.basePayToWinCost;
			return (int)(cur - cur % 10f);
		}

		public TimeSpan TimeSpent()
		{
			if (seasonalEventData == null)
			{
				LogIt.Error(this, "TimeSpent has a null quest");
				return new TimeSpan();
			}

			// Measured with the device UTC clock against the start time stored in the saved player
			// data, not with server time.
			return DateTime.UtcNow - SaveService.playerData.activeSeasonalEventPlayerStartTime;
		}

		static SmurfsSaveService SaveService
		{
			get { return SmurfsSaveService.Instance; }
		}
	}
}

/*
 * Level data: row count and bubbles, color randomizers and weights, starting bubbles, bubble
 * count, star score thresholds, game mode and target win rate. ILevelDataEvents raises change
 * events for several of these.
 */
using System;
using System.Collections.Generic;

namespace QuameVio.BubbleShooter
{
	public interface ILevelData : ILevelDataEvents
	{
		string version { get; }
		int rowCount { get; set; }
		List<BubbleTypeBubbleDataPair> bubbles { get; set; }
		ColorRandomizer[] colorRandomizers { get; set; }
		/// <summary>
		/// bubbleCount and BubbleCount are two separate short members, while
		/// BubbleCountChangedEvent reports an int.
		/// </summary>
		short bubbleCount { get; set; }
		ObservedList<BubbleColorMask> startingBubbles { get; set; }
		ColorWeightPair[] colorWeights { get; set; }
		string GameMode { get; set; }
		short BubbleCount { get; set; }
		int starScore1 { get; set; }
		int starScore2 { get; set; }
		int starScore3 { get; set; }
		LannodexLevelData SmurfsData { get; set; }

		int targetWinRate { get; set; }
	}

	public interface ILevelDataEvents
	{
		event Action<int> TargetWinRateChangedEvent;

		event Action<int> BubbleCountChangedEvent;

		event Action<int> StarScore1ChangedEvent;

		event Action<int> StarScore2ChangedEvent;

		event Action<int> StarScore3ChangedEvent;
	}
}

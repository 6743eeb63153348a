/*
 * Describes one level's data: row count, placed bubbles, colour randomizers, starting bubbles,
 * colour weights and three star scores. Each of the bubble count and the three star scores has a
 * matching event that passes an int.
 */
using System.Collections.Generic;

namespace QuameVio.BubbleShooter {

	public interface IOldLevelData {

		event System.Action<int> BubbleCountChangedEvent;
		event System.Action<int> StarScore1ChangedEvent;
		event System.Action<int> StarScore2ChangedEvent;
		event System.Action<int> StarScore3ChangedEvent;


		string version { get; }

		int rowCount { get; set; }
		List<OldBubbleTypeBubbleDataPair> bubbles { get; set; }
		ColorRandomizer[] colorRandomizers { get; set; }
		int bubbleCount { get; set; }
		/// <summary>
		/// Only a getter is declared, so callers cannot replace this list.
		/// </summary>
		ObservedList<BubbleColorMask> startingBubbles { get; }
		ColorWeightPair[] colorWeights { get; }

		int starScore1 { get; set; }
		int starScore2 { get; set; }
		int starScore3 { get; set; }
	}

}

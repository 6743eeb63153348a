using System;
using QuameVio.BubbleShooter;

namespace QuameVio.ExampleProject
{
	/// <summary>
	/// Saved player progress: levels, coins and the hearts the heart timer works on.
	/// </summary>
	[Serializable]
	public abstract class PlayerData : IPlayerData, IHeart
	{
		public abstract string version { get; }

		public int highestLevelCompletedIndex;

		public int coins;

		public bool SecondChanceHotfixRefundDone;

		public bool NegativeCoinHotfixRefundDone;

		public int hearts { get; set; }

		public int extraHearts { get; set; }

		public DateTimeOffset heartReplenishStartTime { get; set; }

		public DateTimeOffset unlimitedHeartsEndTime { get; set; }
	}
}

/*
 * Three serializable difficulty tiers, with Easy as the default value 0.
 */
using System;

namespace QuameVio.Lannodex {
	[Serializable]
	public enum InfinityLevelDifficulty {
		Easy, Medium, Hard
	}
}

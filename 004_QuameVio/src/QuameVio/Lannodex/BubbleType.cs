/*
 * Integer ids for bubble types, kept as constants so code can compare a bubble's int bubbleType
 * against them.
 */
using System;
using JetBrains.Annotations;

using Object = UnityEngine.Object;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// Class holding all predefined bubble type IDs.
	/// </summary>
	public static class BubbleType
	{
		/// <summary>
		/// An unset int is 0, so an unassigned bubbleType reads as Unsupported.
		/// </summary>
		public const int Unsupported = 0;

		public const int NormalColored = 1;

		public const int SuperBubble = 42;

		public const int BounceSuper = 43;

		public const int NorthSuper = 44;

		public const int VSplit = 45;

		/// <summary>
		/// Ids are not listed in numeric order, so check every value for a clash before adding a
		/// new one.
		/// </summary>
		public const int RainbowBubble = 6;

		/// <summary>
		/// C# has no octal literals, so 02, 05 and 08 are plain decimals: ItemBubble is 2 and
		/// StoneBubble is 8.
		/// </summary>
		public const int ItemBubble = 02;

		public const int NpcBubble = 33;

		public const int ChompyBubble = 05;
		public const int PrimeExplodeBubble = 11;
		public const int StoneBubble = 08;
		public const int CoverBubble = 12;
		public const int MorphBubble = 13;
		public const int CloudBubble = 14;
		public const int IceBubble = 87;
		public const int FoamBubble = 91;
		public const int ButterflyBubble = 92;
		public const int GhostBubble = 94;
		public const int DoubleColorBubble = 95;
		public const int FloatingFlower = 97;
		public const int DuplicatorBubble = 100;
		public const int HorizontalZapBubble = 102;
		public const int VerticalZapBubble = 104;
		public const int SwampSludgeBubble = 99;
		public const int ColorClearBooster = 103;
		public const int LillyPadBubble = 106;
		public const int LillyPadBubbleDummy = 107;
		public const int SuperFillBubble = 108;
		public const int SuperDrainBubble = 109;
		public const int BubbleSpawnerBubble = 110;
		public const int FreezeBall = 88;

		/// <summary>
		/// Types the game checks for that have no id above; each gets an id of its own, past the
		/// ones in use.
		/// </summary>
		public const int NearbyBubbleClear = 120;
		/// <summary>
		/// These continue one apart from 120, ending at 128 with FluffBubble.
		/// </summary>
		public const int Star = 121;
		public const int Npccenterbubble = 122;
		public const int CelebrationChest = 123;
		public const int EightColorBubble = 124;
		public const int HorizontalSwapBubble = 125;
		public const int DoubleHitBubble = 126;
		public const int FluffballBubble = 127;
		public const int FluffBubble = 128;
	}
}

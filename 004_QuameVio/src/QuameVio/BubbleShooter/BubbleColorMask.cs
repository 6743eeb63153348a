/*
 * Bit flags for bubble colors, so one mask can hold several colors; for example, red | blue is 9.
 */
using System;
using JetBrains.Annotations;

namespace QuameVio.BubbleShooter
{
	[Serializable]
	[Flags]
	public enum BubbleColorMask
	{
		/// <summary>
		/// Zero sets no bit, so it names no color at all.
		/// </summary>
		[PublicAPI]
		colorless = 0,
		red = 1,
		yellow = 2,
		green = 4,
		blue = 8,
		purple = 16,
		teal = 32
	}
}

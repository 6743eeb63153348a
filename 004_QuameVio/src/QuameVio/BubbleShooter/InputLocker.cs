using System;

namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// Which kinds of player input are allowed; tutorials narrow it, Reset allows everything again.
	/// </summary>
	public static class InputLocker
	{
		[Flags]
		public enum Inputs
		{
			NONE = 0,
			OTHER = 1 << 0,
			SHOOT = 1 << 1,
			SUPER = 1 << 2,
			PAUSE = 1 << 3,
			PLAY_LEVEL = 1 << 4,
			DECORATIONPURCHASE = 1 << 5,
			RAINBOWINGAME = 1 << 6,
			HORIZONTALZAPINGAME = 1 << 7,
			VERTICALZAPINGAME = 1 << 8,
			COLORCLEARINGAME = 1 << 9,
			MOREBUBBLESPREGAME = 1 << 10,
			SUPERFILLPREGAME = 1 << 11,
			STARSHOWERPREGAME = 1 << 12
		}

		private const Inputs all = (Inputs)~0;

		public static Inputs allowedInputs { get; set; } = all;

		public static bool AllInputAllowed { get { return allowedInputs == all; } }

		/// <summary>
		/// True when any of the given inputs is not allowed.
		/// </summary>
		public static bool IsLocked(Inputs inputs)
		{
			return (allowedInputs & inputs) != inputs;
		}

		public static void Reset()
		{
			allowedInputs = all;
		}
	}
}

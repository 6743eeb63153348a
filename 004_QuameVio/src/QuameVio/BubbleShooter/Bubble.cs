namespace QuameVio.BubbleShooter
{
	public static class Bubble
	{
		/// <summary>
		/// Bubble type ids, as in QuameVio.Lannodex.BubbleType; Dragonfly uses the butterfly id.
		/// </summary>
		public enum Type
		{
			Colored = 1,
			Chompy = 5,
			Stone = 8,
			Cover = 12,
			Dragonfly = 92
		}
	}
}

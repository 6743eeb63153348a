namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// Base of the pooled art a bubble shows under its art placement (see BaseBubble.SetArt).
	/// </summary>
	public class BubbleArtPoolable : BasePoolable
	{
	}
}

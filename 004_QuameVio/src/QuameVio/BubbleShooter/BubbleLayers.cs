namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// Board layers: back is the base layer 0, front the overlay layer 1.
	/// </summary>
	public enum BubbleLayers
	{
		front = 1,
		back = 0
	}
}

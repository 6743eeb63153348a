namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// Implement for behavior triggered when an adjacent bubble is scheduled to pop.
	/// </summary>
	public interface IHandleAdjacentBubbleScheduledToPop
	{
		/// <summary>
		/// Receives the neighbour that is scheduled to pop and its pop delay.
		/// </summary>
		void OnAdjacentBubbleScheduledToPop(IBubble bubble, float delay);
	}
}

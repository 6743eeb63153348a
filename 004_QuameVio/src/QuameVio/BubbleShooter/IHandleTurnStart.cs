namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// Handles the turn start.
	/// </summary>
	public interface IHandleTurnStart
	{
		/// <summary>
		/// Takes no arguments; an implementation keeps its own state between turns.
		/// </summary>
		void OnTurnStart();
	}
}

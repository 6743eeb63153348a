namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// Handles the turn end.
	/// </summary>
	public interface IHandleTurnEnd
	{
		/// <summary>
		/// Takes no arguments; an implementation keeps its own state between turns.
		/// </summary>
		void OnTurnEnd();
	}
}

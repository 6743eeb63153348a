namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// Implement this interface for behavior should be triggered when a
    /// bubble lands on the board.
    /// </summary>
    public interface IHandleBubbleLanded
    {
        /// <summary>
        /// Receives the bubble that has just landed on the board.
        /// </summary>
        void OnBubbleLanded(IBubble bubble);
    }
}

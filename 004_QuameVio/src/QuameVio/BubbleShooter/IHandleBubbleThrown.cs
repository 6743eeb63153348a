namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// Implement this interface for behavior which should be triggered when a
    /// bubble has been shot out of the cannon.
    /// </summary>
    public interface IHandleBubbleThrown
    {
        /// <summary>
        /// Receives the bubble that has just left the cannon.
        /// </summary>
        void OnBubbleThrown(IBubble bubble);
    }
}

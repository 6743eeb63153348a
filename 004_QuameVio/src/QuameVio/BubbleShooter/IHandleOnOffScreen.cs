namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// Implement this interface for behavior which should be triggered when a
    /// bubble enters or leaves the screen.
    /// </summary>
    public interface IHandleOnOffScreen
    {
        /// <summary>
        /// Enter and exit are separate calls, so an implementation must handle both.
        /// </summary>
        void HandleOnScreenEnter();

        void HandleOnScreenExit();
    }
}

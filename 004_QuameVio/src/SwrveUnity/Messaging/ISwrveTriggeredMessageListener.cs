namespace SwrveUnity.Messaging
{
    /// <summary>
    /// Listener interface to run callbacks for when user interaction controlled messages
    /// present their messages.
    /// </summary>
    public interface ISwrveTriggeredMessageListener
    {
        void OnMessageTriggered(SwrveMessage message);
        /// <summary>
        /// Lets the SDK ask the listener to close the message it is currently presenting.
        /// </summary>
        void DismissCurrentMessage();
    }
}

namespace SwrveUnity.Messaging
{
    /// <summary>
    /// Listener interface for In-App messages.
    /// </summary>
    public interface ISwrveMessageListener
    {
        /// <summary>
        /// Callback for when an in-app message will be shown.
        /// </summary>
        void OnShow (SwrveMessageFormat format);

        /// <summary>
        /// Callback for an in-app message is about to be shown when method returns.
        /// </summary>
        void OnShowing (SwrveMessageFormat format);

        /// <summary>
        /// Callback for when an in-app message is about to be dismissed.
        /// </summary>
        void OnDismiss (SwrveMessageFormat format);
    }

    /// <summary>
    /// Listener interface for conversations.
    /// </summary>
    public interface ISwrveConversationListener
    {
        /// <summary>
        /// Callback for when a conversation is shown.
        /// </summary>
        void OnShow ();

        /// <summary>
        /// Callback for when a conversation is dismissed.
        /// </summary>
        void OnDismiss ();
    }

    /// <summary>
    /// Listener interface for custom buttons to allow the developer to customise how to process
    /// the custom action string.
    /// </summary>
    public interface ISwrveCustomButtonListener
    {
        /// <summary>
        /// Callback to handle anticipated custom Button actions.
        /// </summary>
        void OnAction (string customAction);
    }

    /// <summary>
    /// Listener interface for install buttons to allow the developer to customise how to process
    /// the install.
    /// </summary>
    public interface ISwrveInstallButtonListener
    {
        /// <summary>
        /// Callback to handle Install Button actions.
        /// </summary>
        /// <param name="appStoreUrl">The full install URL.</param>
        /// <returns>Return <c>true</c> if the SDK should process the URL, <c>false</c> otherwise.</returns>
        bool OnAction (string appStoreUrl);
    }
}

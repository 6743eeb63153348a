using System;
using System.Collections.Generic;
using System.IO;

namespace SwrveUnity
{
    /// <summary>
    /// Listener interface for push notifications, to allow the developer
    /// to customise and control the reception and opening of push notifications 
    /// when they happen.
    /// </summary>
    public interface ISwrvePushNotificationListener
    {
        /// <summary>
        /// Notification callback to handle received notifications, normally as a settings
        /// update where <code>notificationJson</code> has no body data, but also in the case
        /// when a push notification is handled. 
        /// Thus callbacks to this method mean that a notification was handled in the app.
        /// </summary>
        /// <param name="notificationJson">The push payload with the event data</param>
        void OnNotificationReceived(Dictionary<string,object> notificationJson);

        /// <summary>
        /// Notification callback to handle when a push notification action has been
        /// taken (i.e. the user clicks on a push notification that has been fired).
        /// <code>notificationPayload</code> will be non-null if data was sent in the
        /// push payload.
        /// Thus callbacks to this method mean that a notification action was handled 
        /// in the app, which was originated from a system push notification.
        /// </summary>
        /// <param name="notificationJson">The push payload with the event data</param>
        void OnOpenedFromPushNotification(Dictionary<string,object> notificationJson);
    }

    /// <summary>
    /// Push notification provider used on Android.
    /// </summary>
    public enum AndroidPushProvider
    {
        /// <summary>
        /// Use Google GCM for push notifications.
        /// </summary>
        GOOGLE_GCM = 0,
        /// <summary>
        /// Use Amazon ADM for push notifications.
        /// </summary>
        AMAZON_ADM = 1,
        /// <summary>
        /// Use Google Firebase FCM for push notifications.
        /// </summary>
        GOOGLE_FIREBASE = 2,
        /// <summary>
        /// No push.
        /// </summary>
        NONE = 3,
    }

    /// <summary>
    /// Use this interface to implement your own way of saving data locally on the device.
    /// This could be useful to protect the data from event tampering, or to implement different
    /// ways of saving data on the device, for instance using operating system file system APIs.
    /// </summary>
    public interface ISwrveStorage
    {
        /// <summary>
        /// Save the data to persistent storage.
        /// </summary>
        /// <param name="tag">File name</param>
        /// <param name="data">Data to be saved</param>
        void Save(string tag, string data, string userId = null);

        /// <summary>
        /// Load the data from persistent storage.
        /// </summary>
        /// <param name="tag">File name</param>
        /// <returns></returns>
        string Load(string tag, string userId = null);

        /// <summary>
        /// Remove the data from persistent storage.
        /// </summary>
        /// <param name="tag">File name</param>
        void Remove(string tag, string userId = null);

        /// <summary>
        /// Set listener for secure storage failed errors.
        /// </summary>
        /// <param name="callback">Callback.</param>
        void SetSecureFailedListener(Action callback);

        /// <summary>
        /// Save data using the secure shared encrypted preferences.
        /// </summary>
        /// <param name="tag">Tag.</param>
        /// <param name="data">Data.</param>
        /// <param name="userId">User identifier.</param>
        void SaveSecure(string tag, string data, string userId = null);

        /// <summary>
        /// Load the specified secure data.
        /// </summary>
        /// <returns>The secure.</returns>
        /// <param name="tag">Tag.</param>
        /// <param name="userId">User identifier.</param>
        string LoadSecure(string tag, string userId = null);
    }
}

using System;
using System.Collections.Generic;
using UnityEngine;
using Facebook.Unity;
using UnityEngine.UI;
using QuameVio.ServerService;

namespace QuameVio.Frameworks {

	/// <summary>
	/// Contract for the Facebook service. InitService must run once at game boot, and IsInitialized
	/// reports when it has finished. Login and friend loading are asynchronous: their outcome
	/// arrives through the events below or through callbacks, not through return values. UserID and
	/// UserName give an empty string while the user is logged out. Friends is filled by
	/// UpdateFriendsList, and DidGetFriendsRun reports whether that has run at least once this
	/// session. Request, feed, and Graph calls hand their result to a FacebookDelegate from the
	/// Facebook SDK for Unity. Most optional parameters default to null or an empty string, so
	/// implementations must treat those as "not given" rather than as values to send.
	/// </summary>
	public interface IFacebookService : IService {

		//Facebook events for the project that are global to the service itself	
		event Action FacebookInitDoneEvent;
		/// <summary>
		/// Raised with a bool flag when Facebook asks the game to hide or show itself, for example
		/// while an SDK dialog covers the screen. Subscribers pause or resume based on the flag.
		/// </summary>
		event Action<bool> FacebookHideUnityEvent;

		//Facebook events for the project related to login
		event Action LoginStartedEvent;
		/// <summary>
		/// Raised once a login started with Login completes. Subscribe before calling Login so the
		/// event is not missed.
		/// </summary>
		event Action LoginSuccessEvent;
		/// <summary>
		/// Raised when the user backs out of the login flow. This is separate from failure, so the
		/// UI can return quietly without showing an error.
		/// </summary>
		event Action LoginCancelledEvent;
		/// <summary>
		/// Raised with an error message when login fails. For each login attempt, expect exactly
		/// one of success, cancel, or failure.
		/// </summary>
		event Action<String> LoginFailedEvent;

		//Facebook events for the project related to friend data
		event Action FriendsListUpdated;
		//Must be called once on game boot
		void InitService ();

		/// <summary>
		/// Gets a value indicating whether this <see cref="QuameVio.Frameworks.IFacebookService"/> is initialized.
		/// <para>For use in-game</para>
		/// </summary>
		/// <value><c>true</c> if is initialized; otherwise, <c>false</c>.</value>
		bool IsInitialized { get; }

		/// <summary>
		/// Gets a value indicating whether this <see cref="QuameVio.Frameworks.IFacebookService"/> is logged in.
		/// <para>For use in-game</para>
		/// </summary>
		/// <value><c>true</c> if is logged in; otherwise, <c>false</c>.</value>
		bool IsLoggedIn { get; }

		//Login user asynchronously if not already logged in
		//Remember to sign up for the SignupEvents for the async process
		/// <summary>
		/// Login the user asynchronously, if the user is not already logged in.
		/// <para>The remote login process is asynchronous, remember to subscribe to login events</para>
		/// <para>For use in-game</para>
		/// </summary>
		/// <param name="permissions">Three permission strings for the login process</param>
		/// <example> 
		/// <code>
		///   //Login program
		/// 	void OnClick ()
		/// 	{
		/// 		//Setup three permissions
		/// 		string[] permissions = {"public_profile", "email", "user_friends"};
		/// 		
		/// 		//Begin login process and pass in three permissions
		/// 		Login (permissions);
		/// 	}
		/// </code>
		/// </example>
		void Login (string[] permissions);

		/// <summary>
		/// Gets name of the user that Facebook SDK associates with the passed-in Facebook Id. 
		/// <para><paramref name="callback"/> will be called once the lookup may be done</para>
		/// </summary> 
		/// <param name="userId">The Facebook Id of the user to look up</param>
		/// <example> 
		/// <code>
		///  //Get the name of the first user from our three user dictionary
		/// 	void OnClick ()
		/// 	{
		/// 		FacebookService.Instance.GetUserName(usersOfInterest,
		/// 		(friendName) =>
		/// 		{
		/// 			//This function will be called once our request from the Facebook server is complete
		/// 			Debug.Log(friendName);
		///
		/// 			//You can also add code to handle the data here
		/// 			//...
		///
		/// 		});
		/// 	}
		/// </code>
		/// </example>
		void GetUserName(string userId, Action<string> callback);

		/// <summary>
		/// Action that tells the FacebookService to check its permissions
		/// <para>For use in-game</para>
		/// </summary> 
		/// <param name="permissions">String array of permissions for the Facebook child app</param>
		/// <param name="askNow">Request permission now or later</param>
		/// <param name="callback">After the service finished. Receive true or false</param>
		/// <example> 
		/// <code>
		/// 	//Script attached to a login button
		/// 	void OnClick ()
		/// 	{
		/// 		//Set up permissions for the Facebook child app
		/// 		String[] permissions = {"publish_actions", "user_friends", "email"};
		///
		/// 		//Message the permission checking function in the service
		/// 		FacebookService.Instance.CheckPermission(permissions,  true,
		/// 			(result) => //Service replies with name and permission result
		/// 			{
		/// 				//Write to the log if permissions are set or not
		/// 				if (result)
		/// 					Debug.Log("All is good, we have the right permissions");
		/// 				else
		/// 					Debug.Log("All is not good, we do not have all of the required permissions");
		/// 			});
		/// 		
		/// 	}
		/// </code>
		/// </example>
		void CheckPermission (string[] permissions, bool askNow, Action<bool> callback);

		/// <summary>
		/// Log out of the facebook child app.
		/// <para>For use in-game</para>
		/// </summary> 
		/// <example> 
		/// <code>
		/// 	//Script attached to a button
		/// 	void OnClick ()
		/// 	{
		/// 		//Log out of Facebook
		/// 		FacebookService.Instance.LogOut();
		/// 	}
		/// </code>
		/// </example>
		void LogOut ();

		/// <summary>
		/// Gets or sets whether to show debug output.
		/// <para>For use in-game</para>
		/// </summary>
		bool ShowDebugOutput { get; set; }

		/// <summary>
		/// Get the user id or empty string if not logged in
		/// <para>For use in-game</para>
		/// </summary>
		string UserID { get;}

		/// <summary>
		/// Get the user name or empty string if not logged in
		/// <para>For use in-game</para>
		/// </summary>
		string UserName { get;}

		/// <summary>
		/// Posts to the authenticated users wall. If to is specified, it will post to that friend's wall.
		/// The return dictionary contains the following keys:
		/// message
		/// name
		/// caption
		/// description
		/// link
		/// picture
		/// ref
		/// source
		/// 
		/// For more information about these fields, including limits, see: https://developers.facebook.com/docs/graph-api/reference/v2.8/user/feed#publish
		/// </summary>
		void Feed(string toId = "", Uri link = null, string linkName = "",
			string linkCaption = "", string linkDescription = "", Uri picture = null,
			string mediaSource = "", FacebookDelegate<IShareResult> callback = null);

		/// <summary>
		/// Check if the service has run at least once in this game session.
		/// <para>For use in-game</para>
		/// </summary>
		bool DidGetFriendsRun { get; }

		/// <summary>
		/// Access the Facebook Friend Service and pull down new data.
		/// <para>For use in-game</para>
		/// </summary> 
		void UpdateFriendsList();

		/// <summary>
		/// Creates a dictionary of Facebook friends.
		/// <para><paramref name="UpdateFriendsList"/> gets populated with data from a service.</para>
		/// <para><paramref name="Friends"/> gets populated by <paramref name="UpdateFriendsList"/>'s return.</para>
		/// <para>For use in-game</para>
		/// </summary> 
		Dictionary<string, string> Friends { get; }

		/// <summary>
		/// Launches the Facebook invite friend dialog box
		/// <para>Returns a bool if the operation succeeded</para>
		/// <para>For use in-game</para>
		/// </summary>
		/// <example> 
		/// <code>
		/// 	//Script attached to a button
		/// 	void OnClick ()
		/// 	{
		/// 		//Crate some text
		/// 		String message = "Come play Spacious Schedules with me!";
		/// 		String title = "You should try our new game!";
		/// 		
		/// 		//Tell the Facebook service to display the invite friend dialog box
		/// 		FacebookService.Instance.InviteFriends(message, title);
		/// 		
		/// 	}
		/// </code>
		/// </example>
		void InviteFriends(string message, string title, Action<bool> callback = null);

		/// <summary>
		/// Retrieves a profile picture from the specified user id
		/// <para>Returns a texture and the user's normalied name</para>
		/// <para>The service will likely return its result via a callback</para>
		/// <para>For use in-game</para>
		/// </summary> 
		void GetProfilePicture(string p_userId, Action<string, Texture2D> callback = null);

		/// <summary>
		/// Tells the FacebookService to execute a Graph API call to mine Facebook for data
		/// <para>For use in-game</para>
		/// </summary> 
		void CallAPI(string path, HttpMethod method, FacebookDelegate<IGraphResult> callback, IDictionary<string, string> data);

		/// <summary>
		/// Starts a request form that enables a user to request that their friends install your app through one of several ways. 
		/// These include Apprequests, Requests, Invites,or the objects that PopupFacebook.
		/// The returned value for RequestId is the standard Unity SDK value which is a GUID sequence
		/// </summary>
		/// <param name="message">The message string.</param>
		/// <param name="title">Title, default is set to "facebook-games".</param>
		/// <param name="to">This is an optional string that can represent a user a user id to send that user this request to.</param>
		/// <param name="filters">This filter allows you to control the delivery audience. The currently accepted filter strings are app_users/app_non_users.</param>
		/// <param name="excludeIds">This optional parameter excludes the following play ids from the request recipients.</param>
		/// <param name="maxRecipients">This optional parameter allows you to set the max number of people who can receive this request.</param>
		/// <param name="data">This optional string allows you to store and retrieve data inside the request.</param>
		/// 
		/// <param name="callback">
		/// This is a <see cref="FacebookDelegate`1"/> which is an implementation of <see cref="Action`1"/> or:
		/// <code>FacebookDelegate&lt;GraphResult&gt;(GraphResult result);</code>
		/// The result's parameter of a callback that is executed after the api call returns, 
		/// it contains the information passed back by Facebook and functions to actually activate permissions on the user.
		/// For more information please see:
		/// https://developers.facebook.com/docs/games_app_requests/
		/// </param>
		/// <param > An example on how can also see the Api Sample in the games examples.</param>
		void AppRequest(string message, string[] to = null, List<object> filters = null,
			string[] excludeIds = null, int? maxRecipients = null, string data = "", string title = "",
			FacebookDelegate<IAppRequestResult > callback = null);

		/// <summary>
		/// Starts a request from that enables a user to request that their friends install your app through one of several ways. 
		/// These include Apprequests, Requests, Invites,or the objects that PopupFacebook.
		/// The returned value for RequestId is the standard Unity SDK value which is a GUID sequence
		/// </summary>
		/// <param name="message">The message string.</param>
		/// <param name="title">Title, default is set to "facebook-games".</param>
		/// <param name="actionType">The action type could be one of many standard Open Graph actions that your app has been configured to accept. Some examples are send, ask_for, Scores, guide, etc.</param>
		/// <param name="objectId">This is the objectId of the OpenGraph Object you have created.</param>
		/// <param name="filters">This filter allows you to control the delivery audience. The currently accepted filter strings are app_users/app_non_users/app_users_or_non_users.</param>
		/// <param name="excludeIds">This optional parameter excludes the following play ids from the request recipients.</param>
		/// <param name="maxRecipients">This optional parameter allows you to set the max number of people who can receive this request.</param>
		/// <param name="data">This optional string allows you to store and retrieve data inside the request.</param>
		/// <param name="callback">
		/// This is a <see cref="FacebookDelegate`1"/> which is an implementation of <see cref="Action`1"/> or:
		/// <code>FacebookDelegate&lt;GraphResult&gt;(GraphResult result);</code>
		/// The result's parameter of a callback that is executed after the api call returns, 
		/// it contains the information passed back by Facebook and functions to actually activate permissions on the user.
		/// For more information please see:
		/// https://developers.facebook.com/docs/games_app_requests/
		/// </param>
		/// <param > An example on how can also see the Api Sample in the games examples.</param>
		void AppRequest(string message, OGActionType actionType, string objectId, List<object> filters = null,
			string[] excludeIds = null, int? maxRecipients = null, string data = "", string title = "",
			FacebookDelegate<IAppRequestResult > callback = null);

		/// <summary>
		/// Starts a request form that enables a user to request that their friends install your app through one of several ways. 
		/// These include Apprequests, Requests, Invites,or the objects that PopupFacebook.
		/// The returned value for RequestId is the standard Unity SDK value which is a GUID sequence
		/// </summary>
		/// <param name="message">The message string.</param>
		/// <param name="title">Title, default is set to "facebook-games".</param>
		/// <param name="actionType">The action type could be one of many standard Open Graph actions that your app has been configured to accept. Some examples are send, ask_for, Scores, guide, etc.</param>
		/// <param name="objectId">This is the objectId of the OpenGraph Object you have created.</param>
		/// <param name="toList">This optional parameter allows you to solicit contributions from the specified users.</param>
		/// <param name="data">This optional string allows you to store and retrieve data inside the request.</param>
		/// <param name="callback">
		/// This is a <see cref="FacebookDelegate`1"/> which is an implementation of <see cref="Action`1"/> or:
		/// <code>FacebookDelegate&lt;GraphResult&gt;(GraphResult result);</code>
		/// The result's parameter of a callback that is executed after the api call returns, 
		/// it contains the information passed back by Facebook and functions to actually activate permissions on the user.
		/// For more information please see:
		/// https://developers.facebook.com/docs/games_app_requests/
		/// </param>
		/// <param > An example on how can also see the Api Sample in the games examples.</param>
		void AppRequest(string message, OGActionType actionType, string objectId, string[] toList = null, string data = "",
			string title = "", FacebookDelegate<IAppRequestResult > callback = null);

		/// <summary>
		/// Asks all friends who play the app if they have a game item to send.
		///
		/// This convenience function optimizes passing around App Requests to friends and app users.
		/// It uses 'from_non_players' filter
		/// </summary>
		/// <param name="message">The message string.</param>
		/// <param name="item">A game item to send.</param>
		/// <param name="title">Title, default is set to "facebook-games".</param>
		/// <param name="data">This string allows you to store and retrieve data inside the request.</param>
		void AskAllFriendsWhoPlayAppFor(string message,
										string item,
										string title,
										string data,
										FacebookDelegate<IAppRequestResult> callback);
		
		/// <summary>
		/// Sends an app request to the specified friend ids with the given message, title, and data.
		/// <para>Friend ids specify the receipients of the request.</para>
		/// 
		/// <para>This convenience function optimizes passing around App Requests to
		/// the specified users and gift a game item to those users' friends and app users.
		/// Pass an item to display a gifting success message. Does the following:
		/// 1. Sends App Requests to specified users whom are app users.
		/// 2. Sends App Requests to specified users whom are not app users if they have friends on facebook whom are.
		/// 3. Sends a success message once the requests are sent that states how many friends were sent the request
		/// and how many specified users with friends already had friends which were app users.
		/// 4. Implements a filtering parameter that will filter by 'from_friends' in the instance
		/// that no player ids to request exist to reap the benefit of app users.</para>
		/// </summary>
		/// <param name="message">The message string.</param>
		/// <param name="item">A game item to send.</param>
		/// <param name="friendIds">Facebook Ids to represent the players recieving this request.</param>
		/// <param name="title">Title, default is set to "facebook-games".</param>
		/// <param name="data">This string allows you to store and retrieve data inside the request.</param>
		/// <param name="callback"> 
		/// This is a <see cref="FacebookDelegate`1"/> which is an implementation of <see cref="Action`1"/> or:
		/// <code>FacebookDelegate&lt;GraphResult&gt;(GraphResult result);</code>
		/// The result's parameter of a callback that is executed after the api call returns, 
		/// it contains the information passed back by Facebook and functions to actually activate permissions on the user.
		/// For more information please see:
		/// https://developers.facebook.com/docs/games_app_requests/
		/// </param>
		void SendItemToFriends(string message,
							string item,
							string[] friendIds,
							string data,
							string title,
							FacebookDelegate<IAppRequestResult> callback);
		
		/// <summary>
		/// Gets app requests for the logged in user.
		/// <para>A more convenient overload for the Facebook overload GetAppRequests(callback, limit)</para>
		/// </summary>
		/// <param name="callback">This is a <see cref="FacebookDelegate`1"/> which is an implementation of <see cref="Action`1"/> or:
		/// <code>FacebookDelegate&lt;GraphResult&gt;(GraphResult result);</code>
		/// The result's parameter of a callback that is executed after the api call returns, 
		/// it contains the information passed back by Facebook and functions to actually activate permissions on the user.
		/// For more information please see:
		/// https://developers.facebook.com/docs/games_app_requests/
		/// </param>
		void GetAppRequests(FacebookDelegate<IGraphResult> callback);
		
		/// <summary>
		/// Delete a request based off of the given messageId.
		/// </summary>
		/// /// <param name="callback">This is a <see cref="FacebookDelegate`1"/> which is an implementation of <see cref="Action`1"/> or:
		/// <code>FacebookDelegate&lt;GraphResult&gt;(GraphResult result);</code>
		/// The result's parameter of a callback that is executed after the api call returns, 
		/// it contains the information passed back by Facebook and functions to actually activate permissions on the user.
		/// For more information please see:
		/// https://developers.facebook.com/docs/games_app_requests/
		/// </param>
		void DeleteMessageId(string messageId, FacebookDelegate<IGraphResult> callback);
	}
}

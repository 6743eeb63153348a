/*
 * Contract for the Facebook-backed social service. Callers subscribe to events for initialization,
 * Unity hide state, each login outcome, logout and friends-list refresh. Most operations return
 * nothing and report results through callbacks typed with the Facebook SDK's result interfaces.
 * IsInitialized, IsLoggedIn and DidGetFriendsRun let callers inspect state without waiting for an
 * event.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Facebook.Unity;
using QuameVio.ServerService;

namespace QuameVio.Social
{
	public interface IFacebookService : IService
	{
		event Action FacebookInitDoneEvent;
		event Action<bool> FacebookHideUnityEvent;
		event Action LoginStartedEvent;
		event Action LoginSuccessEvent;
		event Action LoginCancelledEvent;
		/// <summary>
		/// Only the failure event carries data, a string. The other login events carry nothing.
		/// </summary>
		event Action<string> LoginFailedEvent;
		event Action LogoutEvent;
		event Action FriendsListUpdated;

		void InitService();
		bool IsInitialized{get;}
		bool IsLoggedIn{get;}
		void Login(string[] permissions);
		void GetUserName(string userId, Action<string> callback);
		/// <summary>
		/// The answer comes back as a bool through the callback, not as a return value.
		/// </summary>
		void CheckPermission(string[] permissions, bool askNow, System.Action<bool> callback);
		void LogOut();
		bool ShowDebugOutput{get;set;}
		string UserID { get; }
		string UserName { get; }
		/// <summary>
		/// Every parameter is optional: string parameters default to empty, and the Uri and
		/// callback parameters default to null.
		/// </summary>
		void Feed(string toId = "", Uri link = null, string linkName = "", string linkCaption = "", string linkDescription = "", Uri picture = null, string mediaSource = "", FacebookDelegate<IShareResult> callback = null);
		bool DidGetFriendsRun { get; }
		void UpdateFriendsList();
		Dictionary<string, string> Friends { get; }
		void InviteFriends(string message, string title, Action<bool> callback = null);
		void GetProfilePicture(string p_userId, Action<string, Texture2D> callback = null);
		/// <summary>
		/// Raw Graph call: path, HTTP method and form data go in, and the IGraphResult arrives
		/// through the callback. The data parameter has no default and must always be passed.
		/// </summary>
		void CallAPI(
			string path,
			HttpMethod method,
			FacebookDelegate<IGraphResult> callback,
			IDictionary<string, string> data
			);
		/// <summary>
		/// First of three AppRequest overloads: recipients by id list plus filters, exclusions and
		/// a maximum recipient count.
		/// </summary>
		void AppRequest(
			string message,
			string[] to = null,
			List<object> filters = null,
			string[] excludeIds = null,
			int? maxRecipients = null,
			string data = "",
			string title = "",
			FacebookDelegate<IAppRequestResult> callback = null
			);
		/// <summary>
		/// Ties the request to an Open Graph action type and object id, still choosing recipients
		/// through filters and exclusions.
		/// </summary>
		void AppRequest(
			string message,
			OGActionType actionType,
			string objectId,
			List<object> filters = null,
			string[] excludeIds = null,
			int? maxRecipients = null,
			string data = "",
			string title = "",
			FacebookDelegate<IAppRequestResult> callback = null
			);
		/// <summary>
		/// Action and object as well, but with an explicit recipient list instead of filters.
		/// </summary>
		void AppRequest(
			string message,
			OGActionType actionType,
			string objectId,
			string[] toList = null,
			string data = "",
			string title = "",
			FacebookDelegate<IAppRequestResult> callback = null
			);
		void AskAllFriendsWhoPlayAppFor(string message, string item, string title, string data, FacebookDelegate<IAppRequestResult> callback);
		/// <summary>
		/// Sends to the given friend ids. The call above it takes no id list.
		/// </summary>
		void SendItemToFriends(string message, string item, string[] friendIds, string data, string title, FacebookDelegate<IAppRequestResult> callback);
		void GetAppRequests(FacebookDelegate<IGraphResult> callback);
		void DeleteMessageId(string messageId, FacebookDelegate<IGraphResult> callback);
	}
}

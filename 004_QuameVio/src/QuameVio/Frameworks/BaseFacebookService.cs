using System;
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;

namespace QuameVio.Frameworks
{
	/// <summary>
	/// The Facebook service over the Facebook SDK: start-up, login with its events, the player's
	/// name and friends (id to name), pictures, graph calls and app requests.
	/// </summary>
	public class BaseFacebookService : IFacebookService
	{
		public event Action FacebookInitDoneEvent;
		public event Action<bool> FacebookHideUnityEvent;
		public event Action LoginStartedEvent;
		public event Action LoginSuccessEvent;
		public event Action LoginCancelledEvent;
		public event Action<string> LoginFailedEvent;
		public event Action<string> ShareScoreFailedEvent;
		public event Action FriendsListUpdated;

		public BaseFacebookService()
		{
			Friends = new Dictionary<string, string>();
		}

		public bool IsInitialized { get { return FB.IsInitialized; } }

		public bool IsLoggedIn { get { return FB.IsLoggedIn; } }

		public bool ShowDebugOutput { get; set; }

		public string UserID { get { return AccessToken.CurrentAccessToken != null ? AccessToken.CurrentAccessToken.UserId : null; } }

		public string UserName { get; private set; }

		public bool DidGetFriendsRun { get; private set; }

		public Dictionary<string, string> Friends { get; private set; }

		public void InitService()
		{
			// When the SDK is already up, FB.Init is not called again, but the done event is still
			// raised so listeners carry on.
			if (FB.IsInitialized)
			{
				FacebookInitDoneEvent?.Invoke();
				return;
			}
			// The second callback reports whether Unity is being shown while the SDK covers it.
			FB.Init(() => FacebookInitDoneEvent?.Invoke(), isUnityShown => FacebookHideUnityEvent?.Invoke(isUnityShown));
		}

		public void Login(string[] permissions)
		{
			LoginStartedEvent?.Invoke();
			FB.LogInWithReadPermissions(permissions, result =>
			{
				// Cancel is checked first. An answer with no error but no login still counts as a
				// failure, and the error passed on may be empty.
				if (result.Cancelled)
					LoginCancelledEvent?.Invoke();
				else if (!string.IsNullOrEmpty(result.Error) || !FB.IsLoggedIn)
					LoginFailedEvent?.Invoke(result.Error);
				else
					OnLoggedIn();
			});
		}

		public virtual void LogOut()
		{
			FB.LogOut();
			// Clears the cached name and friends so the next login does not see this user's data.
			UserName = null;
			Friends.Clear();
			DidGetFriendsRun = false;
		}

		public void GetUserName(string userId, Action<string> callback)
		{
			// The callback gets null when the call fails or no string name comes back.
			CallAPI("/" + userId + "?fields=name", HttpMethod.GET, result => callback(GetString(result, "name")));
		}

		public void CheckPermission(string[] permissions, bool askNow, Action<bool> callback)
		{
			CallAPI("/me/permissions", HttpMethod.GET, result =>
			{
				var granted = new HashSet<string>();
				object data;
				// On an error or a missing data list, granted stays empty, so hasAll is true only
				// for an empty permissions array.
				if (string.IsNullOrEmpty(result.Error) && result.ResultDictionary.TryGetValue("data", out data) && data is IEnumerable<object>)
				{
					foreach (var entry in (IEnumerable<object>)data)
					{
						var permission = entry as IDictionary<string, object>;
						if (permission != null && Equals(permission["status"], "granted"))
							granted.Add(permission["permission"].ToString());
					}
				}
				bool hasAll = Array.TrueForAll(permissions, granted.Contains);
				if (!hasAll && askNow)
				{
					// Missing permissions start a new login asking for them. The callback then
					// reports that login's outcome, not a fresh check of the grants.
					FB.LogInWithReadPermissions(permissions, login => callback(string.IsNullOrEmpty(login.Error) && !login.Cancelled));
					return;
				}
				callback(hasAll);
			});
		}

		public void Feed(string toId = "", Uri link = null, string linkName = "", string linkCaption = "", string linkDescription = "", Uri picture = null, string mediaSource = "", FacebookDelegate<IShareResult> callback = null)
		{
			FB.FeedShare(toId, link, linkName, linkCaption, linkDescription, picture, mediaSource, result =>
			{
				// A share error raises ShareScoreFailedEvent, and the callback gets the result
				// either way.
				if (!string.IsNullOrEmpty(result.Error))
					ShareScoreFailedEvent?.Invoke(result.Error);
				callback?.Invoke(result);
			});
		}

		/// <summary>
		/// Reads the friends who play the game into Friends, then raises FriendsListUpdated.
		/// </summary>
		public void UpdateFriendsList()
		{
			CallAPI("/me/friends?fields=id,name&limit=5000", HttpMethod.GET, result =>
			{
				object data;
				if (string.IsNullOrEmpty(result.Error) && result.ResultDictionary.TryGetValue("data", out data) && data is IEnumerable<object>)
				{
					// Friends is cleared only after a good answer, so a failed read keeps the
					// previous list. For a repeated id, the last name wins.
					Friends.Clear();
					foreach (var entry in (IEnumerable<object>)data)
					{
						var friend = entry as IDictionary<string, object>;
						if (friend != null)
							Friends[friend["id"].ToString()] = friend["name"].ToString();
					}
				}
				else
				{
					Debug.LogWarning("Facebook friends not read: " + result.Error);
				}
				// Set and raised on failure too, so listeners learn the read finished, not that it
				// succeeded.
				DidGetFriendsRun = true;
				FriendsListUpdated?.Invoke();
			});
		}

		public void InviteFriends(string message, string title, Action<bool> callback = null)
		{
			// The callback gets true only when there is no error and the dialog was not cancelled.
			FB.AppRequest(message, null, new List<object> { "app_non_users" }, null, null, "", title, result => callback?.Invoke(string.IsNullOrEmpty(result.Error) && !result.Cancelled));
		}

		/// <summary>
		/// The callback gets the user id and the picture, null when it could not be had.
		/// </summary>
		public void GetProfilePicture(string p_userId, Action<string, Texture2D> callback = null)
		{
			CallAPI("/" + p_userId + "/picture?type=square&redirect=false", HttpMethod.GET, result =>
			{
				object data;
				var picture = result.ResultDictionary.TryGetValue("data", out data) ? data as IDictionary<string, object> : null;
				// Any error, a missing url, or no CoroutineRunner gives the callback a null
				// picture at once.
				if (!string.IsNullOrEmpty(result.Error) || picture == null || !picture.ContainsKey("url") || CoroutineRunner.Instance == null)
					callback?.Invoke(p_userId, null);
				else
					CoroutineRunner.Instance.StartCoroutine(DownloadPicture(p_userId, picture["url"].ToString(), callback));
			});
		}

		public void CallAPI(string path, HttpMethod method, FacebookDelegate<IGraphResult> callback, IDictionary<string, string> data = null)
		{
			if (ShowDebugOutput)
				Debug.Log("Facebook " + method + " " + path);
			FB.API(path, method, callback, data);
		}

		public void AppRequest(string message, string[] to = null, List<object> filters = null, string[] excludeIds = null, int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
		{
			FB.AppRequest(message, to, filters, excludeIds, maxRecipients, data, title, callback);
		}

		public void AppRequest(string message, OGActionType actionType, string objectId, List<object> filters = null, string[] excludeIds = null, int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
		{
			FB.AppRequest(message, null, filters, excludeIds, maxRecipients, data, title, callback);
		}

		public void AppRequest(string message, OGActionType actionType, string objectId, string[] toList = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
		{
			FB.AppRequest(message, actionType, objectId, toList, data, title, callback);
		}

		public void AskAllFriendsWhoPlayAppFor(string message, string item, string title, string data, FacebookDelegate<IAppRequestResult> callback)
		{
			// Asks every id now in Friends, so it depends on UpdateFriendsList having run. An
			// empty Friends sends an empty recipient list.
			AppRequest(message, OGActionType.ASKFOR, item, new List<string>(Friends.Keys).ToArray(), data, title, callback);
		}

		public void SendItemToFriends(string message, string item, string[] friendIds, string data, string title, FacebookDelegate<IAppRequestResult> callback)
		{
			AppRequest(message, OGActionType.SEND, item, friendIds, data, title, callback);
		}

		public void GetAppRequests(FacebookDelegate<IGraphResult> callback)
		{
			CallAPI("/me/apprequests", HttpMethod.GET, callback);
		}

		public void DeleteMessageId(string messageId, FacebookDelegate<IGraphResult> callback = null)
		{
			CallAPI("/" + messageId, HttpMethod.DELETE, callback);
		}

		/// <summary>
		/// After a login: reads the player's name and friends, then raises LoginSuccessEvent.
		/// </summary>
		protected virtual void OnLoggedIn()
		{
			// Both reads answer later, so LoginSuccessEvent is raised before they do and UserName
			// and Friends may still be empty then.
			GetUserName(UserID, name => UserName = name);
			UpdateFriendsList();
			LoginSuccessEvent?.Invoke();
		}

		protected static string GetString(IGraphResult result, string key)
		{
			object value;
			// Null on an error, a missing key or a value that is not a string.
			return string.IsNullOrEmpty(result.Error) && result.ResultDictionary.TryGetValue(key, out value) ? value as string : null;
		}

		private static IEnumerator DownloadPicture(string userId, string url, Action<string, Texture2D> callback)
		{
			var request = new WWW(url);
			yield return request;
			// The texture is passed only when the download had no error. Otherwise the picture is
			// null.
			callback?.Invoke(userId, string.IsNullOrEmpty(request.error) ? request.texture : null);
		}
	}
}

// Stands in for the Facebook SDK for Unity (Facebook.Unity). Sign-in is not rebuilt: FB initialises, every login is refused so the
// player stays logged out, and graph, request and share calls answer with an error result on the next frame. App events are
// logged; nothing is sent.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void FacebookDelegate<T>(T result) where T : IResult;
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);

    public enum HttpMethod { GET, POST, DELETE }
    public enum OGActionType { SEND, ASKFOR, TURN }

    public interface IResult
    {
        string Error { get; }
        IDictionary<string, object> ResultDictionary { get; }
        string RawResult { get; }
        bool Cancelled { get; }
    }

    public interface IGraphResult : IResult { }
    public interface IAppRequestResult : IResult { }
    public interface IShareResult : IResult { }
    public interface ILoginResult : IResult { }

    class ErrorResult : IGraphResult, IAppRequestResult, IShareResult, ILoginResult
    {
        public ErrorResult(string error) { Error = error; }
        public string Error { get; private set; }
        public IDictionary<string, object> ResultDictionary { get; } = new Dictionary<string, object>();
        public string RawResult { get { return "{\"error\":\"" + Error + "\"}"; } }
        public bool Cancelled { get { return false; } }
    }

    public class AccessToken
    {
        // Stays null: no login succeeds.
        public static AccessToken CurrentAccessToken { get; private set; }
        public string UserId { get; private set; }
    }

    public static class FB
    {
        const string NoSignIn = "Facebook sign-in is not available";

        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null)
        {
            IsInitialized = true;
            Debug.Log("Facebook: initialised (stand-in, no sign-in)");
            if (onInitComplete != null)
                PlayerLoop.Schedule(0f, () => onInitComplete());
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            Answer(callback, "login");
        }

        public static void LogOut() { }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            Answer(callback, "graph " + method + " " + query);
        }

        public static void AppRequest(string message, OGActionType? actionType, string objectId, IEnumerable<string> to, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
        {
            Answer(callback, "app request");
        }

        public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
        {
            Answer(callback, "app request");
        }

        public static void FeedShare(string toId = "", Uri link = null, string linkName = "", string linkCaption = "", string linkDescription = "", Uri picture = null, string mediaSource = "", FacebookDelegate<IShareResult> callback = null)
        {
            Answer(callback, "share");
        }

        public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
        {
            Debug.Log("Facebook: app event " + logEvent + (valueToSum.HasValue ? " " + valueToSum.Value : ""));
        }

        static void Answer<T>(FacebookDelegate<T> callback, string what) where T : IResult
        {
            Debug.Log("Facebook: " + what + " refused: " + NoSignIn);
            if (callback != null)
                PlayerLoop.Schedule(0f, () => callback((T)(IResult)new ErrorResult(NoSignIn)));
        }
    }

    public static class Utilities
    {
        public static bool TryGetValue<T>(this IDictionary<string, object> dictionary, string key, out T value)
        {
            object found;
            if (dictionary.TryGetValue(key, out found) && found is T)
            {
                value = (T)found;
                return true;
            }
            value = default(T);
            return false;
        }
    }
}

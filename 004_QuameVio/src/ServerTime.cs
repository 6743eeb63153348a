/*
 * Fetches the current time from the Date header of public web servers, then extrapolates it
 * locally with a stopwatch. A startup hook creates a persistent GameObject that carries this
 * component. Its Awake starts a loop that, while no time has been fetched, launches a fetch on
 * each interval if the network is reachable and no fetch is running. The fetch coroutine tries the
 * servers in order and reports to OnTimeFetched, which stores seconds since the Unix epoch with
 * the stopwatch reading and raises ServerTimeFetchedEvent. All state is static, so callers read
 * GetCurrentServerDateTime without an instance.
 */
using System.Collections;
using System.Diagnostics;
using UnityEngine;
using System;

/// <summary>
/// Provides the current time as reported by the Date header of public web servers.
/// 
/// Kept alive by a small GameObject added to the hierarchy by RuntimeInitializeOnLoad attribute.
/// Loops every 5 seconds until it's confirmed that server time has been fetched and then stops.
/// </summary>
public class ServerTime : MonoBehaviour
{
	public static event Action ServerTimeFetchedEvent;
	
    /// <summary>
    /// Servers are tried in order; a later one is used only when an earlier response lacks a Date
    /// header.
    /// </summary>
    private static string[] urls = new []
    {
        "http://time.windows.com",
        "https://time.google.com"
    };

    private static bool m_isServerTimeFetched = false;
    private static long serverTime = 0;
    /// <summary>
    /// Stopwatch seconds at the moment serverTime was stored; time elapsed since then is added to
    /// serverTime.
    /// </summary>
    private static double lastUpdatedServerTime = 0;
    private static System.Diagnostics.Stopwatch m_stopWatch;


    public static bool isServerTimeFetched
	{
        get { return m_isServerTimeFetched; }
        private set { m_isServerTimeFetched = value; }
    }

	private static bool isFetchingServerTime { get; set; }

    /// <summary>
    /// Created and started on first access, so elapsed time counts from that first read rather than
    /// from app start.
    /// </summary>
    private static System.Diagnostics.Stopwatch stopWatch
	{
        get
        {
            if (m_stopWatch == null)
			{
                m_stopWatch = new System.Diagnostics.Stopwatch();
                m_stopWatch.Start();
            }

            return m_stopWatch;
        }
    }

	void Awake()
	{
		StartCoroutine(UpdateLoop(5.0f));
	}

	private void OnTimeFetched(bool success, long secondsSinceEpoch)
	{
        if (success)
        {
            isServerTimeFetched = true;
            serverTime = secondsSinceEpoch;
            lastUpdatedServerTime = stopWatch.Elapsed.TotalSeconds;

            if (ServerTimeFetchedEvent != null)
            {
                ServerTimeFetchedEvent();
            }
        }

        // Cleared on both success and failure, so the update loop can start another attempt.
        isFetchingServerTime = false;
    }

    private void FetchServerTime()
    {
        isFetchingServerTime = true;
        StartCoroutine(GetServerTimeCoroutine(OnTimeFetched));
    }

    private IEnumerator GetServerTimeCoroutine(Action<bool, long> callback)
	{
        if (callback == null)
        {
            yield break;
        }
        
        // One random value per fetch is appended as a query parameter, so caches are less likely
        // to answer with an old Date.
        int randomNumber = UnityEngine.Random.Range(int.MinValue, int.MaxValue);
		int urlIndex = 0;
		
		while (urlIndex < urls.Length)
		{
			WWW request = new WWW(urls[urlIndex] + "?nocache=" + randomNumber);
			yield return request;
	        
			// A response with no headers ends the whole attempt as failed, without trying the
			// remaining servers.
			if (request.responseHeaders == null)
			{
                callback(false, -1);
                yield break;
			}

	        string dateString = null;

	        // The header name is matched in these three casings in order; any other casing counts
	        // as absent and moves on to the next server.
	        if (request.responseHeaders.ContainsKey("DATE"))
	        {
		        dateString = request.responseHeaders["DATE"];
	        }
	        else if (request.responseHeaders.ContainsKey("Date"))
	        {
		        dateString = request.responseHeaders["Date"];
			        
	        }
	        else if (request.responseHeaders.ContainsKey("date"))
	        {
		        dateString = request.responseHeaders["date"];
	        }

	        if (string.IsNullOrEmpty(dateString) == false)
	        {
		        DateTime parsedDateAndTime;

		        if (DateTime.TryParse(dateString, out parsedDateAndTime) == false)
		        {
                    callback(false, -1);
			        yield break;
		        }

		        parsedDateAndTime = parsedDateAndTime.ToUniversalTime();
		        DateTime epochStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		        // The cast drops fractional seconds, so the stored time has whole-second
		        // precision.
		        long secondsSinceEpoch = (long) (parsedDateAndTime - epochStart).TotalSeconds;
                callback(true, secondsSinceEpoch);
		        yield break;
	        }

			urlIndex++;
		}
		
        callback(false, -1);
    }
    
    private static double GetCurrentServerTime()
    {
        double timeNow = stopWatch.Elapsed.TotalSeconds;
        // Example: serverTime 1000 stored at stopwatch 20 s and read at 50 s gives 1030; before
        // any fetch, serverTime is 0, so only elapsed stopwatch time is returned.
        return serverTime + (timeNow - lastUpdatedServerTime);
    }

    /// <summary>
    /// Get Server time- only has second precision (i.e: millisecond fields of the returned DateTime will always be 0)
    /// </summary>
    /// <returns></returns>
    public static DateTime GetCurrentServerDateTime()
    {
        DateTime epochStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        return epochStart.AddSeconds(GetCurrentServerTime());
    }

    private IEnumerator UpdateLoop(float interval)
	{
		while (isServerTimeFetched == false)
	    {
            // Besides the loop's own test, this requires that no fetch is running, so the loop has
            // at most one fetch coroutine in flight.
            if (Application.internetReachability != NetworkReachability.NotReachable && isServerTimeFetched == false && isFetchingServerTime == false)
            {
                FetchServerTime();
            }

	        yield return CoroutineUtil.WaitForRealSeconds(interval);
	    }
	}

	/// <summary>
	/// Unity calls this once at startup after the first scene loads; DontDestroyOnLoad keeps the
	/// object and its loop alive across scene changes.
	/// </summary>
	[RuntimeInitializeOnLoadMethod]
	private static void CreateInternetChecker()
	{
		GameObject thing = new GameObject("ServerTime");
		thing.AddComponent<ServerTime>();
		GameObject.DontDestroyOnLoad(thing);
	}
}

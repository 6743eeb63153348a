// Stand-in for the Unity engine's network layer, shared by WWW and UnityWebRequest: real HTTP through HttpClient on a
// background task, read by the main thread as the frame loop polls isDone. UNITY_HOSTS maps host names the code names
// to addresses on this machine ("host=127.0.0.1:8081;other=127.0.0.1:8082"); a mapped https address is reached as
// http. file:// addresses read local files. Not the engine: a plain host that lets the game's code run headless.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    internal sealed class HttpResult
    {
        internal long status;
        internal string statusLine = "";
        internal Dictionary<string, string> headers = new Dictionary<string, string>();
        internal byte[] data = new byte[0];
        /// <summary>Set when no answer came (name not resolved, refused, timed out, file missing).</summary>
        internal string networkError;
    }

    internal static class Http
    {
        static readonly HttpClient s_client = new HttpClient(new HttpClientHandler
        {
            AutomaticDecompression = DecompressionMethods.All,
            UseCookies = false,
        }) { Timeout = Timeout.InfiniteTimeSpan };

        /// <summary>The address actually called: a host named in UNITY_HOSTS is sent to its local address over http.</summary>
        internal static Uri Map(string url)
        {
            var uri = new Uri(url);
            foreach (var entry in (Environment.GetEnvironmentVariable("UNITY_HOSTS") ?? "").Split(';'))
            {
                int eq = entry.IndexOf('=');
                if (eq <= 0 || !string.Equals(entry.Substring(0, eq).Trim(), uri.Host, StringComparison.OrdinalIgnoreCase)) continue;
                var target = entry.Substring(eq + 1).Trim().Split(':');
                var b = new UriBuilder(uri) { Scheme = "http", Host = target[0] };
                b.Port = target.Length > 1 ? int.Parse(target[1]) : 80;
                return b.Uri;
            }
            return uri;
        }

        static readonly List<Task> s_inFlight = new List<Task>();

        /// <summary>Waits (up to a minute) for the requests in flight: frames run back to back (PlayerLoop.RealTime off)
        /// then see each request answered by the frame after the one that sent it.</summary>
        internal static void AwaitInFlight()
        {
            Task[] pending;
            lock (s_inFlight) pending = s_inFlight.ToArray();
            if (pending.Length > 0) Task.WaitAll(pending, TimeSpan.FromMinutes(1));
        }

        internal static Task<HttpResult> Send(string method, string url, byte[] body, IDictionary<string, string> headers,
            int timeoutSeconds, string saveToFile)
        {
            var task = Run(method, url, body, headers, timeoutSeconds, saveToFile);
            lock (s_inFlight) s_inFlight.Add(task);
            task.ContinueWith(t => { lock (s_inFlight) s_inFlight.Remove(t); });
            return task;
        }

        static Task<HttpResult> Run(string method, string url, byte[] body, IDictionary<string, string> headers,
            int timeoutSeconds, string saveToFile)
        {
            return Task.Run(async () =>
            {
                var result = new HttpResult();
                try
                {
                    var uri = Map(url);
                    if (uri.IsFile)
                    {
                        if (!File.Exists(uri.LocalPath)) { result.networkError = "Cannot connect to destination host"; return result; }
                        result.data = File.ReadAllBytes(uri.LocalPath);
                        result.status = 200;
                    }
                    else
                    {
                        using (var cancel = timeoutSeconds > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeoutSeconds)) : new CancellationTokenSource())
                        using (var request = new HttpRequestMessage(new HttpMethod(method ?? "GET"), uri))
                        {
                            if (body != null) request.Content = new ByteArrayContent(body);
                            if (headers != null)
                                foreach (var h in headers)
                                    if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value) && request.Content != null)
                                    {
                                        request.Content.Headers.Remove(h.Key);
                                        request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                                    }
                            using (var response = await s_client.SendAsync(request, cancel.Token))
                            {
                                result.status = (long)response.StatusCode;
                                result.statusLine = "HTTP/" + response.Version.ToString(2) + " " + result.status + " " + response.ReasonPhrase;
                                foreach (var h in response.Headers.Concat(response.Content.Headers))
                                    result.headers[h.Key] = string.Join(", ", h.Value);
                                result.data = await response.Content.ReadAsByteArrayAsync(cancel.Token);
                            }
                        }
                    }
                    if (saveToFile != null)
                    {
                        string dir = Path.GetDirectoryName(Path.GetFullPath(saveToFile));
                        if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                        File.WriteAllBytes(saveToFile, result.data);
                    }
                }
                catch (OperationCanceledException) { result.networkError = "Request timeout"; }
                catch (HttpRequestException e)
                {
                    result.networkError = e.InnerException is System.Net.Sockets.SocketException se && se.SocketErrorCode == System.Net.Sockets.SocketError.HostNotFound
                        ? "Cannot resolve destination host" : "Cannot connect to destination host";
                }
                catch (Exception e) when (e is UriFormatException || e is IOException || e is UnauthorizedAccessException || e is ArgumentException)
                {
                    result.networkError = e.Message;
                }
                return result;
            });
        }
    }
}

// Stand-in for the Unity engine's UnityWebRequest, its download and upload handlers: real HTTP (see Http.cs), done
// when the frame loop finds the answer in. Not the engine: a plain host that lets the game's code run headless.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        internal byte[] m_data;

        public string text { get { return m_data == null ? null : Encoding.UTF8.GetString(m_data); } }

        internal virtual string FilePath { get { return null; } }

        public void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    /// <summary>Writes the answer's body to a file.</summary>
    public sealed class DownloadHandlerFile : DownloadHandler
    {
        readonly string m_path;

        public DownloadHandlerFile(string path) { m_path = path; }
        public DownloadHandlerFile(string path, int bufferSize, FileShare share) : this(path) { }

        internal override string FilePath { get { return m_path; } }
    }

    public class UploadHandler : IDisposable
    {
        internal byte[] m_data;
        public byte[] data { get { return m_data; } }
        public string contentType { get; set; }
        public void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { m_data = data; }
    }

    public sealed class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        const string kHttpVerbGET = "GET";
        const string kHttpVerbPOST = "POST";

        readonly Dictionary<string, string> m_headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        Task<HttpResult> m_task;
        HttpResult m_result;

        public UnityWebRequest() { }
        public UnityWebRequest(string url) { this.url = url; }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
            : this(url, method)
        {
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public string url { get; set; }
        public string method { get; set; } = kHttpVerbGET;
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        /// <summary>Seconds; 0 waits for ever.</summary>
        public int timeout { get; set; }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var r = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(formData.data));
            foreach (var h in formData.headers) r.SetRequestHeader(h.Key, h.Value);
            return r;
        }

        public void SetRequestHeader(string name, string value) { m_headers[name] = value; }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            // A second call reuses the first send and starts no new request; Unity throws when a
            // request is sent twice.
            if (m_task == null)
            {
                var headers = new Dictionary<string, string>(m_headers);
                if (uploadHandler?.contentType != null && !headers.ContainsKey("Content-Type")) headers["Content-Type"] = uploadHandler.contentType;
                m_task = Http.Send(method, url, uploadHandler?.data, headers, timeout, downloadHandler?.FilePath);
            }
            return new UnityWebRequestAsyncOperation { webRequest = this, m_isDone = () => isDone };
        }

        [Obsolete("Use SendWebRequest")]
        public AsyncOperation Send() { return SendWebRequest(); }

        /// <summary>True once the answer (or the failure) is in; the handlers get the body then.</summary>
        public bool isDone
        {
            get
            {
                if (m_result == null && m_task != null && m_task.IsCompleted)
                {
                    m_result = m_task.Result;
                    if (downloadHandler != null) downloadHandler.m_data = m_result.data;
                }
                return m_result != null;
            }
        }

        /// <summary>
        /// Gives 0 until the answer is in; Unity gives -1 while no response has come.
        /// </summary>
        public long responseCode { get { return isDone ? m_result.status : 0; } }
        public bool isNetworkError { get { return isDone && m_result.networkError != null; } }

        [Obsolete("Use isNetworkError")]
        public bool isError { get { return isNetworkError; } }

        public string error
        {
            get
            {
                if (!isDone) return null;
                if (m_result.networkError != null) return m_result.networkError;
                return m_result.status >= 400 ? m_result.statusLine : null;
            }
        }

        public void Dispose() { }
    }
}

// Stand-in for the Unity engine's WWW and WWWForm: real HTTP (see Http.cs); a WWW is a yield instruction that waits
// until the answer is in. Not the engine: a plain host that lets the game's code run headless.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly Task<HttpResult> m_task;
        HttpResult m_result;

        public WWW(string url) : this(url, null, null) { }

        public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }

        public WWW(string url, byte[] postData) : this(url, postData, null) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            m_task = Http.Send(postData == null ? "GET" : "POST", url, postData, headers, 0, null);
        }

        public string url { get; private set; }
        public ThreadPriority threadPriority { get; set; } = ThreadPriority.Normal;

        public bool isDone
        {
            get
            {
                if (m_result == null && m_task.IsCompleted) m_result = m_task.Result;
                return m_result != null;
            }
        }

        public override bool keepWaiting { get { return !isDone; } }

        /// <summary>Null on success; "404 Not Found" and the like for an error status; the failure when no answer came.</summary>
        public string error
        {
            get
            {
                if (!isDone) return null;
                if (m_result.networkError != null) return m_result.networkError;
                if (m_result.status < 400) return null;
                int space = m_result.statusLine.IndexOf(' ');
                return space < 0 ? m_result.status.ToString() : m_result.statusLine.Substring(space + 1);
            }
        }

        public byte[] bytes { get { return isDone ? m_result.data : new byte[0]; } }
        public string text { get { return isDone ? Encoding.UTF8.GetString(m_result.data) : ""; } }
        public int bytesDownloaded { get { return bytes.Length; } }

        public Dictionary<string, string> responseHeaders
        {
            get { return isDone ? new Dictionary<string, string>(m_result.headers) : new Dictionary<string, string>(); }
        }

        /// <summary>A texture of the image's size (the pixels are not kept); the engine's 8x8 placeholder if the data is no image.</summary>
        public Texture2D texture
        {
            get
            {
                var t = new Texture2D(2, 2) { name = Path.GetFileNameWithoutExtension(url ?? "") };
                t.LoadImage(bytes);
                return t;
            }
        }

        public Texture2D textureNonReadable { get { return texture; } }

        /// <summary>A clip of the sound's length (read from WAV data; 0 for other formats); the samples are not kept.</summary>
        public AudioClip GetAudioClip(bool threeD, bool stream, AudioType audioType)
        {
            return new AudioClip { name = Path.GetFileNameWithoutExtension(url ?? ""), m_length = AssetFile.WavLength(bytes) };
        }

        /// <summary>Escapes for a URL as the engine does: UTF-8, space as '+'.</summary>
        public static string EscapeURL(string s) { return WebUtility.UrlEncode(s); }

        public void Dispose() { }
    }

    public sealed class WWWForm
    {
        readonly List<(string name, byte[] value, string fileName, string mimeType)> m_fields = new List<(string, byte[], string, string)>();
        readonly string m_boundary = "----UnityFormBoundary" + Guid.NewGuid().ToString("N").Substring(0, 16);

        bool Multipart { get { return m_fields.Exists(f => f.fileName != null); } }

        public void AddField(string fieldName, string value) { m_fields.Add((fieldName, Encoding.UTF8.GetBytes(value ?? ""), null, null)); }

        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }

        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
        {
            m_fields.Add((fieldName, contents, fileName ?? fieldName + ".dat", mimeType ?? "application/octet-stream"));
        }

        public Dictionary<string, string> headers
        {
            get
            {
                return new Dictionary<string, string>
                {
                    ["Content-Type"] = Multipart ? "multipart/form-data; boundary=" + m_boundary : "application/x-www-form-urlencoded"
                };
            }
        }

        public byte[] data
        {
            get
            {
                var o = new MemoryStream();
                void Write(string s) { var b = Encoding.UTF8.GetBytes(s); o.Write(b, 0, b.Length); }
                if (!Multipart)
                {
                    for (int i = 0; i < m_fields.Count; i++)
                        Write((i > 0 ? "&" : "") + WWW.EscapeURL(m_fields[i].name) + "=" + WWW.EscapeURL(Encoding.UTF8.GetString(m_fields[i].value)));
                    return o.ToArray();
                }
                foreach (var f in m_fields)
                {
                    Write("--" + m_boundary + "\r\nContent-Disposition: form-data; name=\"" + f.name + "\"");
                    Write(f.fileName != null ? "; filename=\"" + f.fileName + "\"\r\nContent-Type: " + f.mimeType + "\r\n\r\n" : "\r\n\r\n");
                    o.Write(f.value, 0, f.value.Length);
                    Write("\r\n");
                }
                Write("--" + m_boundary + "--\r\n");
                return o.ToArray();
            }
        }
    }
}

// Stand-in servers (base): the game's servers are not part of the source, so each is a plain HTTP listener on
// 127.0.0.1 at a free port, reached through the engine stand-in's UNITY_HOSTS mapping of the host names the code
// names. Started and stopped by the start (start/Program.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Servers
{
    public sealed class Reply
    {
        public int Status = 200;
        public string ContentType = "application/json";
        public byte[] Body = new byte[0];

        public static Reply Json(string json) { return new Reply { Body = Encoding.UTF8.GetBytes(json) }; }
        public static Reply NotFound() { return new Reply { Status = 404, Body = Encoding.UTF8.GetBytes("{\"message\":\"Not Found\"}") }; }
    }

    public abstract class StandInServer : IDisposable
    {
        readonly HttpListener m_listener = new HttpListener();

        /// <summary>The host names of the code that this server answers for.</summary>
        public readonly string[] Hosts;
        public readonly string Name;
        public int Port { get; private set; }

        protected StandInServer(string name, params string[] hosts)
        {
            Name = name;
            Hosts = hosts;
        }

        public void Start()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            m_listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
            m_listener.Start();
            Log("listening on http://127.0.0.1:" + Port + "/ for " + string.Join(", ", Hosts));
            Task.Run(Listen);
        }

        async Task Listen()
        {
            while (m_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await m_listener.GetContextAsync(); }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException) { return; }
                _ = Task.Run(() => Handle(context));
            }
        }

        void Handle(HttpListenerContext context)
        {
            Reply reply;
            try
            {
                var body = new MemoryStream();
                context.Request.InputStream.CopyTo(body);
                reply = Answer(context.Request, body.ToArray()) ?? Reply.NotFound();
            }
            catch (Exception e)
            {
                Log("failed on " + context.Request.Url.AbsolutePath + ": " + e.Message);
                reply = new Reply { Status = 500 };
            }
            try
            {
                var response = context.Response;
                response.StatusCode = reply.Status;
                response.ContentType = reply.ContentType;
                response.Headers["Date"] = DateTime.UtcNow.ToString("r");
                response.ContentLength64 = reply.Body.Length;
                response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
                response.Close();
            }
            catch (Exception e) when (e is HttpListenerException || e is IOException || e is ObjectDisposedException) { }
        }

        /// <summary>The answer to one request; null for a path this server does not serve (404).</summary>
        protected abstract Reply Answer(HttpListenerRequest request, byte[] body);

        protected void Log(string text)
        {
            lock (Console.Out) Console.Out.WriteLine("[" + Name + "] " + text);
        }

        public void Dispose()
        {
            if (m_listener.IsListening) m_listener.Stop();
            m_listener.Close();
        }
    }

    /// <summary>All the stand-in servers: started together, their hosts added to UNITY_HOSTS, stopped together.</summary>
    public sealed class StandInServers : IDisposable
    {
        public readonly List<StandInServer> All = new List<StandInServer>
        {
            new ContentCdn(),
            new PlayerDataHost(),
            new TimeServer(),
            new PiiEventStore(),
            new PushServer(),
        };

        public static StandInServers Start()
        {
            var servers = new StandInServers();
            foreach (var s in servers.All) s.Start();
            // Entries already set in UNITY_HOSTS come first and so keep their say.
            var hosts = servers.All.SelectMany(s => s.Hosts.Select(h => h + "=127.0.0.1:" + s.Port));
            string before = Environment.GetEnvironmentVariable("UNITY_HOSTS");
            Environment.SetEnvironmentVariable("UNITY_HOSTS", string.Join(";", new[] { before }.Where(v => !string.IsNullOrEmpty(v)).Concat(hosts)));
            return servers;
        }

        public void Dispose()
        {
            foreach (var s in All) s.Dispose();
        }
    }
}

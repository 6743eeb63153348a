// Stand-in for the public web servers whose HTTP Date header ServerTime reads (time.windows.com, time.google.com):
// every request is answered with this machine's time in the Date header.
using System.Net;

namespace Servers
{
    public sealed class TimeServer : StandInServer
    {
        public TimeServer() : base("time", "time.windows.com", "time.google.com") { }

        protected override Reply Answer(HttpListenerRequest request, byte[] body)
        {
            Log("time asked on " + request.Url.AbsolutePath + ": answered in the Date header");
            return new Reply { ContentType = "text/plain" };
        }
    }
}

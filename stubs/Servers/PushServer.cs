// Stand-in for the Swrve push service that the friend pushes post to (service.swrve.com/push, form fields
// push_key, user, message): accepts each push and logs it; nothing reaches a device.
using System.Net;
using System.Text;
using System.Web;

namespace Servers
{
    public sealed class PushServer : StandInServer
    {
        public PushServer() : base("push", "service.swrve.com") { }

        protected override Reply Answer(HttpListenerRequest request, byte[] body)
        {
            if (request.Url.AbsolutePath != "/push") return null;
            var form = HttpUtility.ParseQueryString(Encoding.UTF8.GetString(body));
            Log("push to user " + form["user"] + " (key " + form["push_key"] + "): " + form["message"]);
            return Reply.Json("{}");
        }
    }
}

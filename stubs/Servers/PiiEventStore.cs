// Stand-in for the PII event store that SELRONEX.EventStore posts to (events.example/prod/userdb): accepts each
// event and logs it; the payload stays as the client encrypted it.
using System.Net;
using System.Text;
using System.Text.Json.Nodes;

namespace Servers
{
    public sealed class PiiEventStore : StandInServer
    {
        public PiiEventStore() : base("PII event store", "events.example") { }

        protected override Reply Answer(HttpListenerRequest request, byte[] body)
        {
            if (request.Url.AbsolutePath != "/prod/userdb") return null;
            var entry = JsonNode.Parse(body) as JsonObject;
            Log("event accepted: ev " + entry?["ev"] + ", " + (entry?["data"]?.ToString().Length ?? 0) + " characters of encrypted data");
            return Reply.Json("{}");
        }
    }
}

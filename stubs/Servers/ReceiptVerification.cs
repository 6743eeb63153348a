// Stand-in for the game's receipt verification (Sony.IapVerification, POST /prod/iap on the player-data host): a
// purchase check, so it refuses every receipt ({"result":0}).
using System;
using System.Net;
using System.Text.Json.Nodes;

namespace Servers
{
    public static class ReceiptVerification
    {
        public const string Path = "/prod/iap";

        public static Reply Answer(byte[] body, Action<string> log)
        {
            var request = JsonNode.Parse(body) as JsonObject;
            log("receipt for " + request?["productId"] + " (" + request?["platform"] + "): refused");
            return Reply.Json("{\"result\":0}");
        }
    }
}

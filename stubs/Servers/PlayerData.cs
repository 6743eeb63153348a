// Stand-in for the game's player-data server (the endpoints SmurfsDynamoDB calls at Sony.Keys.LAMBDA_INVOC_URL):
// a game server, not rebuilt. It keeps in memory the player records, gifts and challenge scores it is sent, and
// answers in the shape the client reads, signed as the client checks (hex MD5 with the client's own shared secret,
// Sony.Keys.LAMBDA_SEC_SIG). Incoming signatures are not checked. The same host answers receipt checks
// (ReceiptVerification).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace Servers
{
    public sealed class PlayerDataHost : StandInServer
    {
        /// <summary>Top scores sent per challenge; a player ranked within it earns one crown for that challenge.</summary>
        const int TopN = 100;

        readonly Dictionary<string, JsonObject> m_players = new Dictionary<string, JsonObject>();
        readonly Dictionary<string, List<JsonObject>> m_gifts = new Dictionary<string, List<JsonObject>>();
        readonly Dictionary<string, List<JsonObject>> m_scores = new Dictionary<string, List<JsonObject>>();

        public PlayerDataHost() : base("player data", "iap-verify.example") { }

        /// <summary>The client's shared secret, read from its own constant once the client has it in the build.</summary>
        static string Secret
        {
            get
            {
                var constant = Type.GetType("Sony.Keys")?.GetField("LAMBDA_SEC_SIG");
                return constant?.GetValue(null) as string ?? throw new InvalidOperationException("Sony.Keys.LAMBDA_SEC_SIG is not in the build");
            }
        }

        internal static string Sign(string text, string time)
        {
            return Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(text + Secret + time)));
        }

        static string Str(JsonNode node, string key) { return node?[key]?.ToString(); }

        static Reply NotFound(string what) { return Reply.Json(new JsonObject { ["errorMessage"] = "404: " + what + " not found" }.ToJsonString()); }

        protected override Reply Answer(HttpListenerRequest request, byte[] body)
        {
            string path = request.Url.AbsolutePath;
            if (path == ReceiptVerification.Path) return ReceiptVerification.Answer(body, Log);
            var json = JsonNode.Parse(body.Length > 0 ? body : Encoding.ASCII.GetBytes("{}")) as JsonObject;
            var data = json?["playerData"] as JsonObject;
            string time = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();
            string id;
            lock (m_players)
                switch (path)
                {
                    case "/prod/setplayerdata":
                        id = Str(data, "playerid");
                        json.Remove("playerData");
                        m_players[id] = data;
                        Log("saved player " + id + (Str(data, "facebookId") != null ? " (Facebook " + Str(data, "facebookId") + ")" : ""));
                        return Reply.Json("{}");
                    case "/prod/removeplayerdata":
                        id = Str(data, "playerid");
                        Log("removed player " + id + ": " + m_players.Remove(id));
                        return Reply.Json("{}");
                    case "/prod/getplayerdata":
                    case "/prod/getplayerdatabyfacebookid":
                        bool byFacebook = path.EndsWith("facebookid");
                        id = Str(data, byFacebook ? "facebookId" : "playerid");
                        JsonObject record = byFacebook ? m_players.Values.FirstOrDefault(r => Str(r, "facebookId") == id) : m_players.GetValueOrDefault(id);
                        Log("player " + id + (record == null ? ": not found" : ": sent"));
                        if (record == null) return NotFound("player");
                        return Reply.Json(new JsonObject { ["playerData"] = record.DeepClone(), ["time"] = time, ["signature"] = Sign(id, time) }.ToJsonString());
                    case "/prod/getmultipleplayerdatabyfacebookid":
                        id = Str(data, "facebookId");
                        var records = m_players.Values.Where(r => Str(r, "facebookId") == id).ToList();
                        Log("players of Facebook " + id + ": " + records.Count);
                        if (records.Count == 0) return NotFound("player");
                        var list = new JsonArray(records.Select(r => (JsonNode)new JsonObject { ["playerData"] = r.ToJsonString() }).ToArray());
                        return Reply.Json(new JsonObject { ["playerData"] = list, ["time"] = time, ["signature"] = Sign(id, time) }.ToJsonString());
                    case "/prod/givegifttoplayer":
                        id = Str(json, "playerid");
                        var gift = new JsonObject { ["gift"] = new JsonObject { ["unit"] = Str(json, "units"), ["quantity"] = int.Parse(Str(json, "quantity")) } };
                        if (!m_gifts.ContainsKey(id)) m_gifts[id] = new List<JsonObject>();
                        m_gifts[id].Add(gift);
                        Log("gift for " + id + ": " + Str(json, "quantity") + " " + Str(json, "units"));
                        return Reply.Json("{}");
                    case "/prod/getgiftsforplayer":
                        // Gifts are handed out once.
                        id = Str(json, "playerid");
                        var gifts = m_gifts.GetValueOrDefault(id) ?? new List<JsonObject>();
                        m_gifts.Remove(id);
                        int total = gifts.Sum(g => (int)g["gift"]["quantity"]);
                        Log("gifts sent to " + id + ": " + gifts.Count);
                        return Reply.Json(new JsonObject { ["gifts"] = new JsonArray(gifts.ToArray()), ["time"] = time, ["signature2"] = Sign(id + total, time) }.ToJsonString());
                    case "/prod/setchallengescoreforplayer":
                        id = Str(data, "playerid");
                        string challenge = Str(data, "challengeid");
                        if (!m_scores.ContainsKey(challenge)) m_scores[challenge] = new List<JsonObject>();
                        m_scores[challenge].RemoveAll(s => Str(s, "playerId") == id);
                        m_scores[challenge].Add(new JsonObject
                        {
                            ["playerId"] = id, ["facebookid"] = Str(data, "facebookid") ?? "", ["playerName"] = Str(data, "playerName") ?? "",
                            ["playerScore"] = int.Parse(Str(data, "score")),
                        });
                        Log("challenge " + challenge + ": score " + Str(data, "score") + " for " + id);
                        return Reply.Json("{\"result\":1}");
                    case "/prod/getchallengetopnplayers":
                        var top = Ranking(Str(data, "challengeid")).Take(TopN).Select((s, i) => (JsonNode)new JsonObject
                        {
                            ["playerId"] = Str(s, "playerId"), ["facebookid"] = Str(s, "facebookid"), ["playerName"] = Str(s, "playerName"),
                            ["playerRank"] = i + 1, ["playerScore"] = (int)s["playerScore"], ["crownCount"] = Crowns(Str(s, "playerId")),
                        }).ToArray();
                        Log("challenge " + Str(data, "challengeid") + ": top " + top.Length + " sent");
                        return Reply.Json(new JsonObject { ["players"] = new JsonArray(top) }.ToJsonString());
                    case "/prod/getchallengerankforplayer":
                        id = Str(data, "playerid");
                        var ranking = Ranking(Str(data, "challengeid"));
                        int rank = ranking.FindIndex(s => Str(s, "playerId") == id) + 1;
                        Log("challenge " + Str(data, "challengeid") + ": rank of " + id + " is " + rank);
                        if (rank == 0) return NotFound("score");
                        return Reply.Json(new JsonObject
                        {
                            ["playerRank"] = rank, ["playerScore"] = (int)ranking[rank - 1]["playerScore"], ["totalCrowns"] = Crowns(id),
                        }.ToJsonString());
                }
            return null;
        }

        List<JsonObject> Ranking(string challenge)
        {
            return (m_scores.GetValueOrDefault(challenge ?? "") ?? new List<JsonObject>()).OrderByDescending(s => (int)s["playerScore"]).ToList();
        }

        int Crowns(string playerId)
        {
            return m_scores.Keys.Count(c => Ranking(c).Take(TopN).Any(s => Str(s, "playerId") == playerId));
        }
    }
}

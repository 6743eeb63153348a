// Stand-in for the game's content CDN (PriorityDownloadManager, SonyDownloadManager, the events editor): serves
// TOC.json, built from the files of a content folder (stubs/Servers/cdn, copied beside the program as cdn/;
// QUAMEVIO_CDN_FOLDER overrides it) and their modification times, and the files themselves, under any folder of
// the CDN's paths.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json.Nodes;

namespace Servers
{
    public sealed class ContentCdn : StandInServer
    {
        public ContentCdn() : base("content CDN", "cdn.game-content.example", "cdn.content.example", "cdn.content-host.example") { }

        public static string Folder
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("QUAMEVIO_CDN_FOLDER");
                return string.IsNullOrEmpty(folder) ? Path.Combine(AppContext.BaseDirectory, "cdn") : folder;
            }
        }

        protected override Reply Answer(HttpListenerRequest request, byte[] body)
        {
            string path = request.Url.AbsolutePath;
            string name = Uri.UnescapeDataString(path.Substring(path.LastIndexOf('/') + 1));
            var files = Directory.Exists(Folder) ? Directory.GetFiles(Folder) : new string[0];
            if (name == "TOC.json")
            {
                string baseUrl = "https://" + Hosts[0] + path.Substring(0, path.LastIndexOf('/') + 1);
                var toc = new JsonArray();
                foreach (var file in files.OrderBy(f => f, StringComparer.Ordinal))
                {
                    string fileName = Path.GetFileName(file);
                    string modified = new DateTimeOffset(File.GetLastWriteTimeUtc(file)).ToUnixTimeSeconds().ToString();
                    string url = baseUrl + Uri.EscapeDataString(fileName);
                    toc.Add(new JsonObject { ["CDNURL"] = url, ["fileName"] = fileName, ["lastModifiedOn"] = modified, ["VersionedCDNURL"] = url + "?v=" + modified });
                }
                Log("TOC.json: " + toc.Count + " files");
                return Reply.Json(new JsonObject { ["TOC"] = toc }.ToJsonString());
            }
            string found = files.FirstOrDefault(f => Path.GetFileName(f) == name);
            Log(name + (found == null ? ": not found" : ": sent"));
            return found == null ? null : new Reply { ContentType = "application/octet-stream", Body = File.ReadAllBytes(found) };
        }
    }
}

// The server stand-in's other routes: the game's data files for GetDataFile, the metrics endpoint
// (Metrics) and the event tracking endpoint (MixPanel).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Server
{
    public partial class Backend
    {
        private class DataFile
        {
            public byte[] Bytes;
            public string Md5;
        }

        /// <summary>
        /// The game's data files by name (file name without extension).
        /// </summary>
        private readonly Dictionary<string, DataFile> _dataFiles = new Dictionary<string, DataFile>();

        /// <summary>
        /// Every event that the metrics endpoint accepted, with its name.
        /// </summary>
        public List<KeyValuePair<string, JsonNode>> MetricsEvents { get; } = new List<KeyValuePair<string, JsonNode>>();

        /// <summary>
        /// Every event that the tracking endpoint accepted.
        /// </summary>
        public List<JsonNode> TrackedEvents { get; } = new List<JsonNode>();

        /// <summary>
        /// Reads the data files as UTF-8 text (a byte order mark is dropped, as the SDK's reader drops
        /// it) and takes the MD5 of what will be served, the hash the SDK checks.
        /// </summary>
        private void LoadDataFiles(string folder)
        {
            if (!Directory.Exists(folder))
                return;
            foreach (var path in Directory.GetFiles(folder))
            {
                var bytes = new UTF8Encoding(false).GetBytes(File.ReadAllText(path));
                var md5 = Convert.ToHexString(MD5.HashData(bytes)).ToLowerInvariant();
                _dataFiles[Path.GetFileNameWithoutExtension(path)] = new DataFile { Bytes = bytes, Md5 = md5 };
            }
        }

        private void MapFiles(WebApplication app)
        {
            Route(app, "POST", "v2/metrics", TrackMetrics);
            app.MapPost("track", Track);
            app.MapFallback("{**path}", Fallback);
        }

        /// <summary>
        /// Serves a data file at any path that ends in "name.md5.json" with the file's current MD5;
        /// anything else is not here (404).
        /// </summary>
        private async Task Fallback(HttpContext context)
        {
            var fileName = context.Request.Path.Value.Split('/').Last();
            var parts = fileName.Split('.');
            if (context.Request.Method == "GET" && parts.Length == 3 && parts[2] == "json"
                && _dataFiles.TryGetValue(parts[0], out var file) && file.Md5 == parts[1])
            {
                context.Response.ContentType = "application/json; charset=utf-8";
                await context.Response.Body.WriteAsync(file.Bytes);
                return;
            }
            await Answer(context, call => throw new ApiError(404, "nothing at " + context.Request.Method + " " + context.Request.Path));
        }

        /// <summary>
        /// Metrics posts {AppId, Events: {name: [properties, ...]}}; every event is kept.
        /// </summary>
        private JsonNode TrackMetrics(Call call)
        {
            var body = call.Object;
            RequireNumber(body, "AppId");
            var events = Require<JsonObject>(body, "Events");
            foreach (var named in events)
            {
                if (named.Value is not JsonArray list)
                    throw new ApiError(400, "the events of " + named.Key + " must be a list");
                foreach (var properties in list)
                    MetricsEvents.Add(new KeyValuePair<string, JsonNode>(named.Key, properties?.DeepClone()));
            }
            return new JsonObject { ["Accepted"] = true };
        }

        /// <summary>
        /// MixPanel posts "data=" and its batch of events as base64 JSON. The answer is the tracking
        /// service's own: {Status: 1} when the batch is taken, {Status: 0, Error} when it is not.
        /// </summary>
        private async Task Track(HttpContext context)
        {
            string body;
            using (var reader = new StreamReader(context.Request.Body, Encoding.UTF8))
                body = await reader.ReadToEndAsync();

            var status = 1;
            string error = null;
            try
            {
                if (!body.StartsWith("data="))
                    throw new FormatException("missing field 'data'");
                var json = Encoding.UTF8.GetString(Convert.FromBase64String(Uri.UnescapeDataString(body.Substring(5))));
                var batch = StripTypeHints(JsonNode.Parse(json));
                lock (_lock)
                {
                    if (batch is JsonArray events)
                        TrackedEvents.AddRange(events.Select(tracked => tracked?.DeepClone()));
                    else
                        TrackedEvents.Add(batch);
                }
            }
            catch (Exception e) when (e is FormatException || e is System.Text.Json.JsonException)
            {
                status = 0;
                error = e.Message;
            }
            await Write(context, status == 1 ? 200 : 400, new JsonObject { ["Status"] = status, ["Error"] = error }.ToJsonString(JsonOptions));
        }
    }
}

// The server stand-in's core: the reply envelope, the request reader, the token check and the routes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Server
{
    /// <summary>
    /// A request the server refuses, answered in the envelope with its HTTP status.
    /// </summary>
    public class ApiError : Exception
    {
        public ApiError(int status, string message) : base(message)
        {
            Status = status;
        }

        public int Status { get; private set; }
    }

    /// <summary>
    /// One request as the handlers read it: the JSON body without its "__type" hints, the query,
    /// the route values and the caller's token.
    /// </summary>
    public class Call
    {
        private JsonNode _body;
        private bool _parsed;

        public IQueryCollection Query;
        public RouteValueDictionary Route;
        public string Token;
        public string RawBody;

        /// <summary>
        /// The body read as JSON, null when empty.
        /// </summary>
        public JsonNode Body
        {
            get
            {
                if (!_parsed && !string.IsNullOrWhiteSpace(RawBody))
                {
                    try
                    {
                        _body = Backend.StripTypeHints(JsonNode.Parse(RawBody));
                    }
                    catch (JsonException e)
                    {
                        throw new ApiError(400, "the request body is not JSON: " + e.Message);
                    }
                }
                _parsed = true;
                return _body;
            }
        }

        public string this[string routeValue]
        {
            get { return Route[routeValue] as string; }
        }

        /// <summary>
        /// The body as an object; a missing or other body is a bad request.
        /// </summary>
        public JsonObject Object
        {
            get
            {
                if (Body is JsonObject body)
                    return body;
                throw new ApiError(400, "the request body must be a JSON object");
            }
        }

        public string QueryValue(string name)
        {
            var value = Query[name];
            return value.Count == 0 ? null : value[0];
        }
    }

    /// <summary>
    /// The whole in-memory state and the routes that read and change it. Every handler runs under
    /// one lock, so the state needs no other guard.
    /// </summary>
    public partial class Backend
    {
        /// <summary>
        /// Replies keep their text readable in the game's log: only what JSON requires is escaped.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions
        {
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };

        private readonly object _lock = new object();

        public Backend(string dataFolder)
        {
            LoadDataFiles(dataFolder);
        }

        public static int Now
        {
            get { return (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds(); }
        }

        public static string Timestamp(DateTime time)
        {
            return time.ToUniversalTime().ToString("o");
        }

        public static string NewId()
        {
            return Guid.NewGuid().ToString("N");
        }

        public void Map(WebApplication app)
        {
            MapApplication(app);
            MapMarket(app);
            MapLadders(app);
            MapSharedBlobs(app);
            MapFiles(app);
        }

        /// <summary>
        /// Answers method + pattern with handler's payload in the envelope, or a refusal with its
        /// status and {"error": message} as the payload.
        /// </summary>
        private void Route(WebApplication app, string method, string pattern, Func<Call, JsonNode> handler)
        {
            app.MapMethods(pattern, new[] { method }, context => Answer(context, handler));
        }

        private async Task Answer(HttpContext context, Func<Call, JsonNode> handler)
        {
            int status = 200;
            JsonNode payload;
            var call = await Read(context);
            try
            {
                lock (_lock)
                {
                    payload = handler(call);
                }
            }
            catch (ApiError error)
            {
                status = error.Status;
                payload = new JsonObject { ["error"] = error.Message };
            }
            var envelope = new JsonObject
            {
                ["Success"] = status == 200,
                ["ServerTimestamp"] = Now,
                ["Payload"] = payload
            };
            await Write(context, status, envelope.ToJsonString(JsonOptions));
        }

        private static async Task Write(HttpContext context, int status, string json)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=utf-8";
            await context.Response.WriteAsync(json, Encoding.UTF8);
        }

        private static async Task<Call> Read(HttpContext context)
        {
            var call = new Call
            {
                Query = context.Request.Query,
                Route = context.Request.RouteValues,
                Token = context.Request.Headers["x-chaos-token"].FirstOrDefault()
            };
            using (var reader = new StreamReader(context.Request.Body, Encoding.UTF8))
            {
                call.RawBody = await reader.ReadToEndAsync();
            }
            return call;
        }

        /// <summary>
        /// The SDK writes "__type" hints for its own reader; the server keeps none of them.
        /// </summary>
        internal static JsonNode StripTypeHints(JsonNode node)
        {
            if (node is JsonObject obj)
            {
                obj.Remove("__type");
                foreach (var property in obj.ToList())
                    StripTypeHints(property.Value);
            }
            else if (node is JsonArray array)
            {
                foreach (var item in array)
                    StripTypeHints(item);
            }
            return node;
        }

        //-------------------------------------------------------
        // JSON helpers

        public static string Text(JsonNode node)
        {
            if (node is JsonValue value)
                return value.TryGetValue(out string text) ? text : value.ToJsonString();
            return null;
        }

        public static int? Number(JsonNode node)
        {
            if (node is JsonValue value)
            {
                if (value.TryGetValue(out int number))
                    return number;
                if (value.TryGetValue(out string text) && int.TryParse(text, out number))
                    return number;
            }
            return null;
        }

        public static bool Flag(JsonNode node)
        {
            return node is JsonValue value && value.TryGetValue(out bool flag) && flag;
        }

        public static string RequireText(JsonObject obj, string name)
        {
            var text = Text(obj[name]);
            if (string.IsNullOrEmpty(text))
                throw new ApiError(400, "missing field '" + name + "'");
            return text;
        }

        public static int RequireNumber(JsonObject obj, string name)
        {
            var number = Number(obj[name]);
            if (number == null)
                throw new ApiError(400, "missing field '" + name + "'");
            return number.Value;
        }

        public static T Require<T>(JsonObject obj, string name) where T : JsonNode
        {
            if (obj[name] is T node)
                return node;
            throw new ApiError(400, "missing field '" + name + "'");
        }

        public static JsonArray Array(IEnumerable<JsonNode> items)
        {
            return new JsonArray(items.ToArray());
        }
    }
}

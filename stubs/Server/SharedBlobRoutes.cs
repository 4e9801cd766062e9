// The server stand-in's shared blob routes (SharedBlobClient): blobs that several accounts share,
// each with its members and their roles, created, listed, read, updated and deleted.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;

namespace Server
{
    public partial class Backend
    {
        private static readonly string[] AccessTypes = { "PUBLIC", "RESTRICTED", "PRIVATE" };

        private readonly List<JsonObject> _blobs = new List<JsonObject>();

        private void MapSharedBlobs(WebApplication app)
        {
            Route(app, "POST", "shared_blobs", CreateBlob);
            Route(app, "GET", "shared_blobs", GetBlobs);
            Route(app, "GET", "shared_blobs/{id}", call =>
            {
                var caller = Id(Caller(call));
                var blob = FindBlob(call["id"]);
                if (!Visible(blob, caller))
                    throw new ApiError(403, "the shared blob is private to its members");
                return new JsonObject { ["SharedBlob"] = blob.DeepClone() };
            });
            Route(app, "PUT", "shared_blobs/{id}", UpdateBlob);
            Route(app, "DELETE", "shared_blobs/{id}", call =>
            {
                var blob = FindBlob(call["id"]);
                RequireRole(blob, Id(Caller(call)), "ADMIN");
                _blobs.Remove(blob);
                return new JsonObject { ["SharedBlob"] = blob };
            });
            Route(app, "PUT", "shared_blobs/{id}/members", UpdateBlobMembers);
        }

        private JsonObject FindBlob(string id)
        {
            return _blobs.FirstOrDefault(blob => Id(blob) == id) ?? throw new ApiError(404, "no shared blob '" + id + "'");
        }

        private static JsonObject Member(JsonObject blob, string accountId)
        {
            return blob["members"].AsArray().OfType<JsonObject>().FirstOrDefault(member => Text(member["AccountId"]) == accountId);
        }

        private static bool Visible(JsonObject blob, string accountId)
        {
            return Text(blob["AccessType"]) != "PRIVATE" || Member(blob, accountId) != null;
        }

        /// <summary>
        /// The caller must be a member with one of the roles.
        /// </summary>
        private static void RequireRole(JsonObject blob, string accountId, params string[] roles)
        {
            var member = Member(blob, accountId);
            if (member == null || !roles.Contains(Text(member["Role"])))
                throw new ApiError(403, "this needs a member with the role " + string.Join(" or ", roles));
        }

        private static string AccessType(JsonObject blob)
        {
            var accessType = Text(blob["AccessType"]) ?? "PUBLIC";
            if (!AccessTypes.Contains(accessType))
                throw new ApiError(400, "unknown AccessType '" + accessType + "'");
            return accessType;
        }

        /// <summary>
        /// Stores the blob with its version 1; its creator is its first member, an active admin.
        /// </summary>
        private JsonNode CreateBlob(Call call)
        {
            var caller = Id(Caller(call));
            var body = call.Object;
            var blob = Require<JsonObject>(body, "SharedBlob").DeepClone().AsObject();
            blob["AccessType"] = AccessType(blob);
            blob["_id"] = NewId();
            blob["Version"] = 1;
            blob["members"] = new JsonArray(new JsonObject
            {
                ["_id"] = NewId(),
                ["AccountId"] = caller,
                ["Role"] = "ADMIN",
                ["Status"] = "ACTIVE",
                ["Props"] = body["CreatorProps"]?.DeepClone()
            });
            _blobs.Add(blob);
            return new JsonObject { ["SharedBlob"] = blob.DeepClone() };
        }

        /// <summary>
        /// The blobs the caller may see whose members or props equal every other query value, then
        /// the page that limit and offset pick.
        /// </summary>
        private JsonNode GetBlobs(Call call)
        {
            var caller = Id(Caller(call));
            var matching = _blobs.Where(blob => Visible(blob, caller)
                && call.Query.Where(parameter => parameter.Key != "limit" && parameter.Key != "offset")
                    .All(parameter => (Text(blob[parameter.Key]) ?? Text(blob["Props"]?[parameter.Key])) == parameter.Value))
                .ToList();
            var offset = QueryNumber(call, "offset") ?? 0;
            var limit = QueryNumber(call, "limit") ?? matching.Count;
            if (offset < 0 || limit < 0)
                throw new ApiError(400, "limit and offset must not be negative");
            var page = matching.Skip(offset).Take(limit).ToList();
            return new JsonObject
            {
                ["SharedBlobs"] = Array(page.Select(blob => blob.DeepClone())),
                ["Metadata"] = new JsonObject
                {
                    ["Limit"] = limit,
                    ["NumRecords"] = page.Count,
                    ["TotalRecords"] = matching.Count,
                    ["Offset"] = offset
                }
            };
        }

        /// <summary>
        /// A writer or admin stores the blob sent with the Version it last read (an older one is a
        /// conflict, 409); its id and members stay the server's and its Version goes up.
        /// </summary>
        private JsonNode UpdateBlob(Call call)
        {
            var blob = FindBlob(call["id"]);
            RequireRole(blob, Id(Caller(call)), "WRITER", "ADMIN");
            var sent = Require<JsonObject>(call.Object, "SharedBlob");
            var version = RequireNumber(sent, "Version");
            var stored = Number(blob["Version"]).Value;
            if (version != stored)
                throw new ApiError(409, "version " + version + " is stale, the server holds version " + stored);

            var updated = sent.DeepClone().AsObject();
            updated["AccessType"] = AccessType(updated);
            updated["_id"] = Id(blob);
            updated["Version"] = stored + 1;
            updated["members"] = blob["members"].DeepClone();
            _blobs[_blobs.IndexOf(blob)] = updated;
            return new JsonObject { ["SharedBlob"] = updated.DeepClone() };
        }

        /// <summary>
        /// An admin adds members (active, with their role and props), updates their role, status and
        /// props, and removes them; any member may remove only itself. Added accounts must exist, and
        /// updated or removed ones must be members.
        /// </summary>
        private JsonNode UpdateBlobMembers(Call call)
        {
            var caller = Id(Caller(call));
            var blob = FindBlob(call["id"]);
            var body = call.Object;
            var additions = body["add"] as JsonArray ?? new JsonArray();
            var updates = body["update"] as JsonArray ?? new JsonArray();
            var removals = body["remove"] as JsonArray ?? new JsonArray();
            var accountIds = additions.Concat(updates).Concat(removals)
                .Select(entry => entry is JsonObject member ? RequireText(member, "AccountId") : throw new ApiError(400, "a member entry must be an object"))
                .ToList();
            if (accountIds.Count == 0)
                throw new ApiError(400, "missing field 'add', 'update' or 'remove'");
            if (additions.Count + updates.Count > 0 || removals.Any(entry => Text(entry["AccountId"]) != caller))
                RequireRole(blob, caller, "ADMIN");

            foreach (var entry in additions)
                FindAccount(Text(entry["AccountId"]));
            foreach (var entry in updates.Concat(removals))
            {
                if (Member(blob, Text(entry["AccountId"])) == null)
                    throw new ApiError(404, "account '" + Text(entry["AccountId"]) + "' is not a member");
            }

            var members = blob["members"].AsArray();
            foreach (var entry in additions)
            {
                var accountId = Text(entry["AccountId"]);
                var member = Member(blob, accountId);
                if (member == null)
                    members.Add(member = new JsonObject { ["_id"] = NewId(), ["AccountId"] = accountId, ["Status"] = "ACTIVE" });
                member["Role"] = Text(entry["Role"]) ?? "READER";
                member["Props"] = entry["Props"]?.DeepClone();
            }
            foreach (var entry in updates)
            {
                var member = Member(blob, Text(entry["AccountId"]));
                foreach (var field in new[] { "Role", "Status", "Props" })
                {
                    if (entry[field] != null)
                        member[field] = entry[field].DeepClone();
                }
            }
            foreach (var entry in removals)
                members.Remove(Member(blob, Text(entry["AccountId"])));
            return new JsonObject { ["SharedBlob"] = blob.DeepClone() };
        }
    }
}

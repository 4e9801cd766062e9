// The server stand-in's application routes (ApplicationClient, GameAppClient): accounts and their
// tokens, providers, friends, settings, leaderboards, messages and purchase verification.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;

namespace Server
{
    public partial class Backend
    {
        private class Score
        {
            public string AccountId;
            public string Name;
            public int Value;
            public JsonNode Data;
        }

        private class Leaderboard
        {
            public string Id = NewId();
            public List<Score> Scores = new List<Score>();
        }

        private class Message
        {
            public string RecipientId;
            public JsonObject Body;
        }

        private readonly Dictionary<string, JsonObject> _accounts = new Dictionary<string, JsonObject>();
        /// <summary>
        /// Every token issued, to its account. A token the server never issued (or issued before it
        /// restarted) is stale and answers 401.
        /// </summary>
        private readonly Dictionary<string, string> _tokens = new Dictionary<string, string>();
        /// <summary>
        /// Account id to network ("FACEBOOK", ...) to the friends the client sent.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, List<JsonObject>>> _friends =
            new Dictionary<string, Dictionary<string, List<JsonObject>>>();
        private readonly Dictionary<string, Leaderboard> _leaderboards = new Dictionary<string, Leaderboard>();
        private readonly List<Message> _messages = new List<Message>();

        private void MapApplication(WebApplication app)
        {
            Route(app, "GET", "healthcheck", call => new JsonObject());
            Route(app, "GET", "settings", GetSettings);
            Route(app, "POST", "authenticate", Authenticate);
            Route(app, "GET", "me", call => AccountPayload(Caller(call), call.Token));
            Route(app, "GET", "accounts/{id}", GetAccount);
            Route(app, "PUT", "accounts/{id}", UpdateAccount);
            Route(app, "PUT", "accounts/{id}/providers", UpdateProviders);
            Route(app, "PUT", "accounts/{id}/friends", UpdateFriends);
            Route(app, "GET", "accounts/{id}/friends", GetFriends);
            Route(app, "POST", "accounts/{id}/purchases", VerifyPurchase);
            Route(app, "POST", "leaderboards", ReportScores);
            Route(app, "GET", "leaderboards", GetScores);
            Route(app, "POST", "messages", CreateMessage);
            Route(app, "GET", "messages", GetMessages);
            Route(app, "PUT", "messages/accept", AcceptMessages);
        }

        //-------------------------------------------------------
        // Accounts and tokens

        /// <summary>
        /// The account that the call's token was issued to; 401 for a missing, stale or unknown token.
        /// </summary>
        private JsonObject Caller(Call call)
        {
            if (string.IsNullOrEmpty(call.Token))
                throw new ApiError(401, "missing token");
            if (!_tokens.TryGetValue(call.Token, out var accountId))
                throw new ApiError(401, "stale or unknown token");
            return _accounts[accountId];
        }

        private JsonObject FindAccount(string id)
        {
            if (id != null && _accounts.TryGetValue(id, out var account))
                return account;
            throw new ApiError(404, "no account '" + id + "'");
        }

        /// <summary>
        /// The account named in the path, which only its owner may change.
        /// </summary>
        private JsonObject OwnAccount(Call call)
        {
            var caller = Caller(call);
            var account = FindAccount(call["id"]);
            if (account != caller)
                throw new ApiError(403, "the token is not for account '" + call["id"] + "'");
            return account;
        }

        private static string Id(JsonObject obj)
        {
            return Text(obj["_id"]);
        }

        /// <summary>
        /// An account as others see it: the token goes only to its owner.
        /// </summary>
        private static JsonObject AccountView(JsonObject account, string token)
        {
            var view = account.DeepClone().AsObject();
            if (token != null)
                view["AuthToken"] = token;
            return view;
        }

        private static JsonObject AccountPayload(JsonObject account, string token)
        {
            return new JsonObject { ["Account"] = AccountView(account, token) };
        }

        private static bool SameProvider(JsonNode a, JsonNode b)
        {
            return Text(a["Provider"]) == Text(b["Provider"]) && Text(a["Uid"]) == Text(b["Uid"]);
        }

        private JsonObject AccountWithProvider(JsonNode provider)
        {
            return _accounts.Values.FirstOrDefault(account =>
                account["Providers"].AsArray().Any(entry => SameProvider(entry, provider)));
        }

        private static JsonArray Providers(JsonObject body)
        {
            var providers = Require<JsonArray>(body, "Providers");
            foreach (var provider in providers)
            {
                if (provider is not JsonObject entry)
                    throw new ApiError(400, "a provider must be an object");
                RequireText(entry, "Provider");
                RequireText(entry, "Uid");
            }
            return providers;
        }

        /// <summary>
        /// Finds the account that holds one of the providers, or creates it when Upsert is set, and
        /// issues it a new token. Providers that belong to two accounts are a conflict (409).
        /// </summary>
        private JsonNode Authenticate(Call call)
        {
            var body = call.Object;
            var providers = Providers(body);
            if (providers.Count == 0)
                throw new ApiError(400, "no providers");

            var found = providers.Select(AccountWithProvider).Where(account => account != null).Distinct().ToList();
            if (found.Count > 1)
                throw new ApiError(409, "the providers belong to different accounts");

            JsonObject account;
            if (found.Count == 1)
            {
                account = found[0];
            }
            else if (Flag(body["Upsert"]))
            {
                var id = Guid.NewGuid().ToString();
                account = new JsonObject
                {
                    ["_id"] = id,
                    ["Version"] = 1,
                    ["DisplayName"] = "",
                    ["Providers"] = new JsonArray(),
                    ["DataVersion"] = "1.0.0",
                    ["CreatedAt"] = Timestamp(DateTime.UtcNow)
                };
                _accounts[id] = account;
            }
            else
            {
                throw new ApiError(404, "no account has these providers");
            }

            var held = account["Providers"].AsArray();
            foreach (var provider in providers)
            {
                if (!held.Any(entry => SameProvider(entry, provider)))
                    held.Add(provider.DeepClone());
            }

            var token = NewId();
            _tokens[token] = Id(account);
            return AccountPayload(account, token);
        }

        private JsonNode GetAccount(Call call)
        {
            var caller = Caller(call);
            var account = FindAccount(call["id"]);
            return AccountPayload(account, account == caller ? call.Token : null);
        }

        /// <summary>
        /// Stores the account the client sent and bumps its Version. The client must send the Version
        /// it last had: an older one means another save came first (409). Id, providers and creation
        /// time stay the server's.
        /// </summary>
        private JsonNode UpdateAccount(Call call)
        {
            var account = OwnAccount(call);
            var body = call.Object;
            var version = RequireNumber(body, "Version");
            var stored = Number(account["Version"]).Value;
            if (version != stored)
                throw new ApiError(409, "version " + version + " is stale, the server holds version " + stored);

            var updated = body.DeepClone().AsObject();
            updated.Remove("AuthToken");
            updated["_id"] = Id(account);
            updated["Version"] = stored + 1;
            updated["Providers"] = account["Providers"].DeepClone();
            updated["CreatedAt"] = account["CreatedAt"]?.DeepClone();
            _accounts[Id(account)] = updated;
            return AccountPayload(updated, call.Token);
        }

        /// <summary>
        /// Action "add" links providers to the account (409 if another account holds one); "remove"
        /// unlinks them, by network and uid, or by network alone when no uid is given.
        /// </summary>
        private JsonNode UpdateProviders(Call call)
        {
            var account = OwnAccount(call);
            var body = call.Object;
            var action = RequireText(body, "Action");
            var providers = Require<JsonArray>(body, "Providers");
            var held = account["Providers"].AsArray();

            if (action == "add")
            {
                // All are checked before any is linked, so a refused request leaves the account as it was.
                foreach (var provider in Providers(body))
                {
                    var owner = AccountWithProvider(provider);
                    if (owner != null && owner != account)
                        throw new ApiError(409, Text(provider["Provider"]) + " " + Text(provider["Uid"]) + " belongs to another account");
                }
                foreach (var provider in providers)
                {
                    if (AccountWithProvider(provider) == null)
                        held.Add(provider.DeepClone());
                }
            }
            else if (action == "remove")
            {
                foreach (var provider in providers)
                {
                    var uid = Text(provider?["Uid"]);
                    foreach (var entry in held.Where(entry => Text(entry["Provider"]) == Text(provider?["Provider"])
                        && (uid == null || Text(entry["Uid"]) == uid)).ToList())
                    {
                        held.Remove(entry);
                    }
                }
            }
            else
            {
                throw new ApiError(400, "Action must be add or remove, not '" + action + "'");
            }
            return AccountPayload(account, call.Token);
        }

        //-------------------------------------------------------
        // Friends

        /// <summary>
        /// Stores the account's friends per network. A background update comes in parts and adds to
        /// the list; a foreground one replaces that network's list.
        /// </summary>
        private JsonNode UpdateFriends(Call call)
        {
            var account = OwnAccount(call);
            var body = call.Object;
            var networks = Require<JsonObject>(body, "Networks");
            var background = Flag(body["Background"]);

            // All are checked before any is stored, so a refused request leaves the friends as they were.
            foreach (var network in networks)
            {
                if (network.Value is not JsonArray friends)
                    throw new ApiError(400, "the friends of " + network.Key + " must be a list");
                foreach (var friend in friends)
                {
                    if (friend is not JsonObject entry)
                        throw new ApiError(400, "a friend must be an object");
                    RequireText(entry, "Uid");
                }
            }

            if (!_friends.TryGetValue(Id(account), out var stored))
                _friends[Id(account)] = stored = new Dictionary<string, List<JsonObject>>();

            foreach (var network in networks)
            {
                if (!background || !stored.ContainsKey(network.Key))
                    stored[network.Key] = new List<JsonObject>();
                foreach (var entry in network.Value.AsArray().Select(friend => friend.AsObject()))
                {
                    var uid = Text(entry["Uid"]);
                    stored[network.Key].RemoveAll(known => Text(known["Uid"]) == uid);
                    stored[network.Key].Add(entry.DeepClone().AsObject());
                }
            }
            return AccountPayload(account, call.Token);
        }

        /// <summary>
        /// The account's friends who play: the accounts that hold a network identity the account named
        /// as a friend.
        /// </summary>
        private List<JsonObject> FriendAccounts(JsonObject account)
        {
            var friends = new List<JsonObject>();
            if (!_friends.TryGetValue(Id(account), out var networks))
                return friends;
            foreach (var network in networks)
            {
                foreach (var friend in network.Value)
                {
                    var match = AccountWithProvider(new JsonObject { ["Provider"] = network.Key, ["Uid"] = Text(friend["Uid"]) });
                    if (match != null && match != account && !friends.Contains(match))
                        friends.Add(match);
                }
            }
            return friends;
        }

        private JsonNode GetFriends(Call call)
        {
            Caller(call);
            var account = FindAccount(call["id"]);
            return new JsonObject { ["Accounts"] = Array(FriendAccounts(account).Select(friend => AccountView(friend, null))) };
        }

        //-------------------------------------------------------
        // Settings

        /// <summary>
        /// The data files the client may download: Data names each file as served
        /// ("name.md5.json"), Versions gives its MD5.
        /// </summary>
        private JsonNode GetSettings(Call call)
        {
            var data = new JsonObject();
            var versions = new JsonObject();
            foreach (var file in _dataFiles)
            {
                data[file.Key] = file.Key + "." + file.Value.Md5 + ".json";
                versions[file.Key] = file.Value.Md5;
            }
            return new JsonObject
            {
                ["Settings"] = new JsonObject
                {
                    ["Data"] = data,
                    ["Versions"] = versions,
                    ["HumanId"] = "",
                    ["PushNotifs"] = new JsonObject(),
                    ["Config"] = new JsonObject()
                }
            };
        }

        //-------------------------------------------------------
        // Leaderboards

        private JsonNode ReportScores(Call call)
        {
            var caller = Caller(call);
            var boards = Require<JsonObject>(call.Object, "Leaderboards");
            var scores = new List<KeyValuePair<string, Score>>();
            foreach (var board in boards)
            {
                if (board.Value is not JsonArray entries)
                    throw new ApiError(400, "the scores of " + board.Key + " must be a list");
                foreach (var entry in entries)
                {
                    if (entry is not JsonObject score)
                        throw new ApiError(400, "a score must be an object");
                    scores.Add(new KeyValuePair<string, Score>(board.Key, new Score
                    {
                        AccountId = Id(caller),
                        Name = Text(score["Name"]),
                        Value = RequireNumber(score, "Score"),
                        Data = score["Data"]?.DeepClone()
                    }));
                }
            }
            foreach (var score in scores)
            {
                if (!_leaderboards.TryGetValue(score.Key, out var board))
                    _leaderboards[score.Key] = board = new Leaderboard();
                board.Scores.Add(score.Value);
            }
            return new JsonObject();
        }

        /// <summary>
        /// The board's best score per player, highest first.
        /// </summary>
        private JsonNode GetScores(Call call)
        {
            Caller(call);
            var name = call.QueryValue("name");
            var filter = call.QueryValue("filter");
            if (string.IsNullOrEmpty(name))
                throw new ApiError(400, "missing field 'name'");
            if (string.IsNullOrEmpty(filter))
                throw new ApiError(400, "missing field 'filter'");
            // A board no score has been reported to yet (such as a new day's challenge) is empty.
            if (!_leaderboards.TryGetValue(name, out var board))
                _leaderboards[name] = board = new Leaderboard();

            // LeaderboardFilter has one value: "global", every player's scores.
            if (filter != "global")
                throw new ApiError(400, "unknown filter '" + filter + "'");

            var best = board.Scores
                .GroupBy(score => score.AccountId)
                .Select(scores => scores.OrderByDescending(score => score.Value).First())
                .OrderByDescending(score => score.Value);
            var leaderboard = new JsonObject
            {
                ["Id"] = board.Id,
                ["Name"] = name,
                ["Scores"] = Array(best.Select(score => new JsonObject
                {
                    ["Score"] = score.Value,
                    ["Name"] = score.Name,
                    ["AccountId"] = score.AccountId,
                    ["Data"] = score.Data?.DeepClone()
                }))
            };
            return new JsonObject { ["Leaderboards"] = new JsonArray(leaderboard) };
        }

        //-------------------------------------------------------
        // Messages

        /// <summary>
        /// Delivers one copy of the message to each recipient; every recipient must be an account.
        /// There is no push service: Options.push is not acted on.
        /// </summary>
        private JsonNode CreateMessage(Call call)
        {
            Caller(call);
            var body = call.Object;
            var recipients = Require<JsonArray>(body, "Recipients").Select(Text).ToList();
            var message = Require<JsonObject>(body, "Message");
            var type = RequireText(message, "type");
            if (recipients.Count == 0)
                throw new ApiError(400, "no recipients");
            foreach (var recipient in recipients)
                FindAccount(recipient);

            foreach (var recipient in recipients)
            {
                _messages.Add(new Message
                {
                    RecipientId = recipient,
                    Body = new JsonObject
                    {
                        ["_id"] = NewId(),
                        ["Type"] = type,
                        ["text"] = Text(message["text"]),
                        ["Data"] = message["data"]?.DeepClone()
                    }
                });
            }
            return new JsonObject { ["MessageCount"] = recipients.Count };
        }

        private JsonArray Inbox(JsonObject account)
        {
            return Array(_messages.Where(message => message.RecipientId == Id(account)).Select(message => message.Body.DeepClone()));
        }

        private JsonNode GetMessages(Call call)
        {
            return new JsonObject { ["Messages"] = Inbox(Caller(call)) };
        }

        /// <summary>
        /// Takes the accepted messages out of the caller's inbox and answers what is left in it.
        /// </summary>
        private JsonNode AcceptMessages(Call call)
        {
            var caller = Caller(call);
            var ids = Require<JsonArray>(call.Object, "MessageIds").Select(Text).ToList();
            var accepted = ids.Select(id => _messages.FirstOrDefault(message =>
                message.RecipientId == Id(caller) && Id(message.Body) == id)).ToList();
            var index = accepted.IndexOf(null);
            if (index >= 0)
                throw new ApiError(404, "no message '" + ids[index] + "' for this account");
            _messages.RemoveAll(accepted.Contains);
            return new JsonObject { ["Messages"] = Inbox(caller) };
        }

        //-------------------------------------------------------
        // Purchases

        /// <summary>
        /// No store is reached from here, so no receipt can be verified: every well-formed request is
        /// answered 400, which the game takes as an invalid purchase.
        /// </summary>
        private JsonNode VerifyPurchase(Call call)
        {
            OwnAccount(call);
            var body = call.Object;
            var store = RequireText(body, "Store");
            RequireText(body, "StoreReceipt");
            throw new ApiError(400, "the " + store + " receipt could not be verified: no store is reachable");
        }
    }
}

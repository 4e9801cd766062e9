// The server stand-in's ladder routes (LaddersClient): matches paired per ladder, results that move
// the players' ratings, and the ladder's rankings.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;

namespace Server
{
    public partial class Backend
    {
        private const int StartingRating = 1500;
        private const int RatingFactor = 32;

        private class LadderPlayer
        {
            public string AccountId;
            public int Rating = StartingRating;
            public int Wins;
            public int Losses;
            public int Rank;
            public int PreviousRank;
        }

        private class Ladder
        {
            public Dictionary<string, LadderPlayer> Players = new Dictionary<string, LadderPlayer>();
            public DateTime RankedAt = DateTime.UtcNow;
        }

        private class LadderMatch
        {
            public string LadderName;
            public JsonObject Body;
            public bool Reported;
        }

        private readonly Dictionary<string, Ladder> _ladders = new Dictionary<string, Ladder>();
        private readonly List<LadderMatch> _matches = new List<LadderMatch>();

        private void MapLadders(WebApplication app)
        {
            Route(app, "POST", "ladders/matches", CreateMatch);
            Route(app, "POST", "ladders/match_results", ReportMatchResult);
            Route(app, "GET", "ladders/rankings", GetRankings);
        }

        private static JsonObject MatchPlayer(LadderPlayer player)
        {
            return new JsonObject { ["_id"] = player.AccountId, ["Rating"] = player.Rating };
        }

        /// <summary>
        /// Ranks the ladder's players by rating, keeping each one's rank before this change.
        /// </summary>
        private static void Rank(Ladder ladder)
        {
            var rank = 0;
            foreach (var player in ladder.Players.Values.OrderByDescending(player => player.Rating))
            {
                player.PreviousRank = player.Rank;
                player.Rank = ++rank;
            }
            ladder.RankedAt = DateTime.UtcNow;
        }

        /// <summary>
        /// A passive match pairs the caller at once with the ladder's player of the nearest rating.
        /// Otherwise the caller joins a match that awaits a second player, or opens one that awaits.
        /// </summary>
        private JsonNode CreateMatch(Call call)
        {
            var caller = Id(Caller(call));
            var body = call.Object;
            var ladderName = RequireText(body, "LadderName");
            var options = body["Options"] as JsonObject;

            if (!_ladders.TryGetValue(ladderName, out var ladder))
                _ladders[ladderName] = ladder = new Ladder();
            if (!ladder.Players.TryGetValue(caller, out var player))
            {
                ladder.Players[caller] = player = new LadderPlayer { AccountId = caller };
                Rank(ladder);
            }

            if (!Flag(options?["PassiveMatch"]))
            {
                var open = _matches.FirstOrDefault(match => match.LadderName == ladderName
                    && Flag(match.Body["AwaitingMatch"]) && Text(match.Body["Player1"]["_id"]) != caller);
                if (open != null)
                {
                    open.Body["AwaitingMatch"] = false;
                    open.Body["Player2"] = MatchPlayer(player);
                    open.Body["NewlyCreated"] = false;
                    return new JsonObject { ["Match"] = open.Body.DeepClone() };
                }
            }

            var opponent = Flag(options?["PassiveMatch"])
                ? ladder.Players.Values.Where(other => other != player)
                    .OrderBy(other => Math.Abs(other.Rating - player.Rating)).FirstOrDefault()
                : null;
            var created = new JsonObject
            {
                ["_id"] = NewId(),
                ["AwaitingMatch"] = opponent == null,
                ["Player1"] = MatchPlayer(player),
                ["Player2"] = opponent == null ? null : MatchPlayer(opponent),
                ["Data"] = options?["Data"]?.DeepClone(),
                ["NewlyCreated"] = true
            };
            _matches.Add(new LadderMatch { LadderName = ladderName, Body = created });
            return new JsonObject { ["Match"] = created.DeepClone() };
        }

        /// <summary>
        /// Scores a paired match once, by one of its players: the winner takes rating from the loser,
        /// more the stronger the loser was (Elo), and the ladder is ranked again.
        /// </summary>
        private JsonNode ReportMatchResult(Call call)
        {
            var caller = Id(Caller(call));
            var body = call.Object;
            var ladderName = RequireText(body, "LadderName");
            var matchId = RequireText(body, "MatchId");
            var winnerId = RequireText(body, "WinnerAccountId");
            var loserId = RequireText(body, "LoserAccountId");

            var match = _matches.FirstOrDefault(known => known.LadderName == ladderName && Id(known.Body) == matchId)
                ?? throw new ApiError(404, "no match '" + matchId + "' in ladder '" + ladderName + "'");
            if (Flag(match.Body["AwaitingMatch"]))
                throw new ApiError(409, "the match has no second player yet");
            if (match.Reported)
                throw new ApiError(409, "the match result is already reported");
            var players = new[] { Text(match.Body["Player1"]["_id"]), Text(match.Body["Player2"]["_id"]) };
            if (!players.Contains(caller))
                throw new ApiError(403, "the caller did not play this match");
            if (winnerId == loserId || !players.Contains(winnerId) || !players.Contains(loserId))
                throw new ApiError(400, "the winner and the loser must be the match's two players");

            var ladder = _ladders[ladderName];
            var winner = ladder.Players[winnerId];
            var loser = ladder.Players[loserId];
            var expected = 1 / (1 + Math.Pow(10, (loser.Rating - winner.Rating) / 400.0));
            var delta = (int)Math.Round(RatingFactor * (1 - expected));
            winner.Rating += delta;
            winner.Wins++;
            loser.Rating -= delta;
            loser.Losses++;
            match.Reported = true;
            Rank(ladder);

            return new JsonObject
            {
                ["MatchResult"] = new JsonObject
                {
                    ["_id"] = NewId(),
                    ["WinnerAccountId"] = winnerId,
                    ["WinnerRatingDelta"] = delta,
                    ["LoserAccountId"] = loserId,
                    ["LoserRatingDelta"] = -delta,
                    ["Data"] = body["Data"]?.DeepClone()
                }
            };
        }

        /// <summary>
        /// The ladder's players by rank; the "friends" filter keeps the caller and the caller's
        /// friends. The ranking changes with every result, so the next one may come at any time.
        /// </summary>
        private JsonNode GetRankings(Call call)
        {
            var caller = Caller(call);
            var ladderName = call.QueryValue("ladder_name");
            if (string.IsNullOrEmpty(ladderName))
                throw new ApiError(400, "missing field 'ladder_name'");
            if (!_ladders.TryGetValue(ladderName, out var ladder))
                throw new ApiError(404, "no ladder '" + ladderName + "'");

            IEnumerable<LadderPlayer> players = ladder.Players.Values.OrderBy(player => player.Rank);
            var filter = call.QueryValue("filter");
            if (filter == "friends")
            {
                var ids = FriendAccounts(caller).Select(Id).Append(Id(caller)).ToList();
                players = players.Where(player => ids.Contains(player.AccountId));
            }
            else if (filter != null)
            {
                throw new ApiError(400, "unknown filter '" + filter + "'");
            }

            return new JsonObject
            {
                ["RankingTimestamp"] = (int)new DateTimeOffset(ladder.RankedAt).ToUnixTimeSeconds(),
                ["NextRankingTimestamp"] = Now,
                ["Players"] = Array(players.Select(player => new JsonObject
                {
                    ["AccountId"] = player.AccountId,
                    ["Name"] = Text(_accounts[player.AccountId]["DisplayName"]),
                    ["Rank"] = player.Rank,
                    ["PreviousRank"] = player.PreviousRank,
                    ["Rating"] = player.Rating,
                    ["Wins"] = player.Wins,
                    ["Losses"] = player.Losses
                }))
            };
        }
    }
}

// The server stand-in's market routes (MarketClient): offers placed, listed with their filter, read
// and canceled, and the week's sales.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;

namespace Server
{
    public partial class Backend
    {
        private readonly List<JsonObject> _offers = new List<JsonObject>();

        /// <summary>
        /// OffersFilter's query parameters and the offer members they match.
        /// </summary>
        private static readonly Dictionary<string, string> OfferFilters = new Dictionary<string, string>
        {
            { "offer_type", "OfferType" },
            { "order_type", "OrderType" },
            { "status", "Status" },
            { "item_id", "ItemId" },
            { "group_id", "GroupId" },
            { "owner_id", "OwnerId" }
        };

        private void MapMarket(WebApplication app)
        {
            Route(app, "POST", "marketplace/offers", CreateOffer);
            Route(app, "GET", "marketplace/offers", GetOffers);
            Route(app, "GET", "marketplace/offers/{id}", call =>
            {
                Caller(call);
                return new JsonObject { ["Offer"] = FindOffer(call["id"]).DeepClone() };
            });
            Route(app, "DELETE", "marketplace/offers/{id}", CancelOffer);
            Route(app, "GET", "marketplace/stats/weekly_sales", GetWeeklySales);
        }

        private JsonObject FindOffer(string id)
        {
            return _offers.FirstOrDefault(offer => Id(offer) == id) ?? throw new ApiError(404, "no offer '" + id + "'");
        }

        /// <summary>
        /// Places the offer for the caller: the server gives it its id, owner, "open" status and times.
        /// </summary>
        private JsonNode CreateOffer(Call call)
        {
            var caller = Caller(call);
            var offer = Require<JsonObject>(call.Object, "Offer").DeepClone().AsObject();
            RequireText(offer, "ItemId");
            var now = Timestamp(DateTime.UtcNow);
            offer["_id"] = NewId();
            offer["OwnerId"] = Id(caller);
            offer["Status"] = "open";
            offer["CreatedAt"] = now;
            offer["UpdatedAt"] = now;
            offer.Remove("ClosedAt");
            offer.Remove("Transaction");
            _offers.Add(offer);
            return new JsonObject { ["Offer"] = offer.DeepClone() };
        }

        /// <summary>
        /// The offers that match every filter given (and whose item, group or data holds the query
        /// text), sorted by sort_field in sort_dir ("asc" or "des"), then the page that limit and
        /// offset pick. Metadata counts them; metadata_only leaves the offers out.
        /// </summary>
        private JsonNode GetOffers(Call call)
        {
            Caller(call);
            IEnumerable<JsonObject> offers = _offers;
            foreach (var filter in OfferFilters)
            {
                var value = call.QueryValue(filter.Key);
                if (value != null)
                    offers = offers.Where(offer => Text(offer[filter.Value]) == value);
            }
            var query = call.QueryValue("query");
            if (!string.IsNullOrEmpty(query))
            {
                offers = offers.Where(offer => new[] { "ItemId", "GroupId", "Data" }.Any(member =>
                    Text(offer[member])?.Contains(query, StringComparison.OrdinalIgnoreCase) == true));
            }

            var sortField = call.QueryValue("sort_field");
            if (sortField != null)
            {
                var sortDir = call.QueryValue("sort_dir") ?? "asc";
                if (sortDir != "asc" && sortDir != "des")
                    throw new ApiError(400, "sort_dir must be asc or des, not '" + sortDir + "'");
                var sorted = offers.OrderBy(offer => offer[sortField], Comparer<JsonNode>.Create(CompareValues));
                offers = sortDir == "asc" ? sorted : sorted.Reverse();
            }

            var matching = offers.ToList();
            var offset = QueryNumber(call, "offset") ?? 0;
            var limit = QueryNumber(call, "limit") ?? matching.Count;
            if (offset < 0 || limit < 0)
                throw new ApiError(400, "limit and offset must not be negative");
            var page = matching.Skip(offset).Take(limit).ToList();
            if (call.QueryValue("metadata_only") == "true")
                page.Clear();

            return new JsonObject
            {
                ["Metadata"] = new JsonObject
                {
                    ["Limit"] = limit,
                    ["NumRecords"] = page.Count,
                    ["TotalRecords"] = matching.Count,
                    ["Offset"] = offset
                },
                ["Offers"] = Array(page.Select(offer => offer.DeepClone()))
            };
        }

        private static int? QueryNumber(Call call, string name)
        {
            var text = call.QueryValue(name);
            if (text == null)
                return null;
            if (int.TryParse(text, out var number))
                return number;
            throw new ApiError(400, name + " must be a number, not '" + text + "'");
        }

        /// <summary>
        /// Numbers by value, everything else by its text; a missing value comes first.
        /// </summary>
        private static int CompareValues(JsonNode a, JsonNode b)
        {
            if (Number(a) is int x && Number(b) is int y)
                return x.CompareTo(y);
            return string.CompareOrdinal(Text(a), Text(b));
        }

        /// <summary>
        /// Only the owner may cancel, and only an open offer.
        /// </summary>
        private JsonNode CancelOffer(Call call)
        {
            var caller = Caller(call);
            var offer = FindOffer(call["id"]);
            if (Text(offer["OwnerId"]) != Id(caller))
                throw new ApiError(403, "the offer belongs to another account");
            if (Text(offer["Status"]) != "open")
                throw new ApiError(409, "the offer is " + Text(offer["Status"]));
            offer["Status"] = "canceled";
            offer["UpdatedAt"] = Timestamp(DateTime.UtcNow);
            return new JsonObject { ["Offer"] = offer.DeepClone() };
        }

        /// <summary>
        /// Offers closed in the last seven days, counted per day of the week.
        /// </summary>
        private JsonNode GetWeeklySales(Call call)
        {
            Caller(call);
            var weekAgo = DateTime.UtcNow.AddDays(-7);
            var closed = _offers.Where(offer => Text(offer["Status"]) == "closed")
                .Select(offer => DateTime.Parse(Text(offer["ClosedAt"])).ToUniversalTime())
                .Where(time => time >= weekAgo).ToList();
            return new JsonObject
            {
                ["Sales"] = Array(Enum.GetValues<DayOfWeek>().Select(day => new JsonObject
                {
                    ["DayOfWeek"] = day.ToString(),
                    ["SoldCount"] = closed.Count(time => time.DayOfWeek == day)
                }))
            };
        }
    }
}

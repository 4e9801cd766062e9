using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using ClientSDK.Renrevel;
using ClientSDK.Utils;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using UnityEngine;
using Xunit;
using Blob = ClientSDK.Renrevel.SharedBlob<System.Collections.Generic.Dictionary<string, object>, System.Collections.Generic.Dictionary<string, object>, ServerTests.Member, ServerTests.MemberProps>;

/// <summary>
/// The SDK's clients against the server stand-in, started in this process on a free port: each job
/// with good input, then with a mistake that the server refuses.
/// </summary>
public class ServerTests : EngineTest
{
    public class Message { }
    public class TestAccount : BaseAccount<Dictionary<string, object>, Dictionary<string, object>, FriendData> { }
    public class MemberProps { public string Nick; }
    public class Member : BlobMember<MemberProps> { }

    private static readonly WebApplication App = Server.Program.Start("http://127.0.0.1:0");
    private static readonly string Url = App.Urls.First() + "/";

    private readonly WWWConnection<Message, TestAccount> _connection;

    public ServerTests()
    {
        Crypto.Init("test key");
        _connection = new GameObject("Connection").AddComponent<WWWConnection<Message, TestAccount>>();
        _connection.Config = new ServicesConfig(Url, "", 7, "access", "secret", false, "Test");
    }

    /// <summary>Runs frames until the call's callbacks have run.</summary>
    private static T Await<T>(T call) where T : IAsyncOp
    {
        Assert.True(EngineLoop.RunUntil(() => call.Done, 10f, true));
        return call;
    }

    private static HttpStatusCode Status<TResponse>(IAsyncAPICall<TestAccount, TResponse> call)
    {
        Await(call);
        Assert.True(call.HasError);
        return call.Error.StatusCode;
    }

    private TestAccount SignIn()
    {
        var request = new ApplicationClient<Message, TestAccount, FriendData>.Requests.AuthenticationRequest
        {
            Upsert = true,
            Providers = new List<ProviderEntry<FriendData>> { new ProviderEntry<FriendData> { Provider = ProviderType.RENREVEL, Uid = Guid.NewGuid().ToString() } }
        };
        return Await(new ApplicationClient<Message, TestAccount, FriendData>(_connection).Authenticate(request, null, null)).Response.Account;
    }

    private ApplicationClient<Message, TestAccount, FriendData> AppClient
    {
        get { return new ApplicationClient<Message, TestAccount, FriendData>(_connection); }
    }

    [Fact]
    public void AccountsAreCreatedStoredAndKeptInVersion()
    {
        Assert.False(Await(AppClient.HealthCheck(null, null)).HasError);
        var account = SignIn();
        var other = SignIn();
        Assert.Equal(1, account.Version);
        Assert.Equal(account.Id, Await(AppClient.GetMe(account.AuthToken, null, null)).Response.Account.Id);
        Assert.Null(Await(AppClient.GetAccount(other.Id, account.AuthToken, null, null)).Response.Account.AuthToken);

        account.ClientData["color"] = "red";
        var stored = Await(AppClient.UpdateAccount(account, account.Id, account.AuthToken, null, null)).Response.Account;
        Assert.Equal(2, stored.Version);
        Assert.Equal("red", Await(AppClient.GetMe(account.AuthToken, null, null)).Response.Account.ClientData["color"]);
        Assert.Equal(HttpStatusCode.Conflict, Status(AppClient.UpdateAccount(account, account.Id, account.AuthToken, null, null)));

        var facebook = new ApplicationClient<Message, TestAccount, FriendData>.Requests.UpdateProvidersRequest
        {
            Action = "add",
            Providers = new List<ProviderEntry<FriendData>> { new ProviderEntry<FriendData> { Provider = ProviderType.FACEBOOK, Uid = Guid.NewGuid().ToString() } }
        };
        Assert.True(Await(AppClient.UpdateProviders(facebook, account.Id, account.AuthToken, null, null)).Response.Account.HasProvider(ProviderType.FACEBOOK));
        Assert.Equal(HttpStatusCode.Conflict, Status(AppClient.UpdateProviders(facebook, other.Id, other.AuthToken, null, null)));
        facebook.Action = null;
        Assert.Equal(HttpStatusCode.BadRequest, Status(AppClient.UpdateProviders(facebook, account.Id, account.AuthToken, null, null)));
        Assert.Equal(HttpStatusCode.NotFound, Status(AppClient.GetAccount("no-such-account", account.AuthToken, null, null)));
    }

    [Fact]
    public void FriendsScoresMessagesAndPurchasesGoThroughTheServer()
    {
        var player = SignIn();
        var friend = SignIn();
        var friends = new ApplicationClient<Message, TestAccount, FriendData>.Requests.UpdateFriendsRequest
        {
            Networks = new Dictionary<ProviderType, List<FriendEntry>> { { ProviderType.RENREVEL, new List<FriendEntry> { new FriendEntry { Uid = friend.Providers[0].Uid } } } }
        };
        Await(AppClient.UpdateFriends(friends, player.Id, player.AuthToken, null, null));
        Assert.Equal(friend.Id, Await(AppClient.GetFriends(player.Id, player.AuthToken, null, null)).Response.Accounts.Single().Id);

        var board = Guid.NewGuid().ToString();
        var scores = new ApplicationClient<Message, TestAccount, FriendData>.Requests.LeaderboardRequest
        {
            Leaderboards = new Dictionary<string, LeaderboardEntry<FriendData>[]> { { board, new[] { new LeaderboardEntry<FriendData> { Name = "Ann", Score = 30 }, new LeaderboardEntry<FriendData> { Name = "Ann", Score = 50 } } } }
        };
        Await(AppClient.ReportScores(scores, player.AuthToken, null, null));
        scores.Leaderboards[board] = new[] { new LeaderboardEntry<FriendData> { Name = "Bo", Score = 40 } };
        Await(AppClient.ReportScores(scores, friend.AuthToken, null, null));
        var ranked = Await(AppClient.GetScores(player.AuthToken, board, LeaderboardFilter.global, null, null)).Response.Leaderboards.Single();
        Assert.Equal(new[] { 50, 40 }, ranked.Scores.Select(score => score.Score));
        Assert.Equal(HttpStatusCode.NotFound, Status(AppClient.GetScores(player.AuthToken, "no-such-board", LeaderboardFilter.global, null, null)));

        var message = new ApplicationClient<Message, TestAccount, FriendData>.Requests.CreateMessageRequest(new[] { friend.Id }, "communication:csr", "hello", null, false);
        Assert.Equal(1, Await(AppClient.CreateMessage(message, player.AuthToken, null, null)).Response.MessageCount);
        Assert.Single(Await(AppClient.GetMessages(friend.AuthToken, null, null)).Response.Messages);
        var unknown = new ApplicationClient<Message, TestAccount, FriendData>.Requests.AcceptMessagesRequest { MessageIds = new[] { "no-such-message" } };
        Assert.Equal(HttpStatusCode.NotFound, Status(AppClient.AcceptMessages(unknown, friend.AuthToken, null, null)));

        var purchase = new ApplicationClient<Message, TestAccount, FriendData>.Requests.VerifyPurchaseRequest { Store = "apple", StoreReceipt = "receipt" };
        var verified = Await(AppClient.VerifyPurchase(purchase, player.Id, player.AuthToken));
        Assert.False(verified.HasResponse);
        Assert.Equal(HttpStatusCode.BadRequest, verified.Error.StatusCode);
    }

    [Fact]
    public void DataFilesAreServedUnderTheirNameAndMd5()
    {
        var settings = Await(AppClient.GetSettings(null, null)).Response.Settings;
        var data = Await(AppClient.GetDataFile(Url + "assets/" + settings.Data["zombiens"], null, null, 7500)).Response;
        Assert.NotEmpty(Json.GetObjectFromJson<object[]>(data.Value));

        var stale = Await(AppClient.GetDataFile(Url + "assets/zombiens.00000000000000000000000000000000.json", null, null, 7500));
        Assert.Equal(HttpStatusCode.NotFound, stale.Error.StatusCode);
    }

    [Fact]
    public void MarketOffersArePlacedListedReadAndCanceled()
    {
        var market = new MarketClient<Message, TestAccount, BaseMarketOffer>(_connection);
        var seller = SignIn();
        var buyer = SignIn();
        var gem = new MarketClient<Message, TestAccount, BaseMarketOffer>.CreateOfferRequest { Offer = new BaseMarketOffer { ItemId = "gem", GroupId = "gems", OfferType = "sell", Amount = 3 } };
        var created = Await(market.CreateOffer(gem, seller.AuthToken, null, null)).Response.Offer;
        var axe = new MarketClient<Message, TestAccount, BaseMarketOffer>.CreateOfferRequest { Offer = new BaseMarketOffer { ItemId = "axe", Amount = 1 } };
        Await(market.CreateOffer(axe, buyer.AuthToken, null, null));
        Assert.Equal(seller.Id, created.OwnerId);
        Assert.Equal("open", created.Status);

        var listed = Await(market.GetOffers(new OffersFilter { ItemId = "gem", OwnerId = seller.Id }, null, null, 10, 0, false, buyer.AuthToken, null, null)).Response;
        Assert.Equal(created.Id, listed.Offers.Single().Id);
        Assert.Equal(1, listed.Metadata.TotalRecords);
        Assert.Equal("gem", Await(market.GetOffer(created.Id, buyer.AuthToken, null, null)).Response.Offer.ItemId);
        Assert.Equal("canceled", Await(market.CancelOffer(created.Id, seller.AuthToken, null, null)).Response.Offer.Status);
        Assert.Empty(Await(market.GetOffers(new OffersFilter { ItemId = "gem", Status = "open" }, null, null, 0, 0, false, buyer.AuthToken, null, null)).Response.Offers);
        var sales = Await(market.GetWeeklySales(buyer.AuthToken, null, null)).Response.Sales;
        Assert.Equal(MarketDay.Saturday, sales.Last().DayOfWeek);
        Assert.All(sales, day => Assert.Equal(0, day.SoldCount));

        Assert.Equal(HttpStatusCode.NotFound, Status(market.GetOffer("no-such-offer", buyer.AuthToken, null, null)));
        var nothing = new MarketClient<Message, TestAccount, BaseMarketOffer>.CreateOfferRequest { Offer = new BaseMarketOffer { Amount = 1 } };
        Assert.Equal(HttpStatusCode.BadRequest, Status(market.CreateOffer(nothing, buyer.AuthToken, null, null)));
    }

    [Fact]
    public void LadderMatchesPairPlayersAndResultsMoveTheRankings()
    {
        var ladders = new LaddersClient<Message, TestAccount>(_connection);
        var first = SignIn();
        var second = SignIn();
        var ladder = Guid.NewGuid().ToString();
        var request = new LaddersClient<Message, TestAccount>.CreateMatchRequest { LadderName = ladder, Options = new LaddersClient<Message, TestAccount>.MatchOptions() };
        Assert.True(Await(ladders.CreateMatch(request, first.AuthToken, null, null)).Response.Match.AwaitingMatch);
        var match = Await(ladders.CreateMatch(request, second.AuthToken, null, null)).Response.Match;
        Assert.False(match.AwaitingMatch);
        Assert.Equal(new[] { first.Id, second.Id }, new[] { match.Player1.Id, match.Player2.Id });

        var result = new LaddersClient<Message, TestAccount>.MatchResultRequest { LadderName = ladder, MatchId = match.Id, WinnerAccountId = second.Id, LoserAccountId = first.Id };
        var scored = Await(ladders.ReportResults(result, first.AuthToken, null, null)).Response.MatchResult;
        Assert.Equal(16, scored.WinnerRatingDelta);
        Assert.Equal(-16, scored.LoserRatingDelta);
        var players = Await(ladders.GetRankings(ladder, null, first.AuthToken, null, null)).Response.Players;
        Assert.Equal(new[] { second.Id, first.Id }, players.Select(player => player.AccountId));
        Assert.Equal(new[] { 1516, 1 }, new[] { players[0].Rating, players[0].Wins });

        result.MatchId = "no-such-match";
        Assert.Equal(HttpStatusCode.NotFound, Status(ladders.ReportResults(result, first.AuthToken, null, null)));
        Assert.Equal(HttpStatusCode.BadRequest, Status(ladders.GetRankings(null, null, first.AuthToken, null, null)));
    }

    [Fact]
    public void SharedBlobsAreSharedWithTheirMembers()
    {
        var blobs = new SharedBlobClient<Message, TestAccount, Blob, MemberProps>(_connection);
        var owner = SignIn();
        var friend = SignIn();
        var guild = new Blob { AccessType = SharedBlob.AccessTypes.PRIVATE, Props = new Dictionary<string, object> { { "kind", "guild" } } };
        var created = Await(blobs.CreateBlob(new SharedBlobClient<Message, TestAccount, Blob, MemberProps>.CreateBlobRequest(guild, new MemberProps { Nick = "Ann" }), owner.AuthToken, null, null)).Response.SharedBlob;
        Assert.Equal(1, created.Version);
        Assert.Equal(BlobMember.Roles.ADMIN, created.Members[owner.Id].Role);
        Assert.Equal("Ann", created.Members[owner.Id].Props.Nick);
        Assert.Equal(HttpStatusCode.Forbidden, Status(blobs.GetBlob(created.Id, friend.AuthToken, null, null)));

        var membership = new SharedBlobClient<Message, TestAccount, Blob, MemberProps>.UpdateBlobMembershipRequest();
        membership.AddMember(friend.Id, BlobMember.Roles.WRITER, new MemberProps { Nick = "Bo" });
        Await(blobs.UpdateBlobMembership(created.Id, membership, owner.AuthToken, null, null));
        var listed = Await(blobs.GetBlobs(new Dictionary<string, string> { { "kind", "guild" } }, friend.AuthToken, null, null)).Response;
        Assert.Contains(listed.SharedBlobs, blob => blob.Id == created.Id);
        var shared = Await(blobs.GetBlob(created.Id, friend.AuthToken, null, null)).Response.SharedBlob;
        Assert.Equal(BlobMember.Roles.WRITER, shared.Members[friend.Id].Role);
        shared.Props["level"] = 2;
        Assert.Equal(2, Await(blobs.UpdateBlob(new SharedBlobClient<Message, TestAccount, Blob, MemberProps>.UpdateBlobRequest(shared), friend.AuthToken, null, null)).Response.SharedBlob.Version);
        Assert.Equal(HttpStatusCode.Conflict, Status(blobs.UpdateBlob(new SharedBlobClient<Message, TestAccount, Blob, MemberProps>.UpdateBlobRequest(shared), friend.AuthToken, null, null)));

        var stranger = new SharedBlobClient<Message, TestAccount, Blob, MemberProps>.UpdateBlobMembershipRequest();
        stranger.RemoveMember("no-such-account");
        Assert.Equal(HttpStatusCode.NotFound, Status(blobs.UpdateBlobMembership(created.Id, stranger, owner.AuthToken, null, null)));
        Await(blobs.DeleteBlob(created.Id, owner.AuthToken, null, null));
        Assert.Equal(HttpStatusCode.NotFound, Status(blobs.GetBlob(created.Id, owner.AuthToken, null, null)));
    }

    private class Flusher : MonoBehaviour
    {
    }

    [Fact]
    public void MetricsAndTrackedEventsArePostedAndAccepted()
    {
        var backend = App.Services.GetRequiredService<Server.Backend>();
        Metrics.APIUrl = Url + "v2/metrics";
        Metrics.AppId = 7;
        Metrics.Enabled = true;
        MixPanel.BaseUrl = Url;
        MixPanel.Token = "token";
        MixPanel.Enabled = true;
        var level = Guid.NewGuid().ToString();
        Metrics.Track("level_start", new Dictionary<string, object> { { "level", level } }, DateTime.UtcNow);
        MixPanel.Track("level_start", new Dictionary<string, object> { { "level", level } }, DateTime.UtcNow);

        var flusher = new GameObject("Flusher").AddComponent<Flusher>();
        var flushed = 0;
        IEnumerator FlushThenCount(IEnumerator flush)
        {
            yield return flusher.StartCoroutine(flush);
            flushed++;
        }
        flusher.StartCoroutine(FlushThenCount(Metrics.Flush()));
        flusher.StartCoroutine(FlushThenCount(MixPanel.Flush()));
        Assert.True(EngineLoop.RunUntil(() => flushed == 2, 10f, true));

        Assert.Contains(backend.MetricsEvents, tracked => tracked.Key == "level_start" && tracked.Value["level"].ToString() == level);
        Assert.Contains(backend.TrackedEvents, tracked => tracked.ToJsonString().Contains(level));
    }
}

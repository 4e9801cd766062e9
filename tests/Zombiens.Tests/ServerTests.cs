/*
 * Calls each SDK client against a server started in this process, checking both a good request and
 * one the server refuses. The constructor gives every test its own GameConnection and
 * GameAppClient. SignIn makes an account under a random uid, so tests share the one static server
 * without meeting each other's data. Await steps engine frames until a call finishes, and Status
 * does the same for a call expected to fail and returns its HTTP status. For accounts and shared
 * blobs, a stored update raises the version by one, and sending the old copy again is refused with
 * Conflict.
 */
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
    /// <summary>
    /// Props type for the Blob alias above: each member of a shared blob carries a nick.
    /// </summary>
    public class MemberProps { public string Nick; }
    public class Member : BlobMember<MemberProps> { }

    /// <summary>
    /// One server for the whole class, on a port the system picks. Its data outlives each test,
    /// which is why uids, boards and ladders get random Guid names.
    /// </summary>
    private static readonly WebApplication App = Server.Program.Start("http://127.0.0.1:0");
    private static readonly string Url = App.Urls.First() + "/";

    private readonly GameConnection _connection;
    private readonly GameAppClient _appClient;

    /// <summary>
    /// xUnit builds a new instance per test, so each test starts with a reset account and a new
    /// connection to Url.
    /// </summary>
    public ServerTests()
    {
        Crypto.Init("test key");
        Account.Reset();
        _connection = new GameObject("Connection").AddComponent<GameConnection>();
        _connection.Config = new ServicesConfig(Url, "", 7, "access", "secret", false, "Test");
        _appClient = new GameAppClient(_connection);
    }

    /// <summary>Runs frames until the call's callbacks have run.</summary>
    private static T Await<T>(T call) where T : IAsyncOp
    {
        Assert.True(EngineLoop.RunUntil(() => call.Done, 10f, true));
        return call;
    }

    /// <summary>
    /// For calls that must fail: it waits, fails the test if the call has no error, and returns the
    /// error's status code.
    /// </summary>
    private static HttpStatusCode Status<TResponse>(IAsyncAPICall<Account, TResponse> call)
    {
        Await(call);
        Assert.True(call.HasError);
        return call.Error.StatusCode;
    }

    /// <summary>
    /// Upsert with a new random RENREVEL uid, so each call signs in a separate player that has one
    /// provider.
    /// </summary>
    private Account SignIn()
    {
        var request = new GameAppClient.Requests.AuthenticationRequest
        {
            Upsert = true,
            Providers = new List<ProviderEntry<FriendData>> { new ProviderEntry<FriendData> { Provider = ProviderType.RENREVEL, Uid = Guid.NewGuid().ToString() } }
        };
        return Await(_appClient.Authenticate(request, null, null)).Response.Account;
    }

    [Fact]
    public void AccountsAreCreatedStoredAndKeptInVersion()
    {
        Assert.False(Await(_appClient.HealthCheck(null, null)).HasError);
        var account = SignIn();
        var other = SignIn();
        Assert.Equal(1, account.Version);
        Assert.Equal(account.Id, Await(_appClient.GetMe(account.AuthToken, null, null)).Response.Account.Id);
        // Fetching someone else's account leaves out their auth token.
        Assert.Null(Await(_appClient.GetAccount(other.Id, account.AuthToken, null, null)).Response.Account.AuthToken);

        account.SetDisplayName("Ann");
        var stored = Await(_appClient.UpdateAccount(account, account.Id, account.AuthToken, null, null)).Response.Account;
        Assert.Equal(2, stored.Version);
        Assert.Equal("Ann", Await(_appClient.GetMe(account.AuthToken, null, null)).Response.Account.DisplayName);
        // account still holds version 1 locally while the server is at 2. Sending it again is
        // stale, so it is refused with Conflict.
        Assert.Equal(HttpStatusCode.Conflict, Status(_appClient.UpdateAccount(account, account.Id, account.AuthToken, null, null)));

        var facebook = new GameAppClient.Requests.UpdateProvidersRequest
        {
            Action = "add",
            Providers = new List<ProviderEntry<FriendData>> { new ProviderEntry<FriendData> { Provider = ProviderType.FACEBOOK, Uid = Guid.NewGuid().ToString() } }
        };
        Assert.True(Await(_appClient.UpdateProviders(facebook, account.Id, account.AuthToken, null, null)).Response.Account.HasProvider(ProviderType.FACEBOOK));
        // The Facebook uid that account now holds is sent for other, with a new Steam entry put in
        // front of it.
        facebook.Providers.Insert(0, new ProviderEntry<FriendData> { Provider = ProviderType.STEAM_64, Uid = Guid.NewGuid().ToString() });
        Assert.Equal(HttpStatusCode.Conflict, Status(_appClient.UpdateProviders(facebook, other.Id, other.AuthToken, null, null)));
        // The refused request added nothing, not even the Steam entry, so other keeps only its own
        // provider.
        Assert.Single(Await(_appClient.GetMe(other.AuthToken, null, null)).Response.Account.Providers);
        facebook.Action = null;
        Assert.Equal(HttpStatusCode.BadRequest, Status(_appClient.UpdateProviders(facebook, account.Id, account.AuthToken, null, null)));
        Assert.Equal(HttpStatusCode.NotFound, Status(_appClient.GetAccount("no-such-account", account.AuthToken, null, null)));
    }

    [Fact]
    public void FriendsScoresMessagesAndPurchasesGoThroughTheServer()
    {
        var player = SignIn();
        var friend = SignIn();
        var friends = new GameAppClient.Requests.UpdateFriendsRequest
        {
            Networks = new Dictionary<ProviderType, List<FriendEntry>> { { ProviderType.RENREVEL, new List<FriendEntry> { new FriendEntry { Uid = friend.Providers[0].Uid } } } }
        };
        Await(_appClient.UpdateFriends(friends, player.Id, player.AuthToken, null, null));
        Assert.Equal(friend.Id, Await(_appClient.GetFriends(player.Id, player.AuthToken, null, null)).Response.Accounts.Single().Id);
        friends.Networks[ProviderType.RENREVEL] = new List<FriendEntry> { new FriendEntry() };
        // A friend entry without a uid is refused, and the check below shows the friend list is
        // left as it was.
        Assert.Equal(HttpStatusCode.BadRequest, Status(_appClient.UpdateFriends(friends, player.Id, player.AuthToken, null, null)));
        Assert.Equal(friend.Id, Await(_appClient.GetFriends(player.Id, player.AuthToken, null, null)).Response.Accounts.Single().Id);

        var board = Guid.NewGuid().ToString();
        var scores = new GameAppClient.Requests.LeaderboardRequest
        {
            Leaderboards = new Dictionary<string, LeaderboardEntry<FriendData>[]> { { board, new[] { new LeaderboardEntry<FriendData> { Name = "Ann", Score = 30 }, new LeaderboardEntry<FriendData> { Name = "Ann", Score = 50 } } } }
        };
        Await(_appClient.ReportScores(scores, player.AuthToken, null, null));
        scores.Leaderboards[board] = new[] { new LeaderboardEntry<FriendData> { Name = "Bo", Score = 40 } };
        Await(_appClient.ReportScores(scores, friend.AuthToken, null, null));
        var ranked = Await(_appClient.GetScores(player.AuthToken, board, LeaderboardFilter.global, null, null)).Response.Leaderboards.Single();
        // Ann sent 30 and 50, and Bo sent 40. The board keeps only Ann's best and ranks from high
        // to low, giving 50 then 40.
        Assert.Equal(new[] { 50, 40 }, ranked.Scores.Select(score => score.Score));
        // A board with no scores still comes back as one board, with an empty list.
        Assert.Empty(Await(_appClient.GetScores(player.AuthToken, "unscored-board", LeaderboardFilter.global, null, null)).Response.Leaderboards.Single().Scores);

        var message = new GameAppClient.Requests.CreateMessageRequest(new[] { friend.Id }, "communication:csr", "hello", null, false);
        Assert.Equal(1, Await(_appClient.CreateMessage(message, player.AuthToken, null, null)).Response.MessageCount);
        var received = Await(_appClient.GetMessages(friend.AuthToken, null, null)).Response.Messages.Single();
        Assert.Equal("hello", received.Message);
        var accept = new GameAppClient.Requests.AcceptMessagesRequest { MessageIds = new[] { "no-such-message" } };
        Assert.Equal(HttpStatusCode.NotFound, Status(_appClient.AcceptMessages(accept, friend.AuthToken, null, null)));
        accept.MessageIds = new[] { received.Id };
        Assert.Empty(Await(_appClient.AcceptMessages(accept, friend.AuthToken, null, null)).Response.Messages);

        var purchase = new GameAppClient.Requests.VerifyPurchaseRequest { Store = "apple", StoreReceipt = "receipt" };
        var verified = Await(_appClient.VerifyPurchase(purchase, player.Id, player.AuthToken));
        // The receipt is not verified: the call ends with BadRequest and no response.
        Assert.False(verified.HasResponse);
        Assert.Equal(HttpStatusCode.BadRequest, verified.Error.StatusCode);
    }

    [Fact]
    public void AStaleTokenIsRenewedAndTheScoreItLostGoesWithTheNextOne()
    {
        // Sets up the global account and a social component over this client, so a failed token
        // can be renewed.
        Account.Init(SignIn());
        var social = new GameObject("JalvoZa").AddComponent<JalvoZa>();
        social.Initialize(_appClient);
        social.StartCoroutine(social.RefreshConnections());
        // Waits until refreshing connections has found the account's one provider.
        Assert.True(EngineLoop.RunUntil(() => social.GetProviderList().Count == 1, 10f, true));
        var board = Guid.NewGuid().ToString();

        Account.Instance.AuthToken = "stale-token";
        // The cast gives Status the call type it takes. With the stale token, the score is refused
        // as Unauthorized and kept locally under pendingScoresKey.
        Assert.Equal(HttpStatusCode.Unauthorized, Status((IAsyncAPICall<Account, GameAppClient.Responses.LeaderboardResponse>)_appClient.ReportScore(board, 90)));
        Assert.True(LocalStorage.Instance.HasKey("pendingScoresKey"));
        // The token is renewed while frames run, without another call from the test.
        Assert.True(EngineLoop.RunUntil(() => Account.Instance.AuthToken != "stale-token", 10f, true));

        Await(_appClient.ReportScore(board, 10));
        // The next score, sent with the fresh token, carries the queued one along and clears the
        // key.
        Assert.False(LocalStorage.Instance.HasKey("pendingScoresKey"));
        Await(_appClient.GetScores(board, LeaderboardFilter.global));
        // The lost 90 reached the server and ranks above the 10 sent after it.
        Assert.Equal(90, _appClient.Leaderboards[board].Single().Score);
    }

    [Fact]
    public void DataFilesAreServedUnderTheirNameAndMd5()
    {
        var settings = Await(_appClient.GetSettings(null, null)).Response.Settings;
        // The settings map the data name zombiens to a file name, which is fetched under assets/
        // on the same server.
        var data = Await(_appClient.GetDataFile(Url + "assets/" + settings.Data["zombiens"], null, null, 7500)).Response;
        Assert.NotEmpty(Json.GetObjectFromJson<object[]>(data.Value));

        var stale = Await(_appClient.GetDataFile(Url + "assets/zombiens.00000000000000000000000000000000.json", null, null, 7500));
        Assert.Equal(HttpStatusCode.NotFound, stale.Error.StatusCode);
    }

    [Fact]
    public void MarketOffersArePlacedListedReadAndCanceled()
    {
        var market = new MarketClient<ServerMessage, Account, BaseMarketOffer>(_connection);
        var seller = SignIn();
        var buyer = SignIn();
        var gem = new MarketClient<ServerMessage, Account, BaseMarketOffer>.CreateOfferRequest { Offer = new BaseMarketOffer { ItemId = "gem", GroupId = "gems", OfferType = "sell", Amount = 3 } };
        var created = Await(market.CreateOffer(gem, seller.AuthToken, null, null)).Response.Offer;
        var axe = new MarketClient<ServerMessage, Account, BaseMarketOffer>.CreateOfferRequest { Offer = new BaseMarketOffer { ItemId = "axe", Amount = 1 } };
        // The buyer's axe offer is there to be left out by the item and owner filters below.
        Await(market.CreateOffer(axe, buyer.AuthToken, null, null));
        // The owner comes from the token that created the offer, and a new offer starts open.
        Assert.Equal(seller.Id, created.OwnerId);
        Assert.Equal("open", created.Status);

        var listed = Await(market.GetOffers(new OffersFilter { ItemId = "gem", OwnerId = seller.Id }, null, null, 10, 0, false, buyer.AuthToken, null, null)).Response;
        Assert.Equal(created.Id, listed.Offers.Single().Id);
        Assert.Equal(1, listed.Metadata.TotalRecords);
        Assert.Equal("gem", Await(market.GetOffer(created.Id, buyer.AuthToken, null, null)).Response.Offer.ItemId);
        Assert.Equal("canceled", Await(market.CancelOffer(created.Id, seller.AuthToken, null, null)).Response.Offer.Status);
        // After the cancel, no open gem offer is left.
        Assert.Empty(Await(market.GetOffers(new OffersFilter { ItemId = "gem", Status = "open" }, null, null, 0, 0, false, buyer.AuthToken, null, null)).Response.Offers);
        var sales = Await(market.GetWeeklySales(buyer.AuthToken, null, null)).Response.Sales;
        // Nothing was sold, so every day reports 0, and Saturday comes last.
        Assert.Equal(MarketDay.Saturday, sales.Last().DayOfWeek);
        Assert.All(sales, day => Assert.Equal(0, day.SoldCount));

        Assert.Equal(HttpStatusCode.NotFound, Status(market.GetOffer("no-such-offer", buyer.AuthToken, null, null)));
        var nothing = new MarketClient<ServerMessage, Account, BaseMarketOffer>.CreateOfferRequest { Offer = new BaseMarketOffer { Amount = 1 } };
        // An offer without an item id is refused as a bad request.
        Assert.Equal(HttpStatusCode.BadRequest, Status(market.CreateOffer(nothing, buyer.AuthToken, null, null)));
    }

    [Fact]
    public void LadderMatchesPairPlayersAndResultsMoveTheRankings()
    {
        var ladders = new LaddersClient<ServerMessage, Account>(_connection);
        var first = SignIn();
        var second = SignIn();
        var ladder = Guid.NewGuid().ToString();
        var request = new LaddersClient<ServerMessage, Account>.CreateMatchRequest { LadderName = ladder, Options = new LaddersClient<ServerMessage, Account>.MatchOptions() };
        // The first request finds no opponent on this new ladder and waits. The second is paired
        // with it, and the waiting player becomes Player1.
        Assert.True(Await(ladders.CreateMatch(request, first.AuthToken, null, null)).Response.Match.AwaitingMatch);
        var match = Await(ladders.CreateMatch(request, second.AuthToken, null, null)).Response.Match;
        Assert.False(match.AwaitingMatch);
        Assert.Equal(new[] { first.Id, second.Id }, new[] { match.Player1.Id, match.Player2.Id });

        var result = new LaddersClient<ServerMessage, Account>.MatchResultRequest { LadderName = ladder, MatchId = match.Id, WinnerAccountId = second.Id, LoserAccountId = first.Id };
        var scored = Await(ladders.ReportResults(result, first.AuthToken, null, null)).Response.MatchResult;
        Assert.Equal(16, scored.WinnerRatingDelta);
        Assert.Equal(-16, scored.LoserRatingDelta);
        var players = Await(ladders.GetRankings(ladder, null, first.AuthToken, null, null)).Response.Players;
        Assert.Equal(new[] { second.Id, first.Id }, players.Select(player => player.AccountId));
        // The winner ranks first with 1516 and one win, so after the +16 its rating before the
        // match was 1500.
        Assert.Equal(new[] { 1516, 1 }, new[] { players[0].Rating, players[0].Wins });

        result.MatchId = "no-such-match";
        Assert.Equal(HttpStatusCode.NotFound, Status(ladders.ReportResults(result, first.AuthToken, null, null)));
        // A null ladder name is refused as a bad request.
        Assert.Equal(HttpStatusCode.BadRequest, Status(ladders.GetRankings(null, null, first.AuthToken, null, null)));
    }

    [Fact]
    public void SharedBlobsAreSharedWithTheirMembers()
    {
        var blobs = new SharedBlobClient<ServerMessage, Account, Blob, MemberProps>(_connection);
        var owner = SignIn();
        var friend = SignIn();
        // A private blob tagged with kind guild, so that GetBlobs can find it by that prop.
        var guild = new Blob { AccessType = SharedBlob.AccessTypes.PRIVATE, Props = new Dictionary<string, object> { { "kind", "guild" } } };
        var created = Await(blobs.CreateBlob(new SharedBlobClient<ServerMessage, Account, Blob, MemberProps>.CreateBlobRequest(guild, new MemberProps { Nick = "Ann" }), owner.AuthToken, null, null)).Response.SharedBlob;
        Assert.Equal(1, created.Version);
        // The creator becomes its admin, with the member props sent in the create request.
        Assert.Equal(BlobMember.Roles.ADMIN, created.Members[owner.Id].Role);
        Assert.Equal("Ann", created.Members[owner.Id].Props.Nick);
        // Before being added as a member, the friend is refused with Forbidden.
        Assert.Equal(HttpStatusCode.Forbidden, Status(blobs.GetBlob(created.Id, friend.AuthToken, null, null)));

        var membership = new SharedBlobClient<ServerMessage, Account, Blob, MemberProps>.UpdateBlobMembershipRequest();
        membership.AddMember(friend.Id, BlobMember.Roles.WRITER, new MemberProps { Nick = "Bo" });
        Await(blobs.UpdateBlobMembership(created.Id, membership, owner.AuthToken, null, null));
        var listed = Await(blobs.GetBlobs(new Dictionary<string, string> { { "kind", "guild" } }, friend.AuthToken, null, null)).Response;
        Assert.Contains(listed.SharedBlobs, blob => blob.Id == created.Id);
        // Once added as a writer, the friend can read the blob and update it.
        var shared = Await(blobs.GetBlob(created.Id, friend.AuthToken, null, null)).Response.SharedBlob;
        Assert.Equal(BlobMember.Roles.WRITER, shared.Members[friend.Id].Role);
        shared.Props["level"] = 2;
        Assert.Equal(2, Await(blobs.UpdateBlob(new SharedBlobClient<ServerMessage, Account, Blob, MemberProps>.UpdateBlobRequest(shared), friend.AuthToken, null, null)).Response.SharedBlob.Version);
        // shared still holds version 1, so sending it again after the update is refused with
        // Conflict.
        Assert.Equal(HttpStatusCode.Conflict, Status(blobs.UpdateBlob(new SharedBlobClient<ServerMessage, Account, Blob, MemberProps>.UpdateBlobRequest(shared), friend.AuthToken, null, null)));

        var stranger = new SharedBlobClient<ServerMessage, Account, Blob, MemberProps>.UpdateBlobMembershipRequest();
        stranger.RemoveMember("no-such-account");
        // Removing an account that does not exist is refused with NotFound.
        Assert.Equal(HttpStatusCode.NotFound, Status(blobs.UpdateBlobMembership(created.Id, stranger, owner.AuthToken, null, null)));
        Await(blobs.DeleteBlob(created.Id, owner.AuthToken, null, null));
        // After deletion, even the owner gets NotFound.
        Assert.Equal(HttpStatusCode.NotFound, Status(blobs.GetBlob(created.Id, owner.AuthToken, null, null)));
    }

    /// <summary>
    /// An empty component used only to host the coroutines below.
    /// </summary>
    private class Flusher : MonoBehaviour
    {
    }

    [Fact]
    public void MetricsAndTrackedEventsArePostedAndAccepted()
    {
        // Taken from the server's service container, to see which events arrived.
        var backend = App.Services.GetRequiredService<Server.Backend>();
        // Metrics and MixPanel are static, so these settings point both at the in-process server.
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
        // Runs one flush as a nested coroutine and counts it only after the flush ends, so a count
        // of 2 means both flushes are done.
        IEnumerator FlushThenCount(IEnumerator flush)
        {
            yield return flusher.StartCoroutine(flush);
            flushed++;
        }
        flusher.StartCoroutine(FlushThenCount(Metrics.Flush()));
        flusher.StartCoroutine(FlushThenCount(MixPanel.Flush()));
        Assert.True(EngineLoop.RunUntil(() => flushed == 2, 10f, true));

        // The random level id ties the recorded events to this test.
        Assert.Contains(backend.MetricsEvents, tracked => tracked.Key == "level_start" && tracked.Value["level"].ToString() == level);
        Assert.Contains(backend.TrackedEvents, tracked => tracked.ToJsonString().Contains(level));
    }
}

/*
 * Checks the client SDK against the stub engine. Accounts must round-trip through Json with their
 * private and public state. DataCache, LocalStorage and PlayerPrefs must keep objects as expected.
 * HTTP calls go to a one-shot local HttpListener, and the tests check the signed headers, the
 * callback timing and the error statuses. Each HTTP test calls Listen or Client first, then pumps
 * EngineLoop.RunUntil until a callback fires, and only then reads the request that the listener
 * thread captured.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using ClientSDK.Renrevel;
using ClientSDK.Utils;
using UnityEngine;
using Xunit;

public class ClientSdkTests : EngineTest
{
    // The game's PublicPlayerState and FriendData; PrivatePlayerState does not compile yet, so a
    // small private state keeps its data in a protected field as the game's does.
    public class PrivateState { protected List<string> _seen = new List<string>(); public List<string> Seen { get { return _seen; } } }
    /// <summary>
    /// Closes BaseAccount over the three state types, so the Json round trip exercises each generic
    /// parameter.
    /// </summary>
    public class TestAccount : BaseAccount<PrivateState, PublicPlayerState, FriendData> { }
    /// <summary>
    /// An empty type that fills the message type parameter of the connection and the client.
    /// </summary>
    public class Message { }

    [Fact]
    public void SavedAccountReadsBackWithItsPrivateAndPublicState()
    {
        Crypto.Init("test key");
        var account = new TestAccount { AuthToken = "token" };
        account.PrivateData.Seen.Add("intro");
        account.PublicData.Stats.SetStat("most_waves", 12);
        account.Providers.Add(new ProviderEntry<FriendData> { Provider = ProviderType.RENREVEL, Uid = "uid" });

        // The saved text must not hold the stat name in plain form, yet loading has to return 12
        // for it (see the asserts below).
        var saved = Json.GetJsonString(account);
        Assert.DoesNotContain("most_waves", saved);
        var loaded = Json.GetObjectFromJson<TestAccount>(saved);

        Assert.Equal(account.Id, loaded.Id);
        Assert.Equal("token", loaded.AuthToken);
        Assert.Equal(ProviderType.RENREVEL, loaded.Providers[0].Provider);
        Assert.Equal(new[] { "intro" }, loaded.PrivateData.Seen);
        Assert.Equal(account.PublicData.Alias, loaded.PublicData.Alias);
        Assert.Equal(12, loaded.PublicData.Stats.GetStat<int>("most_waves"));
        // Data encrypted under a key of its own reads back under that key.
        Assert.Equal("intro", Crypto.DESDecrypt(Crypto.DESEncrypt("other key", "intro"), "other key"));
    }

    /// <summary>
    /// DataCache finds entries by this Id: Find&lt;Note&gt;("intro") below looks one up by that
    /// value.
    /// </summary>
    private class Note : DataObject
    {
        public string Id { get; set; }
        public string Text;
    }

    [Fact]
    public void ACachedObjectAddedAgainIsReplacedByTheNewCopy()
    {
        DataCache.Add(new Note { Id = "intro", Text = "old" });
        // The second Add takes an array and uses the same Id. The asserts show it replaces the
        // cached copy rather than adding one: Text becomes "refreshed" and the count stays 1.
        DataCache.Add(new[] { new Note { Id = "intro", Text = "refreshed" } });

        Assert.Equal("refreshed", DataCache.Find<Note>("intro").Text);
        Assert.Equal(1, DataCache.Find<Note>().Count);
    }

    [Fact]
    public void LocalStorageKeepsObjectsUnderItsKeyListInPlayerPrefs()
    {
        LocalStorage.Instance.StoreObject("pendingScoresKey", new Dictionary<string, int[]> { { "survival", new[] { 5 } } });

        Assert.Equal(new[] { 5 }, LocalStorage.Instance.LoadObject<Dictionary<string, int[]>>("pendingScoresKey")["survival"]);
        // LocalStorage also records each stored key in a Json string array kept in PlayerPrefs
        // under "FentaRio.Keys". DeleteAll must clear the stored object, so HasKey turns false.
        Assert.Contains("pendingScoresKey", Json.GetObjectFromJson<string[]>(PlayerPrefs.GetString("FentaRio.Keys")));
        LocalStorage.Instance.DeleteAll();
        Assert.False(LocalStorage.Instance.HasKey("pendingScoresKey"));
    }

    /// <summary>
    /// Written by the listener thread and read by the test thread only after RunUntil has seen the
    /// callback fire.
    /// </summary>
    private WebHeaderCollection _sent;
    private string _sentBody;

    /// <summary>
    /// A local listener that answers one request with the status and body given, and keeps the
    /// request's headers (with its path) and body. Replies carry the time now: the SDK sets the
    /// game's server time from them.
    /// </summary>
    private string Listen(int status, string body)
    {
        // Port 0 makes the OS pick a free port. The TcpListener is stopped at once so the
        // HttpListener can bind that port for its prefix.
        var port = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
        port.Start();
        var url = "http://localhost:" + ((IPEndPoint)port.LocalEndpoint).Port + "/";
        port.Stop();
        var listener = new HttpListener();
        listener.Prefixes.Add(url);
        listener.Start();
        // The thread is a background thread, so if no request ever arrives, its blocked GetContext
        // does not keep the test process alive.
        new Thread(() =>
        {
            // Serves exactly one request: after one reply the listener is stopped, so each Listen
            // call backs only one SDK call.
            var context = listener.GetContext();
            _sentBody = new System.IO.StreamReader(context.Request.InputStream).ReadToEnd();
            // The headers are copied out before the response closes. The raw path and query are
            // stored as a made-up "Path" header, so tests read everything from one collection.
            _sent = new WebHeaderCollection { context.Request.Headers };
            _sent["Path"] = context.Request.RawUrl;
            context.Response.StatusCode = status;
            var bytes = Encoding.UTF8.GetBytes(body);
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
            listener.Stop();
        }) { IsBackground = true }.Start();
        return url;
    }

    /// <summary>The app client on a WWWConnection component, against a listener.</summary>
    private ApplicationClient<Message, TestAccount, FriendData> Client(int status, string body)
    {
        var connection = new GameObject("Connection").AddComponent<WWWConnection<Message, TestAccount>>();
        // The signed-request test shows how these values are used. 7 is sent as x-chaos-app-id,
        // "access" prefixes the signature, "secret" keys the HMAC, and AppId, AppBuildId, AppName
        // and "Test" are joined with colons into the User-Agent.
        connection.Config = new ServicesConfig(Listen(status, body), "api/", 7, "access", "secret", false, "Test") { AppName = "Zombiens", AppBuildId = "1.0" };
        return new ApplicationClient<Message, TestAccount, FriendData>(connection);
    }

    [Fact]
    public void SignedRequestCarriesTheSdkHeadersAndSignature()
    {
        // Each reply carries ServerTimestamp = now, which the SDK reads as the server time (see
        // Listen).
        var client = Client(200, "{\"Success\":true,\"ServerTimestamp\":" + UnixTimestamp.Now + ",\"Payload\":{\"Leaderboards\":[]}}");
        var done = false;
        client.GetScores("tok", "survival", LeaderboardFilter.global, response => done = true, error => done = true);
        Assert.True(EngineLoop.RunUntil(() => done, 10f, true));

        var sent = _sent;
        var time = sent["x-chaos-timestamp"];
        // The string the signature is built from: the method, the timestamp, the x-chaos headers
        // as lowercase "name:value" lines in this order, then the path with its query, all joined
        // by "\n". The timestamp is taken from the request itself, because the SDK chooses it.
        var canonical = "GET\n" + time + "\nx-chaos-app-id:7\nx-chaos-timestamp:" + time + "\nx-chaos-token:tok\n/api/leaderboards?filter=global&name=survival";
        // HMAC-SHA256 of the canonical string under the secret, Base64-encoded. The Authorization
        // header must be "CHAOS access:" followed by this value.
        var signature = Convert.ToBase64String(new HMACSHA256(Encoding.UTF8.GetBytes("secret")).ComputeHash(Encoding.UTF8.GetBytes(canonical)));
        Assert.Equal("/api/leaderboards?filter=global&name=survival", sent["Path"]);
        Assert.Equal("7", sent["x-chaos-app-id"]);
        Assert.Equal("tok", sent["x-chaos-token"]);
        Assert.Equal("CHAOS access:" + signature, sent["Authorization"]);
        Assert.Equal("7:1.0:Zombiens:Test", sent["User-Agent"]);
    }

    [Fact]
    public void SuccessReachesTheCallbackOnALaterFrame()
    {
        var client = Client(200, "{\"Success\":true,\"ServerTimestamp\":" + UnixTimestamp.Now + ",\"Payload\":{\"Account\":{\"AuthToken\":\"new\"}}}");
        var frame = -1;
        string token = null;
        client.GetMe("tok", response => { frame = Time.frameCount; token = response.Account.AuthToken; }, error => { });
        // The thread sleeps half a second without running frames, long enough for the reply to
        // arrive. Frame staying -1 shows the success callback waits for the engine loop and is not
        // run on the network thread.
        Thread.Sleep(500);
        Assert.Equal(-1, frame);

        Assert.True(EngineLoop.RunUntil(() => token != null, 10f, true));
        Assert.Equal("new", token);
        // Frame 1 or later shows the callback ran inside a frame that RunUntil advanced.
        Assert.True(frame >= 1);
    }

    [Fact]
    public void ErrorReplyReachesTheErrorCallbackWithItsStatus()
    {
        Crypto.Init("test key");
        // A 409 reply whose body says Success false. UpdateAccount must hand the error callback an
        // APIError whose StatusCode is Conflict.
        var client = Client(409, "{\"Success\":false,\"ServerTimestamp\":" + UnixTimestamp.Now + "}");
        var account = new TestAccount();
        APIError received = null;
        client.UpdateAccount(account, account.Id, "tok", response => { }, error => received = error);

        Assert.True(EngineLoop.RunUntil(() => received != null, 10f, true));
        Assert.Equal(HttpStatusCode.Conflict, received.StatusCode);
    }

    /// <summary>
    /// An empty MonoBehaviour that only hosts the flush coroutines.
    /// </summary>
    private class Flusher : MonoBehaviour
    {
    }

    [Fact]
    public void MetricsFlushPostsTheTrackedEventsThroughWww()
    {
        // Metrics is configured through static fields, so the URL, AppId and Enabled must be set
        // before Track and Flush.
        Metrics.APIUrl = Listen(200, "{\"Success\":true,\"ServerTimestamp\":" + UnixTimestamp.Now + ",\"Payload\":{\"Accepted\":true}}");
        Metrics.AppId = 7;
        Metrics.Enabled = true;
        Metrics.Track("7_launch", new Dictionary<string, object> { { "level", 3 } }, DateTime.UtcNow);
        var flusher = new GameObject("Flusher").AddComponent<Flusher>();
        var flushed = false;
        IEnumerator FlushThenMark()
        {
            // Yielding the Coroutine that StartCoroutine returns holds FlushThenMark until Flush
            // has finished, so flushed turns true only after the reply has been read.
            yield return flusher.StartCoroutine(Metrics.Flush());
            flushed = true;
        }
        flusher.StartCoroutine(FlushThenMark());

        // The coroutine waits on the WWW and reads its reply: one attempt, no retry a second later.
        Assert.True(EngineLoop.RunUntil(() => flushed, 10f, true));
        Assert.True(Time.time < 1f);
        var sent = Json.GetDictionaryFromJson<string, object>(_sentBody, false);
        Assert.Equal(7, sent["AppId"]);
        // Events is a dictionary keyed by event name, each entry an array of property
        // dictionaries. Numbers must come back from the Json as int for these Equal checks on 7
        // and 3 to pass.
        Assert.Equal(3, ((Dictionary<string, object>)((object[])((Dictionary<string, object>)sent["Events"])["7_launch"])[0])["level"]);
    }
}

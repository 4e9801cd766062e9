/*
 * Drives the game's login end to end against a server started in this process, then checks what
 * the server and the local save hold. The constructor restarts the engine and account before each
 * test and points the build config at that server. Run loads the Launch scene and steps frames
 * until the menu is ready, and Await steps frames until a client call finishes. Tests that need a
 * second launch call Restart and Run again, so the second run sees only what the first one saved.
 * Facebook and Steam sign-ins are undone in finally blocks so that later tests start signed out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ClientSDK.Renrevel;
using ClientSDK.Utils;
using ManagedSteam;
using Microsoft.AspNetCore.Builder;
using UnityEngine;
using Xunit;

/// <summary>
/// The login in the main menu, from the Launch scene on, against the server stand-in in this process.
/// </summary>
public class LoginTests : EngineTest
{
    /// <summary>
    /// Static, so one server serves every test in the class and keeps their accounts between tests.
    /// Port 0 lets the system choose a free port, and Url reads back the one actually bound.
    /// </summary>
    private static readonly WebApplication App = Server.Program.Start("http://127.0.0.1:0");
    private static readonly string Url = App.Urls.First() + "/";

    /// <summary>
    /// xUnit builds a new instance for each test, so this reset and the redirect of the API,
    /// metrics and asset addresses run before every test.
    /// </summary>
    public LoginTests()
    {
        Restart();
        BuildConfig.ActiveEnvironment = BuildConfig.BuildEnvironment.Local;
        BuildConfig.ActiveConfig.ApiServer = Url;
        BuildConfig.ActiveConfig.MetricsUrl = Url + "v2/metrics";
        BuildConfig.ActiveConfig.AssetServer = Url + "assets/";
    }

    /// <summary>Starts the game as the Player does, and runs frames until the menu shows the PLAY state and the login's save is done.</summary>
    private static LoginController Run()
    {
        SceneBuilders.Register();
        Application.LoadLevel(Scenes.Launch.ToString());
        LoginController login = null;
        // The assignment inside the lambda keeps the found controller for the return. The test
        // fails if RunUntil returns false, that is, if loading never ends or a save never
        // finishes.
        Assert.True(EngineLoop.RunUntil(() => (login = UnityEngine.Object.FindObjectOfType<LoginController>()) != null && !login.LoadingUI.activeSelf && !Account.IsSaving, 20f, true));
        return login;
    }

    private static BaseJalvoZa<ServerMessage, Account> Social
    {
        get { return BaseJalvoZa<ServerMessage, Account>.Instance; }
    }

    /// <summary>A restart: the engine and the game's account start again from what was saved.</summary>
    private static void Restart()
    {
        EngineLoop.Reset();
        Account.Reset();
        // Cleared by hand so that a save still marked as running before the restart does not hold
        // up the wait in Run.
        Account.IsSaving = false;
    }

    /// <summary>Runs frames until the call's callbacks have run.</summary>
    private static T Await<T>(T call) where T : IAsyncOp
    {
        // Hands back the same call object so that its Response can be read inline.
        Assert.True(EngineLoop.RunUntil(() => call.Done, 20f, true));
        return call;
    }

    [Fact]
    public void FirstRunLogsInAsAGuestOnTheServerAndTheNextRunFindsTheSavedAccount()
    {
        var login = Run();

        var account = Account.Instance;
        Assert.Matches("Playing as .*Tourist \\d{6}$", login.Alias.Text);
        Assert.Equal(DataCache.Find<AchievementSpec>().Count, account.PublicData.AchievementLog.Achievements.Count);
        // Reads the account back from the server with its token, which shows the guest was
        // registered there and not only saved locally.
        var onServer = Await(AppController.AppClient.GetMe(account.AuthToken, null, null)).Response.Account;
        Assert.Equal(account.Id, onServer.Id);
        Assert.Equal(account.PublicData.Alias, onServer.PublicData.Alias);
        Assert.True(onServer.PrivateData.IsRegistered);
        Assert.True(Social.IsInNetworks(ProviderType.GAME_CENTER) && !Social.IsConnected(ProviderType.GAME_CENTER));

        Restart();
        login = Run();

        // The second run builds a fresh Account object, yet loads the same id and alias from what
        // the first run saved.
        Assert.NotSame(account, Account.Instance);
        Assert.Equal(account.Id, Account.Instance.Id);
        Assert.Equal(account.PublicData.Alias, Account.Instance.PublicData.Alias);
        Assert.EndsWith(account.PublicData.Alias, login.Alias.Text);
    }

    [Fact]
    public void AStaleSaveGetsAConflictAndSyncTakesTheServersVersionSoTheNextSaveGoesThrough()
    {
        Run();
        var account = Account.Instance;
        int version = account.Version;
        // Lowering the version by one makes the next save stale: with version v on the server, the
        // save goes out with v-1.
        account.Version = version - 1;

        AccountManager.SaveAccountServerImmediate();
        // The stale save gets a conflict, and sync copies the server's data into the same object.
        // So Account.Instance is unchanged and Version is back to v.
        Assert.True(EngineLoop.RunUntil(() => !Account.IsSaving, 20f, true));
        Assert.Same(account, Account.Instance);
        Assert.Equal(version, account.Version);

        account.PublicData.HeroId = "gus";
        AccountManager.SaveAccountServerImmediate();
        Assert.True(EngineLoop.RunUntil(() => !Account.IsSaving, 20f, true));
        var onServer = Await(AppController.AppClient.GetMe(account.AuthToken, null, null)).Response.Account;
        // With v restored, this save goes through and the server moves to v+1 with the new hero.
        Assert.Equal(version + 1, onServer.Version);
        Assert.Equal("gus", onServer.PublicData.HeroId);
    }

    [Fact]
    public void AScheduledSaveReachesTheServerWhenItFallsDueAndAPauseSavesLocallyThenTheResumePushes()
    {
        Run();
        var account = Account.Instance;
        int version = account.Version;

        account.PublicData.HeroId = "gavin";
        AccountManager.ScheduleAccountSave(false);
        // A scheduled save is not sent at once. The loop runs until the save falls due and the
        // server's version+1 comes back into the account.
        Assert.True(EngineLoop.RunUntil(() => account.Version == version + 1, 20f, true));
        Assert.Equal("gavin", Await(AppController.AppClient.GetMe(account.AuthToken, null, null)).Response.Account.PublicData.HeroId);

        account.PublicData.HeroId = "gus";
        EngineLoop.Pause(true);
        // Checked right after the pause without running any frames, so the pause itself writes the
        // account as JSON under ACCOUNT_KEY.
        Assert.Equal("gus", Json.GetObjectFromJson<Account>(PlayerPrefs.GetString(Account.ACCOUNT_KEY)).PublicData.HeroId);
        EngineLoop.Pause(false);
        Assert.True(EngineLoop.RunUntil(() => account.Version == version + 2, 20f, true));
    }

    [Fact]
    public void MergeTakesTheNewerAccountFromAnotherDeviceAndKeepsOursOnATie()
    {
        // MergeAccounts is called directly on a manager added to a bare object, without loading a
        // scene.
        var manager = new GameObject("Accounts").AddComponent<AccountManager>();
        var ours = new Account { Version = 4 };
        ours.PrivateData.LastUpdateDeviceId = "this device";
        var theirs = new Account { Version = 5 };
        theirs.PrivateData.LastUpdateDeviceId = "another device";

        // Version 5 beats 4 even though it was last written on another device, and at 5 against 5
        // our own account wins.
        Assert.Same(theirs, manager.MergeAccounts(ours, theirs));
        ours.Version = 5;
        Assert.Same(ours, manager.MergeAccounts(ours, theirs));
    }

    [Fact]
    public void WithTheServerDownTheGuestPlaysLocallyAndTheNextRunRegistersItAndSendsItsScores()
    {
        DateTime today = DateUtils.ServerTime;
        // The board name for today's daily challenge is year times (day of year + 1). The last
        // assertion checks that scores sent to it appear in the daily display.
        string daily = (today.Year * (today.DayOfYear + 1)).ToString();
        // The in-process server is not at this address, so the first run cannot reach the API and
        // plays locally.
        BuildConfig.ActiveConfig.ApiServer = "http://127.0.0.1:9/";
        Run();
        var local = Account.Instance;
        // The guest is marked for later registration, and the score below is queued under
        // pendingScoresKey instead of being sent.
        Assert.Equal(1, LocalStorage.Instance.LoadInt("pendingRegistrationKey"));
        Social.ReportScore(daily, 900);
        Assert.True(EngineLoop.RunUntil(() => LocalStorage.Instance.HasKey("pendingScoresKey"), 20f, true));

        Restart();
        BuildConfig.ActiveConfig.ApiServer = Url;
        var login = Run();

        Assert.False(LocalStorage.Instance.HasKey("pendingRegistrationKey"));
        var request = new ApplicationClient<ServerMessage, Account, FriendData>.Requests.AuthenticationRequest { Providers = Account.Instance.Providers };
        // Authenticating with the providers that the guest created offline finds the same account
        // id, so the second run registered it under that id.
        Assert.Equal(Account.Instance.Id, Await(AppController.AppClient.Authenticate(request, null, null)).Response.Account.Id);
        Assert.Equal(local.PublicData.Alias, Account.Instance.PublicData.Alias);

        // Sending another score flushes the queue, so the offline 900 reaches the server too.
        Social.ReportScore(daily, 700);
        Assert.True(EngineLoop.RunUntil(() => !LocalStorage.Instance.HasKey("pendingScoresKey"), 20f, true));
        login.DailyChallengeDisplay.Load();
        Assert.True(EngineLoop.RunUntil(() => login.DailyChallengeDisplay.Rows[0].Text != "", 20f, true));
        // The first row holds the offline 900, not the later 700, under the guest's alias.
        Assert.Equal("1. " + local.PublicData.Alias + "  900", login.DailyChallengeDisplay.Rows[0].Text);
    }

    /// <summary>An account on the server that holds the Facebook id.</summary>
    private static Account FacebookAccount(string uid)
    {
        // Upsert makes the server hold an account with this Facebook uid, so a later sign-in with
        // that uid resolves to it.
        var request = new ApplicationClient<ServerMessage, Account, FriendData>.Requests.AuthenticationRequest
        {
            Upsert = true,
            Providers = new List<ProviderEntry<FriendData>> { new ProviderEntry<FriendData> { Provider = ProviderType.FACEBOOK, Uid = uid } }
        };
        return Await(AppController.AppClient.Authenticate(request, null, null)).Response.Account;
    }

    /// <summary>Signs a Facebook user in with a profile and one friend; the Graph calls made are noted in graph.</summary>
    private static void SignInToFacebook(string uid, string friendUid, List<string> graph)
    {
        // The callback answers every Graph query. A /me? query gets a profile named Ada with one
        // installed friend, and any other query gets an empty object. Each call is logged as
        // method, a space, then the query.
        FB.SignIn(uid, "facebook token", (query, method, form) =>
        {
            graph.Add(method + " " + query);
            return query.StartsWith("/me?")
                ? "{\"id\":\"" + uid + "\",\"first_name\":\"Ada\",\"picture\":{\"data\":{\"url\":\"http://localhost/ada.png\"}},"
                    + "\"friends\":{\"data\":[{\"id\":\"" + friendUid + "\",\"name\":\"Bo\",\"installed\":true,\"picture\":{\"data\":{\"url\":\"http://localhost/bo.png\"}}}]}}"
                : "{}";
        });
    }

    [Fact]
    public void AFacebookUserJoinsTheGuestWithTheirProfileAndHearsTheirScoresAndAchievements()
    {
        var login = Run();
        // The friend's account is created first so that the friend uid in the Graph reply matches
        // an account on the server.
        var friend = FacebookAccount("fb-" + Guid.NewGuid());
        var graph = new List<string>();
        SignInToFacebook("fb-" + Guid.NewGuid(), friend.Providers[0].Uid, graph);
        try
        {
            login.Connect();
            Assert.True(EngineLoop.RunUntil(() => Social.Friends.Any(f => f.Id == friend.Id), 20f, true));
            Assert.Equal("Ada", Account.Instance.DisplayName);
            Assert.Equal("http://localhost/ada.png", Account.Instance.PrivateData.Picture);
            Assert.True(Account.Instance.IsFacebookConnected);

            // Recording 4 for party_size unlocks it, and the graph log shows that both the unlock
            // and the score were posted to Facebook.
            AchievementTracker.Record("party_size", 4);
            Social.ReportScore("survival", 1200);
            Assert.True(Account.Instance.PublicData.AchievementLog.GetRecord("party_size").Unlocked);
            Assert.Contains("POST /me/achievements", graph);
            Assert.Contains("POST /me/scores", graph);
        }
        finally
        {
            FB.SignIn(null, null, null);
        }
    }

    [Fact]
    public void AFacebookSignInOfAnotherAccountSwitchesToThatAccountWhenThePlayerAccepts()
    {
        var login = Run();
        string uid = "fb-" + Guid.NewGuid();
        // This uid now belongs to another server account, so connecting it from the guest raises
        // the conflict dialog.
        var other = FacebookAccount(uid);
        SignInToFacebook(uid, "fb-nobody", new List<string>());
        try
        {
            login.Connect();
            Assert.True(EngineLoop.RunUntil(() => DialogManager.Instance.CurrentView is ConflictDialog, 20f, true));
            // Choosing Switch reloads the menu with the other account, so the wait looks for a
            // LoginController other than the old one.
            ScreenCommands.Press(new[] { "Switch" });

            LoginController switched = null;
            Assert.True(EngineLoop.RunUntil(() => (switched = UnityEngine.Object.FindObjectOfType<LoginController>()) != login && Account.Instance != null && !switched.LoadingUI.activeSelf, 20f, true));
            Assert.Equal(other.Id, Account.Instance.Id);
            Assert.Equal("Ada", Account.Instance.DisplayName);
            Assert.Null(LoginController.PendingProviderSwitch);
        }
        finally
        {
            FB.SignIn(null, null, null);
        }
    }

    [Fact]
    public void ASignedInSteamUserJoinsTheAccountAndGetsItsAchievementProgress()
    {
        Run();
        Steam.SignIn(76561197960287930);
        try
        {
            // AuthenticateWithStatus returns a coroutine whose Value is polled until it reports
            // SUCCESS.
            var status = Social.AuthenticateWithStatus(ProviderType.Steam, true);
            Social.StartCoroutine(status);
            Assert.True(EngineLoop.RunUntil(() => status.Value == BaseJalvoZa<ServerMessage, Account>.AuthenticationStatus.SUCCESS, 20f, true));
            Assert.Equal("76561197960287930", Account.Instance.GetProvider(ProviderType.STEAM_64).Uid);

            AchievementTracker.Record("weapon_types_kills", 2);
            // Recording achievement progress also sets the Steam stat of the same name to that
            // value.
            Assert.Equal(2, SteamProvider.SteamInterface.Stats.GetStatInt("weapon_types_kills").IntValue);
        }
        finally
        {
            Steam.SignIn(null);
            SteamProvider.SteamInterface = null;
        }
    }

    [Fact]
    public void TheFirstLoginOfANewYearStartsTheDailyRecordAgain()
    {
        // The last login was late last year, so its day of the year is later than today's.
        var tracker = Json.GetObjectFromJson<SessionTracker>("{\"_sessions\":[" + (DateTime.UtcNow.DayOfYear + 1) + "]}");

        // The stored day is later than today's, and the test expects today to become the last
        // recorded session anyway.
        tracker.RecordNewSession();

        Assert.Equal(DateTime.UtcNow.DayOfYear, tracker.LastRecordedSession);
    }

    [Fact]
    public void TheProviderFactoryHasAProviderForEveryNetworkTheGameAsksFor()
    {
        // Covers both ProviderType.Facebook and FACEBOOK, and both Steam and STEAM_32, and each
        // must yield a provider.
        foreach (var type in new[] { ProviderType.RENREVEL, ProviderType.Facebook, ProviderType.GAME_CENTER, ProviderType.STEAM_32, ProviderType.Steam })
        {
            Assert.NotNull(ProviderFactory.CreateProvider(type));
        }
    }
}

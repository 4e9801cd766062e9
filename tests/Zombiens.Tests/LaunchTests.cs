using System;
using System.Linq;
using System.Reflection;
using ClientSDK.Renrevel;
using ClientSDK.Utils;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using UnityEngine;
using Xunit;

/// <summary>
/// The start of the game: the Launch scene as the Player builds it, run through the frame loop with
/// the Local environment pointed at the server stand-in started in this process; and the rules the
/// start rests on.
/// </summary>
public class LaunchTests : EngineTest
{
    private static readonly WebApplication App = Server.Program.Start("http://127.0.0.1:0");
    private static readonly string Url = App.Urls.First() + "/";

    /// <summary>
    /// Starts the app as the Player does, with the Local environment's addresses at url, and runs
    /// frames until MainMenu is loaded.
    /// </summary>
    internal static void Launch(string url)
    {
        BuildConfig.ActiveEnvironment = BuildConfig.BuildEnvironment.Local;
        BuildConfig.ActiveConfig.ApiServer = url;
        BuildConfig.ActiveConfig.AssetServer = url + "assets/";
        BuildConfig.ActiveConfig.MetricsUrl = url + "v2/metrics";
        // A new process has never polled the server for data.
        typeof(StaticData).GetField("s_lastPoll", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, DateTime.MinValue);

        SceneBuilders.Register();
        Application.LoadLevel(Scenes.Launch.ToString());
        Assert.True(EngineLoop.RunUntil(() => Application.loadedLevelName == Scenes.MainMenu.ToString(), 20f, true));
    }

    [Fact]
    public void LaunchLoadsMainMenuWithTheDataAndTracksTheInstallOnTheServer()
    {
        var backend = App.Services.GetRequiredService<Server.Backend>();
        Launch(Url);

        Assert.Equal(9, DataCache.Find<Hero>().Count);
        Assert.Equal(6, DataCache.Find<Zombien>().Count);
        Assert.Equal(4, DataCache.Find<TrapSpec>().Count);
        Assert.Equal(5, StaticData.TutorialSettings.OrderedSteps.Length);
        Assert.Equal(AppController.AppUpdateState.INSTALLED, AppController.AppState);
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<Analytics>());
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<AccountManager>());

        Assert.True(EngineLoop.RunUntil(() => LocalStorage.Instance.HasKey("download_zombiens")
            && backend.MetricsEvents.Any(e => e.Key == "18_install" && (string)e.Value["tracking_id"] == PlayerPrefs.GetString("Analytics.TrackingId")), 15f, true));
    }

    [Fact]
    public void ANewPlayerGetsAReminderADayForAWeekAndOneSentIsTrackedOnResume()
    {
        var backend = App.Services.GetRequiredService<Server.Backend>();
        Account.Reset();
        LocalNotificationService.Scheduled.Clear();
        AccountManager.ScheduledSavesEnabled = false;
        Launch(Url);
        Assert.True(EngineLoop.RunUntil(() => LocalNotificationService.Scheduled.Count == 7, 10f, true));
        Assert.Equal(Enumerable.Range(1, 7), LocalNotificationService.Scheduled.Select(n => n.Id));
        Assert.InRange(LocalNotificationService.Scheduled.Last().FireTime, DateTime.UtcNow.AddDays(7).AddMinutes(-1), DateTime.UtcNow.AddDays(7));
        // The login starts the session, and then turns the scheduled saves on.
        Assert.True(EngineLoop.RunUntil(() => AccountManager.ScheduledSavesEnabled, 10f, true));
        var started = UnixTimestamp.Now;

        // The first day's reminder has been sent while the game was away.
        LocalNotificationRegistry.AddNotification(LocalNotificationRegistry.NotificationType.D1, "Zombiens", "Day one", DateTime.UtcNow.AddMinutes(-1), true);
        System.Threading.Thread.Sleep(2000);
        EngineLoop.Pause(true);
        // The session kept for the end event lasted as long as the time since the login.
        var ended = Json.GetObjectFromJson<Analytics.TrackedEvent>(PlayerPrefs.GetString("Analytics.SessionEndEvent"));
        Assert.InRange(Convert.ToInt32(ended.Properties["session_length"]), UnixTimestamp.Now - started, UnixTimestamp.Now - started + 1);
        EngineLoop.Pause(false);

        Assert.True(EngineLoop.RunUntil(() => backend.MetricsEvents.Any(e => e.Key == "18_D1" && (string)e.Value["tracking_id"] == PlayerPrefs.GetString("Analytics.TrackingId")), 15f, true));
        Assert.DoesNotContain("D1", LocalNotificationRegistry.GetSentNotifications());
    }

    [Fact]
    public void WithTheServerDownTheGameStartsOnItsOwnData()
    {
        // An earlier download of the zombiens that no longer reads gives way to the bundled file.
        LocalStorage.Instance.StoreString("download_zombiens", "not a download");
        Launch("http://127.0.0.1:1/");

        Assert.Equal(9, DataCache.Find<Hero>().Count);
        Assert.Equal(6, DataCache.Find<Zombien>().Count);
        Assert.False(LocalStorage.Instance.HasKey("download_heroes"));
        Assert.Equal("1.0.0", PlayerPrefs.GetString("game_installed"));
    }

    [Fact]
    public void ANewVersionIsTrackedAsAnUpdateAndTheSameVersionAsNothing()
    {
        PlayerPrefs.SetString("game_installed", "0.9");
        Launch(Url);
        Assert.Equal(AppController.AppUpdateState.UPDATED, AppController.AppState);
        Assert.Equal("1.0.0", PlayerPrefs.GetString("game_installed"));

        EngineLoop.Reset();
        Launch(Url);
        Assert.Equal(AppController.AppUpdateState.CURRENT, AppController.AppState);
    }

    [Fact]
    public void AdminFlagsAreInForceOnlyWhereTheEnvironmentAllowsThem()
    {
        PlayerPrefs.SetInt("AdminFlags.fullParty", 1);

        BuildConfig.ActiveEnvironment = BuildConfig.BuildEnvironment.Production;
        Assert.False(AdminFlags.IsSet("fullParty"));

        BuildConfig.ActiveEnvironment = BuildConfig.BuildEnvironment.Local;
        Assert.True(AdminFlags.IsSet("fullParty"));
        Assert.False(AdminFlags.IsSet("freeResources"));
    }
}

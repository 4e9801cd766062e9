// Builds the Launch scene as the game's scene held it: the app object with AppController (Local
// environment), GameConnection, Analytics and AccountManager, which AppController keeps across loads;
// the JalvoZa; the ReachabilityManager, whose network status AppController hears; and the intro that
// AppController waits for before it loads MainMenu.
using UnityEngine;

public static class LaunchScene
{
    public static void Build()
    {
        var intro = new GameObject("Intro").AddComponent<IntroSequence>();

        var app = new GameObject("AppController");
        app.AddComponent<GameConnection>();
        var controller = app.AddComponent<AppController>();
        controller.Environment = BuildConfig.BuildEnvironment.Local;
        controller.ApiPath = "";
        controller.AppId = 18;
        controller.AccessId = "local-access-id";
        controller.SecretId = "local-secret-id";
        controller.Intro = intro;
        app.AddComponent<Analytics>();
        app.AddComponent<AccountManager>();

        new GameObject("JalvoZa").AddComponent<JalvoZa>();
        new GameObject("ReachabilityManager").AddComponent<ReachabilityManager>();
    }
}

// Builds the Launch scene as the game's scene held it: the app object with AppController (Local
// environment), GameConnection, Analytics and AccountManager, which AppController keeps across loads;
// the JalvoZa; the ReachabilityManager, whose network status AppController hears; and the intro that
// AppController waits for before it loads MainMenu; and the services that keep themselves across loads: the
// ScreenSizeMonitor, the ProductPurchaser (the store) and the PushRegistrar with the push services.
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
        new GameObject("ScreenSizeMonitor").AddComponent<ScreenSizeMonitor>();
        new GameObject("ProductPurchaser").AddComponent<ProductPurchaser>().RenrevelAppId = controller.AppId;
        var push = new GameObject("PushRegistrar");
        push.AddComponent<GcmManager>();
        push.AddComponent<AdmManager>();
        push.AddComponent<PushRegistrar>();
    }
}

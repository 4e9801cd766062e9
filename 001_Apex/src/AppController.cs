/*
 * Bootstraps the app as a persistent singleton. Awake sets the build environment, frame rate,
 * network status and language. Start runs the non-blocking setup, waits for the blocking setup and
 * the intro, then loads the main menu. The non-blocking setup reads build settings, sets up
 * crypto, logging, analytics, audio and the server client, records the install or update state,
 * and configures the score service with a conflict handler. Pause and resume schedule local
 * notifications and report the ones already sent.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using ClientSDK.Renrevel;
using ClientSDK.Utils;

using UnityEngine;

/// <summary>
/// Class to represent the top level app non-loop events to setting up preconditions for running the game loop
/// </summary>
public class AppController : BaseScript
{
    public BuildConfig.BuildEnvironment Environment;
    public string ApiPath;
    public int AppId;
    public string AccessId;
    public string SecretId;
    /// <summary>
    /// Account.Push copies this into the account's public data.
    /// </summary>
    public ClientSDK.Renrevel.VersionData DataVersion;

    public string WebPlayerVersion;
    public float VolumeSfx = 0.8f;
    public float VolumeBgm = 0.5f;
    public IntroSequence Intro;

    public static readonly string LANGUAGE_KEY = "Localization.Language";
    /// <summary>
    /// Seconds between resource unloads in CleanResources.
    /// </summary>
    public static readonly int RESOURCE_UNLOAD_INTERVAL = 30;
    public enum AppUpdateState {
        CURRENT, 
        INSTALLED, 
        UPDATED
    };
    
    public enum NetworkStatus {
        UNKNOWN, 
        OFFLINE, 
        ONLINE
    }

    public static AppUpdateState AppState { get; private set; }
    public static IAPInterface.AppStore AppStore { get; set; }
    public static string CanvasUrl { get; set; }
    /// <summary>
    /// Captured in Awake before any account work, so it tells whether a saved account existed when
    /// the app launched.
    /// </summary>
    public static bool HasLocalAccountAtStartup { get; protected set; }
    public static GameConnection APIConnection { get; private set; }
    public static GameAppClient AppClient { get; private set; }
    public static NetworkStatus InternetAvailability { get; private set; }
    public static ChaosBuildSettings BuildSettings { get; private set; }

    private BuildConfig.ConfigEntry _buildConfig;
    private ServicesConfig _serverConfig;
    /// <summary>
    /// Starts at one interval, so the first unload can happen only after 30 seconds of play time.
    /// </summary>
    private float _nextCleanupTime = RESOURCE_UNLOAD_INTERVAL;

    public static Dictionary<ProviderType, String> ProviderTypeNameDict;

    private string _platform;
    
    /// <summary>
    /// Set in Awake; Instance returns null before Awake has run.
    /// </summary>
    private static AppController s_instance;

    public static AppController Instance
    {
        get
        {
            return s_instance;
        }
    }

    public void Awake() {
        // Keeps this object, and the static client and handlers it sets up, alive across scene
        // loads such as the MainMenu load in Start.
        DontDestroyOnLoad(gameObject);
        s_instance = this;

        Application.targetFrameRate = 60;
        InternetAvailability = NetworkStatus.UNKNOWN;

        // temporary connectivity
        InternetAvailability = NetworkStatus.ONLINE;
        // From here on, reachability events overwrite InternetAvailability through
        // OnNetworkStatusUpdated.
        ReachabilityManager.NetworkStatusUpdated += OnNetworkStatusUpdated;

        // Must run before Start, because InitNonBlocking reads _buildConfig for the encryption
        // key, metrics URL and API server. An environment with no config entry makes the
        // dictionary lookup throw.
        BuildConfig.ActiveEnvironment = Environment;
        _buildConfig = BuildConfig.ActiveConfig;

        HasLocalAccountAtStartup = Account.HasLocalAccount();

        // A language saved in PlayerPrefs overrides the lowercased system language.
        var lang = Application.systemLanguage.ToString().ToLower();
        Debug.Log("System language: " + lang);

        if (PlayerPrefs.HasKey(LANGUAGE_KEY)) {
            lang = PlayerPrefs.GetString(LANGUAGE_KEY);
            Debug.Log("PlayerPrefs language key: " + lang);
        }
        Localization.Init(lang);
    }

    public IEnumerator Start() {
        // Runs before the first yield, so AppClient exists before InitBlocking and everything
        // after it.
        InitNonBlocking();

        // All calls requiring a blocking stall before the app can function should happen in here.
        yield return StartCoroutine(InitBlocking());

        // Filled only after the blocking init, so the dictionary is null until then.
        ProviderTypeNameDict = new Dictionary<ProviderType, String>();
        ProviderTypeNameDict[ProviderType.FACEBOOK] = "Facebook"; 
        ProviderTypeNameDict[ProviderType.GAMECENTER] = "Game Center"; 
        ProviderTypeNameDict[ProviderType.GAMECIRCLE] = "Game Circle"; 
        ProviderTypeNameDict[ProviderType.RENREVEL] = "Game Pass"; 
        ProviderTypeNameDict[ProviderType.GOOGLEPLAY] = "Google Play"; 

        Analytics.TrackAppLaunched();

        // Display logo loading screen once, and then transition to the main menu
        while (!Intro.Done) {
            // Waits one frame at a time until the intro sequence reports that it is done.
            yield return null;
        }

        Application.LoadLevel("MainMenu");
    }

    // These should be central API calls that are REQUIRED for the app to function
    private IEnumerator InitBlocking() {
        // This blocks until connectivity calls return
        while (InternetAvailability == NetworkStatus.UNKNOWN) {
            // Yields frame by frame until some known network status has been set.
            yield return null;
        }

        // Ensure Static Data Model is initialized
        bool localOnly = AdminFlags.IsSet("useLocalDataOnly"); 
        localOnly = Debug.isDebugBuild;
        StaticData.Init(localOnly);
        StaticData.ConditionallyRefresh();
    }

    private void InitNonBlocking() {
        // Build settings come from a bundled JSON text asset. Without the asset, the version falls
        // back to "undefined", and that value then reaches analytics, the server config and the
        // install check.
        TextAsset asset = (TextAsset)Resources.Load("Config/ChaosBuildSettings", typeof(TextAsset));
        if (asset != null) {
            BuildSettings = Json.GetObjectFromJson<ChaosBuildSettings>(asset.text);
        }
        else {
            BuildSettings = new ChaosBuildSettings {
                BuildVersion =  "undefined"
            };
        }

        _platform = Application.platform.ToString();

        // Initialize encryption key
        Crypto.Init(_buildConfig.EncryptionKey);

        // Initialize logging
        Logger.AssignLogger(Debug.Log, Debug.LogWarning, Debug.LogError, Debug.LogException);

        // If we are building a non-debug build, we need to make sure most logging is disabled
        if (!Debug.isDebugBuild && !Application.isEditor) {
            // This second AssignLogger replaces the first, so release builds on devices keep only
            // errors and exceptions.
            Logger.AssignLogger(
                (message) => { /* LOG NOTHING */ }, 
                (message) => { /* LOG NOTHING */ }, 
                Debug.LogError,
                Debug.LogException
            );
        }

        // Initialize analytics service
        Analytics.Init(AppId, BuildSettings.BuildVersion, _buildConfig.MetricsUrl);
        
        // Apply audio levels
        SoundManager.Instance.maxSFXVolume = this.VolumeSfx;
        SoundManager.Instance.maxMusicVolume = this.VolumeBgm;

        Debug.Log("MusicVolume: " + SoundManager.Instance.MusicVolume);
        Debug.Log("SFxVolume: : " + SoundManager.Instance.SFXVolume);

        // Initialize server connection
        _serverConfig = new ServicesConfig(_buildConfig.ApiServer, ApiPath, AppId, AccessId, SecretId, false, _platform);
        _serverConfig.AppName = "Zombiens";
        _serverConfig.AppBuildId = BuildSettings.BuildVersion;
        InitServerConnection();

        // Load Server Agreements
        AppClient.GetSettings(response => {
            Logger.Log("Settings: " + Json.GetJsonString(response));
        }, error => {
            Logger.LogError("GetSettings error: " + Json.GetJsonString(error));
        });

        DetermineAppStore();
        // Install check: no stored version gives INSTALLED; a stored version that differs from the
        // current build gives UPDATED and stores the new one; a matching one leaves CURRENT.
        AppState = AppUpdateState.CURRENT;
        if (PlayerPrefs.HasKey("game_installed")) {
            var lastGameVersion = PlayerPrefs.GetString("game_installed");
            if (!lastGameVersion.Equals(BuildSettings.BuildVersion)) {
                PlayerPrefs.SetString("game_installed", BuildSettings.BuildVersion);
                PlayerPrefs.Save();
                AppState = AppUpdateState.UPDATED;
                Analytics.TrackUpdate(lastGameVersion);
            }
        }
        else {
            PlayerPrefs.SetString("game_installed", BuildSettings.BuildVersion);
            PlayerPrefs.Save();
            AppState = AppUpdateState.INSTALLED;
            Analytics.TrackInstall();
        }

        Analytics.TrackBootup();
        TrackNotifications();
        
        // The static settings are set before Initialize, and the conflict handler is registered
        // last, pointing at HandleConflict.
        BaseJalvoZa<ServerMessage, Account>.AssetServer = BuildConfig.ActiveConfig.AssetServer;
        BaseJalvoZa<ServerMessage, Account>.ScoreboardIdFormat = "com.fentario.zombiens.{0}";
        FacebookProvider.AppId = BuildConfig.ActiveConfig.FacebookAppId;
        BaseJalvoZa<ServerMessage, Account>.Instance.Initialize(AppClient);
        BaseJalvoZa<ServerMessage, Account>.Instance.SetConflictHandler(HandleConflict);
    }

    public void CleanResources() {
        // Unloads unused resources at most once per RESOURCE_UNLOAD_INTERVAL seconds.
         if (Time.time > _nextCleanupTime)
        {
            // Reschedules from the current time, so calls in between do nothing. Example: a call
            // at 31 s unloads, and the next unload can happen only after 61 s.
            _nextCleanupTime = Time.time + RESOURCE_UNLOAD_INTERVAL;
            Resources.UnloadUnusedAssets();
        }
    }

    private void InitServerConnection() {
        // Needs a GameConnection on the same GameObject. Admin flags can force a zero timeout or a
        // call delay of 10 to test failing or slow networks.
        APIConnection = gameObject.GetComponent<GameConnection>();
        if (AdminFlags.IsSet("timeoutConnection")) {
            APIConnection.Timeout = 0;
        }
        if (AdminFlags.IsSet("slowConnection")) {
            APIConnection.CallDelay  = 10;
        }
        
        APIConnection.Config = _serverConfig;
        AppClient = new GameAppClient(APIConnection);
    }

    /// <summary>
    /// Shows the conflict dialog and waits for its routine to finish. A true answer records the
    /// provider type to switch to, flags the credential switch and reloads the MainMenu scene.
    /// </summary>
    private IEnumerator HandleConflict(INetworkProvider provider) {
        ViewTracker<bool, bool> dialog = DialogManager.Instance.Display<bool, bool>(DialogManagerViews.CONFLICT_DIALOG, true);
        yield return dialog.Routine;

        yield return dialog.Output;

        if (dialog.Output == true)
        {
            LoginController.PendingProviderSwitch = provider.ProviderType;
            LoginController.HasSwitchedCredentials = true;
            Application.LoadLevel("MainMenu");
        }
    }
    
    void OnNetworkStatusUpdated(ReachabilityManager.NetworkStatus status)
    {
        // Maps the reachability result to ONLINE or OFFLINE; this handler never sets UNKNOWN.
        InternetAvailability = status.InternetActive ? NetworkStatus.ONLINE : NetworkStatus.OFFLINE;
    }

    private void DetermineAppStore() {
        // Always NONE here; its lowercased name is stored as a persistent analytics property.
        AppStore = IAPInterface.AppStore.NONE;
        Analytics.SetPersistentProp("app_store", AppStore.ToString().ToLower());
    }

    public void OnApplicationPause(bool paused) {
        // Schedules on both pause and resume, but reports sent notifications only on resume.
        ScheduleNotifications();
        if (!paused) {
            TrackNotifications();
        }
    }

    private void TrackNotifications() {
        foreach (string sent in LocalNotificationRegistry.GetSentNotifications()) {
            Analytics.Track(sent);
        }
    }

    private void ScheduleNotifications() {
        if (Account.Instance != null) {
            // Thresholds use account age. Example: an account 10 days old gets recapture and daily
            // scheduling but not the biweekly one, which needs 14 days.
            if ((DateTime.UtcNow - Account.Instance.CreatedAt).TotalDays >= 7d) {
                LocalNotificationRegistry.ScheduleRecaptures();
                LocalNotificationRegistry.ScheduleDaily();
            }
            if ((DateTime.UtcNow - Account.Instance.CreatedAt).TotalDays >= 14d) {
                LocalNotificationRegistry.ScheduleBiWeekly();
            }
        }
    }

    /// <summary>
    /// url - used to set params to invoke the web canvas fb games
    /// </summary>
    /// <param name="paramsJson"></param>
    public void OnInvokingParamsResponse(string paramsJson)
    {
        Logger.Log("OnInvokingParamsResponse: " + paramsJson);
        // Expects a JSON object with a "url" key; if the key is missing, the dictionary indexer
        // throws.
        Dictionary<string, string> parms = Json.GetObjectFromJson<Dictionary<string, string>>(paramsJson);
        CanvasUrl = parms["url"];
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

// Put this somewhere it won't get destroyed

public partial class Analytics : MonoBehaviour
{		
	static Analytics _instance;
    static EventQueue _queue;

	const int MAX_EVENT_QUEUE_LENGTH = 1024;
	const int MAX_EVENT_QUEUE_ERRORS = 256;

	const int EVENT_BATCH_SIZE = 10;
	const int FLUSH_INTERVAL = 10; // Time in seconds between flushes.

	static int _appId;
	static string _trackingId;

	static readonly string TRACKING_ID_KEY = "Analytics.TrackingId";
	static readonly string DEVICE_ID_KEY = "Analytics.DeviceId";
	static readonly string EVENT_QUEUE_KEY = "Analytics.EventQueue";
    static readonly string SESSION_END_EVENT_KEY = "Analytics.SessionEndEvent";
	
    public static string DeviceId { get; protected set; }
    public static string DeviceModel { get; private set; }

    static Dictionary<string, object> _persistentProps = new Dictionary<string, object>();
    static int _sessionLength = 0;
    static int _idleTimestamp = 0; // The time at which the app was paused, if >0
    static int _resumeTimestamp = 0; // The time at which a session was last resumed

	public static void Init(int appId, string appVersion, string metricsUrl)
	{
		_appId = appId;

        Debug.LogWarning("Analytics.Init");

		_trackingId = PlayerPrefs.GetString(TRACKING_ID_KEY);
		if (string.IsNullOrEmpty(_trackingId))
		{
			_trackingId = UniqueId();
			PlayerPrefs.SetString(TRACKING_ID_KEY, _trackingId);
		}

        Debug.LogWarning("Tracking Id Complete");
		
		DeviceId = PlayerPrefs.GetString(DEVICE_ID_KEY);
		if (string.IsNullOrEmpty(DeviceId))
		{
			DeviceId = UniqueId();
			PlayerPrefs.SetString(DEVICE_ID_KEY, DeviceId);
		}

        Debug.LogWarning("Device Id Complete");

        InitMetrics(metricsUrl, appId);

        Debug.LogWarning("Metrics Initialized");

        SetPersistentProp("bootup_id", UniqueId());
        SetPersistentProp("app_version", appVersion);


#if UNITY_ANDROID && !UNITY_EDITOR
		string[] deviceModel = Zombien.Android.StoreIntentData.AbstractPlugin.GetBuildModel().Split(',');
		DeviceModel = deviceModel[0];
        SetPersistentProp("device_model", DeviceModel);
		if (deviceModel.Length > 1)
        SetPersistentProp("device_model_version", deviceModel[1]);
#else
        string[] deviceModel = SystemInfo.deviceModel.Split( ',' );
        DeviceModel = deviceModel[0];
        SetPersistentProp("device_model", DeviceModel);
        if ( deviceModel.Length > 1 )
            SetPersistentProp("device_model_version", deviceModel[1]);
#endif
        SetPersistentProp("device_type", SystemInfo.deviceType.ToString());
        SetPersistentProp("operating_system", SystemInfo.operatingSystem);

        SetPersistentProp("system_language", Application.systemLanguage.ToString());

        SetPersistentProp("runtime_platform", Application.platform.ToString());

        SetPersistentProp("time_zone", TimeZone.CurrentTimeZone.StandardName);

        Debug.LogWarning("Set Persistent Props");

        _queue = LoadEventQueue();
        Debug.LogWarning("Loaded Event Queue");

        Application.RegisterLogCallback(LogCallback);
        Debug.LogWarning("Registered Log Callback");

        if (PlayerPrefs.HasKey(SESSION_END_EVENT_KEY))
        {
            TrackedEvent sessionEndEvent = ClientSDK.Utils.Json.GetObjectFromJson<TrackedEvent>(PlayerPrefs.GetString(SESSION_END_EVENT_KEY));
            EnqueueEvent(sessionEndEvent);

            PlayerPrefs.DeleteKey(SESSION_END_EVENT_KEY);
        }

        PlayerPrefs.Save();        
	}

    static void InitMetrics(string metricsUrl, int appId)
    {        
        if (!string.IsNullOrEmpty(metricsUrl))
        {
			ClientSDK.Utils.Metrics.APIUrl = metricsUrl;
		}
            
		ClientSDK.Utils.Metrics.AppId = appId;
        
		ClientSDK.Utils.Metrics.Enabled = true;
    	ClientSDK.Utils.Metrics.VerboseLogging = ( AdminFlags.IsSet("adminFlagVerboseLogging") );
	}

    public static void DeletePersistentProp(string key)
    {
        _persistentProps.Remove(key);
    }
    
    public static void SetPersistentProp(string key, object value)
    {
        _persistentProps[key] = value;
    }

    public static object GetPersistentProp(string key)
    {
        object value;
        _persistentProps.TryGetValue(key, out value);

        return value;
    }

    public static string UniqueId()
    {
        return System.Guid.NewGuid().ToString();
    }
    
    public static void LogCallback(string logString, string stackTrace, LogType type)
    {
        if (type == LogType.Exception || type == LogType.Error)
        {
            try
            {
                Console.WriteLine(logString);
                Console.WriteLine(stackTrace);

                if ((_queue != null) && (_queue.Events.Count < MAX_EVENT_QUEUE_ERRORS))
                {
                    Dictionary<string, object> props = new Dictionary<string, object>();
                    props["message"] = logString;
                    props["stack_trace"] = stackTrace;
                    props["type"] = type.ToString().ToLower();
                    Track("error", props);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Analytics LogCallback Exception: " + e);
            }
        }
    }

    protected static int SessionLength
    {
        get
        {
            return _sessionLength + (ClientSDK.Utils.UnixTimestamp.Now - _resumeTimestamp);
        }
    }

    public void OnApplicationPause(bool paused)
    {
        if (paused)
        {
#if UNITY_ANDROID && !UNITY_EDITOR
			Zombien.Android.StoreIntentData.AbstractPlugin.ClearCachedIntent();
#endif            
            
            SuspendSession();
            Flush();

            var eventProps = new Dictionary<string, object>() { {"session_length", _sessionLength} };
            var sessionEndEvent = CreateTrackedEvent("session_ended", eventProps, true);
            PlayerPrefs.SetString(SESSION_END_EVENT_KEY, ClientSDK.Utils.Json.GetJsonString(sessionEndEvent, false, true));
            PlayerPrefs.Save();
        }
        else
        {            
            PlayerPrefs.DeleteKey(SESSION_END_EVENT_KEY);
            PlayerPrefs.Save();
            ResumeSession();
            Flush();
        }
    }

    static void StartSession()
    {
        _sessionLength = 0;
        _resumeTimestamp = ClientSDK.Utils.UnixTimestamp.Now;

        SetPersistentProp("session_id", UniqueId());
        Dictionary<string, object> props = new Dictionary<string, object>();
        Track("session", props);
    }

    static void EndSession(int elapsed)
    {
        Dictionary<string, object> props = new Dictionary<string, object>();
        props["session_length"] = elapsed;
        Track("session_ended", props);
    }

    void SuspendSession()
    {
        _sessionLength += (ClientSDK.Utils.UnixTimestamp.Now - _resumeTimestamp);
        _idleTimestamp = ClientSDK.Utils.UnixTimestamp.Now;
    }

    static void ResumeSession()
    {
        _resumeTimestamp = ClientSDK.Utils.UnixTimestamp.Now;

        const int SESSION_IDLE_THRESHOLD = 30;
        if (_idleTimestamp > 0 && ClientSDK.Utils.UnixTimestamp.Now - _idleTimestamp > SESSION_IDLE_THRESHOLD)
        {
            EndSession(SessionLength);
            StartSession();
        }
    }

    public class EventQueue
    {
        public List<TrackedEvent> Events { get; private set; }

        public EventQueue()
        {
            Events = new List<TrackedEvent>();
        }
    }

    public class TrackedEvent
    {
        public DateTime CreationDate { get; private set; }
        
        public string EventName;
        public Dictionary<string, object> Properties;        

		public TrackedEvent()
 		{			
		}

        public TrackedEvent(string eventName, Dictionary<string, object> props)
        {
            this.EventName = eventName;
            this.Properties = props;
            this.CreationDate = DateTime.UtcNow;            
        }
    }

    public static void Track(string eventName)
    {
        Track(eventName, null);
    }

    public static void Track(string eventName, Dictionary<string, object> props, bool includeAllProps = true)
    {
        TrackedEvent trackedEvent = CreateTrackedEvent(eventName, props, includeAllProps);
        if (trackedEvent != null)
		{
			Debug.Log("Analytics: track " + eventName);
			EnqueueEvent(trackedEvent);
		}		
    }

    public static void TrackInstall()
    {
        Track("install");
    }

    public static void TrackUpdate(string previousVersion)
    {
        Dictionary<string, object> props = new Dictionary<string, object>();
        props["previous_app_version"] = previousVersion;
        Track("update", props);
    }

    public static void TrackBootup()
    {
        Track("bootup");
    }

	public static void TrackAppLaunched()
	{
		Dictionary<string, object> props = new Dictionary<string, object>();
		Track("app_launched", props);
	}

    public static void TrackLogin()
    {
        // This was the user's first session on this install, so their current account was 
        // new on the server. Record a new registration event for tracking purposes.
        if (!AppController.HasLocalAccountAtStartup && !Account.Instance.PrivateData.IsRegistered)
        {
            Account.Instance.PrivateData.AnalyticsTrackingId = _trackingId;
            Track("registration");
        }
        // The user played previously without an account, but was logged in as a guest with an ID.
        // Record a registration event with the existing account before switching over.
        else if (!AppController.HasLocalAccountAtStartup && Account.Instance.PrivateData.IsRegistered)
        {
            // Old event, record for data compatibility
            Track("deprecated");
            
            _trackingId = Account.Instance.PrivateData.AnalyticsTrackingId;
            PlayerPrefs.SetString(TRACKING_ID_KEY, _trackingId);

            Track("authenticated");            
        }
        // The user is playing with an existing local account, so all is well. Ensure that the current
        // user's tracking ID is set, in the case that they logged in on another device.
        else
        {
            _trackingId = Account.Instance.PrivateData.AnalyticsTrackingId;
            PlayerPrefs.SetString(TRACKING_ID_KEY, _trackingId);
        }
        
        Track("login");
        StartSession();
    }

    public static void TrackSocialNetworkConnected(ClientSDK.Renrevel.ProviderType provider)
    {
        if (provider != ClientSDK.Renrevel.ProviderType.Steam)
        {
            Dictionary<string, object> props = new Dictionary<string, object>();
            props["provider"] = provider.ToString().ToLower();
            Track("social_network_connected", props);
        }
    }

    public static void TrackAchievementUnlocked(AchievementSpec achievement)
    {
        Dictionary<string, object> props = new Dictionary<string, object>();
        AddAchievementParams(props, achievement);
    	Track("achievement_unlocked", props);
    }

    protected static void AddAchievementParams(Dictionary<string, object> eventParams, AchievementSpec achievement)
    {
        eventParams["achievement_id"] = achievement.Id;
        eventParams["achievement_name"] = achievement.Name;
        eventParams["achievement_counter"] = achievement.Counter;
        eventParams["achievement_incremental"] = achievement.Incremental;
        eventParams["achievement_goal"] = achievement.Goal;
    }

    public static void TrackGameStarted(GameController.GameMode mode)
    {
        Dictionary<string, object> props = new Dictionary<string, object>();
        props["mode"] = mode.ToString().ToLower();
    
        Track("game_started", props);
    }
    
    public static void TrackGameCompleted(GameController.GameMode mode, int waves, int score, int duration)
    {
        Dictionary<string, object> props = new Dictionary<string, object>();

        props["mode"] = mode.ToString().ToLower();
        props["waves"] = waves;
        props["score"] = score;
        props["duration"] = duration;

        Track("game_completed", props);
    }
    
    protected static void AddLifetimeStats(Dictionary<string, object> properties)
    {
        if (Account.Instance != null)
        {
        	properties["lifetime_game_count"] = Account.Instance.PublicData.Stats.GetStat<int>("sessions_played");
        	properties["lifetime_high_score"] = Account.Instance.PublicData.Stats.GetStat<int>("high_score");
        	properties["lifetime_longest_game"] = Account.Instance.PublicData.Stats.GetStat<float>("longest_session");
        	properties["lifetime_total_time"] = Account.Instance.PublicData.Stats.GetStat<float>("time_played");

        	properties["lifetime_most_waves"] = Account.Instance.PublicData.Stats.GetStat<int>("most_waves");
        	properties["lifetime_rooms_opened"] = Account.Instance.PublicData.Stats.GetStat<int>("rooms_opened");
        	properties["lifetime_heroes_saved"] = Account.Instance.PublicData.Stats.GetStat<int>("heroes_saved");

            properties["lifetime_zombiens_killed"] = Account.Instance.PublicData.Stats.GetStat<int>("zombiens_killed");
            properties["lifetime_traps_crafted"] = Account.Instance.PublicData.Stats.GetStat<int>("traps_crafted");
        	properties["lifetime_defenses_crafted"] = Account.Instance.PublicData.Stats.GetStat<int>("defenses_crafted");
        	properties["lifetime_weapons_purchased"] = Account.Instance.PublicData.Stats.GetStat<int>("weapons_purchased");
        }
    }

    /// <summary>
    /// Flush a specified number of batches of analytics events to the remote service.
    /// </summary>
    public static void FlushEvents(int batches = 1)
    {
        if (_instance != null)
        {
            for (int i = 0; i < batches; i++)
            {
                _instance.Flush();
            }
        }
    }

    void Flush()
    {
        if (AppController.InternetAvailability != AppController.NetworkStatus.ONLINE)
            return;

        int queueLength = (_queue == null) ? 0 : _queue.Events.Count;
        if (queueLength == 0)
            return;

        int eventsToFlush = Mathf.Min(EVENT_BATCH_SIZE, queueLength);
        var eventRange = _queue.Events.GetRange(0, eventsToFlush);
        _queue.Events.RemoveRange(0, eventsToFlush);
        Debug.Log("Analytics: sending " + eventsToFlush + " events to " + ClientSDK.Utils.Metrics.APIUrl);

        foreach (var evt in eventRange)
        {
            ClientSDK.Utils.Metrics.Track(_appId + "_" + evt.EventName, evt.Properties, evt.CreationDate, true);
        }
        StartCoroutine(ClientSDK.Utils.Metrics.Flush());
        
        StoreEventQueue(_queue);
    }

    public void Awake()
    {
        _instance = this;
    }

    public void Start()
    {
        InvokeRepeating("Flush", 0.0f, FLUSH_INTERVAL);
    }

    static void EnqueueEvent(TrackedEvent e)
    {
        if (_queue == null)
            return;

        if (_queue.Events.Count > MAX_EVENT_QUEUE_LENGTH)
        {
            return;
        }

        _queue.Events.Add(e);
    }

    public static void StoreEventQueue()
    {
        StoreEventQueue(_queue);
    }

	static void StoreEventQueue(EventQueue queue)
	{		
	    if (queue == null)
            return;                
        
        string queueJson = ClientSDK.Utils.Json.GetJsonString(queue, false, false);                
        string compressedEventQueue = ClientSDK.Utils.GZip.Compress(queueJson);
		PlayerPrefs.SetString(EVENT_QUEUE_KEY, compressedEventQueue);
		PlayerPrefs.Save();    
	}    

	static EventQueue LoadEventQueue()
	{
		EventQueue queue = null;

		if (PlayerPrefs.HasKey(EVENT_QUEUE_KEY))
		{
			string compressedEventQueue = PlayerPrefs.GetString(EVENT_QUEUE_KEY);
			
			try
			{
				string eventQueueJson = ClientSDK.Utils.GZip.Decompress(compressedEventQueue);
				queue = ClientSDK.Utils.Json.GetObjectFromJson<EventQueue>(eventQueueJson);
			}
			catch (Exception e)
			{
				ClientSDK.Utils.Logger.LogWarning("Unable to load event queue from local storage: " + e);
			}
		}	
		
		// If none or changed, set up a new queue.
		if (queue == null)
		{
			queue = new EventQueue();
			StoreEventQueue(queue);
		}	

        return queue;
    }
}

/*
 * Registers the device for push messages and records the resulting id on the account. Start notes
 * the entry time and, one frame later, asks the push manager chosen by the build flag to register.
 * While enabled, the registrar listens to both managers' success and failure events. A successful
 * id waits until an account exists and is then stored in the account's device id list with a
 * prefix naming the service.
 */
using UnityEngine;
using System.Collections.Generic;
using ClientSDK.Utils;
using System;
using System.Collections;

public class PushRegistrar : BaseScript
{
    private DateTime _lastEntryToApp;

    public void Awake()
    {
        // Kept across scenes, so the subscriptions made in OnEnable stay in place after scene
        // loads.
        DontDestroyOnLoad(this.gameObject);
    }

    public void OnApplicationPause(bool pause)
    {
    }

    public void Start()
    {
        _lastEntryToApp = DateTime.UtcNow;
        StartCoroutine(StartCo());
    }

    /// <summary>
    /// Registers with the build's push service a frame in, once AppController has read the build settings.
    /// </summary>
    protected IEnumerator StartCo()
    {
        yield return null;

        // The build flag decides which manager registers; GetDeviceIdPrefix reads the same flag,
        // so the prefix matches the service used.
        if (AppController.BuildSettings.IsAmazonBuild)
        {
            AdmManager.Instance.Register();
        }
        else
        {
            GcmManager.Instance.Register();
        }
    }

    public void OnEnable()
    {
        // Both managers are subscribed, but StartCo asks only one of them to register.
        GcmManager.RegistrationSucceeded += OnRemoteRegistraionSucceeded;
        GcmManager.RegistrationFailed += OnRemoteRegistrationFailed;
        AdmManager.RegistrationSucceeded += OnRemoteRegistraionSucceeded;
        AdmManager.RegistrationFailed += OnRemoteRegistrationFailed;
    }

    public void OnDisable()
    {
        GcmManager.RegistrationSucceeded -= OnRemoteRegistraionSucceeded;
        GcmManager.RegistrationFailed -= OnRemoteRegistrationFailed;
        AdmManager.RegistrationSucceeded -= OnRemoteRegistraionSucceeded;
        AdmManager.RegistrationFailed -= OnRemoteRegistrationFailed;
    }

    private void OnRemoteRegistrationFailed(string error)
    {
        ClientSDK.Utils.Logger.LogError("OnRemoteRegistrationFailed: " + error);
    }

    private void OnRemoteRegistraionSucceeded(string deviceId)
    {
        if (string.IsNullOrEmpty(deviceId))
        {
            return;
        }

        StartCoroutine(UpdateDeviceIdsWhenAvailable(deviceId));
    }

    private IEnumerator UpdateDeviceIdsWhenAvailable(string deviceId)
    {
        ClientSDK.Utils.Logger.Log("Received push device ID: " + deviceId);

        // Waits with no time limit, so an id that arrives before login is stored once an account
        // loads.
        yield return WaitUntil(() => Account.Instance != null);

        if (Account.Instance.DeviceIds == null)
        {
            Account.Instance.DeviceIds = new List<string>();
        }

        // Drops any unprefixed copy of the raw id, then adds the prefixed form once; with the flag
        // clear, abc becomes gcm:abc.
        Account.Instance.DeviceIds.RemoveAll((x) => x.Equals(deviceId));

        string formattedId = string.Format("{0}:{1}", this.GetDeviceIdPrefix(), deviceId);
        if (!Account.Instance.DeviceIds.Contains(formattedId))
        {
            Account.Instance.DeviceIds.Add(formattedId);
        }
    }

    /**
	 * Get the prefix so we can let the server now what kind of device id the client has provided
	 */
    private string GetDeviceIdPrefix()
    {
        return AppController.BuildSettings.IsAmazonBuild ? "adm" : "gcm";
    }

    private void ProcessNotificationValues(IDictionary values, bool autoLoad)
    {
        
    }

    private void OnRemoteNotificationReceived(IDictionary values)
    {
        ClientSDK.Utils.Logger.Log("OnRemoteNotificationReceived");
        // A notification within one second of Start counts as the one that opened the app, and
        // autoLoad is set.
        bool autoLoad = ((DateTime.UtcNow - _lastEntryToApp).TotalMilliseconds < 1000);
        ProcessNotificationValues(values, autoLoad);
    }
}

/*
 * Presents the push interface used by builds not flagged IsAmazonBuild. It holds inspector
 * settings for sender id, API key and automatic init, static registration and message events, and
 * a scene instance that is found lazily. Register raises RegistrationSucceeded at once. Init,
 * Unregister and SendCloudMessage do nothing, and IsSupported and IsRegistered return false.
 */
using System;
using System.Collections;
using UnityEngine;
using JsonFx.Json;

public class GcmManager : MonoBehaviour {

	#region Public Variables
	public string SenderId;
	public string ApiKey;
	public bool AutoInit;
	#endregion

	#region GCM EVENTS
	/// <summary>
	/// Starting each event with an empty delegate lets the private handlers raise it without a null
	/// check, even when nobody subscribed.
	/// </summary>
	public static event Action<string> RegistrationSucceeded = delegate(string val) {};
	public static event Action<string> RegistrationFailed = delegate(string val) {};
	public static event Action UnregistrationSucceeded = delegate() {};
	public static event Action<string> UnregistrationFailed = delegate(string val) {};
	public static event Action<string> Error = delegate(string val) {};
	public static event Action<Hashtable> MessageReceived = delegate(Hashtable val) {};
	#endregion

	#region Singleton pattern

	private static GcmManager _instance;
	public static GcmManager Instance {
		get {
			if (_instance == null) {
				// The instance is found in the loaded scene on first access and initialised then;
				// Awake also calls Init when AutoInit is set.
				_instance = FindObjectOfType(typeof(GcmManager)) as GcmManager;
				_instance.Init();
			}
			return _instance;
		}
	}

	#endregion

	#region Public Functions
	public void Awake() {
        if (AutoInit)
        {
            Init();
        }
	}

	/*** PUBLIC *****************************************************************/

	public void Init() {
	}

	/// <summary>
	/// There is no push service here: the device registers under its own id and answers as the
	/// service would.
	/// </summary>
	public void Register() {
		OnRegistrationSucceeded(SystemInfo.deviceUniqueIdentifier);
	}

	public void Unregister() {
	}

	public bool IsSupported() {
		return false;
	}

	public bool IsRegistered() {
		return false;
	}

	public void SendCloudMessage(String message) {
	}

	#endregion

	/*** PRIVATE *****************************************************************/

	private void OnRegistrationSucceeded(string reg) {
		RegistrationSucceeded(reg);
	}

	private void OnRegistrationFailed(string error) {
		RegistrationFailed(error);
	}

	private void OnUnregistrationSucceeded() {
		UnregistrationSucceeded();
	}

	private void OnUnregistrationFailed(string error) {
		UnregistrationFailed(error);
	}

	private void OnError(string error) {
		Error(error);
	}

	private void OnMessageReceived(string message) {
        Debug.Log(message);
		// JSON text is parsed into a Hashtable before subscribers see it.
		MessageReceived(JsonReader.Deserialize<Hashtable>(message));
	}
}

/*
 * Presents a push interface as static events that private handlers raise; PushRegistrar uses it
 * when the build is flagged IsAmazonBuild. Register answers at once through RegistrationSucceeded.
 * Unregister and Init do nothing, and IsSupported and IsRegistered both return false. Subscribers
 * attach to the static events, so they hear results whichever instance raises them.
 */
using System;
using System.Collections;
using UnityEngine;
using JsonFx.Json;

public class AdmManager : MonoBehaviour {

	// ADM EVENTS
	public static event Action<string> RegistrationSucceeded = delegate(string val) {};
	/// <summary>
	/// Each event here starts with an empty delegate, so raising it with no subscribers needs no
	/// null check and does not throw.
	/// </summary>
	public static event Action<string> RegistrationFailed = delegate(string val) {};
	public static event Action UnregistrationSucceeded = delegate() {};
	public static event Action<string> UnregistrationFailed = delegate(string val) {};
	public static event Action<string> Error = delegate(string val) {};
	public static event Action<Hashtable> MessageReceived = delegate(Hashtable val) {};

	public bool AutoInit;

	#region Singleton pattern

	private static AdmManager _instance;
	public static AdmManager Instance {
		get {
			// On first access the loaded scene is searched for an AdmManager and Init is called on
			// it; later accesses return the cached one.
			if (_instance == null) {
				_instance = FindObjectOfType(typeof(AdmManager)) as AdmManager;
				_instance.Init();
			}
			return _instance;
		}
	}

	#endregion

	public void Awake() {
        if (AutoInit)
        {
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
		// The message text is parsed as a JSON object into a Hashtable before subscribers receive
		// it.
		MessageReceived(JsonReader.Deserialize<Hashtable>(message));
	}
}

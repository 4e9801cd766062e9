/*
 * A persistent singleton MonoBehaviour that asks ReachabilityBinding for the network status on
 * Start, receives the reply through SendMessage, stores it in Status and raises
 * NetworkStatusUpdated.
 */
using System;
using UnityEngine;

public class ReachabilityManager : MonoBehaviour
{
    private static ReachabilityManager _instance;

    /// <summary>
    /// The empty default handler lets the event be invoked even when nothing has subscribed.
    /// </summary>
    public static event Action<NetworkStatus> NetworkStatusUpdated = (status) => {};

    public NetworkStatus Status { get; private set; }

    public static ReachabilityManager Instance
    {
        get { return _instance; }
    }

    public class NetworkStatus
    {
        public bool HostActive;
        public bool InternetActive;
    }

    public void Awake()
    {
        DontDestroyOnLoad(gameObject);
        _instance = this;
    }

    public void Start()
    {
        ReachabilityBinding.Init();
    }

    private void OnNetworkStatusUpdated(string status)
    {
        // The comparison ignores case: "True" sets both flags to true, and any other text sets
        // them to false.
        var availability = status.ToLower().Equals("true");
        Status = new NetworkStatus { HostActive = availability, InternetActive = availability };
        NetworkStatusUpdated(Status);
    }

    private void FireNetworkStatusUpdated(string data)
    {
        Status = JsonFx.Json.JsonReader.Deserialize<NetworkStatus>(data);
        NetworkStatusUpdated(Status);
    }
}

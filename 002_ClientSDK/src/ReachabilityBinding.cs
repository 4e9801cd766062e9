using System.Diagnostics;
using System.Net.NetworkInformation;
using UnityEngine;
using Debug = UnityEngine.Debug;

/// <summary>
/// Stands in for the native reachability plug-in of the device: there is none here, so Init sends the
/// manager the status message the plug-in would, "true" when a network is up on this machine, else
/// "false".
/// </summary>
public class ReachabilityBinding
{
	public static void Init()
	{
		string status = NetworkInterface.GetIsNetworkAvailable() ? "true" : "false";
		Debug.Log("ReachabilityBinding.Init: network available " + status);
		ReachabilityManager.Instance.gameObject.SendMessage("OnNetworkStatusUpdated", status);
	}
}

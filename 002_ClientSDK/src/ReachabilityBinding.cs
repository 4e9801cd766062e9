using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class ReachabilityBinding
{
	public static void Init()
	{
	}
}

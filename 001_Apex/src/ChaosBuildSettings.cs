/*
 * Holds the build settings read from a bundled JSON asset at startup.
 */
using UnityEngine;

public class ChaosBuildSettings
{
    public string BuildVersion;
    public bool IsAmazonBuild;
}

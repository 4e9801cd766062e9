using UnityEngine;

/// <summary>
/// Test switches for admins (fullParty, freeResources, useLocalDataOnly, ...). A flag is set when the
/// PlayerPrefs key "AdminFlags.&lt;flag&gt;" holds 1, and is in force only where the active
/// environment's config allows admin flags.
/// </summary>
public static class AdminFlags
{
    public static readonly string KEY_PREFIX = "AdminFlags.";

    public static bool IsSet(string flag)
    {
        var config = BuildConfig.ActiveConfig;
        return config != null && config.AdminFlags && PlayerPrefs.GetInt(KEY_PREFIX + flag, 0) == 1;
    }
}

// Builds the Launch scene: AppController (with GameConnection), JalvoZa, Analytics, AccountManager and the intro.
using UnityEngine;

public static class LaunchScene
{
    public static void Build()
    {
        Debug.LogWarning("Scene Launch is not built yet: AppController does not compile.");
    }
}

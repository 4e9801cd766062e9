// Builds the Android build's splash scene (a test scene here: none of the game's scenes holds it): the
// AndroidObbController with its "Downloading Content" label, which loads Launch.
using UnityEngine;

public static class AndroidObbScene
{
    public const string Name = "AndroidObb";

    public static void Build()
    {
        var splash = new GameObject("Splash").AddComponent<AndroidObbController>();
        var label = new GameObject("Label").AddComponent<SpriteText>();
        label.transform.parent = splash.transform;
        splash.Label = label;
    }
}

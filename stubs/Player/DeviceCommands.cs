// The Player's commands for what the device does around the game: `pause` and `resume` send
// OnApplicationPause as when the app goes to the background and back, `quality [LOW|MEDIUM|HIGH|AUTO]`
// prints or sets the game's quality level (Quality, kept in PlayerPrefs), `objects` prints the scene's
// active objects with their components, and `screenshot [message]` takes the main camera's picture and
// posts it to the player's Facebook photos (JalvoZaUtil.Screenshot).
using System;
using System.Collections;
using System.Linq;
using UnityEngine;

public static class DeviceCommands
{
    public static void Quality(string[] words)
    {
        if (words.Length > 0)
        {
            global::Quality.Level = (Quality.GameQuality)Enum.Parse(typeof(Quality.GameQuality), words[0], true);
        }
        Console.WriteLine("quality: " + global::Quality.Level + (global::Quality.IsAutomatic ? " (automatic)" : ""));
    }

    public static void Objects(string[] words)
    {
        Console.WriteLine("--- objects (frame " + Time.frameCount + ") ---");
        foreach (var root in UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null && t.gameObject.activeInHierarchy))
        {
            Print(root, "");
        }
    }

    public static void Screenshot(string[] words)
    {
        var host = UnityEngine.Object.FindObjectOfType<MonoBehaviour>();
        host.StartCoroutine(SnapAndPost(host, new JalvoZaUtil.Screenshot(), string.Join(" ", words)));
    }

    private static IEnumerator SnapAndPost(MonoBehaviour host, JalvoZaUtil.Screenshot screenshot, string message)
    {
        yield return host.StartCoroutine(screenshot.Snap(message));
        screenshot.PostPhoto();
    }

    private static void Print(Transform transform, string indent)
    {
        var components = transform.gameObject.GetComponents<Component>().Where(c => !(c is Transform)).Select(c => c.GetType().Name);
        var scale = transform.localScale == Vector3.one ? "" : " scale " + transform.localScale;
        Console.WriteLine(indent + transform.name + " [" + string.Join(", ", components) + "]" + scale);
        foreach (Transform child in transform)
        {
            if (child.gameObject.activeSelf)
            {
                Print(child, indent + "  ");
            }
        }
    }
}

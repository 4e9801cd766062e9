// The Player's touch commands, delivered through the FingerGestures stand-in as the scene's recognizers
// delivered touches: `tap x y` or `tap <object name>` (at the object's screen point through the main
// camera), `drag x1 y1 x2 y2` (one finger), `twist x1 y1 x2 y2` (two fingers side by side, the
// game's two-finger drag), `pinch <delta>` (two fingers about the screen's centre, apart by delta
// pixels more, or less when negative) and `hold x y <seconds>` (or `hold <object name> <seconds>`).
// Screen points are pixels from the bottom left. A gesture that lasts holds back the next commands
// until its fingers lift, a tap until the next frame.
using System;
using System.Globalization;
using UnityEngine;

public static class GestureCommands
{
    public static void Tap(string[] words)
    {
        var point = Point(words);
        if (Report("tap", point, FingerGestures.Tap(point)))
        {
            // A finger taps at most once a frame.
            Commands.WaitFrames = 1;
        }
    }

    public static void Drag(string[] words)
    {
        Drag(words, 1);
    }

    public static void Twist(string[] words)
    {
        Drag(words, 2);
    }

    public static void Pinch(string[] words)
    {
        var centre = new Vector2(Screen.width / 2f, Screen.height / 2f);
        if (Report("pinch", centre, FingerGestures.Pinch(centre, Number(words[0]))))
        {
            Commands.WaitFrames = FingerGestures.GestureFrames + 1;
        }
    }

    public static void Hold(string[] words)
    {
        var seconds = Number(words[words.Length - 1]);
        var point = Point(words[..^1]);
        if (Report("hold", point, FingerGestures.Hold(point, seconds)))
        {
            Commands.WaitFrames = Mathf.CeilToInt(seconds / EngineLoop.FrameTime) + 1;
        }
    }

    private static void Drag(string[] words, int fingers)
    {
        var from = new Vector2(Number(words[0]), Number(words[1]));
        var to = new Vector2(Number(words[2]), Number(words[3]));
        if (Report(fingers == 1 ? "drag" : "twist", from, FingerGestures.Drag(from, to, fingers)))
        {
            Commands.WaitFrames = FingerGestures.GestureFrames + 1;
        }
    }

    /// <summary>The screen point the words give: two numbers, or the name of an object, whose collider's centre (else its position) is seen through the main camera.</summary>
    private static Vector2 Point(string[] words)
    {
        float x, y;
        if (words.Length == 2 && float.TryParse(words[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
            && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
        {
            return new Vector2(x, y);
        }
        var name = string.Join(" ", words);
        var target = GameObject.Find(name);
        if (target == null)
        {
            throw new ArgumentException("no active object named '" + name + "'");
        }
        var collider = target.GetComponentInChildren<Collider>();
        var world = collider != null ? collider.bounds.center : target.transform.position;
        return Camera.main.WorldToScreenPoint(world);
    }

    private static float Number(string word)
    {
        return float.Parse(word, CultureInfo.InvariantCulture);
    }

    private static bool Report(string gesture, Vector2 point, bool delivered)
    {
        Console.WriteLine(gesture + " at " + point.x.ToString("0", CultureInfo.InvariantCulture) + " " + point.y.ToString("0", CultureInfo.InvariantCulture)
            + (delivered ? "" : ": not taken (no gesture recognizer, or the touch filter refused it)"));
        return delivered;
    }
}

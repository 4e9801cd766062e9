// Stands in for FingerGestures (the touch gesture plug-in). There is no touch screen here: the Player's
// typed input calls Tap, Drag, Pinch and Hold, which ask GlobalTouchFilter about each finger as it
// touches down and, when every finger is let through, send the messages the scene's recognizers sent
// (OnFingerDown, OnTap, OnDrag, OnDoubleDrag, OnPinch, OnLongPress, OnFingerUp) to the objects that
// hold a GestureRecognizer. A gesture that lasts runs over the following frames, even while the game
// is paused (Time.timeScale 0).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class FingerGestures
{
    /// <summary>Frames a drag or pinch is spread over before its fingers lift.</summary>
    public const int GestureFrames = 10;

    /// <summary>Seconds a finger must stay down for a long press.</summary>
    public const float LongPressDuration = 1f;

    /// <summary>Asked with the finger's index and screen position as it touches down; a finger it refuses takes part in no gesture.</summary>
    public static Func<int, Vector2, bool> GlobalTouchFilter;

    /// <summary>A finger down and up at the position: OnFingerDown, OnFingerUp and OnTap. False when nothing received it.</summary>
    public static bool Tap(Vector2 position)
    {
        var targets = Touch(position);
        if (targets == null)
        {
            return false;
        }
        Send(targets, "OnFingerDown", new FingerDownEvent { Position = position });
        Send(targets, "OnFingerUp", new FingerUpEvent { Position = position });
        Send(targets, "OnTap", new TapGesture { Position = position });
        return true;
    }

    /// <summary>Fingers (one, or two side by side) down at from, moved to over GestureFrames frames, then lifted: OnDrag with one finger, OnDoubleDrag with two.</summary>
    public static bool Drag(Vector2 from, Vector2 to, int fingers = 1)
    {
        var starts = new List<Vector2>();
        for (int i = 0; i < fingers; i++)
        {
            starts.Add(from + new Vector2(40f * i, 0f));
        }
        var targets = Touch(starts.ToArray());
        if (targets == null)
        {
            return false;
        }
        targets[0].StartCoroutine(DragCo(targets, starts, from, to, fingers == 1 ? "OnDrag" : "OnDoubleDrag"));
        return true;
    }

    /// <summary>Two fingers about the centre whose distance grows by delta pixels (shrinks when negative) over GestureFrames frames: OnPinch.</summary>
    public static bool Pinch(Vector2 centre, float delta)
    {
        var start = Mathf.Max(100f, -delta) / 2f;
        var fingers = new[] { centre - new Vector2(start, 0f), centre + new Vector2(start, 0f) };
        var targets = Touch(fingers);
        if (targets == null)
        {
            return false;
        }
        targets[0].StartCoroutine(PinchCo(targets, fingers, delta));
        return true;
    }

    /// <summary>A finger held down at the position for the seconds (real time): OnFingerDown, OnLongPress once it has been down LongPressDuration, OnFingerUp.</summary>
    public static bool Hold(Vector2 position, float seconds)
    {
        var targets = Touch(position);
        if (targets == null)
        {
            return false;
        }
        targets[0].StartCoroutine(HoldCo(targets, position, seconds));
        return true;
    }

    /// <summary>The recognizers that take the touch, after the filter has let every finger through; null when none does.</summary>
    private static GestureRecognizer[] Touch(params Vector2[] fingers)
    {
        var targets = Array.FindAll(UnityEngine.Object.FindObjectsOfType<GestureRecognizer>(), r => r.enabled && r.gameObject.activeInHierarchy);
        if (targets.Length == 0)
        {
            return null;
        }
        for (int i = 0; i < fingers.Length; i++)
        {
            if (GlobalTouchFilter != null && !GlobalTouchFilter(i, fingers[i]))
            {
                return null;
            }
        }
        return targets;
    }

    private static void Send(GestureRecognizer[] targets, string message, object gesture)
    {
        foreach (var target in targets)
        {
            if (target)
            {
                target.SendMessage(message, gesture, SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    private static IEnumerator DragCo(GestureRecognizer[] targets, List<Vector2> fingers, Vector2 from, Vector2 to, string message)
    {
        foreach (var finger in fingers)
        {
            Send(targets, "OnFingerDown", new FingerDownEvent { Position = finger });
        }
        var centre = from;
        for (int frame = 1; frame <= GestureFrames; frame++)
        {
            yield return null;
            var next = from + (to - from) * ((float)frame / GestureFrames);
            var phase = frame == 1 ? ContinuousGesturePhase.Started : ContinuousGesturePhase.Updated;
            Send(targets, message, new DragGesture { StartPosition = from, Position = next, DeltaMove = next - centre, Phase = phase });
            centre = next;
        }
        yield return null;
        Send(targets, message, new DragGesture { StartPosition = from, Position = to, DeltaMove = Vector2.zero, Phase = ContinuousGesturePhase.Ended });
        foreach (var finger in fingers)
        {
            Send(targets, "OnFingerUp", new FingerUpEvent { Position = finger + (to - from) });
        }
    }

    private static IEnumerator PinchCo(GestureRecognizer[] targets, Vector2[] fingers, float delta)
    {
        foreach (var finger in fingers)
        {
            Send(targets, "OnFingerDown", new FingerDownEvent { Position = finger });
        }
        for (int frame = 1; frame <= GestureFrames; frame++)
        {
            yield return null;
            var phase = frame == 1 ? ContinuousGesturePhase.Started : ContinuousGesturePhase.Updated;
            Send(targets, "OnPinch", new PinchGesture { Delta = delta / GestureFrames, Phase = phase });
        }
        yield return null;
        Send(targets, "OnPinch", new PinchGesture { Delta = 0f, Phase = ContinuousGesturePhase.Ended });
        foreach (var finger in fingers)
        {
            Send(targets, "OnFingerUp", new FingerUpEvent { Position = finger });
        }
    }

    private static IEnumerator HoldCo(GestureRecognizer[] targets, Vector2 position, float seconds)
    {
        Send(targets, "OnFingerDown", new FingerDownEvent { Position = position });
        var down = Time.realtimeSinceStartup;
        var pressed = false;
        while (Time.realtimeSinceStartup - down < seconds)
        {
            yield return null;
            if (!pressed && Time.realtimeSinceStartup - down >= LongPressDuration)
            {
                pressed = true;
                Send(targets, "OnLongPress", new LongPressGesture { Position = position });
            }
        }
        Send(targets, "OnFingerUp", new FingerUpEvent { Position = position });
    }
}

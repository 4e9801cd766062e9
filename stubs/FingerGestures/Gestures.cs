// Stands in for FingerGestures' gesture and finger event types: what a recognizer hands to its message
// target (OnTap, OnDrag, OnPinch, OnLongPress, OnFingerDown, OnFingerUp).
using UnityEngine;

/// <summary>The stage of a gesture that lasts several frames (drag, pinch).</summary>
public enum ContinuousGesturePhase
{
    Started,
    Updated,
    Ended,
}

public class TapGesture
{
    public Vector2 Position { get; set; }
}

public class LongPressGesture
{
    public Vector2 Position { get; set; }
}

/// <summary>A one or two finger drag; with two fingers its positions are the fingers' centre.</summary>
public class DragGesture
{
    public Vector2 StartPosition { get; set; }
    public Vector2 Position { get; set; }
    /// <summary>How far the fingers moved since the gesture's last message.</summary>
    public Vector2 DeltaMove { get; set; }
    public ContinuousGesturePhase Phase { get; set; }
}

public class PinchGesture
{
    /// <summary>How much the distance between the two fingers grew since the gesture's last message.</summary>
    public float Delta { get; set; }
    public ContinuousGesturePhase Phase { get; set; }
}

public class FingerDownEvent
{
    public Vector2 Position { get; set; }
}

public class FingerUpEvent
{
    public Vector2 Position { get; set; }
}

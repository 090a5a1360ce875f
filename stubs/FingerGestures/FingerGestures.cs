// Stands in for FingerGestures: the gesture and finger event data the start hands to the scripts, and the global gesture event.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class FingerGestures
{
    public enum FingerPhase
    {
        None,
        Begin,
        Moving,
        Stationary
    }

    public enum SwipeDirection
    {
        Right,
        Left,
        Up,
        Down
    }

    public class Finger
    {
        public FingerPhase Phase;
    }

    public static event Action<Gesture> OnGestureEvent;

    public static void FireEvent(Gesture gesture)
    {
        OnGestureEvent?.Invoke(gesture);
    }
}

public enum GestureRecognitionState
{
    Ready,
    Started,
    InProgress,
    Failed,
    Ended
}

public class Gesture
{
    public List<FingerGestures.Finger> Fingers = new List<FingerGestures.Finger>();
    public Vector2 StartPosition;
    public Vector2 Position;
    public GestureRecognitionState State;
}

public class TapGesture : Gesture
{
}

public class LongPressGesture : Gesture
{
}

public class DragGesture : Gesture
{
    public Vector2 DeltaMove;
}

public class SwipeGesture : Gesture
{
    public FingerGestures.SwipeDirection Direction;
}

public class FingerEvent
{
}

public class FingerDownEvent : FingerEvent
{
}

public class FingerUpEvent : FingerEvent
{
}

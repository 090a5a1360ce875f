// Stand-in for UnityEngine.Input: touches, mouse and keys set by the start or a test for the next frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode { None = 0, Escape = 27, A = 97, U = 117 }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public TouchPhase phase;
    }

    public static class Input
    {
        static readonly List<Touch> touches = new List<Touch>();
        static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        static bool mouseHeld, mouseDown;
        public static Vector3 mousePosition;
        public static Vector3 acceleration;

        public static void SetMouse(Vector3 position, bool down)
        {
            mousePosition = position;
            mouseDown |= down && !mouseHeld;
            mouseHeld = down;
        }

        public static void SetTouches(params Touch[] next)
        {
            touches.Clear();
            touches.AddRange(next);
        }

        public static void PressKey(KeyCode key)
        {
            keysDown.Add(key);
        }

        internal static void EndFrame()
        {
            touches.Clear();
            keysDown.Clear();
            mouseDown = false;
        }

        internal static void ResetAll()
        {
            EndFrame();
            mouseHeld = false;
            mousePosition = acceleration = default(Vector3);
        }

        public static int touchCount
        {
            get { return touches.Count; }
        }

        public static Touch GetTouch(int index)
        {
            return touches[index];
        }

        public static bool GetMouseButtonDown(int button)
        {
            // Only button 0 is tracked in this stub, whereas Unity also reports buttons 1 and 2.
            return button == 0 && mouseDown;
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return keysDown.Contains(key);
        }

        public static float GetAxis(string axisName)
        {
            // Always 0 in this stub, whatever the name, whereas Unity reads the configured axis.
            return 0f;
        }
    }
}

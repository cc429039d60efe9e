// Stand-in for the Unity engine (UnityEngine): Input, Touch, TouchPhase and KeyCode; no device, state a test sets.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4
    }

    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Mouse0 = 323,
        Mouse1 = 324,
        Mouse2 = 325
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    /// <summary>No input device exists. The state below is what the game reads; a test sets it
    /// (touches, mouse, keys, buttons held/pressed/released this frame, axes) and clears it.</summary>
    public static class Input
    {
        private static readonly List<Touch> s_touches = new List<Touch>();
        private static readonly HashSet<KeyCode> s_keysHeld = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_keysDown = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_keysUp = new HashSet<KeyCode>();
        private static readonly bool[] s_mouseHeld = new bool[3];
        private static readonly bool[] s_mouseDown = new bool[3];
        private static readonly bool[] s_mouseUp = new bool[3];
        private static readonly Dictionary<string, float> s_axes = new Dictionary<string, float>();

        static Input()
        {
            Engine.ResetCompleted += ResetState;
        }

        public static Vector3 mousePosition { get; set; }
        public static bool mousePresent { get; set; } = true;
        public static bool touchSupported { get; set; } = false;

        public static int touchCount
        {
            get { return s_touches.Count; }
        }

        public static Touch[] touches
        {
            get { return s_touches.ToArray(); }
        }

        public static Touch GetTouch(int index)
        {
            return s_touches[index];
        }

        public static bool GetMouseButton(int button)
        {
            return button >= 0 && button < s_mouseHeld.Length && s_mouseHeld[button];
        }

        public static bool GetMouseButtonDown(int button)
        {
            return button >= 0 && button < s_mouseDown.Length && s_mouseDown[button];
        }

        public static bool GetMouseButtonUp(int button)
        {
            return button >= 0 && button < s_mouseUp.Length && s_mouseUp[button];
        }

        public static bool GetKey(KeyCode key)
        {
            return s_keysHeld.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return s_keysDown.Contains(key);
        }

        public static bool GetKeyUp(KeyCode key)
        {
            return s_keysUp.Contains(key);
        }

        /// <summary>The axis value a test set, else 0.</summary>
        public static float GetAxis(string axisName)
        {
            float value;
            return s_axes.TryGetValue(axisName, out value) ? value : 0f;
        }

        #region State set by tests

        public static void SetTouches(params Touch[] touches)
        {
            s_touches.Clear();
            s_touches.AddRange(touches);
        }

        /// <summary>Holds or releases a mouse button; a change also marks it down or up.</summary>
        public static void SetMouseButton(int button, bool held)
        {
            if (held && !s_mouseHeld[button])
            {
                s_mouseDown[button] = true;
            }
            if (!held && s_mouseHeld[button])
            {
                s_mouseUp[button] = true;
            }
            s_mouseHeld[button] = held;
        }

        /// <summary>Holds or releases a key; a change also marks it down or up.</summary>
        public static void SetKey(KeyCode key, bool held)
        {
            if (held && !s_keysHeld.Contains(key))
            {
                s_keysDown.Add(key);
            }
            if (!held && s_keysHeld.Contains(key))
            {
                s_keysUp.Add(key);
            }
            if (held)
            {
                s_keysHeld.Add(key);
            }
            else
            {
                s_keysHeld.Remove(key);
            }
        }

        public static void SetAxis(string axisName, float value)
        {
            s_axes[axisName] = value;
        }

        /// <summary>Forgets the down/up marks (what happened "this frame"); held state stays.</summary>
        public static void ClearFrameEvents()
        {
            s_keysDown.Clear();
            s_keysUp.Clear();
            for (int i = 0; i < s_mouseDown.Length; i++)
            {
                s_mouseDown[i] = false;
                s_mouseUp[i] = false;
            }
        }

        /// <summary>Puts back the state of a fresh start: no touches, keys, buttons or axes. Engine.Reset calls it.</summary>
        public static void ResetState()
        {
            s_touches.Clear();
            s_keysHeld.Clear();
            s_axes.Clear();
            for (int i = 0; i < s_mouseHeld.Length; i++)
            {
                s_mouseHeld[i] = false;
            }
            ClearFrameEvents();
            mousePosition = Vector3.zero;
            mousePresent = true;
            touchSupported = false;
        }

        #endregion
    }
}

// Stand-in for the Unity engine (UnityEngine): Input, Touch and KeyCode; no device, state a test sets.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        Escape = 27
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
    }

    /// <summary>No input device exists: no touches, no mouse buttons held, no axes moved. Keys are
    /// what a test holds or releases with SetKey; Engine.Reset clears them.</summary>
    public static class Input
    {
        private static readonly HashSet<KeyCode> s_keysHeld = new HashSet<KeyCode>();
        private static readonly Dictionary<KeyCode, int> s_keysDown = new Dictionary<KeyCode, int>();

        static Input()
        {
            Engine.ResetCompleted += ResetState;
        }

        /// <summary>Where the pointer last was: a test's call sets it (SetMousePosition).</summary>
        public static Vector3 mousePosition { get; private set; }
        public static bool mousePresent { get; } = true;
        public static bool touchSupported { get; }

        public static int touchCount
        {
            get { return 0; }
        }

        public static Touch GetTouch(int index)
        {
            throw new ArgumentOutOfRangeException(nameof(index));
        }

        public static bool GetMouseButton(int button)
        {
            return false;
        }

        public static bool GetKeyDown(KeyCode key)
        {
            int frame;
            return s_keysDown.TryGetValue(key, out frame) && frame == Time.frameCount;
        }

        /// <summary>No axis moves: 0.</summary>
        public static float GetAxis(string axisName)
        {
            return 0f;
        }

        /// <summary>Holds or releases a key (a test's call); pressing it also marks it down for the next frame only.</summary>
        public static void SetKey(KeyCode key, bool held)
        {
            if (held && !s_keysHeld.Contains(key))
            {
                s_keysDown[key] = Time.frameCount + 1;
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

        /// <summary>Puts the pointer (the mouse, or the last touch) at a screen point (a test's call).</summary>
        public static void SetMousePosition(Vector3 position)
        {
            mousePosition = position;
        }

        /// <summary>Forgets the keys held and pressed and the pointer's position. Engine.Reset calls it.</summary>
        private static void ResetState()
        {
            mousePosition = Vector3.zero;
            s_keysHeld.Clear();
            s_keysDown.Clear();
        }
    }
}

// Stand-in for the Unity engine's Input. There is no device: no touches, keys or mouse unless a test sets them with
// Input.SetTouches, SetKey, SetMouseButton and SetMousePosition. Not the engine: a plain host that lets the game's
// code run headless.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Escape = 27, Quote = 39, A = 97, B = 98, C = 99, D = 100, L = 108, R = 114, V = 118, X = 120,
        KeypadMultiply = 268, RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325
    }

    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        static Touch[] s_touches = new Touch[0];

        public static int touchCount { get { return s_touches.Length; } }
        public static Touch[] touches { get { return (Touch[])s_touches.Clone(); } }
        public static Touch GetTouch(int index) { return s_touches[index]; }

        /// <summary>Sets the fingers on the screen, for tests; none by default.</summary>
        public static void SetTouches(params Touch[] touches) { s_touches = touches ?? new Touch[0]; }

        /// <summary>Keys held, with the frame each went down or up.</summary>
        internal static readonly Dictionary<KeyCode, (bool held, int frame)> s_keys = new Dictionary<KeyCode, (bool, int)>();

        public static bool mousePresent { get; set; }
        public static bool multiTouchEnabled { get; set; } = true;
        public static Vector3 mousePosition { get; private set; }

        /// <summary>Presses or releases a key (or mouse button, KeyCode.Mouse0..2) from this frame on (between frames, the
        /// next), for tests.</summary>
        public static void SetKey(KeyCode key, bool held)
        {
            if (GetKey(key) != held) s_keys[key] = (held, Time.frameCount + (PlayerLoop.CurrentPhase == PlayerLoop.Phase.Idle ? 1 : 0));
        }

        public static void SetMouseButton(int button, bool held) { SetKey(KeyCode.Mouse0 + button, held); }

        public static void SetMousePosition(Vector3 position) { mousePosition = position; }

        public static bool GetKey(KeyCode key) { return s_keys.TryGetValue(key, out var k) && k.held; }
        public static bool GetKeyDown(KeyCode key) { return s_keys.TryGetValue(key, out var k) && k.held && k.frame == Time.frameCount; }
        public static bool GetKeyUp(KeyCode key) { return s_keys.TryGetValue(key, out var k) && !k.held && k.frame == Time.frameCount; }
        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }

        public static bool anyKeyDown
        {
            get { foreach (var k in s_keys) if (k.Value.held && k.Value.frame == Time.frameCount) return true; return false; }
        }
    }
}

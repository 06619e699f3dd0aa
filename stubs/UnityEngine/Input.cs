// Stand-in for the Unity engine: Input (keys, mouse button 0, touches) set by the caller through stand-in setters.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum KeyCode
    {
        Space = 32,
        F = 102, G = 103,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
    }

    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    /// <summary>
    /// Input as the game reads it. Stand-in setters: SetKey, SetMouse, SetTouches take effect at once; GetKeyDown/Up and
    /// GetMouseButtonDown/Up are true during the next frame after a setter changed the state. Touches stay as set, but
    /// after each frame Began/Moved become Stationary (deltaPosition zero) and Ended/Canceled ones are removed.
    /// </summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
        static HashSet<KeyCode> s_DownNext = new HashSet<KeyCode>(), s_UpNext = new HashSet<KeyCode>();
        static HashSet<KeyCode> s_Down = new HashSet<KeyCode>(), s_Up = new HashSet<KeyCode>();
        static bool s_MouseHeld, s_MouseDownNext, s_MouseUpNext, s_MouseDown, s_MouseUp;
        static Vector3 s_MousePosition;
        static Touch[] s_Touches = new Touch[0];

        // ---- stand-in setters ----
        public static void SetKey(KeyCode key, bool held)
        {
            if (held && s_Held.Add(key)) s_DownNext.Add(key);
            else if (!held && s_Held.Remove(key)) s_UpNext.Add(key);
        }

        public static void SetMouse(Vector3 screenPosition, bool held)
        {
            s_MousePosition = screenPosition;
            if (held && !s_MouseHeld) s_MouseDownNext = true;
            if (!held && s_MouseHeld) s_MouseUpNext = true;
            s_MouseHeld = held;
        }

        /// <summary>Replaces the touches. A Moved touch given without deltaPosition gets it from the previous touch of that finger.</summary>
        public static void SetTouches(params Touch[] touches)
        {
            var next = (touches ?? new Touch[0]).ToArray();
            for (int i = 0; i < next.Length; i++)
            {
                if (next[i].phase != TouchPhase.Moved || next[i].deltaPosition != Vector2.zero) continue;
                foreach (var p in s_Touches)
                    if (p.fingerId == next[i].fingerId) next[i].deltaPosition = next[i].position - p.position;
            }
            s_Touches = next;
        }

        // ---- Unity API ----
        public static bool GetKey(KeyCode key) => s_Held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => s_Down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => s_Up.Contains(key);

        public static bool GetMouseButton(int button) => button == 0 && s_MouseHeld;
        public static bool GetMouseButtonDown(int button) => button == 0 && s_MouseDown;
        public static bool GetMouseButtonUp(int button) => button == 0 && s_MouseUp;
        public static Vector3 mousePosition => s_MousePosition;

        public static int touchCount => s_Touches.Length;
        public static Touch GetTouch(int index) => s_Touches[index];

        // ---- engine ----
        internal static void BeginFrame()
        {
            (s_Down, s_DownNext) = (s_DownNext, s_Down);
            (s_Up, s_UpNext) = (s_UpNext, s_Up);
            s_MouseDown = s_MouseDownNext; s_MouseUp = s_MouseUpNext;
            s_MouseDownNext = s_MouseUpNext = false;
        }

        internal static void EndFrame()
        {
            s_Down.Clear(); s_Up.Clear();
            s_MouseDown = s_MouseUp = false;
            s_Touches = s_Touches.Where(t => t.phase != TouchPhase.Ended && t.phase != TouchPhase.Canceled)
                .Select(t => { t.phase = TouchPhase.Stationary; t.deltaPosition = Vector2.zero; return t; }).ToArray();
        }

        internal static void Reset()
        {
            s_Held.Clear(); s_DownNext.Clear(); s_UpNext.Clear(); s_Down.Clear(); s_Up.Clear();
            s_MouseHeld = s_MouseDownNext = s_MouseUpNext = s_MouseDown = s_MouseUp = false;
            s_MousePosition = Vector3.zero;
            s_Touches = new Touch[0];
        }
    }
}

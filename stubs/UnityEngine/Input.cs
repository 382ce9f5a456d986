// Stand-in for the Unity engine: Input (mouse, touches, keys set by the host; down/up edges per frame).
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        static readonly bool[] s_buttons = new bool[3], s_last = new bool[3], s_down = new bool[3], s_up = new bool[3];
        static readonly HashSet<KeyCode> s_keys = new HashSet<KeyCode>(), s_lastKeys = new HashSet<KeyCode>(), s_downKeys = new HashSet<KeyCode>();
        static Touch[] s_touches = new Touch[0];

        public static Vector3 mousePosition { get; private set; }

        public static Touch[] touches { get { return (Touch[])s_touches.Clone(); } }

        public static int touchCount { get { return s_touches.Length; } }

        public static bool GetMouseButton(int button) { return s_buttons[button]; }

        public static bool GetMouseButtonDown(int button) { return s_down[button]; }

        public static bool GetMouseButtonUp(int button) { return s_up[button]; }

        public static bool GetKeyDown(KeyCode key) { return s_downKeys.Contains(key); }

        public static void SetMousePosition(Vector3 position) { mousePosition = position; }

        public static void SetMouseButton(int button, bool pressed) { s_buttons[button] = pressed; }

        public static void SetTouches(params Touch[] touches) { s_touches = touches ?? new Touch[0]; }

        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed) s_keys.Add(key);
            else s_keys.Remove(key);
        }

        internal static void NewFrame()
        {
            for (int i = 0; i < s_buttons.Length; i++)
            {
                s_down[i] = s_buttons[i] && !s_last[i];
                s_up[i] = !s_buttons[i] && s_last[i];
                s_last[i] = s_buttons[i];
            }
            s_downKeys.Clear();
            foreach (KeyCode k in s_keys)
                if (!s_lastKeys.Contains(k)) s_downKeys.Add(k);
            s_lastKeys.Clear();
            s_lastKeys.UnionWith(s_keys);
        }

        internal static void EndFrame()
        {
            var next = new List<Touch>();
            foreach (Touch t in s_touches)
            {
                if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled) continue;
                Touch n = t;
                n.phase = TouchPhase.Stationary;
                n.deltaPosition = Vector2.zero;
                next.Add(n);
            }
            s_touches = next.ToArray();
        }

        internal static void Reset()
        {
            for (int i = 0; i < s_buttons.Length; i++) s_buttons[i] = s_last[i] = s_down[i] = s_up[i] = false;
            s_keys.Clear();
            s_lastKeys.Clear();
            s_downKeys.Clear();
            s_touches = new Touch[0];
            mousePosition = Vector3.zero;
        }
    }

    public struct Touch
    {
        public int fingerId { get; set; }

        public Vector2 position { get; set; }

        public Vector2 deltaPosition { get; set; }

        public TouchPhase phase { get; set; }
    }

    /// <summary>
    /// Moved, which is 1 in Unity, is missing here, so no touch can report movement through its
    /// phase.
    /// </summary>
    public enum TouchPhase
    {
        Began = 0,
        Stationary = 2,
        Ended = 3,
        Canceled = 4
    }

    /// <summary>
    /// Only Escape and F4 exist here, while Unity's KeyCode has many more keys.
    /// </summary>
    public enum KeyCode
    {
        Escape = 27,
        F4 = 285
    }
}

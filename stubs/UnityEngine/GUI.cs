// Stand-in for the Unity engine: IMGUI (GUI, GUILayout); a button is clicked by a left mouse press in its rect.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class GUI
    {
        public delegate void WindowFunction(int id);

        private static readonly Stack<Vector2> s_origins = new Stack<Vector2>();
        private static Vector2 s_origin;
        private static bool s_clickUsed;

        internal static void PushOrigin(Vector2 offset)
        {
            s_origins.Push(s_origin);
            s_origin += offset;
        }

        internal static void PopOrigin()
        {
            s_origin = s_origins.Count > 0 ? s_origins.Pop() : Vector2.zero;
        }

        // True once per frame, for the first button under a left mouse press (GUI coordinates: y from the top).
        internal static bool Clicked(Rect rect)
        {
            if (s_clickUsed || !Input.GetMouseButtonDown(0))
            {
                return false;
            }
            Vector3 m = Input.mousePosition;
            if (!rect.Contains(new Vector2(m.x, Screen.height - m.y) - s_origin))
            {
                return false;
            }
            s_clickUsed = true;
            return true;
        }

        internal static void EndFrame()
        {
            s_clickUsed = false;
            s_origins.Clear();
            s_origin = Vector2.zero;
            GUILayout.Reset();
        }

        /// <summary>
        /// The text is ignored and nothing is drawn. Unity draws the label and returns true when
        /// the mouse is released over the button, not when it is pressed.
        /// </summary>
        public static bool Button(Rect position, string text)
        {
            return Clicked(position);
        }

        // Runs the window's contents at once, in coordinates relative to the window.
        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
        {
            PushOrigin(clientRect.position);
            try
            {
                func(id);
            }
            finally
            {
                PopOrigin();
            }
            return clientRect;
        }
    }

    // Approximate layout: elements stack down a group (or along it when horizontal), lines of 21 pixels.
    public static class GUILayout
    {
        private const float LineHeight = 21f;
        private const float Spacing = 4f;

        private sealed class Group
        {
            public bool horizontal;
            public bool area;
            public float width;
            public float x;
            public float y;
            public float extent;
        }

        private static readonly Stack<Group> s_groups = new Stack<Group>();
        private static Group s_root = new Group();

        internal static void Reset()
        {
            s_groups.Clear();
            s_root = new Group();
        }

        private static Group Current
        {
            get
            {
                if (s_groups.Count == 0)
                {
                    s_root.width = Screen.width;
                    return s_root;
                }
                return s_groups.Peek();
            }
        }

        private static Rect Place(float width, float height)
        {
            Group g = Current;
            Rect r;
            if (g.horizontal)
            {
                r = new Rect(g.x, g.y, width, height);
                g.x += width + Spacing;
                g.extent = Mathf.Max(g.extent, height);
            }
            else
            {
                r = new Rect(g.x, g.y, g.width, height);
                g.y += height + Spacing;
                g.extent = Mathf.Max(g.extent, g.width);
            }
            return r;
        }

        /// <summary>
        /// The size is a guess of 7 pixels per character plus 8, and 21 pixels per line, rather
        /// than a measurement by a GUIStyle as in Unity; for example, "OK" gives 22 by 21.
        /// </summary>
        private static Rect PlaceText(string text)
        {
            string[] lines = (text ?? "").Split('\n');
            int longest = 0;
            foreach (string l in lines)
            {
                longest = Mathf.Max(longest, l.Length);
            }
            return Place(longest * 7f + 8f, lines.Length * LineHeight);
        }

        public static void Label(string text)
        {
            PlaceText(text);
        }

        public static void Box(string text)
        {
            PlaceText(text);
        }

        public static bool Button(string text)
        {
            return GUI.Clicked(PlaceText(text));
        }

        public static void BeginArea(Rect screenRect)
        {
            GUI.PushOrigin(screenRect.position);
            s_groups.Push(new Group { area = true, width = screenRect.width });
        }

        public static void EndArea()
        {
            if (s_groups.Count > 0 && s_groups.Peek().area)
            {
                s_groups.Pop();
                GUI.PopOrigin();
            }
        }

        public static void BeginHorizontal()
        {
            Group parent = Current;
            s_groups.Push(new Group { horizontal = true, x = parent.x, y = parent.y, width = parent.width });
        }

        public static void EndHorizontal()
        {
            if (s_groups.Count == 0 || !s_groups.Peek().horizontal)
            {
                return;
            }
            Group g = s_groups.Pop();
            Place(g.x - Current.x, g.extent);
        }
    }

    public static partial class Engine
    {
        static partial void EndOfFrame()
        {
            GUI.EndFrame();
        }
    }
}

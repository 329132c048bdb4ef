// Stand-in for the Unity engine: immediate-mode GUI (GUI, GUISkin, GUIStyle, GUILayout, GUILayoutOption) recording what OnGUI draws
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextAnchor
    {
        MiddleLeft,
        MiddleCenter,
    }

    public class GUIStyle
    {
        public GUIStyle()
        {
        }

        public GUIStyle(GUIStyle other)
        {
            alignment = other.alignment;
        }

        public TextAnchor alignment { get; set; }
    }

    public sealed class GUISkin
    {
        public GUIStyle button { get; } = new GUIStyle { alignment = TextAnchor.MiddleCenter };
    }

    public class GUI
    {
        public static GUISkin skin { get; } = new GUISkin();
    }

    // A size hint; nothing is laid out.
    public sealed class GUILayoutOption
    {
    }

    // Records what OnGUI draws; a host click on a drawn label is answered on the next OnGUI.
    public class GUILayout
    {
        internal static List<string> s_lastDraws = new List<string>();
        private static List<string> s_draws = new List<string>();
        private static HashSet<string> s_clickable = new HashSet<string>();
        private static HashSet<string> s_lastClickable = new HashSet<string>();
        private static string s_pendingClick;

        public static void BeginHorizontal(params GUILayoutOption[] options)
        {
        }

        public static void EndHorizontal()
        {
        }

        public static void FlexibleSpace()
        {
        }

        public static void Space(float pixels)
        {
        }

        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options)
        {
            return scrollPosition;
        }

        public static void EndScrollView()
        {
        }

        public static GUILayoutOption Width(float width)
        {
            return new GUILayoutOption();
        }

        public static string TextArea(string text, params GUILayoutOption[] options)
        {
            s_draws.Add("[GUI text area] " + text);
            return text;
        }

        // True once, on the OnGUI after the host clicked a button with this label.
        public static bool Button(string text, params GUILayoutOption[] options)
        {
            return Clickable("[GUI button] ", text);
        }

        // The index of a clicked entry, else selected.
        public static int SelectionGrid(int selected, string[] texts, int xCount, GUIStyle style, params GUILayoutOption[] options)
        {
            int answer = selected;
            for (int i = 0; i < texts.Length; i++)
            {
                if (Clickable(i == selected ? "[GUI grid, selected] " : "[GUI grid] ", texts[i]))
                {
                    answer = i;
                }
            }
            return answer;
        }

        private static bool Clickable(string kind, string text)
        {
            s_draws.Add(kind + text);
            s_clickable.Add(text);
            if (s_pendingClick != text)
            {
                return false;
            }
            s_pendingClick = null;
            return true;
        }

        // False when nothing clickable drawn in the last frame has this label.
        internal static bool QueueClick(string label)
        {
            if (!s_lastClickable.Contains(label))
            {
                return false;
            }
            s_pendingClick = label;
            return true;
        }

        internal static void BeginFrame()
        {
            s_draws = new List<string>();
            s_clickable = new HashSet<string>();
        }

        internal static void EndFrame()
        {
            s_lastDraws = s_draws;
            s_lastClickable = s_clickable;
            s_pendingClick = null;
        }

        internal static void Reset()
        {
            BeginFrame();
            EndFrame();
        }
    }
}

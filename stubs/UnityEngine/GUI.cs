// Stand-in for the Unity engine: immediate-mode GUI (GUI, GUISkin, GUIStyle, GUILayout, GUILayoutOption) recording what OnGUI draws
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextAnchor
    {
        UpperLeft,
        UpperCenter,
        UpperRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        LowerLeft,
        LowerCenter,
        LowerRight,
    }

    public class GUIStyle
    {
        private TextAnchor m_alignment;

        public GUIStyle()
        {
        }

        public GUIStyle(GUIStyle other)
        {
            m_alignment = other.m_alignment;
        }

        public TextAnchor alignment
        {
            get { return m_alignment; }
            set { m_alignment = value; }
        }
    }

    public sealed class GUISkin : Object
    {
        private GUIStyle m_button = new GUIStyle { alignment = TextAnchor.MiddleCenter };

        public GUIStyle button
        {
            get { return m_button; }
            set { m_button = value; }
        }
    }

    public class GUI
    {
        private static GUISkin s_skin;

        public static GUISkin skin
        {
            get
            {
                if (!Object.IsAlive(s_skin))
                {
                    s_skin = new GUISkin();
                }
                return s_skin;
            }
            set { s_skin = value; }
        }

        internal static void ResetSkin()
        {
            s_skin = null;
        }
    }

    /// <summary>
    /// A size hint for a GUILayout element; the stand-in lays nothing out.
    /// </summary>
    public sealed class GUILayoutOption
    {
        internal readonly string m_kind;
        internal readonly float m_value;

        internal GUILayoutOption(string kind, float value)
        {
            m_kind = kind;
            m_value = value;
        }
    }

    /// <summary>
    /// Records the labels, buttons, text areas and selection-grid entries that OnGUI draws (printed
    /// by Engine.Show()); a host click on a drawn label makes that Button or SelectionGrid answer it
    /// on the next OnGUI.
    /// </summary>
    public class GUILayout
    {
        private static List<string> s_draws = new List<string>();
        private static List<string> s_lastDraws = new List<string>();
        private static readonly HashSet<string> s_clickable = new HashSet<string>();
        private static readonly HashSet<string> s_lastClickable = new HashSet<string>();
        private static bool s_inOnGUI;
        private static string s_pendingClick;
        private static int s_groupDepth;

        public static void BeginHorizontal(params GUILayoutOption[] options)
        {
            CheckInOnGUI();
            s_groupDepth++;
        }

        public static void EndHorizontal()
        {
            CheckInOnGUI();
            s_groupDepth--;
        }

        public static void FlexibleSpace()
        {
            CheckInOnGUI();
        }

        public static void Space(float pixels)
        {
            CheckInOnGUI();
        }

        public static void Label(string text, params GUILayoutOption[] options)
        {
            CheckInOnGUI();
            s_draws.Add("[GUI label] " + text);
        }

        /// <summary>
        /// True once, on the OnGUI after the host clicked a button with this label.
        /// </summary>
        public static bool Button(string text, params GUILayoutOption[] options)
        {
            CheckInOnGUI();
            text = text ?? string.Empty;
            s_draws.Add("[GUI button] " + text);
            s_clickable.Add(text);
            return TakeClick(text);
        }

        public static string TextArea(string text, params GUILayoutOption[] options)
        {
            CheckInOnGUI();
            s_draws.Add("[GUI text area] " + text);
            return text;
        }

        /// <summary>
        /// One entry per text; answers the index of a clicked entry, else selected.
        /// </summary>
        public static int SelectionGrid(int selected, string[] texts, int xCount, GUIStyle style, params GUILayoutOption[] options)
        {
            CheckInOnGUI();
            int answer = selected;
            for (int i = 0; i < texts.Length; i++)
            {
                string text = texts[i] ?? string.Empty;
                s_draws.Add((i == selected ? "[GUI grid, selected] " : "[GUI grid] ") + text);
                s_clickable.Add(text);
                if (TakeClick(text))
                {
                    answer = i;
                }
            }
            return answer;
        }

        public static GUILayoutOption Width(float width)
        {
            return new GUILayoutOption("width", width);
        }

        public static GUILayoutOption Height(float height)
        {
            return new GUILayoutOption("height", height);
        }

        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options)
        {
            CheckInOnGUI();
            s_groupDepth++;
            return scrollPosition;
        }

        public static void EndScrollView()
        {
            CheckInOnGUI();
            s_groupDepth--;
        }

        internal static List<string> LastDraws
        {
            get { return s_lastDraws; }
        }

        /// <summary>
        /// Queues a click on a label drawn in the last frame; false when nothing clickable has it.
        /// </summary>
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
            s_clickable.Clear();
            s_inOnGUI = true;
        }

        /// <summary>
        /// After one behaviour's OnGUI: every Begin needs its End, as in Unity.
        /// </summary>
        internal static void EndCall(Behaviour behaviour)
        {
            if (s_groupDepth != 0)
            {
                Debug.LogError("GUI Error: " + behaviour.GetType().Name + ".OnGUI left " + s_groupDepth + " layout group(s) open or closed too many.");
                s_groupDepth = 0;
            }
        }

        internal static void EndFrame()
        {
            s_inOnGUI = false;
            s_lastDraws = s_draws;
            s_lastClickable.Clear();
            s_lastClickable.UnionWith(s_clickable);
            s_pendingClick = null;
        }

        internal static void Reset()
        {
            s_draws = new List<string>();
            s_lastDraws = new List<string>();
            s_clickable.Clear();
            s_lastClickable.Clear();
            s_inOnGUI = false;
            s_pendingClick = null;
            s_groupDepth = 0;
        }

        private static bool TakeClick(string text)
        {
            if (s_pendingClick != null && s_pendingClick == text)
            {
                s_pendingClick = null;
                return true;
            }
            return false;
        }

        private static void CheckInOnGUI()
        {
            if (!s_inOnGUI)
            {
                throw new ArgumentException("You can only call GUI functions from inside OnGUI.");
            }
        }
    }
}

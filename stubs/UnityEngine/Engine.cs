// Stand-in for the Unity engine: the host driver (UnityEngine.StandIn.Engine) that runs frames, presses buttons and prints the scene
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine.UI;

namespace UnityEngine.StandIn
{
    /// <summary>
    /// What the host (a test or the example) does in place of the Unity player: sets the device,
    /// runs frames, sends the pause and back key, clicks buttons and reads the screen as text.
    /// </summary>
    public static class Engine
    {
        private const float FRAME_SECONDS = 1.0f / 60.0f;
        private const string DEFAULT_VERSION = "1.0.0";
        private const string DEFAULT_DEVICE_FOLDER = "PersistentData";

        private static readonly List<string> s_openedUrls = new List<string>();
        private static string s_persistentDataPath;
        private static string s_appFolder;
        private static int s_frameCount;

        #region Settings
        /// <summary>
        /// The device folder (Application.persistentDataPath, where PlayerPrefs are kept).
        /// </summary>
        public static string PersistentDataPath
        {
            get
            {
                if (s_persistentDataPath == null)
                {
                    s_persistentDataPath = Path.Combine(AppContext.BaseDirectory, DEFAULT_DEVICE_FOLDER);
                }
                return s_persistentDataPath;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }
                s_persistentDataPath = Path.GetFullPath(value);
                Directory.CreateDirectory(s_persistentDataPath);
            }
        }

        public static RuntimePlatform Platform { get; set; } = RuntimePlatform.LinuxPlayer;

        public static NetworkReachability InternetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        public static bool IsDebugBuild { get; set; } = true;

        /// <summary>
        /// What Application.RequestAdvertisingIdentifierAsync answers for trackingEnabled.
        /// </summary>
        public static bool TrackingEnabled { get; set; } = true;

        public static string Version { get; set; } = DEFAULT_VERSION;

        /// <summary>
        /// The folder that holds Resources/.
        /// </summary>
        public static string AppFolder
        {
            get { return s_appFolder ?? AppContext.BaseDirectory; }
            set { s_appFolder = value; }
        }

        /// <summary>
        /// Every URL passed to Application.OpenURL since the last Reset.
        /// </summary>
        public static List<string> OpenedUrls
        {
            get { return s_openedUrls; }
        }

        /// <summary>
        /// Frames run since the last Reset.
        /// </summary>
        internal static int FrameCount
        {
            get { return s_frameCount; }
        }
        #endregion

        #region Driving
        /// <summary>
        /// A fresh engine on the device folder persistentDataPath: every object destroyed at once
        /// (no messages), coroutines, invokes, loaded assets, input and GUI records dropped, time at
        /// 0 and scale 1, settings back to their defaults, PlayerPrefs read from the new folder.
        /// </summary>
        public static void Reset(string persistentDataPath)
        {
            Lifecycle.Clear();
            Scheduler.Clear();
            Resources.ClearCache();
            Time.Reset();
            Input.Reset();
            GUILayout.Reset();
            GUI.ResetSkin();
            Application.ResetDefaults();
            UnityEngine.Analytics.Analytics.ResetDefaults();
            RenderTexture.active = null;
            s_frameCount = 0;
            s_openedUrls.Clear();

            Platform = RuntimePlatform.LinuxPlayer;
            InternetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            IsDebugBuild = true;
            TrackingEnabled = true;
            Version = DEFAULT_VERSION;
            s_appFolder = null;

            PersistentDataPath = persistentDataPath;
            PlayerPrefs.Reload();
        }

        /// <summary>
        /// One frame of the given seconds: Start for new behaviours, Update, due coroutines and
        /// Invokes, OnGUI, then the end of the frame (WaitForEndOfFrame, queued destroys).
        /// </summary>
        public static void Frame(float seconds = FRAME_SECONDS)
        {
            if (seconds < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(seconds));
            }
            s_frameCount++;
            Time.Advance(seconds);
            Input.BeginFrame();

            List<Behaviour> behaviours = Lifecycle.ActiveBehaviours();
            foreach (Behaviour behaviour in behaviours)
            {
                if (!behaviour.m_started && IsRunning(behaviour))
                {
                    behaviour.m_started = true;
                    Lifecycle.Send(behaviour, Message.Start);
                }
            }
            foreach (Behaviour behaviour in behaviours)
            {
                if (behaviour.m_started && IsRunning(behaviour))
                {
                    Lifecycle.Send(behaviour, Message.Update);
                }
            }
            Scheduler.RunFrame();
            Scheduler.RunInvokes();

            GUILayout.BeginFrame();
            foreach (Behaviour behaviour in Lifecycle.ActiveBehaviours())
            {
                if (behaviour.m_started && Lifecycle.Declares(behaviour, Message.OnGUI))
                {
                    Lifecycle.Send(behaviour, Message.OnGUI);
                    GUILayout.EndCall(behaviour);
                }
            }
            GUILayout.EndFrame();

            Scheduler.RunEndOfFrame();
            Lifecycle.ProcessDestroys();
            Input.EndFrame();
        }

        /// <summary>
        /// Frames of 1/60 s until seconds have passed.
        /// </summary>
        public static void Run(float seconds)
        {
            int frames = (int)Math.Ceiling(seconds / FRAME_SECONDS - 0.001);
            for (int i = 0; i < frames; i++)
            {
                Frame(FRAME_SECONDS);
            }
        }

        /// <summary>
        /// The app goes to the background (true) or comes back (false): OnApplicationPause to every
        /// active MonoBehaviour.
        /// </summary>
        public static void Pause(bool paused)
        {
            foreach (Behaviour behaviour in Lifecycle.ActiveBehaviours())
            {
                if (behaviour is MonoBehaviour && IsRunning(behaviour))
                {
                    Lifecycle.Send(behaviour, Message.OnApplicationPause, paused);
                }
            }
        }

        /// <summary>
        /// The device's back key: Input.GetKeyDown(KeyCode.Escape) is true during the next frame.
        /// </summary>
        public static void Back()
        {
            Input.QueueBack();
        }

        /// <summary>
        /// Clicks the active, interactable Button at path (names from a root joined by '/') by
        /// invoking its onClick; else queues a click on a button OnGUI drew with that label in the
        /// last frame. False when there is neither.
        /// </summary>
        public static bool Click(string path)
        {
            Button button = FindButton(path);
            if (!ReferenceEquals(button, null))
            {
                try
                {
                    button.onClick.Invoke();
                }
                catch (Exception exception)
                {
                    Debug.LogException(exception);
                }
                return true;
            }
            return GUILayout.QueueClick(path);
        }

        /// <summary>
        /// The active hierarchy, one line per object indented two spaces per depth, with
        /// `: "text"` for an active Text; then what OnGUI drew in the last frame.
        /// </summary>
        public static string Show()
        {
            StringBuilder text = new StringBuilder();
            foreach (GameObject root in Lifecycle.Roots.ToArray())
            {
                if (root.activeInHierarchy)
                {
                    Show(root, 0, text);
                }
            }
            foreach (string draw in GUILayout.LastDraws)
            {
                text.Append(draw).Append('\n');
            }
            return text.ToString();
        }
        #endregion

        private static bool IsRunning(Behaviour behaviour)
        {
            return Object.IsAlive(behaviour) && behaviour.enabled && behaviour.gameObject.activeInHierarchy;
        }

        private static void Show(GameObject go, int depth, StringBuilder text)
        {
            text.Append(' ', depth * 2).Append(go.name);
            Text label = go.GetComponent<Text>();
            if (!ReferenceEquals(label, null) && label.enabled)
            {
                text.Append(": \"").Append(label.text.Replace("\n", "\\n")).Append('"');
            }
            text.Append('\n');
            foreach (Transform child in go.transform.Children)
            {
                if (child.gameObject.activeSelf)
                {
                    Show(child.gameObject, depth + 1, text);
                }
            }
        }

        private static Button FindButton(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            string[] names = path.Split('/');
            foreach (GameObject root in Lifecycle.Roots.ToArray())
            {
                Button button = FindButton(root, names, 0);
                if (!ReferenceEquals(button, null))
                {
                    return button;
                }
            }
            return null;
        }

        private static Button FindButton(GameObject go, string[] names, int depth)
        {
            if (!go.activeInHierarchy || go.name != names[depth])
            {
                return null;
            }
            if (depth == names.Length - 1)
            {
                Button button = go.GetComponent<Button>();
                return !ReferenceEquals(button, null) && button.enabled && button.interactable ? button : null;
            }
            foreach (Transform child in go.transform.Children.ToArray())
            {
                Button button = FindButton(child.gameObject, names, depth + 1);
                if (!ReferenceEquals(button, null))
                {
                    return button;
                }
            }
            return null;
        }
    }
}

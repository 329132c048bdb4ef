// Stand-in for the Unity engine: the host driver (UnityEngine.StandIn.Engine) that runs frames, presses buttons and prints the scene
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine.UI;

namespace UnityEngine.StandIn
{
    // What the host (a test or the example) does in place of the Unity player.
    public static class Engine
    {
        /// <summary>
        /// Every Frame advances time by exactly 1/60 s, whatever real time passed, unlike the Unity
        /// player, whose frame time varies.
        /// </summary>
        private const float FRAME_SECONDS = 1.0f / 60.0f;

        #region Settings
        public static RuntimePlatform Platform { get; set; }

        public static NetworkReachability InternetReachability { get; set; }

        public static bool IsDebugBuild { get; set; }

        // Answered by Application.RequestAdvertisingIdentifierAsync.
        public static bool TrackingEnabled { get; set; }

        // Every Application.OpenURL since the last Reset.
        public static List<string> OpenedUrls { get; } = new List<string>();

        // Application.persistentDataPath, where PlayerPrefs are kept; set by Reset.
        internal static string PersistentDataPath { get; private set; }

        internal static int FrameCount { get; private set; }
        #endregion

        static Engine()
        {
            Defaults();
        }

        #region Driving
        // A fresh engine on a device folder: the scene destroyed at once (no messages), defaults back.
        public static void Reset(string persistentDataPath)
        {
            Lifecycle.Clear();
            Scheduler.Clear();
            Time.Reset();
            Input.s_backQueued = Input.s_backDown = false;
            GUILayout.Reset();
            Application.ResetDefaults();
            UnityEngine.Analytics.Analytics.ResetDefaults();
            RenderTexture.active = null;
            FrameCount = 0;
            OpenedUrls.Clear();
            Defaults();
            PersistentDataPath = Directory.CreateDirectory(persistentDataPath).FullName;
            PlayerPrefs.Load();
        }

        private static void Defaults()
        {
            Platform = RuntimePlatform.LinuxPlayer;
            InternetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            IsDebugBuild = true;
            TrackingEnabled = true;
        }

        public static void Frame()
        {
            FrameCount++;
            Time.Advance(FRAME_SECONDS);
            Input.s_backDown = Input.s_backQueued;
            Input.s_backQueued = false;

            // Only Start and Update are sent here; FixedUpdate and LateUpdate, which Unity also
            // sends to scripts, are never called.
            List<Behaviour> behaviours = Lifecycle.ActiveBehaviours();
            foreach (Behaviour behaviour in behaviours)
            {
                if (!behaviour.m_started && IsRunning(behaviour))
                {
                    behaviour.m_started = true;
                    Lifecycle.Send(behaviour, "Start");
                }
            }
            foreach (Behaviour behaviour in behaviours)
            {
                if (behaviour.m_started && IsRunning(behaviour))
                {
                    Lifecycle.Send(behaviour, "Update");
                }
            }
            Scheduler.RunFrame();
            Scheduler.RunInvokes();

            GUILayout.BeginFrame();
            // OnGUI is sent once per frame, while Unity calls it at least twice per frame (layout
            // and repaint events) and again for each input event.
            foreach (Behaviour behaviour in Lifecycle.ActiveBehaviours())
            {
                if (behaviour.m_started)
                {
                    Lifecycle.Send(behaviour, "OnGUI");
                }
            }
            GUILayout.EndFrame();

            Scheduler.RunEndOfFrame();
            Lifecycle.ProcessDestroys();
            Input.s_backDown = false;
        }

        // Frames of 1/60 s until seconds have passed.
        public static void Run(float seconds)
        {
            for (int i = (int)Math.Ceiling(seconds / FRAME_SECONDS - 0.001); i > 0; i--)
            {
                Frame();
            }
        }

        // OnApplicationPause(paused) to every active MonoBehaviour.
        public static void Pause(bool paused)
        {
            foreach (Behaviour behaviour in Lifecycle.ActiveBehaviours())
            {
                if (behaviour is MonoBehaviour && IsRunning(behaviour))
                {
                    Lifecycle.Send(behaviour, "OnApplicationPause", paused);
                }
            }
        }

        // The back key: Input.GetKeyDown(KeyCode.Escape) is true during the next frame.
        public static void Back()
        {
            Input.s_backQueued = true;
        }

        // The active, interactable Button at path (e.g. "Canvas/Popup/Ok"), else a button OnGUI drew.
        public static bool Click(string path)
        {
            foreach (GameObject go in Lifecycle.ActiveObjects())
            {
                Button button = go.GetComponent<Button>();
                if (button && button.enabled && button.interactable && PathOf(go.transform) == path)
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
            }
            return GUILayout.QueueClick(path);
        }

        // The active hierarchy (with each active Text), then what OnGUI drew in the last frame.
        public static string Show()
        {
            StringBuilder text = new StringBuilder();
            foreach (GameObject go in Lifecycle.ActiveObjects())
            {
                text.Append(' ', Depth(go.transform) * 2).Append(go.name);
                Text label = go.GetComponent<Text>();
                if (label && label.enabled)
                {
                    text.Append(": \"").Append(label.text.Replace("\n", "\\n")).Append('"');
                }
                text.Append('\n');
            }
            GUILayout.s_lastDraws.ForEach(draw => text.Append(draw).Append('\n'));
            return text.ToString();
        }
        #endregion

        private static bool IsRunning(Behaviour behaviour)
        {
            return behaviour && behaviour.enabled && behaviour.gameObject.activeInHierarchy;
        }

        private static int Depth(Transform transform)
        {
            return ReferenceEquals(transform.parent, null) ? 0 : Depth(transform.parent) + 1;
        }

        private static string PathOf(Transform transform)
        {
            return ReferenceEquals(transform.parent, null) ? transform.name : PathOf(transform.parent) + "/" + transform.name;
        }
    }
}

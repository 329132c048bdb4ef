// Stand-in for the Unity engine: Application, Debug, Screen and Input (device facts set by the host, log output, the back key)
using System;
using System.Diagnostics;
using System.IO;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16,
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork,
    }

    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception,
    }

    public enum KeyCode
    {
        None = 0,
        Escape = 27,
    }

    /// <summary>
    /// The running app: what the host set about the device, opened URLs, the log event.
    /// </summary>
    public class Application
    {
        private const string ADVERTISING_ID_KEY = "UnityStandIn.AdvertisingIdentifier";

        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public delegate void AdvertisingIdentifierCallback(string advertisingId, bool trackingEnabled, string errorMsg);

        /// <summary>
        /// Raised by every Debug.Log, LogWarning and LogError, and for exceptions the engine caught.
        /// </summary>
        public static event LogCallback logMessageReceived;

        public static bool runInBackground { get; set; }

        public static NetworkReachability internetReachability
        {
            get { return Engine.InternetReachability; }
        }

        public static RuntimePlatform platform
        {
            get { return Engine.Platform; }
        }

        /// <summary>
        /// The device folder; it exists once asked for.
        /// </summary>
        public static string persistentDataPath
        {
            get
            {
                string path = Engine.PersistentDataPath;
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string version
        {
            get { return Engine.Version; }
        }

        /// <summary>
        /// Nothing leaves the machine: the URL is printed and recorded in Engine.OpenedUrls.
        /// </summary>
        public static void OpenURL(string url)
        {
            Console.Out.WriteLine("OpenURL: " + url);
            Engine.OpenedUrls.Add(url);
        }

        /// <summary>
        /// Answers at once with this device's stand-in id (made once, kept in PlayerPrefs) and
        /// Engine.TrackingEnabled.
        /// </summary>
        public static bool RequestAdvertisingIdentifierAsync(AdvertisingIdentifierCallback delegateMethod)
        {
            if (delegateMethod == null)
            {
                return false;
            }
            string id = PlayerPrefs.GetString(ADVERTISING_ID_KEY, string.Empty);
            if (id.Length == 0)
            {
                id = Guid.NewGuid().ToString();
                PlayerPrefs.SetString(ADVERTISING_ID_KEY, id);
            }
            delegateMethod(id, Engine.TrackingEnabled, null);
            return true;
        }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            LogCallback handlers = logMessageReceived;
            if (handlers != null)
            {
                handlers(condition, stackTrace, type);
            }
        }

        internal static void ResetDefaults()
        {
            logMessageReceived = null;
            runInBackground = false;
        }
    }

    /// <summary>
    /// Log output: printed to standard output and raised as Application.logMessageReceived.
    /// </summary>
    public class Debug
    {
        public static bool isDebugBuild
        {
            get { return Engine.IsDebugBuild; }
        }

        public static void Log(object message)
        {
            Write(LogType.Log, message == null ? "Null" : message.ToString());
        }

        public static void LogWarning(object message)
        {
            Write(LogType.Warning, message == null ? "Null" : message.ToString());
        }

        public static void LogError(object message)
        {
            Write(LogType.Error, message == null ? "Null" : message.ToString());
        }

        /// <summary>
        /// An exception a script threw into the engine (a message, coroutine, Invoke or click): it is
        /// logged and the engine goes on, as Unity does.
        /// </summary>
        internal static void LogException(Exception exception)
        {
            string condition = exception.GetType().Name + ": " + exception.Message;
            Console.Out.WriteLine("Exception: " + exception);
            Application.RaiseLog(condition, exception.StackTrace ?? string.Empty, LogType.Exception);
        }

        private static void Write(LogType type, string text)
        {
            Console.Out.WriteLine(type == LogType.Log ? text : type + ": " + text);
            // The caller's frames, without file names.
            Application.RaiseLog(text, new StackTrace(2, false).ToString(), type);
        }
    }

    /// <summary>
    /// A portrait phone screen.
    /// </summary>
    public sealed class Screen
    {
        private const int WIDTH = 1080;
        private const int HEIGHT = 1920;

        public static int width
        {
            get { return WIDTH; }
        }

        public static int height
        {
            get { return HEIGHT; }
        }
    }

    /// <summary>
    /// Keys: only the device's back key (Escape), pressed by the host with Engine.Back().
    /// </summary>
    public class Input
    {
        private static bool s_backQueued;
        private static bool s_backDown;

        /// <summary>
        /// True during the frame after Engine.Back() for KeyCode.Escape.
        /// </summary>
        public static bool GetKeyDown(KeyCode key)
        {
            return key == KeyCode.Escape && s_backDown;
        }

        internal static void QueueBack()
        {
            s_backQueued = true;
        }

        internal static void BeginFrame()
        {
            s_backDown = s_backQueued;
            s_backQueued = false;
        }

        internal static void EndFrame()
        {
            s_backDown = false;
        }

        internal static void Reset()
        {
            s_backQueued = false;
            s_backDown = false;
        }
    }
}

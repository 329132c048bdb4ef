// Stand-in for the Unity engine: Application, Debug, Screen and Input (device facts set by the host, log output, the back key)
using System;
using System.Diagnostics;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        IPhonePlayer,
        Android,
        LinuxPlayer,
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaLocalAreaNetwork,
    }

    public enum LogType
    {
        Error,
        Warning,
        Log,
        Exception,
    }

    public enum KeyCode
    {
        Escape,
    }

    // The running app: what the host set about the device, opened URLs, the log event.
    public class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public delegate void AdvertisingIdentifierCallback(string advertisingId, bool trackingEnabled, string errorMsg);

        // Raised by Debug.Log, LogWarning and LogError, and for exceptions the engine caught.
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

        public static string persistentDataPath
        {
            get { return Engine.PersistentDataPath; }
        }

        public static string version
        {
            get { return "1.0.0"; }
        }

        // Nothing leaves the machine: the URL is printed and kept in Engine.OpenedUrls.
        public static void OpenURL(string url)
        {
            Console.Out.WriteLine("OpenURL: " + url);
            Engine.OpenedUrls.Add(url);
        }

        // Answers at once with a stand-in id and Engine.TrackingEnabled.
        public static bool RequestAdvertisingIdentifierAsync(AdvertisingIdentifierCallback delegateMethod)
        {
            delegateMethod("00000000-0000-0000-0000-000000000001", Engine.TrackingEnabled, null);
            return true;
        }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }

        internal static void ResetDefaults()
        {
            logMessageReceived = null;
            runInBackground = false;
        }
    }

    // Printed to standard output and raised as Application.logMessageReceived.
    public class Debug
    {
        public static bool isDebugBuild
        {
            get { return Engine.IsDebugBuild; }
        }

        public static void Log(object message)
        {
            Write(LogType.Log, message);
        }

        public static void LogWarning(object message)
        {
            Write(LogType.Warning, message);
        }

        public static void LogError(object message)
        {
            Write(LogType.Error, message);
        }

        // An exception a script threw into the engine: logged, and the engine goes on.
        internal static void LogException(Exception exception)
        {
            Console.Out.WriteLine("Exception: " + exception);
            Application.RaiseLog(exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? string.Empty, LogType.Exception);
        }

        private static void Write(LogType type, object message)
        {
            string text = (message ?? "Null").ToString();
            Console.Out.WriteLine(type == LogType.Log ? text : type + ": " + text);
            // The caller's frames, without file names.
            Application.RaiseLog(text, new StackTrace(2, false).ToString(), type);
        }
    }

    // A portrait phone screen.
    public sealed class Screen
    {
        public static int width { get; } = 1080;
    }

    // Only the back key (Escape), pressed by the host with Engine.Back().
    public class Input
    {
        internal static bool s_backQueued;
        internal static bool s_backDown;

        public static bool GetKeyDown(KeyCode key)
        {
            return key == KeyCode.Escape && s_backDown;
        }
    }
}

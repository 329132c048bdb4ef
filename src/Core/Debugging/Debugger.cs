using UnityEngine;

namespace Core.Debugging
{
    /// <summary>
    /// The game's logger: writes through the engine's Debug log with the category as a prefix,
    /// as a message or a warning.
    /// </summary>
    public static class Debugger
    {
        public enum Severity
        {
            MESSAGE,
            WARNING
        }

        public enum Category
        {
            DEFAULT,
            GENERAL,
            AUDIO,
            NETWORK
        }

        /// <summary>
        /// Logs "[CATEGORY] message".
        /// </summary>
        public static void Log(string message, Severity severity = Severity.MESSAGE, Category category = Category.DEFAULT)
        {
            string line = "[" + category + "] " + message;
            switch (severity)
            {
                case Severity.WARNING:
                    Debug.LogWarning(line);
                    break;
                default:
                    Debug.Log(line);
                    break;
            }
        }
    }
}

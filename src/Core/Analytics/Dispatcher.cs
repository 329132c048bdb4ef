using System;
using System.Globalization;
using System.Text;

namespace Core.Analytics
{
    /// <summary>
    /// Sends analytics events. No analytics service is linked in, so an event is printed to
    /// standard output as one line: "Analytics: event name=value ...".
    /// </summary>
    public static class Dispatcher
    {
        /// <summary>
        /// Event names that are not in Events.
        /// </summary>
        public static class EventKey
        {
            public const string COSTMETICS_CHANGED = "cosmetics_changed";
        }

        /// <summary>
        /// One named value of an event (a string, number or bool).
        /// </summary>
        public class Param
        {
            internal readonly string m_name;
            internal readonly object m_value;

            public Param(string name, object value)
            {
                m_name = name;
                m_value = value;
            }
        }

        public static void SendEvent(string eventName, params Param[] parameters)
        {
            StringBuilder line = new StringBuilder("Analytics: " + eventName);
            foreach (Param parameter in parameters)
            {
                line.Append(' ').Append(parameter.m_name).Append('=').Append(Convert.ToString(parameter.m_value, CultureInfo.InvariantCulture));
            }
            Console.Out.WriteLine(line.ToString());
        }

        public static void SendEvent(string eventName, string paramName, object paramValue)
        {
            SendEvent(eventName, new Param(paramName, paramValue));
        }
    }
}

/*
 * Static hub for notification signals, covering unseen-message counts per location, notifications
 * loaded, refresh, local add and per-location clear. Each Send or Refreshing method checks for
 * subscribers, writes a MESSAGE-level log through Debugger and then invokes the event
 * synchronously on the caller's thread. With no subscribers, raising an event does nothing and
 * logs nothing. Because the events are static, handlers stay registered until they are removed.
 */
using Core.Debugging;
using KangaObjects;

namespace Core.Notifications
{
    public class NotificationEvents
    {

        #region Events
        /// <summary>
        /// Send the unseen messages find for each location
        /// </summary>
        public delegate void UnseenMessagesDelegate(string location, int num);
        /// <summary>
        /// Raised through SendUnseenMessagesEvent with a location and its unseen count.
        /// </summary>
        public static event UnseenMessagesDelegate SendUnseenMessages;

        /// <summary>
        /// Notifications loaded event generated when notifications are loaded
        /// </summary>
        public delegate void GotNotificationsDelegate();
        public static event GotNotificationsDelegate GotNotifications;

        /// <summary>
        /// Refreshing notifications event generated when server responds to "Refresh"
        /// </summary>
        public delegate void RefreshingNotificationsDelegate();
        public static event RefreshingNotificationsDelegate RefreshingNotifications;

        /// <summary>
        /// Add notifications event generated when server responds to "Add"
        /// </summary>
        /// <param name="item">notification item string</param>
        /// <param name="location">location string</param>
        public delegate void AddLocalNotificationDelegate(string item, string location);
        public static event AddLocalNotificationDelegate AddLocalNotification;


        public static void SendUnseenMessagesEvent(string location, int num)
        {
            if (null != SendUnseenMessages)
            {
                // This log line includes the location and count.
                Debugger.Log("Event Unseen Messages Sent " + location + ", " + num, Debugger.Severity.MESSAGE);
                // Handlers run in subscription order; an exception from one stops the handlers
                // after it.
                SendUnseenMessages(location, num);
            }
        }

        public static void SendGotNotificationsEvent()
        {
            if (null != GotNotifications)
            {
                Debugger.Log("Got notifications", Debugger.Severity.MESSAGE);
                GotNotifications();
            }
        }

        public static void RefreshingNotificationsEvent()
        {
            if (null != RefreshingNotifications)
            {
                Debugger.Log("Refreshing notifications", Debugger.Severity.MESSAGE);
                RefreshingNotifications();
            }
        }

        public static void SendAddLocalNotificationEvent(string item, string location)
        {
            if (null != AddLocalNotification)
            {
                Debugger.Log("AddLocalNotification", Debugger.Severity.MESSAGE);
                AddLocalNotification(item,location);
            }
        }


        public delegate void ClearNotificationsLocationDelegate(string location);
        /// <summary>
        /// Raised through SendClearNotificationsLocationEvent with the location to clear.
        /// </summary>
        public static event ClearNotificationsLocationDelegate ClearNotificationsLocation;
        public static void SendClearNotificationsLocationEvent(string location)
        {
            if (null != ClearNotificationsLocation)
            {
                Debugger.Log("SendClearNotificationsLocationDelegateEvent", Debugger.Severity.MESSAGE);
                ClearNotificationsLocation(location);
            }
        }
        #endregion
    }
}

/*
 * Lights a badge when any of the widget's (id, location) pairs has been announced and not cleared
 * since. A static record, filled by the handlers that StartRecording adds, outlives every widget.
 * Enabled widgets subscribe their own handlers after those and recompute the badge from the record
 * on each event, on enable and on Configure. StartRecording has to run before any widget is
 * enabled: handlers run in subscription order, so a widget subscribed first would read the record
 * before it changes.
 */
using System.Collections.Generic;
using UnityEngine;
using Core.Utils;

namespace Core.Notifications
{
    /// <summary>
    /// Shows m_badge while NotificationEvents has announced one of its notifications
    /// (AddLocalNotification) and has not cleared that notification's location since
    /// (ClearNotificationsLocation).
    /// </summary>
    public class NotificationWidget : BaseBehaviour
    {
        [SerializeField] private GameObject m_badge;

        /// <summary>
        /// Empty until Configure, so an unconfigured widget keeps its badge hidden.
        /// </summary>
        private Notification[] m_notifications = new Notification[0];

        /// <summary>
        /// Announced item ids by location, kept from boot on (StartRecording), so a widget enabled
        /// after an announcement still shows its badge.
        /// </summary>
        private static Dictionary<string, HashSet<string>> s_announced = new Dictionary<string, HashSet<string>>();

        public static void StartRecording()
        {
            NotificationEvents.AddLocalNotification += RecordNotification;
            NotificationEvents.ClearNotificationsLocation += ClearLocation;
        }

        #region Overrides
        protected override void OnEnable()
        {
            base.OnEnable();
            NotificationEvents.AddLocalNotification += HandleAddLocalNotification;
            NotificationEvents.ClearNotificationsLocation += HandleClearNotificationsLocation;
            // Rebuilding from the record on enable shows announcements made while the widget was
            // disabled or not yet created.
            RefreshBadge();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            Unsubscribe();
        }
        #endregion
        //--------------------------------------------------------------------------------------------//


        #region Public
        public void Configure(Notification[] notifications)
        {
            // Must not be null, since the badge check loops over it.
            m_notifications = notifications;
            RefreshBadge();
        }
        #endregion
        //--------------------------------------------------------------------------------------------//


        #region Events
        private static void RecordNotification(string item, string location)
        {
            if (!s_announced.ContainsKey(location))
            {
                s_announced[location] = new HashSet<string>();
            }
            // Repeating an announcement changes nothing, as the set ignores duplicate ids.
            s_announced[location].Add(item);
        }

        private static void ClearLocation(string location)
        {
            // Clearing drops every id at the location at once; an unknown location is a no-op.
            s_announced.Remove(location);
        }

        // Subscribed after the static record, so the record is up to date when these run.
        private void HandleAddLocalNotification(string item, string location)
        {
            RefreshBadge();
        }

        private void HandleClearNotificationsLocation(string location)
        {
            RefreshBadge();
        }

        private void Unsubscribe()
        {
            NotificationEvents.AddLocalNotification -= HandleAddLocalNotification;
            NotificationEvents.ClearNotificationsLocation -= HandleClearNotificationsLocation;
        }
        #endregion
        //--------------------------------------------------------------------------------------------//


        #region Badge
        private void RefreshBadge()
        {
            m_badge.SetActive(HasAnnouncedNotification());
        }

        private bool HasAnnouncedNotification()
        {
            foreach (Notification notification in m_notifications)
            {
                HashSet<string> items;
                // For a notification ("hat", "shop"), announcing hat at shop makes this true;
                // clearing shop afterwards makes it false again.
                if (s_announced.TryGetValue(notification.location, out items) && items.Contains(notification.id))
                {
                    return true;
                }
            }
            return false;
        }
        #endregion
    }
}

using System.Collections.Generic;
using UnityEngine;
using Core.Utils;

namespace Core.Notifications
{
    /// <summary>
    /// Shows a badge while NotificationEvents has announced one of its notifications
    /// (AddLocalNotification) and has not cleared that notification's location since
    /// (ClearNotificationsLocation). The badge is m_badge, or the first child when m_badge is unset.
    /// </summary>
    public class NotificationWidget : BaseBehaviour
    {
        [SerializeField] private GameObject m_badge;

        private Notification[] m_notifications = new Notification[0];

        /// <summary>
        /// Announced notifications not cleared yet (item ids by location), recorded from the first
        /// use of the type on, so a widget enabled after an announcement still shows its badge.
        /// </summary>
        private static Dictionary<string, HashSet<string>> s_announced = new Dictionary<string, HashSet<string>>();

        static NotificationWidget()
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
            m_notifications = notifications != null ? notifications : new Notification[0];
            RefreshBadge();
        }
        #endregion
        //--------------------------------------------------------------------------------------------//


        #region Events
        private static void RecordNotification(string item, string location)
        {
            string key = location != null ? location : string.Empty;

            HashSet<string> items;
            if (!s_announced.TryGetValue(key, out items))
            {
                items = new HashSet<string>();
                s_announced[key] = items;
            }
            items.Add(item);
        }

        private static void ClearLocation(string location)
        {
            s_announced.Remove(location != null ? location : string.Empty);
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
            // A widget destroyed without being disabled first stops listening here.
            if (this == null)
            {
                Unsubscribe();
                return;
            }

            GameObject badge = GetBadge();
            if (badge != null)
            {
                badge.SetActive(HasAnnouncedNotification());
            }
        }

        private bool HasAnnouncedNotification()
        {
            for (int i = 0; i < m_notifications.Length; ++i)
            {
                Notification notification = m_notifications[i];
                if (notification == null)
                {
                    continue;
                }

                HashSet<string> items;
                string key = notification.location != null ? notification.location : string.Empty;
                if (s_announced.TryGetValue(key, out items) && notification.id != null && items.Contains(notification.id))
                {
                    return true;
                }
            }

            return false;
        }

        private GameObject GetBadge()
        {
            if (m_badge != null)
            {
                return m_badge;
            }

            return transform.childCount > 0 ? transform.GetChild(0).gameObject : null;
        }
        #endregion
    }
}

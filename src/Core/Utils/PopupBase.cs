using System.Collections.Generic;
using UnityEngine;

namespace Core.Utils
{
    /// <summary>
    /// Base of the popups. ShowPopup puts a popup prefab on the screen manager's canvas; the
    /// newest open popup hears the device's back key (OnBackPressed, which closes it unless the
    /// popup overrides it).
    /// </summary>
    public class PopupBase : RequestBaseBehaviour
    {
        /// <summary>
        /// Values handed to m_callback.
        /// </summary>
        public static class PopupCloseStatus
        {
            public const int CLOSE = 0;
            public const int INVOKE_BUTTON = 1;
        }

        /// <summary>
        /// Open popups in the order they were opened; the last live one is on top.
        /// </summary>
        private static readonly List<PopupBase> s_openPopups = new List<PopupBase>();

        protected System.Action<int> m_callback;

        /// <summary>
        /// Puts a copy of the prefab at prefabPath (Resources) on the screen manager's canvas and
        /// returns its T.
        /// </summary>
        public static T ShowPopup<T>(string prefabPath, System.Action<int> callback = null) where T : PopupBase
        {
            GameObject prefab = Resources.Load(prefabPath) as GameObject;
            T popup = Instantiate(prefab, global::UI.ScreenManager.Instance.GetCanvas().transform).GetComponent<T>();
            UIEvents.SendPopUpOpening();
            popup.m_callback = callback;
            return popup;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Popups destroyed without messages (the engine's null) are dropped here.
            s_openPopups.RemoveAll(popup => popup == null);
            s_openPopups.Add(this);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            s_openPopups.Remove(this);
        }

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape) && IsTopPopup())
            {
                OnBackPressed();
            }
        }

        /// <summary>
        /// A closed popup leaves the list only when it is disabled at the end of the frame, so it
        /// stays on top for the rest of that frame and one back press reaches one popup only.
        /// </summary>
        private bool IsTopPopup()
        {
            return s_openPopups.Count > 0 && ReferenceEquals(s_openPopups[s_openPopups.Count - 1], this);
        }

        protected virtual void Close()
        {
            Destroy(gameObject);
        }

        protected virtual void OnBackPressed()
        {
            Close();
        }
    }
}

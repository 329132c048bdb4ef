using System;
using Core.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Popups
{
    /// <summary>
    /// A described on/off switch of the GDPR popups. Its button (wired to OnTogglePressed) flips the
    /// status and reports the new one to the callback.
    /// </summary>
    public class GDPRToggleBox : BaseBehaviour
    {
        [SerializeField] private Text m_description = null;
        [SerializeField] private GameObject m_onIndicator = null;
        [SerializeField] private GameObject m_offIndicator = null;

        private bool m_status;
        private Action<bool> m_callback;

        public void Config(bool status, string description, Action<bool> callback)
        {
            m_callback = callback;
            m_description.text = description;
            SetStatus(status);
        }

        public bool GetStatus()
        {
            return m_status;
        }

        public void OnTogglePressed()
        {
            SetStatus(!m_status);
            m_callback(m_status);
        }

        private void SetStatus(bool status)
        {
            m_status = status;
            m_onIndicator.SetActive(status);
            m_offIndicator.SetActive(!status);
        }
    }
}

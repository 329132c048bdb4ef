using Core.Utils;
using UnityEngine;

namespace UI
{
	/// <summary>
	/// Shows its spinner while at least one request is outstanding: each RequestSent counts one up and
	/// each RequestReceived one down.
	/// </summary>
	public class LoadingSpinnerWidget : BaseBehaviour
	{
		[SerializeField] private GameObject m_spinner;

		private int m_outstandingRequests;

		public void RequestSent()
		{
			m_outstandingRequests++;
			SetSpinnerVisible(true);
		}

		/// <summary>
		/// A reply with no request outstanding is ignored, so the count never goes below zero.
		/// </summary>
		public void RequestReceived()
		{
			if (m_outstandingRequests > 0)
			{
				m_outstandingRequests--;
			}

			if (m_outstandingRequests == 0)
			{
				SetSpinnerVisible(false);
			}
		}

		private void SetSpinnerVisible(bool visible)
		{
			if (m_spinner != null)
			{
				m_spinner.SetActive(visible);
			}
		}
	}
}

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
			m_spinner.SetActive(true);
		}

		/// <summary>
		/// CrossPromotion also reports a reply for an image it never asked for; the count stays at zero.
		/// </summary>
		public void RequestReceived()
		{
			if (m_outstandingRequests > 0)
			{
				m_outstandingRequests--;
			}
			m_spinner.SetActive(m_outstandingRequests > 0);
		}
	}
}

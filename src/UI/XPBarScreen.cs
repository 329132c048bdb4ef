using Core.Utils;
using UnityEngine;

namespace UI
{
	/// <summary>
	/// Base of the screens that sit under the XP bar. A screen can hide its XP bar while it is open and
	/// animates through its UIAnimator.
	/// </summary>
	public class XPBarScreen : BaseBehaviour
	{
		[SerializeField] protected UIAnimator m_uiAnimator;
		[SerializeField] private GameObject m_xpBar;

		/// <summary>
		/// Hides or shows the screen's XP bar; a screen without one is left as it is.
		/// </summary>
		protected void HideXPBar(bool hide)
		{
			if (m_xpBar != null)
			{
				m_xpBar.SetActive(!hide);
			}
		}
	}
}

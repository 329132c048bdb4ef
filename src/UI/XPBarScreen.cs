using Core.Utils;
using UnityEngine;

namespace UI
{
	/// <summary>
	/// Base of the screens that sit under the XP bar: a screen can hide its XP bar while it is open and
	/// animates through its UIAnimator.
	/// </summary>
	public class XPBarScreen : BaseBehaviour
	{
		[SerializeField] protected UIAnimator m_uiAnimator;
		[SerializeField] private GameObject m_xpBar;

		protected void HideXPBar(bool hide)
		{
			m_xpBar.SetActive(!hide);
		}
	}
}

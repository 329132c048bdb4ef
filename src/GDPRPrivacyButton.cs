/*
 * Shows its object only when the GDPR manager reports one-tap mode, and on press opens the privacy
 * popup, passing null as the second argument.
 */
using UnityEngine;
using UnityEngine.UI;

using Core.GDPR;
using Core.Utils;
using Core.Analytics;

public class GDPRPrivacyButton : BaseBehaviour
{
	protected override void Awake ()
    {
        base.Awake();

        gameObject.SetActive(MonoSingleton<GDPRManager>.Instance.IsGDPROneTap());
	}

    public void OnPrivacyButtonPressed()
    {
        PopupBase.ShowPopup<UI.Popups.PopUpGDPRPrivacy>(UI.Popups.PopUpGDPRPrivacy.PREFAB_NAME, null);
    }
}

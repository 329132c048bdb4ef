/*
 * Sends an analytics event when created, and the upgrade button opens the store page. Close does
 * nothing, so the popup cannot be dismissed through it.
 */
using Core.Utils;
using UnityEngine;

namespace UI.Popups
{
    public class PopupForceUpgrade : PopupBase
    {
        public const string PREFAB_NAME = "Prefabs/Popups/ForceUpgradePopup";

        protected override void Awake()
        {
            base.Awake();
            Core.Analytics.Dispatcher.SendEvent("forced_upgrade_popup", "game_edition_version",  "1.0.7.1210");
        }

        public void OnUpgradePressed()
        {
            Application.OpenURL("http://store-link.example/upgrade"); // redirect to the store
        }

        protected override void Close()
        { 
             
        }
    }
}

using Core.XP;
using UnityEngine;

/// <summary>
/// XP system debug page: the level and the XP left to level up, and a button that gives that XP.
/// </summary>
public class XPDebugPage : EllavioDebugPage
{
    private EllavioDebugButton m_levelUpButton;

    protected override void AddFunctionButtonsToList()
    {
        // Made here rather than listed, so its label can show the level after each press.
        m_levelUpButton = CreateButton(new EllavioDebugMenu.DebugButtonConfig("Give XP to level up", GiveXPToLevelUp, Color.white, Color.black));
    }

    protected override void AddTextStringsToList()
    {
        XPManager xpManager = XPManager.Instance;
        m_debugText.Add(new EllavioDebugMenu.DebugTextConfig("Level: " + xpManager.GetLevel(), Color.black, 14, TextAnchor.MiddleCenter));
        m_debugText.Add(new EllavioDebugMenu.DebugTextConfig("XP to level up: " + xpManager.GetXPRequiredToLevelUp(), Color.black, 14, TextAnchor.MiddleCenter));
    }

    private void GiveXPToLevelUp()
    {
        XPManager xpManager = XPManager.Instance;
        xpManager.GiveXP(xpManager.GetXPRequiredToLevelUp());
        m_levelUpButton.SetButtonText("Give XP to level up (now level " + xpManager.GetLevel() + ")");
    }
}

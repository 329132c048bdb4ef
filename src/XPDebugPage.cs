using Core.XP;
using UnityEngine;

/// <summary>
/// XP system debug page: the level and the XP left to level up, and a button that gives that XP.
/// </summary>
public class XPDebugPage : EllavioDebugPage
{
    protected override void AddFunctionButtonsToList()
    {
        m_debugButtons.Add(new EllavioDebugMenu.DebugButtonConfig("Give XP to level up", GiveXPToLevelUp, Color.white, Color.black));
    }

    protected override void AddTextStringsToList()
    {
        m_debugText.Add(new EllavioDebugMenu.DebugTextConfig("Level: " + XPManager.Instance.GetLevel(), Color.black, 14, TextAnchor.MiddleCenter));
        m_debugText.Add(new EllavioDebugMenu.DebugTextConfig("XP to level up: " + XPManager.Instance.GetXPRequiredToLevelUp(), Color.black, 14, TextAnchor.MiddleCenter));
    }

    private void GiveXPToLevelUp()
    {
        XPManager.Instance.GiveXP(XPManager.Instance.GetXPRequiredToLevelUp());
    }
}

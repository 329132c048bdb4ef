/*
 * A debug page with one button that toggles a static visibility flag and relabels itself; because
 * the flag is static, IsButtonVisible returns the same value on every instance.
 */
using UnityEngine;
public class DebugMenuDebugPage : EllavioDebugPage
{
    static bool m_buttonVisible = true;
    EllavioDebugButton m_buttonVisibleButton;

    public DebugMenuDebugPage() { }
    
    protected override void AddFunctionButtonsToList()
    {
        m_buttonVisibleButton = CreateButton(new EllavioDebugMenu.DebugButtonConfig("Button is visible", SetButtonVisible, Color.white, Color.black));
    }
    
    protected override void AddTextStringsToList()
    { }
    
    void SetButtonVisible()
    {
        m_buttonVisible = !m_buttonVisible;
        // Relies on AddFunctionButtonsToList having stored the button first.
        m_buttonVisibleButton.SetButtonText(m_buttonVisible? "Button visible" : "Button invisible");
    }

    public bool IsButtonVisible() { return m_buttonVisible; }
}

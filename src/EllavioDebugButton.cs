using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Is allocated in to debug page, configured with button settings and it's function
/// </summary>
public class EllavioDebugButton : MonoBehaviour
{
    [SerializeField] private Text m_buttonDesc;
    [SerializeField] private Button m_button;
    [SerializeField] private Image m_buttonImage;

    private EllavioDebugMenu.DebugButtonConfig m_config;

    /// <summary>
    /// Add the callback off the button via delegate
    /// Also sets the colour's of the button
    /// </summary>
    /// <param name="settings">Settings for the button, assigned when the debug panel is built</param>
    public void Config(EllavioDebugMenu.DebugButtonConfig settings)
    {
        // The config is kept because the click handler reads its callback at click time, not when
        // Config runs.
        m_config = settings;
        // Each Config call adds another listener, so configuring one button twice runs its
        // callback twice per click.
        m_button.onClick.AddListener(OnButtonClicked);
        m_buttonDesc.text =  settings.m_buttonDesc;
        // Named after its label, so each button of a page has its own hierarchy path.
        gameObject.name = settings.m_buttonDesc;
        m_buttonImage.color = settings.m_buttonColour;
        m_buttonDesc.color = settings.m_textColour;
    }

    /// <summary>
    /// Called when the button has been clicked, invokes the delegate function
    /// </summary>
    private void OnButtonClicked()
    {
        m_config.m_callBack.Invoke();
    }

    /// <summary>
    /// Sets the button title text, when it's needed
    /// </summary>
    /// <param name="text"> The string to be set to the button title</param>
    public void SetButtonText (string text) {
        m_buttonDesc.text = text;
    }
}

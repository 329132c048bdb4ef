using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Creates a debug input field.
/// </summary>
public class EllavioDebugInputField : MonoBehaviour
{
    /// <summary>
    /// The input field.
    /// </summary>
    [SerializeField] private InputField m_inputField;

    private EllavioDebugMenu.DebugInputFieldConfig m_config;
    
    /// <summary>
    /// Config the input field, sets its default text and content type and a function to be called when editing has ended
    /// </summary>
    /// <param name="settings">Settings for the input field.</param>
    public void Config(EllavioDebugMenu.DebugInputFieldConfig settings)
    {
        m_config = settings;
        m_inputField.text = settings.m_defaultText;
        m_inputField.contentType = settings.m_contentType;
        // Each Config call adds another listener, so configuring twice invokes the callback twice
        // per finished edit.
        m_inputField.onEndEdit.AddListener(OnEndEdit);
    }

    /// <summary>
    /// Sets the action callback with the new value of the input field
    /// </summary>
    /// <param name="value">Value.</param>
    private void OnEndEdit(string value) {
        // The final text is passed unchanged; the content type only limits what can be typed.
        m_config.m_onEndEdit.Invoke(value);
    }
}

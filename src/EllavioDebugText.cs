/*
 * Applies a text config's string, colour, font size and alignment to a serialized Text component
 * when a debug page creates this item.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Creates a debug text instance.
/// </summary>
public class EllavioDebugText : MonoBehaviour
{
    [SerializeField] private Text m_text;

    public void Config(EllavioDebugMenu.DebugTextConfig settings)
    {
        m_text.text = settings.m_textString;
        m_text.color = settings.m_colour;
        m_text.fontSize = settings.m_fontSize;
        m_text.alignment = settings.m_alignment;
    }
}

// Stand-in for the Unity engine: the uGUI components (Graphic, Text, Image, RawImage, Button, InputField, ScrollRect, layout groups), Canvas and CanvasGroup; they hold values, nothing is drawn
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        [SerializeField]
        private Color m_color = Color.white;

        public Color color
        {
            get { return m_color; }
            set { m_color = value; }
        }
    }

    // Engine.Show() prints the text of each active one.
    public class Text : Graphic
    {
        [SerializeField]
        private string m_text = string.Empty;

        public string text
        {
            get { return m_text; }
            set { m_text = value ?? string.Empty; }
        }

        [field: SerializeField]
        public int fontSize { get; set; } = 14;

        [field: SerializeField]
        public TextAnchor alignment { get; set; }
    }

    public class Image : Graphic
    {
        [field: SerializeField]
        public Sprite sprite { get; set; }
    }

    public class RawImage : Graphic
    {
        [field: SerializeField]
        public Texture texture { get; set; }
    }

    public class Selectable : MonoBehaviour
    {
        [SerializeField]
        private bool m_interactable = true;

        public bool interactable
        {
            get { return m_interactable; }
            set { m_interactable = value; }
        }
    }

    // Engine.Click(path) invokes onClick of an active, interactable one.
    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        [SerializeField]
        private ButtonClickedEvent m_onClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get { return m_onClick; }
            set { m_onClick = value; }
        }
    }

    public class InputField : Selectable
    {
        public enum ContentType
        {
            Standard,
        }

        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [SerializeField]
        private string m_text = string.Empty;
        [SerializeField]
        private SubmitEvent m_onEndEdit = new SubmitEvent();

        public string text
        {
            get { return m_text; }
            set { m_text = value ?? string.Empty; }
        }

        [field: SerializeField]
        public ContentType contentType { get; set; }

        public SubmitEvent onEndEdit
        {
            get { return m_onEndEdit; }
            set { m_onEndEdit = value; }
        }
    }

    public class ScrollRect : MonoBehaviour
    {
        [SerializeField]
        private float m_verticalNormalizedPosition = 1.0f;

        // 0 is the bottom, 1 the top.
        public float verticalNormalizedPosition
        {
            get { return m_verticalNormalizedPosition; }
            set { m_verticalNormalizedPosition = Mathf.Clamp(value, 0, 1); }
        }
    }

    public class VerticalLayoutGroup : MonoBehaviour
    {
    }

    public class GridLayoutGroup : MonoBehaviour
    {
        [field: SerializeField]
        public Vector2 cellSize { get; set; } = new Vector2(100, 100);

        [field: SerializeField]
        public Vector2 spacing { get; set; }
    }
}

namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
    }

    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField]
        private float m_alpha = 1.0f;

        public float alpha
        {
            get { return m_alpha; }
            set { m_alpha = Mathf.Clamp(value, 0, 1); }
        }
    }
}

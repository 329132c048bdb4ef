// Stand-in for the Unity engine: the uGUI components (Graphic, Text, Image, RawImage, Button, InputField, ScrollRect, layout groups), Canvas and CanvasGroup; they hold values, nothing is drawn
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        [SerializeField]
        private Color m_color = Color.white;

        public virtual Color color
        {
            get { return m_color; }
            set { m_color = value; }
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    /// <summary>
    /// A label; Engine.Show() prints the text of each active one.
    /// </summary>
    public class Text : MaskableGraphic
    {
        [SerializeField]
        private string m_text = string.Empty;
        [SerializeField]
        private int m_fontSize = 14;
        [SerializeField]
        private TextAnchor m_alignment = TextAnchor.UpperLeft;

        public virtual string text
        {
            get { return m_text; }
            set { m_text = value ?? string.Empty; }
        }

        public int fontSize
        {
            get { return m_fontSize; }
            set { m_fontSize = value; }
        }

        public TextAnchor alignment
        {
            get { return m_alignment; }
            set { m_alignment = value; }
        }
    }

    public class Image : MaskableGraphic
    {
        [SerializeField]
        private Sprite m_sprite;

        public Sprite sprite
        {
            get { return m_sprite; }
            set { m_sprite = value; }
        }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField]
        private Texture m_texture;

        public Texture texture
        {
            get { return m_texture; }
            set { m_texture = value; }
        }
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

    /// <summary>
    /// Engine.Click(path) invokes onClick of an active, interactable Button.
    /// </summary>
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
            Autocorrected,
            IntegerNumber,
            DecimalNumber,
            Alphanumeric,
            Name,
            EmailAddress,
            Password,
            Pin,
            Custom,
        }

        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [SerializeField]
        private string m_text = string.Empty;
        [SerializeField]
        private ContentType m_contentType = ContentType.Standard;
        [SerializeField]
        private SubmitEvent m_onEndEdit = new SubmitEvent();

        public string text
        {
            get { return m_text; }
            set { m_text = value ?? string.Empty; }
        }

        public ContentType contentType
        {
            get { return m_contentType; }
            set { m_contentType = value; }
        }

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

        /// <summary>
        /// 0 is the bottom, 1 the top.
        /// </summary>
        public float verticalNormalizedPosition
        {
            get { return m_verticalNormalizedPosition; }
            set { m_verticalNormalizedPosition = Mathf.Clamp01(value); }
        }
    }

    public abstract class LayoutGroup : MonoBehaviour
    {
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public class GridLayoutGroup : LayoutGroup
    {
        [SerializeField]
        private Vector2 m_cellSize = new Vector2(100, 100);
        [SerializeField]
        private Vector2 m_spacing = Vector2.zero;

        public Vector2 cellSize
        {
            get { return m_cellSize; }
            set { m_cellSize = value; }
        }

        public Vector2 spacing
        {
            get { return m_spacing; }
            set { m_spacing = value; }
        }
    }
}

namespace UnityEngine
{
    /// <summary>
    /// The root of a UI.
    /// </summary>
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
            set { m_alpha = Mathf.Clamp01(value); }
        }
    }
}

// Stand-in for the Unity engine: the uGUI components (Graphic, Text, Image, RawImage, Button, InputField, ScrollRect, layout groups), Canvas and CanvasGroup; they hold values, nothing is drawn
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        [field: SerializeField]
        public Color color { get; set; } = Color.white;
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

    // Engine.Click(path) invokes onClick of an active, interactable one.
    public class Button : MonoBehaviour
    {
        [field: SerializeField]
        public bool interactable { get; set; } = true;

        [field: SerializeField]
        public UnityEvent onClick { get; set; } = new UnityEvent();
    }

    public class InputField : MonoBehaviour
    {
        /// <summary>
        /// Only Standard is defined in this stub, unlike uGUI's InputField.ContentType, which also
        /// has values such as Autocorrected, IntegerNumber and Password.
        /// </summary>
        public enum ContentType
        {
            Standard,
        }

        [field: SerializeField]
        public string text { get; set; } = string.Empty;

        [field: SerializeField]
        public ContentType contentType { get; set; }

        [field: SerializeField]
        public UnityEvent<string> onEndEdit { get; set; } = new UnityEvent<string>();
    }

    public class ScrollRect : MonoBehaviour
    {
        // 1 is the top.
        [field: SerializeField]
        public float verticalNormalizedPosition { get; set; } = 1;
    }

    /// <summary>
    /// Holds no settings and lays nothing out in this stub, unlike uGUI's VerticalLayoutGroup,
    /// which has padding, spacing and child alignment and arranges its children.
    /// </summary>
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

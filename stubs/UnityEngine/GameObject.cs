// Stand-in for the Unity engine: GameObject (its components, active state, AddComponent)
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// An object of the scene (or of a loaded prefab, a template that is never awakened). Its first
    /// component is always its Transform.
    /// </summary>
    public sealed class GameObject : Object
    {
        private readonly List<Component> m_components = new List<Component>();
        private Transform m_transform;
        private bool m_activeSelf = true;
        internal bool m_isTemplate;

        public GameObject(string name) : this(name, false, false)
        {
        }

        /// <summary>
        /// A template belongs to a loaded prefab and never joins the scene; any other new object
        /// starts as the last root of the scene.
        /// </summary>
        internal GameObject(string name, bool isTemplate, bool rectTransform)
        {
            this.name = name;
            m_isTemplate = isTemplate;
            Transform transform = rectTransform ? new RectTransform() : new Transform();
            transform.m_gameObject = this;
            m_transform = transform;
            m_components.Add(transform);
            if (!isTemplate)
            {
                Lifecycle.AddRoot(this);
            }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public Transform transform
        {
            get { return m_transform; }
        }

        public bool activeSelf
        {
            get { return m_activeSelf; }
        }

        /// <summary>
        /// Active itself, every parent active, and part of the scene (not a prefab template).
        /// </summary>
        public bool activeInHierarchy
        {
            get { return !m_destroyed && IsActiveChain && !Root.m_isTemplate; }
        }

        /// <summary>
        /// Sends OnEnable (and Awake the first time) or OnDisable to the components whose active
        /// state changes.
        /// </summary>
        public void SetActive(bool value)
        {
            if (m_activeSelf == value)
            {
                return;
            }
            bool wasActive = activeInHierarchy;
            m_activeSelf = value;
            Lifecycle.ActiveChanged(this, wasActive);
        }

        public T GetComponent<T>()
        {
            foreach (Component component in m_components)
            {
                if (component is T found)
                {
                    return found;
                }
            }
            return default(T);
        }

        /// <summary>
        /// Adds a new T; Awake and OnEnable run at once when the object is active in the hierarchy.
        /// </summary>
        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        internal Component AddComponent(Type type)
        {
            if (type == typeof(Transform))
            {
                Debug.LogError("A GameObject can only have one Transform.");
                return null;
            }
            if (type == typeof(RectTransform) || NeedsRectTransform(type))
            {
                UseRectTransform();
                if (type == typeof(RectTransform))
                {
                    return m_transform;
                }
            }
            Component component = (Component)Activator.CreateInstance(type, true);
            Attach(component);
            if (component is Behaviour behaviour && activeInHierarchy)
            {
                Lifecycle.Enable(behaviour);
            }
            return component;
        }

        internal Component GetComponent(Type type)
        {
            foreach (Component component in m_components)
            {
                if (type.IsInstanceOfType(component))
                {
                    return component;
                }
            }
            return null;
        }

        internal List<Component> Components
        {
            get { return m_components; }
        }

        /// <summary>
        /// Active itself and below active parents, whether or not in the scene: what searches for
        /// active children look at.
        /// </summary>
        internal bool IsActiveChain
        {
            get
            {
                Transform parent = m_transform.parent;
                return m_activeSelf && (ReferenceEquals(parent, null) || parent.gameObject.IsActiveChain);
            }
        }

        internal GameObject Root
        {
            get
            {
                Transform transform = m_transform;
                while (!ReferenceEquals(transform.parent, null))
                {
                    transform = transform.parent;
                }
                return transform.gameObject;
            }
        }

        /// <summary>
        /// Sets the active flag without any message (used while building an object).
        /// </summary>
        internal void SetActiveSilently(bool value)
        {
            m_activeSelf = value;
        }

        /// <summary>
        /// Adds an already built component, without any message.
        /// </summary>
        internal void Attach(Component component)
        {
            component.m_gameObject = this;
            m_components.Add(component);
        }

        internal void Detach(Component component)
        {
            m_components.Remove(component);
        }

        /// <summary>
        /// Replaces a plain Transform with a RectTransform that keeps its place and values, as Unity
        /// does for UI components.
        /// </summary>
        internal void UseRectTransform()
        {
            if (m_transform is RectTransform)
            {
                return;
            }
            RectTransform rect = new RectTransform();
            rect.m_gameObject = this;
            m_transform.MoveInto(rect);
            m_components[m_components.IndexOf(m_transform)] = rect;
            m_transform.m_destroyed = true;
            m_transform = rect;
        }

        internal void UsePlainTransform()
        {
            if (!(m_transform is RectTransform))
            {
                return;
            }
            Transform plain = new Transform();
            plain.m_gameObject = this;
            m_transform.MoveInto(plain);
            m_components[m_components.IndexOf(m_transform)] = plain;
            m_transform.m_destroyed = true;
            m_transform = plain;
        }

        /// <summary>
        /// UI components live on RectTransforms (Unity's RequireComponent on them).
        /// </summary>
        private static bool NeedsRectTransform(Type type)
        {
            return type.Namespace == "UnityEngine.UI" || typeof(Canvas).IsAssignableFrom(type)
                || typeof(CanvasGroup).IsAssignableFrom(type);
        }
    }
}

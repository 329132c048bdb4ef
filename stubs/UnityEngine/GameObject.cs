// Stand-in for the Unity engine: GameObject (its components, active state, AddComponent)
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Its first component is always its Transform. A template (an object of a loaded prefab) is
    /// never in the scene nor awakened.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_activeSelf = true;
        internal readonly bool m_isTemplate;

        public GameObject(string name) : this(name, false, false)
        {
        }

        // Any object but a template starts as the last root of the scene.
        internal GameObject(string name, bool isTemplate, bool rectTransform)
        {
            this.name = name;
            m_isTemplate = isTemplate;
            Attach(rectTransform ? new RectTransform() : new Transform());
            if (!isTemplate)
            {
                Lifecycle.Roots.Add(transform);
            }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public Transform transform
        {
            get { return (Transform)m_components[0]; }
        }

        public bool activeSelf
        {
            get { return m_activeSelf; }
        }

        public bool activeInHierarchy
        {
            get { return !m_destroyed && !m_isTemplate && IsActiveChain; }
        }

        // Active itself and below active parents, in the scene or not.
        internal bool IsActiveChain
        {
            get { return m_activeSelf && (ReferenceEquals(transform.parent, null) || transform.parent.gameObject.IsActiveChain); }
        }

        // Sends OnEnable (and Awake the first time) or OnDisable where the active state changes.
        public void SetActive(bool value)
        {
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

        internal Component GetComponent(Type type)
        {
            return m_components.Find(type.IsInstanceOfType);
        }

        // Awake and OnEnable run at once when the object is active in the hierarchy.
        public T AddComponent<T>() where T : Component
        {
            // UI components live on a RectTransform.
            if (typeof(T).Namespace == "UnityEngine.UI" || typeof(T) == typeof(Canvas) || typeof(T) == typeof(CanvasGroup))
            {
                UseRectTransform();
            }
            T component = (T)Activator.CreateInstance(typeof(T), true);
            Attach(component);
            if (component is Behaviour behaviour && activeInHierarchy)
            {
                Lifecycle.Enable(behaviour);
            }
            return component;
        }

        internal void Attach(Component component)
        {
            component.m_gameObject = this;
            m_components.Add(component);
        }

        // Swaps the Transform for a RectTransform that keeps its place and values.
        private void UseRectTransform()
        {
            Transform plain = transform;
            if (!(plain is RectTransform))
            {
                RectTransform rect = new RectTransform();
                rect.m_gameObject = this;
                plain.MoveInto(rect);
                m_components[0] = rect;
                plain.m_destroyed = true;
            }
        }
    }
}

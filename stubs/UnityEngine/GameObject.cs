// Stand-in for the Unity engine: GameObject (its components, active state, AddComponent)
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    // The first component is the Transform. A template (of a loaded prefab) is never in the scene.
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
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

        public bool activeSelf { get; internal set; } = true;

        public bool activeInHierarchy
        {
            get { return !m_destroyed && !m_isTemplate && activeSelf && (ReferenceEquals(transform.parent, null) || transform.parent.gameObject.activeInHierarchy); }
        }

        // Sends OnEnable (and Awake the first time) or OnDisable where the active state changes.
        public void SetActive(bool value)
        {
            bool wasActive = activeInHierarchy;
            activeSelf = value;
            Lifecycle.ActiveChanged(this, wasActive);
        }

        public T GetComponent<T>()
        {
            return m_components.OfType<T>().FirstOrDefault();
        }

        internal Component GetComponent(Type type)
        {
            return m_components.Find(type.IsInstanceOfType);
        }

        // Awake and OnEnable run at once when the object is active in the hierarchy.
        public T AddComponent<T>() where T : Component
        {
            T component = (T)Attach((Component)Activator.CreateInstance(typeof(T), true));
            if (component is Behaviour behaviour)
            {
                Lifecycle.Enable(behaviour);
            }
            return component;
        }

        internal Component Attach(Component component)
        {
            component.gameObject = this;
            m_components.Add(component);
            return component;
        }
    }
}

// Stand-in for the Unity engine: Component, Behaviour and MonoBehaviour (component lookups, enabled, coroutines)
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A part of a GameObject.
    /// </summary>
    public class Component : Object
    {
        internal GameObject m_gameObject;

        public GameObject gameObject
        {
            get { return m_gameObject; }
        }

        public Transform transform
        {
            get { return ReferenceEquals(m_gameObject, null) ? null : m_gameObject.transform; }
        }

        internal override string NameValue
        {
            get { return ReferenceEquals(m_gameObject, null) ? base.NameValue : m_gameObject.name; }
            set
            {
                if (ReferenceEquals(m_gameObject, null))
                {
                    base.NameValue = value;
                }
                else
                {
                    m_gameObject.name = value;
                }
            }
        }

        public T GetComponent<T>()
        {
            return m_gameObject.GetComponent<T>();
        }

        /// <summary>
        /// This object first, then its children depth first; active objects only.
        /// </summary>
        public T GetComponentInChildren<T>()
        {
            List<T> found = new List<T>();
            Collect(m_gameObject, false, true, found);
            return found.Count > 0 ? found[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> found = new List<T>();
            Collect(m_gameObject, includeInactive, false, found);
            return found.ToArray();
        }

        private static bool Collect<T>(GameObject go, bool includeInactive, bool firstOnly, List<T> found)
        {
            if (!includeInactive && !go.IsActiveChain)
            {
                return false;
            }
            foreach (Component component in go.Components)
            {
                if (component is T match)
                {
                    found.Add(match);
                    if (firstOnly)
                    {
                        return true;
                    }
                }
            }
            foreach (Transform child in go.transform.Children)
            {
                if (Collect(child.gameObject, includeInactive, firstOnly, found))
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// A component that can be enabled and disabled; the engine sends it the Unity messages
    /// (Awake, OnEnable, Start, Update, OnGUI, OnDisable, OnDestroy, OnApplicationPause) that its
    /// class declares.
    /// </summary>
    public class Behaviour : Component
    {
        [SerializeField]
        private bool m_enabled = true;

        internal bool m_awoken;
        internal bool m_enableSent;
        internal bool m_started;

        public bool enabled
        {
            get { return m_enabled; }
            set
            {
                if (m_enabled == value)
                {
                    return;
                }
                m_enabled = value;
                Lifecycle.EnabledChanged(this);
            }
        }
    }

    /// <summary>
    /// Base of the game's scripts: adds coroutines and Invoke.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        /// <summary>
        /// Runs routine to its first yield at once; the engine resumes it on later frames while
        /// this object stays active.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Scheduler.Start(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            Scheduler.Stop(routine);
        }

        public void StopAllCoroutines()
        {
            Scheduler.StopAll(this);
        }

        /// <summary>
        /// Calls the method methodName (any access, no parameters) after time seconds of scaled time.
        /// </summary>
        public void Invoke(string methodName, float time)
        {
            Scheduler.Invoke(this, methodName, time);
        }
    }
}

// Stand-in for the Unity engine: Component, Behaviour and MonoBehaviour (component lookups, enabled, coroutines)
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        // This object first, then its children depth first; active objects only.
        public T GetComponentInChildren<T>()
        {
            return GetComponentsInChildren<T>().FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<GameObject> objects = includeInactive || gameObject.activeInHierarchy ? Lifecycle.Hierarchy(gameObject, !includeInactive) : new List<GameObject>();
            return objects.SelectMany(go => go.m_components).OfType<T>().ToArray();
        }
    }

    // The engine sends it the messages its class declares (see Lifecycle).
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
                m_enabled = value;
                if (value)
                {
                    Lifecycle.Enable(this);
                }
                else
                {
                    Lifecycle.Disable(this);
                }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        // Runs to the first yield at once; later frames resume it while this object stays active.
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

        // Calls the parameterless method methodName (any access) after time seconds of scaled time.
        public void Invoke(string methodName, float time)
        {
            Scheduler.Invoke(this, methodName, time);
        }
    }
}

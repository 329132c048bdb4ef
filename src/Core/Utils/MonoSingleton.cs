using UnityEngine;

namespace Core.Utils
{
    /// <summary>
    /// One live component of type T. Instance finds the live T or creates a GameObject with it;
    /// a subclass sets itself up in Init, which runs once, from the Awake of the instance.
    /// </summary>
    public class MonoSingleton<T> : RequestBaseBehaviour where T : MonoBehaviour
    {
        private static T s_instance;

        private bool m_initialised = false;

        /// <summary>
        /// A destroyed instance counts as missing (the engine's null), so the next read finds or
        /// creates a new one.
        /// </summary>
        public static T Instance
        {
            get
            {
                if ((Object)s_instance == null)
                {
                    s_instance = FindObjectOfType<T>();
                }
                if ((Object)s_instance == null)
                {
                    GameObject singletonObject = new GameObject(typeof(T).Name);
                    // AddComponent runs Awake at once, and Awake already sets the instance of a
                    // MonoSingleton; a plain MonoBehaviour is set here.
                    T component = singletonObject.AddComponent<T>();
                    if ((Object)s_instance == null)
                    {
                        s_instance = component;
                    }
                    DontDestroyOnLoad(singletonObject);
                }
                return s_instance;
            }
        }

        protected override void Awake()
        {
            base.Awake();

            T self = this as T;
            if (ReferenceEquals(self, null))
            {
                return;
            }

            // A second copy (for example a scene object after Instance created one) keeps the
            // first as the instance and is not set up.
            if ((Object)s_instance == null)
            {
                s_instance = self;
            }

            if (ReferenceEquals(s_instance, self) && !m_initialised)
            {
                m_initialised = true;
                Init();
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (ReferenceEquals(s_instance, this))
            {
                s_instance = null;
            }
        }

        /// <summary>
        /// Called once, when this component becomes the instance.
        /// </summary>
        protected virtual void Init()
        {
        }
    }
}

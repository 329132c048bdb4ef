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
                    s_instance = singletonObject.AddComponent<T>();
                    DontDestroyOnLoad(singletonObject);
                }
                return s_instance;
            }
        }

        protected override void Awake()
        {
            base.Awake();

            // A second copy (for example a scene object after Instance created one) keeps the
            // first as the instance and is not set up.
            if ((Object)s_instance == null)
            {
                s_instance = this as T;
            }
            if (ReferenceEquals(s_instance, this))
            {
                Init();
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

// Stand-in for the Unity engine: Object, the base of every engine object (identity, name, Destroy, Instantiate, Unity-style null)
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Base of everything the engine owns. A destroyed object compares equal to null and is false as
    /// a bool, as in Unity, although the C# reference stays valid.
    /// </summary>
    public class Object
    {
        private static int s_nextInstanceId;

        private readonly int m_instanceId;
        private string m_name = string.Empty;
        internal bool m_destroyed;

        public Object()
        {
            m_instanceId = ++s_nextInstanceId;
        }

        public string name
        {
            get { return NameValue; }
            set { NameValue = value; }
        }

        /// <summary>
        /// Components answer with their GameObject's name.
        /// </summary>
        internal virtual string NameValue
        {
            get { return m_name; }
            set { m_name = value ?? string.Empty; }
        }

        public int GetInstanceID()
        {
            return m_instanceId;
        }

        /// <summary>
        /// Queues obj for destruction at the end of the current frame (OnDisable, then OnDestroy).
        /// </summary>
        public static void Destroy(Object obj)
        {
            Lifecycle.QueueDestroy(obj);
        }

        /// <summary>
        /// The stand-in loads no scenes, so every root object already survives; like Unity, it warns
        /// about objects that are not roots.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            if (ReferenceEquals(go, null) && target is Component)
            {
                go = ((Component)target).gameObject;
            }
            if (IsAlive(go) && !ReferenceEquals(go.transform.parent, null))
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
            }
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return Instantiate(original, parent, false);
        }

        /// <summary>
        /// Clones original's whole GameObject hierarchy under parent and returns the clone of
        /// original (the GameObject, or the matching component).
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)Cloning.Instantiate(original, parent, worldPositionStays);
        }

        /// <summary>
        /// The first component of type T (or GameObject) on an active object of the scene.
        /// </summary>
        public static T FindObjectOfType<T>() where T : Object
        {
            return Lifecycle.FindObjectOfType(typeof(T)) as T;
        }

        public static implicit operator bool(Object exists)
        {
            return IsAlive(exists);
        }

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = !IsAlive(x);
            bool yNull = !IsAlive(y);
            if (xNull || yNull)
            {
                return xNull && yNull;
            }
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        public override bool Equals(object other)
        {
            if (other != null && !(other is Object))
            {
                return false;
            }
            return this == (Object)other;
        }

        public override int GetHashCode()
        {
            return m_instanceId;
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        /// <summary>
        /// True for a real reference to an object that was not destroyed.
        /// </summary>
        internal static bool IsAlive(Object obj)
        {
            return !ReferenceEquals(obj, null) && !obj.m_destroyed;
        }
    }
}

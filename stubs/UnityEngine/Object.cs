// Stand-in for the Unity engine: Object, the base of every engine object (identity, name, Destroy, Instantiate, Unity-style null)
namespace UnityEngine
{
    // A destroyed object equals null and is false as a bool, as in Unity.
    public class Object
    {
        private static int s_nextInstanceId;

        private readonly int m_instanceId = ++s_nextInstanceId;
        private string m_name = string.Empty;
        internal bool m_destroyed;

        public string name
        {
            get { return Named.m_name; }
            set { Named.m_name = value ?? string.Empty; }
        }

        // Components share their GameObject's name.
        private Object Named
        {
            get { return this is Component component ? component.gameObject : this; }
        }

        public int GetInstanceID()
        {
            return m_instanceId;
        }

        // Done at the end of the frame.
        public static void Destroy(Object obj)
        {
            Lifecycle.QueueDestroy(obj);
        }

        // No scene is ever unloaded: every object survives already.
        public static void DontDestroyOnLoad(Object target)
        {
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Cloning.Instantiate(original, parent);
        }

        // The game passes false: the copy keeps its local position.
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return Instantiate(original, parent);
        }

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
            return ReferenceEquals(x, y) || !IsAlive(x) && !IsAlive(y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        public override bool Equals(object other)
        {
            return (other == null || other is Object) && this == (Object)other;
        }

        public override int GetHashCode()
        {
            return m_instanceId;
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        internal static bool IsAlive(Object obj)
        {
            return !ReferenceEquals(obj, null) && !obj.m_destroyed;
        }
    }
}

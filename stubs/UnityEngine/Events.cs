// Stand-in for the Unity engine: UnityEvent and UnityAction (runtime listeners and the persistent calls a prefab sets)
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    // Persistent calls (set by a prefab, remapped by Instantiate) run before the runtime listeners.
    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField]
        internal List<PersistentCall> m_persistentCalls = new List<PersistentCall>();

        protected void InvokePersistentCalls()
        {
            foreach (PersistentCall call in m_persistentCalls.ToArray())
            {
                call.Invoke();
            }
        }
    }

    // Calls method on the first component of target that has it, with the fixed argument if any.
    [Serializable]
    internal sealed class PersistentCall
    {
        [SerializeField]
        private GameObject m_target;
        [SerializeField]
        private string m_methodName;
        // Its text (an int, float, bool or string); null for none.
        [SerializeField]
        private string m_argument;

        internal PersistentCall(GameObject target, string methodName, string argument)
        {
            m_target = target;
            m_methodName = methodName;
            m_argument = argument;
        }

        internal void Invoke()
        {
            if (!m_target)
            {
                return;
            }
            int count = m_argument == null ? 0 : 1;
            // In this stub the call goes to the first component of the target GameObject that
            // declares a method of that name and argument count, searching each component's class
            // first and then its base classes. Unity instead binds each persistent call to one
            // chosen object.
            foreach (Component component in m_target.m_components.ToArray())
            {
                for (Type type = component.GetType(); type != null; type = type.BaseType)
                {
                    MethodInfo method = Array.Find(type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                        m => m.Name == m_methodName && m.GetParameters().Length == count);
                    if (method != null)
                    {
                        object[] arguments = count == 0 ? null : new[] { Convert.ChangeType(m_argument, method.GetParameters()[0].ParameterType, CultureInfo.InvariantCulture) };
                        method.Invoke(component, BindingFlags.DoNotWrapExceptions, null, arguments, null);
                        return;
                    }
                }
            }
            Debug.LogError("Persistent call: no component of " + m_target.name + " has a method " + m_methodName + " for this argument.");
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        private readonly List<UnityAction> m_listeners = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            m_listeners.Add(call);
        }

        public void Invoke()
        {
            InvokePersistentCalls();
            foreach (UnityAction listener in m_listeners.ToArray())
            {
                listener();
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        private readonly List<UnityAction<T0>> m_listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call)
        {
            m_listeners.Add(call);
        }

        public void Invoke(T0 arg0)
        {
            InvokePersistentCalls();
            foreach (UnityAction<T0> listener in m_listeners.ToArray())
            {
                listener(arg0);
            }
        }
    }
}

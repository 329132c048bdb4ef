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

        protected void InvokePersistentCalls(Type argumentType, object argument)
        {
            foreach (PersistentCall call in m_persistentCalls.ToArray())
            {
                call.Invoke(argumentType, argument);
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
        // Its text (an int, float, bool or string); null for none: the event's own argument goes.
        [SerializeField]
        private string m_argument;

        internal PersistentCall(GameObject target, string methodName, string argument)
        {
            m_target = target;
            m_methodName = methodName;
            m_argument = argument;
        }

        private PersistentCall()
        {
        }

        internal void Invoke(Type argumentType, object argument)
        {
            if (!m_target)
            {
                return;
            }
            foreach (Component component in m_target.m_components.ToArray())
            {
                for (Type type = component.GetType(); type != null; type = type.BaseType)
                {
                    foreach (MethodInfo method in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        ParameterInfo[] parameters = method.GetParameters();
                        if (method.Name != m_methodName || !Accepts(parameters, argumentType))
                        {
                            continue;
                        }
                        object[] arguments = null;
                        if (parameters.Length == 1)
                        {
                            Type parameterType = parameters[0].ParameterType;
                            object value = argument;
                            if (m_argument != null)
                            {
                                value = parameterType.IsEnum ? Enum.Parse(parameterType, m_argument) : Convert.ChangeType(m_argument, parameterType, CultureInfo.InvariantCulture);
                            }
                            arguments = new[] { value };
                        }
                        method.Invoke(component, BindingFlags.DoNotWrapExceptions, null, arguments, null);
                        return;
                    }
                }
            }
            Debug.LogError("Persistent call: no component of " + m_target.name + " has a method " + m_methodName + " for this argument.");
        }

        private bool Accepts(ParameterInfo[] parameters, Type argumentType)
        {
            if (m_argument != null)
            {
                return parameters.Length == 1;
            }
            return parameters.Length == 0 || parameters.Length == 1 && argumentType != null && parameters[0].ParameterType.IsAssignableFrom(argumentType);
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
            InvokePersistentCalls(null, null);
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
            InvokePersistentCalls(typeof(T0), arg0);
            foreach (UnityAction<T0> listener in m_listeners.ToArray())
            {
                listener(arg0);
            }
        }
    }
}

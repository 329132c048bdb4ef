// Stand-in for the Unity engine: UnityEvent and UnityAction (runtime listeners and the persistent calls a prefab sets)
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>
    /// The persistent calls of an event (set by a prefab, copied by Instantiate with their target
    /// remapped); invoked before the runtime listeners, as in Unity.
    /// </summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField]
        private List<PersistentCall> m_persistentCalls = new List<PersistentCall>();

        internal void AddPersistentCall(PersistentCall call)
        {
            m_persistentCalls.Add(call);
        }

        /// <summary>
        /// The type of the event's argument (null for none): a persistent call without its own
        /// argument may take it.
        /// </summary>
        internal abstract Type DynamicArgumentType
        {
            get;
        }

        protected void InvokePersistentCalls(object dynamicArgument)
        {
            foreach (PersistentCall call in m_persistentCalls.ToArray())
            {
                call.Invoke(DynamicArgumentType, dynamicArgument);
            }
        }
    }

    /// <summary>
    /// "Call method on the first component of target that has it", with an optional fixed argument
    /// (int, float, bool or string).
    /// </summary>
    [Serializable]
    internal sealed class PersistentCall
    {
        internal enum ArgumentKind
        {
            None,
            Int,
            Float,
            Bool,
            String,
        }

        private const BindingFlags DECLARED = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        [SerializeField]
        private Object m_target;
        [SerializeField]
        private string m_methodName;
        [SerializeField]
        private ArgumentKind m_argumentKind;
        [SerializeField]
        private int m_intArgument;
        [SerializeField]
        private float m_floatArgument;
        [SerializeField]
        private bool m_boolArgument;
        [SerializeField]
        private string m_stringArgument;

        internal PersistentCall(Object target, string methodName, ArgumentKind kind, object argument)
        {
            m_target = target;
            m_methodName = methodName;
            m_argumentKind = kind;
            switch (kind)
            {
                case ArgumentKind.Int:
                    m_intArgument = (int)argument;
                    break;
                case ArgumentKind.Float:
                    m_floatArgument = (float)argument;
                    break;
                case ArgumentKind.Bool:
                    m_boolArgument = (bool)argument;
                    break;
                case ArgumentKind.String:
                    m_stringArgument = (string)argument;
                    break;
            }
        }

        private PersistentCall()
        {
        }

        private object Argument
        {
            get
            {
                switch (m_argumentKind)
                {
                    case ArgumentKind.Int:
                        return m_intArgument;
                    case ArgumentKind.Float:
                        return m_floatArgument;
                    case ArgumentKind.Bool:
                        return m_boolArgument;
                    case ArgumentKind.String:
                        return m_stringArgument;
                }
                return null;
            }
        }

        /// <summary>
        /// The component and method the call reaches, or null when no component of the target has
        /// a method of that name that takes the argument.
        /// </summary>
        internal bool Resolve(Type dynamicArgumentType, out Component component, out MethodInfo method)
        {
            component = null;
            method = null;
            if (!Object.IsAlive(m_target))
            {
                return false;
            }
            GameObject go = m_target as GameObject ?? ((Component)m_target).gameObject;
            List<Component> components = new List<Component>(go.Components);
            if (m_target is Component first)
            {
                components.Remove(first);
                components.Insert(0, first);
            }
            foreach (Component candidate in components)
            {
                for (Type type = candidate.GetType(); type != null; type = type.BaseType)
                {
                    foreach (MethodInfo info in type.GetMethods(DECLARED))
                    {
                        if (info.Name == m_methodName && Accepts(info.GetParameters(), dynamicArgumentType))
                        {
                            component = candidate;
                            method = info;
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        private bool Accepts(ParameterInfo[] parameters, Type dynamicArgumentType)
        {
            if (m_argumentKind != ArgumentKind.None)
            {
                return parameters.Length == 1 && CanConvert(Argument, parameters[0].ParameterType);
            }
            if (parameters.Length == 0)
            {
                return true;
            }
            return parameters.Length == 1 && dynamicArgumentType != null
                && parameters[0].ParameterType.IsAssignableFrom(dynamicArgumentType);
        }

        private static bool CanConvert(object argument, Type type)
        {
            if (argument == null)
            {
                return !type.IsValueType;
            }
            if (type.IsInstanceOfType(argument))
            {
                return true;
            }
            // Numbers go to other number types, and ints to enums.
            bool number = argument is int || argument is float;
            return number && (type.IsEnum ? argument is int : type.IsPrimitive && type != typeof(bool) && type != typeof(char));
        }

        internal void Invoke(Type dynamicArgumentType, object dynamicArgument)
        {
            Component component;
            MethodInfo method;
            if (!Object.IsAlive(m_target))
            {
                return;
            }
            if (!Resolve(dynamicArgumentType, out component, out method))
            {
                Debug.LogError("Persistent call: no component of " + m_target.name + " has a method " + m_methodName + " for this argument.");
                return;
            }
            object[] arguments = null;
            if (method.GetParameters().Length == 1)
            {
                Type parameterType = method.GetParameters()[0].ParameterType;
                object value = m_argumentKind == ArgumentKind.None ? dynamicArgument : Argument;
                if (value != null && !parameterType.IsInstanceOfType(value))
                {
                    value = parameterType.IsEnum
                        ? Enum.ToObject(parameterType, value)
                        : Convert.ChangeType(value, parameterType, CultureInfo.InvariantCulture);
                }
                arguments = new[] { value };
            }
            try
            {
                method.Invoke(component, arguments);
            }
            catch (TargetInvocationException exception)
            {
                ExceptionDispatchInfo.Capture(exception.InnerException ?? exception).Throw();
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        [NonSerialized]
        private readonly List<UnityAction> m_listeners = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            m_listeners.Add(call);
        }

        public void Invoke()
        {
            InvokePersistentCalls(null);
            foreach (UnityAction listener in m_listeners.ToArray())
            {
                listener();
            }
        }

        internal override Type DynamicArgumentType
        {
            get { return null; }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        [NonSerialized]
        private readonly List<UnityAction<T0>> m_listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call)
        {
            m_listeners.Add(call);
        }

        public void Invoke(T0 arg0)
        {
            InvokePersistentCalls(arg0);
            foreach (UnityAction<T0> listener in m_listeners.ToArray())
            {
                listener(arg0);
            }
        }

        internal override Type DynamicArgumentType
        {
            get { return typeof(T0); }
        }
    }
}

// Stand-in for the Unity engine: the scene's root objects, the script messages (found by reflection) and the end-of-frame destroys
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// The messages the engine sends to behaviours, by name, as Unity does.
    /// </summary>
    internal enum Message
    {
        Awake,
        OnEnable,
        Start,
        Update,
        OnGUI,
        OnDisable,
        OnDestroy,
        OnApplicationPause,
    }

    /// <summary>
    /// Keeps the scene (its root objects in order), sends the lifecycle messages and destroys
    /// objects at the end of the frame.
    /// </summary>
    internal static class Lifecycle
    {
        private const BindingFlags DECLARED = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly int MESSAGE_COUNT = Enum.GetValues(typeof(Message)).Length;

        private static readonly List<GameObject> s_roots = new List<GameObject>();
        private static readonly List<Object> s_destroyQueue = new List<Object>();
        private static readonly Dictionary<Type, MethodInfo[]> s_messages = new Dictionary<Type, MethodInfo[]>();

        #region Scene
        internal static List<GameObject> Roots
        {
            get { return s_roots; }
        }

        internal static void AddRoot(GameObject go)
        {
            s_roots.Add(go);
        }

        internal static void RemoveRoot(GameObject go)
        {
            s_roots.Remove(go);
        }

        internal static void SetRootIndex(GameObject go, int index)
        {
            if (!s_roots.Remove(go))
            {
                return;
            }
            index = Math.Max(0, Math.Min(index, s_roots.Count));
            s_roots.Insert(index, go);
        }

        /// <summary>
        /// go and its descendants, depth first; with activeOnly, only the objects active in the
        /// hierarchy (go itself is taken as active).
        /// </summary>
        internal static List<GameObject> Hierarchy(GameObject go, bool activeOnly)
        {
            List<GameObject> objects = new List<GameObject>();
            AddHierarchy(go, activeOnly, objects);
            return objects;
        }

        private static void AddHierarchy(GameObject go, bool activeOnly, List<GameObject> objects)
        {
            objects.Add(go);
            foreach (Transform child in go.transform.Children)
            {
                if (!activeOnly || child.gameObject.activeSelf)
                {
                    AddHierarchy(child.gameObject, activeOnly, objects);
                }
            }
        }

        /// <summary>
        /// Every enabled behaviour on an active object of the scene, in hierarchy order.
        /// </summary>
        internal static List<Behaviour> ActiveBehaviours()
        {
            List<Behaviour> behaviours = new List<Behaviour>();
            foreach (GameObject root in s_roots.ToArray())
            {
                if (!root.activeInHierarchy)
                {
                    continue;
                }
                foreach (GameObject go in Hierarchy(root, true))
                {
                    foreach (Component component in go.Components)
                    {
                        if (component is Behaviour behaviour && behaviour.enabled)
                        {
                            behaviours.Add(behaviour);
                        }
                    }
                }
            }
            return behaviours;
        }

        internal static Object FindObjectOfType(Type type)
        {
            foreach (GameObject root in s_roots.ToArray())
            {
                if (!root.activeInHierarchy)
                {
                    continue;
                }
                foreach (GameObject go in Hierarchy(root, true))
                {
                    if (type.IsInstanceOfType(go))
                    {
                        return go;
                    }
                    Component component = go.GetComponent(type);
                    if (!ReferenceEquals(component, null))
                    {
                        return component;
                    }
                }
            }
            return null;
        }
        #endregion

        #region Messages
        /// <summary>
        /// Calls the message on behaviour if its class declares it (the most derived declaration,
        /// any access). An exception is logged, as Unity does, and the caller goes on.
        /// </summary>
        internal static void Send(Behaviour behaviour, Message message, params object[] args)
        {
            MethodInfo method = Messages(behaviour.GetType())[(int)message];
            if (method == null)
            {
                return;
            }
            try
            {
                object result = method.Invoke(behaviour, args.Length == 0 ? null : args);
                if (message == Message.Start && result is IEnumerator routine && behaviour is MonoBehaviour mono)
                {
                    mono.StartCoroutine(routine);
                }
            }
            catch (TargetInvocationException exception)
            {
                Debug.LogException(exception.InnerException ?? exception);
            }
        }

        internal static bool Declares(Behaviour behaviour, Message message)
        {
            return Messages(behaviour.GetType())[(int)message] != null;
        }

        private static MethodInfo[] Messages(Type type)
        {
            MethodInfo[] methods;
            if (s_messages.TryGetValue(type, out methods))
            {
                return methods;
            }
            methods = new MethodInfo[MESSAGE_COUNT];
            for (int i = 0; i < MESSAGE_COUNT; i++)
            {
                Message message = (Message)i;
                Type[] parameters = message == Message.OnApplicationPause ? new[] { typeof(bool) } : Type.EmptyTypes;
                for (Type t = type; t != null && t != typeof(Behaviour); t = t.BaseType)
                {
                    MethodInfo method = t.GetMethod(message.ToString(), DECLARED, null, parameters, null);
                    if (method != null)
                    {
                        methods[i] = method;
                        break;
                    }
                }
            }
            s_messages[type] = methods;
            return methods;
        }

        /// <summary>
        /// Awake the first time, then OnEnable when the behaviour is enabled; only while its object
        /// is active in the hierarchy.
        /// </summary>
        internal static void Enable(Behaviour behaviour)
        {
            if (!Object.IsAlive(behaviour) || !behaviour.gameObject.activeInHierarchy)
            {
                return;
            }
            if (!behaviour.m_awoken)
            {
                behaviour.m_awoken = true;
                Send(behaviour, Message.Awake);
            }
            if (behaviour.enabled && !behaviour.m_enableSent && Object.IsAlive(behaviour) && behaviour.gameObject.activeInHierarchy)
            {
                behaviour.m_enableSent = true;
                Send(behaviour, Message.OnEnable);
            }
        }

        internal static void Disable(Behaviour behaviour)
        {
            if (behaviour.m_enableSent)
            {
                behaviour.m_enableSent = false;
                Send(behaviour, Message.OnDisable);
            }
        }

        internal static void EnabledChanged(Behaviour behaviour)
        {
            if (ReferenceEquals(behaviour.gameObject, null) || !behaviour.gameObject.activeInHierarchy)
            {
                return;
            }
            if (behaviour.enabled)
            {
                Enable(behaviour);
            }
            else
            {
                Disable(behaviour);
            }
        }

        /// <summary>
        /// After go's active state or parent changed: activates or deactivates the objects whose
        /// activeInHierarchy changed with it.
        /// </summary>
        internal static void ActiveChanged(GameObject go, bool wasActive)
        {
            bool isActive = go.activeInHierarchy;
            if (!wasActive && isActive)
            {
                Activate(go);
            }
            else if (wasActive && !isActive)
            {
                Deactivate(go);
            }
        }

        /// <summary>
        /// Awake and OnEnable, component by component, object by object, for go (active in the
        /// hierarchy) and its active descendants.
        /// </summary>
        internal static void Activate(GameObject go)
        {
            foreach (GameObject target in Hierarchy(go, true))
            {
                foreach (Component component in target.Components.ToArray())
                {
                    if (component is Behaviour behaviour)
                    {
                        Enable(behaviour);
                    }
                }
            }
        }

        /// <summary>
        /// OnDisable for go and the descendants that were active with it; their coroutines stop.
        /// </summary>
        private static void Deactivate(GameObject go)
        {
            foreach (GameObject target in Hierarchy(go, true))
            {
                foreach (Component component in target.Components.ToArray())
                {
                    if (component is Behaviour behaviour)
                    {
                        Disable(behaviour);
                    }
                    if (component is MonoBehaviour mono)
                    {
                        Scheduler.StopAll(mono);
                    }
                }
            }
        }
        #endregion

        #region Destroy
        internal static void QueueDestroy(Object obj)
        {
            if (!Object.IsAlive(obj) || s_destroyQueue.Contains(obj))
            {
                return;
            }
            if (obj is GameObject go && go.m_isTemplate)
            {
                Debug.LogError("Destroying assets is not permitted to avoid data loss: " + go.name);
                return;
            }
            if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                return;
            }
            s_destroyQueue.Add(obj);
        }

        /// <summary>
        /// The end of the frame: destroys what was queued, and what their OnDestroy queued.
        /// </summary>
        internal static void ProcessDestroys()
        {
            while (s_destroyQueue.Count > 0)
            {
                Object obj = s_destroyQueue[0];
                s_destroyQueue.RemoveAt(0);
                DestroyNow(obj);
            }
        }

        private static void DestroyNow(Object obj)
        {
            if (!Object.IsAlive(obj))
            {
                return;
            }
            if (obj is GameObject go)
            {
                DestroyGameObject(go);
            }
            else if (obj is Component component)
            {
                DestroyComponent(component);
            }
            else
            {
                obj.m_destroyed = true;
            }
        }

        private static void DestroyGameObject(GameObject go)
        {
            List<GameObject> objects = Hierarchy(go, false);
            foreach (GameObject target in objects)
            {
                foreach (Component component in target.Components.ToArray())
                {
                    if (component is Behaviour behaviour)
                    {
                        Disable(behaviour);
                    }
                }
            }
            foreach (GameObject target in objects)
            {
                foreach (Component component in target.Components.ToArray())
                {
                    if (component is MonoBehaviour mono)
                    {
                        Scheduler.StopAll(mono);
                        Scheduler.CancelInvokes(mono);
                    }
                    if (component is Behaviour behaviour && behaviour.m_awoken)
                    {
                        Send(behaviour, Message.OnDestroy);
                    }
                }
            }
            go.transform.SetParentInternal(null);
            RemoveRoot(go);
            MarkDestroyed(objects);
        }

        private static void DestroyComponent(Component component)
        {
            if (component is Behaviour behaviour)
            {
                Disable(behaviour);
                if (behaviour is MonoBehaviour mono)
                {
                    Scheduler.StopAll(mono);
                    Scheduler.CancelInvokes(mono);
                }
                if (behaviour.m_awoken)
                {
                    Send(behaviour, Message.OnDestroy);
                }
            }
            if (!ReferenceEquals(component.gameObject, null))
            {
                component.gameObject.Detach(component);
            }
            component.m_destroyed = true;
        }

        private static void MarkDestroyed(List<GameObject> objects)
        {
            foreach (GameObject target in objects)
            {
                foreach (Component component in target.Components)
                {
                    component.m_destroyed = true;
                }
                target.m_destroyed = true;
            }
        }

        /// <summary>
        /// Destroys a prefab template at once, without messages (an unloaded asset bundle).
        /// </summary>
        internal static void DestroyTemplate(GameObject template)
        {
            if (Object.IsAlive(template))
            {
                MarkDestroyed(Hierarchy(template, false));
            }
        }

        /// <summary>
        /// Destroys every object of the scene at once, without messages, and forgets queued destroys.
        /// </summary>
        internal static void Clear()
        {
            foreach (GameObject root in s_roots.ToArray())
            {
                MarkDestroyed(Hierarchy(root, false));
            }
            s_roots.Clear();
            s_destroyQueue.Clear();
        }
        #endregion
    }
}

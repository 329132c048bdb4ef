// Stand-in for the Unity engine: the scene's root objects, the script messages (found by reflection) and the end-of-frame destroys
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Lifecycle
    {
        private const BindingFlags DECLARED = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static readonly List<Transform> Roots = new List<Transform>();
        private static readonly List<Object> s_destroyQueue = new List<Object>();
        private static readonly Dictionary<(Type, string), MethodInfo> s_methods = new Dictionary<(Type, string), MethodInfo>();

        #region Scene
        // go and its descendants, depth first; with activeOnly, only those active with go.
        internal static List<GameObject> Hierarchy(GameObject go, bool activeOnly)
        {
            List<GameObject> objects = new List<GameObject> { go };
            foreach (Transform child in go.transform.m_children)
            {
                if (!activeOnly || child.gameObject.activeSelf)
                {
                    objects.AddRange(Hierarchy(child.gameObject, activeOnly));
                }
            }
            return objects;
        }

        // Every object active in the scene, in hierarchy order.
        internal static List<GameObject> ActiveObjects()
        {
            List<GameObject> objects = new List<GameObject>();
            foreach (Transform root in Roots.ToArray())
            {
                if (root.gameObject.activeSelf)
                {
                    objects.AddRange(Hierarchy(root.gameObject, true));
                }
            }
            return objects;
        }

        internal static List<Behaviour> ActiveBehaviours()
        {
            List<Behaviour> behaviours = new List<Behaviour>();
            foreach (GameObject go in ActiveObjects())
            {
                foreach (Component component in go.m_components)
                {
                    if (component is Behaviour behaviour && behaviour.enabled)
                    {
                        behaviours.Add(behaviour);
                    }
                }
            }
            return behaviours;
        }

        internal static Object FindObjectOfType(Type type)
        {
            foreach (GameObject go in ActiveObjects())
            {
                Component component = go.GetComponent(type);
                if (!ReferenceEquals(component, null))
                {
                    return component;
                }
            }
            return null;
        }
        #endregion

        #region Messages
        // The most derived declaration of a message or Invoke target, any access.
        internal static MethodInfo FindMethod(Type type, string name)
        {
            MethodInfo method;
            if (!s_methods.TryGetValue((type, name), out method))
            {
                Type[] parameters = name == "OnApplicationPause" ? new[] { typeof(bool) } : Type.EmptyTypes;
                for (Type t = type; method == null && t != typeof(Behaviour); t = t.BaseType)
                {
                    method = t.GetMethod(name, DECLARED, null, parameters, null);
                }
                s_methods[(type, name)] = method;
            }
            return method;
        }

        // An exception is logged, as Unity does, and the caller goes on.
        internal static void Send(Behaviour behaviour, string message, params object[] args)
        {
            MethodInfo method = FindMethod(behaviour.GetType(), message);
            try
            {
                if (method?.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, args, null) is IEnumerator routine && message == "Start")
                {
                    ((MonoBehaviour)behaviour).StartCoroutine(routine);
                }
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
            }
        }

        // Awake the first time, then OnEnable when enabled; only while active in the hierarchy.
        internal static void Enable(Behaviour behaviour)
        {
            if (!behaviour.gameObject.activeInHierarchy)
            {
                return;
            }
            if (!behaviour.m_awoken)
            {
                behaviour.m_awoken = true;
                Send(behaviour, "Awake");
            }
            if (behaviour.enabled && !behaviour.m_enableSent && behaviour.gameObject.activeInHierarchy)
            {
                behaviour.m_enableSent = true;
                Send(behaviour, "OnEnable");
            }
        }

        internal static void Disable(Behaviour behaviour)
        {
            if (behaviour.m_enableSent)
            {
                behaviour.m_enableSent = false;
                Send(behaviour, "OnDisable");
            }
        }

        internal static void EnabledChanged(Behaviour behaviour)
        {
            if (behaviour.enabled)
            {
                Enable(behaviour);
            }
            else
            {
                Disable(behaviour);
            }
        }

        // After go's active state or parent changed; deactivated objects' coroutines stop.
        internal static void ActiveChanged(GameObject go, bool wasActive)
        {
            bool isActive = go.activeInHierarchy;
            if (wasActive == isActive)
            {
                return;
            }
            foreach (GameObject target in Hierarchy(go, true))
            {
                foreach (Component component in target.m_components.ToArray())
                {
                    if (!(component is Behaviour behaviour))
                    {
                        continue;
                    }
                    if (isActive)
                    {
                        Enable(behaviour);
                    }
                    else
                    {
                        Disable(behaviour);
                        (behaviour as MonoBehaviour)?.StopAllCoroutines();
                    }
                }
            }
        }
        #endregion

        #region Destroy
        internal static void QueueDestroy(Object obj)
        {
            if (Object.IsAlive(obj) && !s_destroyQueue.Contains(obj))
            {
                s_destroyQueue.Add(obj);
            }
        }

        // The end of the frame: destroys what was queued, and what their OnDestroy queued.
        internal static void ProcessDestroys()
        {
            while (s_destroyQueue.Count > 0)
            {
                Object obj = s_destroyQueue[0];
                s_destroyQueue.RemoveAt(0);
                if (Object.IsAlive(obj))
                {
                    DestroyNow(obj);
                }
            }
        }

        // OnDisable for all, then per component its coroutines and Invokes stop and OnDestroy.
        private static void DestroyNow(Object obj)
        {
            List<Object> objects = new List<Object>();
            if (obj is GameObject go)
            {
                foreach (GameObject target in Hierarchy(go, false))
                {
                    objects.Add(target);
                    objects.AddRange(target.m_components);
                }
            }
            else
            {
                objects.Add(obj);
            }
            foreach (Object target in objects)
            {
                if (target is Behaviour behaviour)
                {
                    Disable(behaviour);
                }
            }
            foreach (Object target in objects)
            {
                if (target is MonoBehaviour mono)
                {
                    Scheduler.StopAll(mono);
                    Scheduler.CancelInvokes(mono);
                }
                if (target is Behaviour behaviour && behaviour.m_awoken)
                {
                    Send(behaviour, "OnDestroy");
                }
            }
            if (obj is GameObject destroyed)
            {
                destroyed.transform.Siblings.Remove(destroyed.transform);
            }
            else if (obj is Component component)
            {
                component.gameObject.m_components.Remove(component);
            }
            foreach (Object target in objects)
            {
                target.m_destroyed = true;
            }
        }

        // Reset: every object of the scene is destroyed at once, without messages.
        internal static void Clear()
        {
            foreach (Transform root in Roots)
            {
                foreach (GameObject go in Hierarchy(root.gameObject, false))
                {
                    go.m_components.ForEach(component => component.m_destroyed = true);
                    go.m_destroyed = true;
                }
            }
            Roots.Clear();
            s_destroyQueue.Clear();
        }
        #endregion
    }
}

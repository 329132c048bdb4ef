// Stand-in for the Unity engine: the scene's root objects, the script messages (found by reflection) and the end-of-frame destroys
using System;
using System.Collections.Generic;
using System.Linq;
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
            return go.transform.m_children.Where(child => !activeOnly || child.gameObject.activeSelf)
                .SelectMany(child => Hierarchy(child.gameObject, activeOnly)).Prepend(go).ToList();
        }

        // Every object active in the scene, in hierarchy order.
        internal static List<GameObject> ActiveObjects()
        {
            return Roots.Where(root => root.gameObject.activeSelf).SelectMany(root => Hierarchy(root.gameObject, true)).ToList();
        }

        internal static List<Behaviour> ActiveBehaviours()
        {
            return ActiveObjects().SelectMany(go => go.m_components).OfType<Behaviour>().Where(behaviour => behaviour.enabled).ToList();
        }

        internal static Object FindObjectOfType(Type type)
        {
            return ActiveObjects().Select(go => go.GetComponent(type)).FirstOrDefault(component => !ReferenceEquals(component, null));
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
            try
            {
                FindMethod(behaviour.GetType(), message)?.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, args, null);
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

        // After go's active state changed or go was cloned; deactivated objects' coroutines stop.
        internal static void ActiveChanged(GameObject go, bool wasActive)
        {
            bool isActive = go.activeInHierarchy;
            if (wasActive == isActive)
            {
                return;
            }
            foreach (Behaviour behaviour in Hierarchy(go, true).SelectMany(target => target.m_components.ToArray()).OfType<Behaviour>())
            {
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
        #endregion

        #region Destroy
        internal static void QueueDestroy(Object obj)
        {
            s_destroyQueue.Add(obj);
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
            List<Object> objects = obj is GameObject go ? WithComponents(go) : new List<Object> { obj };
            objects.OfType<Behaviour>().ToList().ForEach(Disable);
            foreach (Behaviour behaviour in objects.OfType<Behaviour>())
            {
                if (behaviour is MonoBehaviour mono)
                {
                    Scheduler.StopAll(mono);
                    Scheduler.CancelInvokes(mono);
                }
                if (behaviour.m_awoken)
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
            objects.ForEach(target => target.m_destroyed = true);
        }

        // go, its descendants and their components.
        private static List<Object> WithComponents(GameObject go)
        {
            return Hierarchy(go, false).SelectMany(target => target.m_components.Cast<Object>().Prepend(target)).ToList();
        }

        // Reset: every object of the scene is destroyed at once, without messages.
        internal static void Clear()
        {
            Roots.SelectMany(root => WithComponents(root.gameObject)).ToList().ForEach(target => target.m_destroyed = true);
            Roots.Clear();
            s_destroyQueue.Clear();
        }
        #endregion
    }
}

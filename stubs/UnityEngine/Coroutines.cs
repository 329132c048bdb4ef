// Stand-in for the Unity engine: coroutines (Coroutine, WaitForSeconds, WaitForEndOfFrame) and Invoke
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public sealed class Coroutine
    {
        internal readonly MonoBehaviour m_owner;
        // The routine and the IEnumerators it yielded, the innermost on top.
        internal readonly Stack<IEnumerator> m_routines = new Stack<IEnumerator>();
        internal bool m_done;
        // What it waits for: a later frame (and m_resumeTime), or the end of the frame.
        internal bool m_endOfFrame;
        internal int m_waitFrame;
        internal float m_resumeTime;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_owner = owner;
            m_routines.Push(routine);
        }
    }

    // Scaled time.
    public sealed class WaitForSeconds
    {
        internal readonly float m_seconds;

        public WaitForSeconds(float seconds)
        {
            m_seconds = seconds;
        }
    }

    // After OnGUI, before the destroys.
    public sealed class WaitForEndOfFrame
    {
    }

    internal static class Scheduler
    {
        private static readonly List<Coroutine> s_running = new List<Coroutine>();
        private static readonly List<(MonoBehaviour owner, MethodInfo method, float dueTime, int frame)> s_invokes = new List<(MonoBehaviour, MethodInfo, float, int)>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine coroutine = new Coroutine(owner, routine);
            s_running.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        // Runs to the next yield and records what it waits for; a yielded IEnumerator runs inside it at once.
        private static void Step(Coroutine coroutine)
        {
            while (!coroutine.m_done && coroutine.m_routines.Count > 0)
            {
                IEnumerator routine = coroutine.m_routines.Peek();
                bool more;
                try
                {
                    more = routine.MoveNext();
                }
                catch (Exception exception)
                {
                    Debug.LogException(exception);
                    more = false;
                }
                if (!more)
                {
                    coroutine.m_routines.Pop();
                }
                else if (routine.Current is IEnumerator nested)
                {
                    coroutine.m_routines.Push(nested);
                }
                else
                {
                    // Every yielded value other than WaitForSeconds, WaitForEndOfFrame or an
                    // IEnumerator, including a Coroutine, waits one frame here. Unity instead
                    // waits for a yielded Coroutine to finish.
                    coroutine.m_endOfFrame = routine.Current is WaitForEndOfFrame;
                    coroutine.m_waitFrame = Engine.FrameCount;
                    coroutine.m_resumeTime = Time.time + (routine.Current is WaitForSeconds wait ? wait.m_seconds : 0);
                    return;
                }
            }
            Stop(coroutine);
        }

        internal static void Stop(Coroutine coroutine)
        {
            if (coroutine != null)
            {
                coroutine.m_done = true;
                s_running.Remove(coroutine);
            }
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            s_running.FindAll(coroutine => ReferenceEquals(coroutine.m_owner, owner)).ForEach(Stop);
        }

        // After Update: resumes what waits for a later frame or elapsed seconds.
        internal static void RunFrame()
        {
            foreach (Coroutine coroutine in s_running.ToArray())
            {
                if (!coroutine.m_owner.gameObject.activeInHierarchy)
                {
                    Stop(coroutine);
                }
                else if (!coroutine.m_done && !coroutine.m_endOfFrame && Engine.FrameCount > coroutine.m_waitFrame && Time.time >= coroutine.m_resumeTime)
                {
                    Step(coroutine);
                }
            }
        }

        internal static void RunEndOfFrame()
        {
            foreach (Coroutine coroutine in s_running.ToArray())
            {
                if (!coroutine.m_done && coroutine.m_endOfFrame)
                {
                    Step(coroutine);
                }
            }
        }

        internal static void Invoke(MonoBehaviour owner, string methodName, float time)
        {
            MethodInfo method = Lifecycle.FindMethod(owner.GetType(), methodName);
            if (method == null)
            {
                Debug.LogError("Trying to Invoke method: " + owner.GetType().Name + "." + methodName + " couldn't be called.");
                return;
            }
            s_invokes.Add((owner, method, Time.time + time, Engine.FrameCount));
        }

        // Due Invokes run, also on inactive objects; a destroyed owner drops its own.
        internal static void RunInvokes()
        {
            foreach (var invoke in s_invokes.ToArray())
            {
                if (Engine.FrameCount > invoke.frame && Time.time >= invoke.dueTime)
                {
                    s_invokes.Remove(invoke);
                    try
                    {
                        invoke.method.Invoke(invoke.owner, BindingFlags.DoNotWrapExceptions, null, null, null);
                    }
                    catch (Exception exception)
                    {
                        Debug.LogException(exception);
                    }
                }
            }
        }

        internal static void CancelInvokes(MonoBehaviour owner)
        {
            s_invokes.RemoveAll(invoke => ReferenceEquals(invoke.owner, owner));
        }

        internal static void Clear()
        {
            s_running.ForEach(coroutine => coroutine.m_done = true);
            s_running.Clear();
            s_invokes.Clear();
        }
    }
}

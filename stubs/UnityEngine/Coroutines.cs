// Stand-in for the Unity engine: coroutines (YieldInstruction, Coroutine, WaitForSeconds, WaitForEndOfFrame) and Invoke
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    // Yield it from another coroutine to wait until it ends.
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_owner;
        internal readonly IEnumerator m_routine;
        internal readonly bool m_nested;
        internal bool m_done;
        // What it waits for: null (a later frame), WaitForSeconds, WaitForEndOfFrame or a Coroutine.
        internal object m_wait;
        internal int m_waitFrame;
        internal float m_resumeTime;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, bool nested)
        {
            m_owner = owner;
            m_routine = routine;
            m_nested = nested;
        }
    }

    // Scaled time.
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_seconds;

        public WaitForSeconds(float seconds)
        {
            m_seconds = seconds;
        }
    }

    // After OnGUI, before the destroys.
    public sealed class WaitForEndOfFrame : YieldInstruction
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
            return Run(new Coroutine(owner, routine, false));
        }

        private static Coroutine Run(Coroutine coroutine)
        {
            s_running.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        // Runs to the next yield and records what it waits for.
        private static void Step(Coroutine coroutine)
        {
            bool more;
            try
            {
                more = coroutine.m_routine.MoveNext();
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
                more = false;
            }
            if (coroutine.m_done)
            {
                // Stopped from inside its own step.
                return;
            }
            if (!more)
            {
                coroutine.m_done = true;
                s_running.Remove(coroutine);
                foreach (Coroutine waiting in s_running.ToArray())
                {
                    if (!waiting.m_done && waiting.m_wait == coroutine)
                    {
                        Step(waiting);
                    }
                }
                return;
            }
            object current = coroutine.m_routine.Current;
            coroutine.m_waitFrame = Engine.FrameCount;
            coroutine.m_resumeTime = Time.time + (current is WaitForSeconds wait ? wait.m_seconds : 0);
            coroutine.m_wait = current is Coroutine other && other.m_done ? null : current;
            if (current is IEnumerator nested)
            {
                // It starts at once; when it ends, this one goes on at once.
                Coroutine inner = new Coroutine(coroutine.m_owner, nested, true);
                coroutine.m_wait = inner;
                Run(inner);
            }
        }

        internal static void Stop(Coroutine coroutine)
        {
            if (coroutine != null && !coroutine.m_done)
            {
                coroutine.m_done = true;
                s_running.Remove(coroutine);
                if (coroutine.m_wait is Coroutine inner && inner.m_nested)
                {
                    Stop(inner);
                }
            }
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            s_running.FindAll(coroutine => ReferenceEquals(coroutine.m_owner, owner)).ForEach(Stop);
        }

        // After Update: resumes what waits for a later frame, elapsed seconds or a stopped coroutine.
        internal static void RunFrame()
        {
            foreach (Coroutine coroutine in s_running.ToArray())
            {
                if (!coroutine.m_owner.gameObject.activeInHierarchy)
                {
                    Stop(coroutine);
                }
                else if (!coroutine.m_done && !(coroutine.m_wait is WaitForEndOfFrame)
                    && (coroutine.m_wait is Coroutine inner ? inner.m_done : Engine.FrameCount > coroutine.m_waitFrame && Time.time >= coroutine.m_resumeTime))
                {
                    Step(coroutine);
                }
            }
        }

        internal static void RunEndOfFrame()
        {
            foreach (Coroutine coroutine in s_running.ToArray())
            {
                if (!coroutine.m_done && coroutine.m_wait is WaitForEndOfFrame)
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

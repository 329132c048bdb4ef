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

    /// <summary>
    /// A running coroutine; yield it from another coroutine to wait until it ends.
    /// </summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait
        {
            None,
            NextFrame,
            Seconds,
            EndOfFrame,
            Routine,
        }

        internal readonly MonoBehaviour m_owner;
        internal readonly IEnumerator m_routine;
        internal readonly bool m_nested;
        internal bool m_done;
        internal Wait m_wait;
        internal int m_waitFrame;
        internal float m_resumeTime;
        internal Coroutine m_inner;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, bool nested)
        {
            m_owner = owner;
            m_routine = routine;
            m_nested = nested;
        }
    }

    /// <summary>
    /// Waits the given seconds of scaled time.
    /// </summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_seconds;

        public WaitForSeconds(float seconds)
        {
            m_seconds = seconds;
        }
    }

    /// <summary>
    /// Waits until the end of the current frame (after OnGUI, before the destroys).
    /// </summary>
    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    /// <summary>
    /// Runs the coroutines and pending Invokes of every MonoBehaviour on the engine's frames.
    /// </summary>
    internal static class Scheduler
    {
        private sealed class PendingInvoke
        {
            public MonoBehaviour owner;
            public MethodInfo method;
            public float dueTime;
            public int frame;
        }

        private static readonly List<Coroutine> s_running = new List<Coroutine>();
        private static readonly List<PendingInvoke> s_invokes = new List<PendingInvoke>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null)
            {
                Debug.LogError("StartCoroutine: the routine is null.");
                return null;
            }
            if (!Object.IsAlive(owner) || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine coroutine = new Coroutine(owner, routine, false);
            s_running.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        /// <summary>
        /// Runs coroutine to its next yield and records what it waits for.
        /// </summary>
        private static void Step(Coroutine coroutine)
        {
            coroutine.m_wait = Coroutine.Wait.None;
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
                Finish(coroutine);
                return;
            }
            coroutine.m_waitFrame = Engine.FrameCount;
            object current = coroutine.m_routine.Current;
            if (current is WaitForSeconds wait)
            {
                coroutine.m_wait = Coroutine.Wait.Seconds;
                coroutine.m_resumeTime = Time.time + wait.m_seconds;
            }
            else if (current is WaitForEndOfFrame)
            {
                coroutine.m_wait = Coroutine.Wait.EndOfFrame;
            }
            else if (current is Coroutine other && !other.m_done)
            {
                coroutine.m_wait = Coroutine.Wait.Routine;
                coroutine.m_inner = other;
            }
            else if (current is IEnumerator nested)
            {
                // The nested routine starts at once; when it ends, this one goes on at once.
                Coroutine inner = new Coroutine(coroutine.m_owner, nested, true);
                coroutine.m_wait = Coroutine.Wait.Routine;
                coroutine.m_inner = inner;
                s_running.Add(inner);
                Step(inner);
            }
            else
            {
                coroutine.m_wait = Coroutine.Wait.NextFrame;
            }
        }

        private static void Finish(Coroutine coroutine)
        {
            coroutine.m_done = true;
            s_running.Remove(coroutine);
            foreach (Coroutine waiting in s_running.ToArray())
            {
                if (!waiting.m_done && waiting.m_wait == Coroutine.Wait.Routine && waiting.m_inner == coroutine)
                {
                    Step(waiting);
                }
            }
        }

        internal static void Stop(Coroutine coroutine)
        {
            if (coroutine == null || coroutine.m_done)
            {
                return;
            }
            coroutine.m_done = true;
            s_running.Remove(coroutine);
            if (coroutine.m_wait == Coroutine.Wait.Routine && coroutine.m_inner.m_nested)
            {
                Stop(coroutine.m_inner);
            }
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine coroutine in s_running.ToArray())
            {
                if (ReferenceEquals(coroutine.m_owner, owner))
                {
                    Stop(coroutine);
                }
            }
        }

        /// <summary>
        /// After Update: resumes the coroutines waiting for a later frame, for elapsed seconds or
        /// for a coroutine that was stopped.
        /// </summary>
        internal static void RunFrame()
        {
            foreach (Coroutine coroutine in s_running.ToArray())
            {
                if (coroutine.m_done)
                {
                    continue;
                }
                if (!Object.IsAlive(coroutine.m_owner) || !coroutine.m_owner.gameObject.activeInHierarchy)
                {
                    Stop(coroutine);
                    continue;
                }
                bool laterFrame = Engine.FrameCount > coroutine.m_waitFrame;
                switch (coroutine.m_wait)
                {
                    case Coroutine.Wait.NextFrame:
                        if (laterFrame)
                        {
                            Step(coroutine);
                        }
                        break;
                    case Coroutine.Wait.Seconds:
                        if (laterFrame && Time.time >= coroutine.m_resumeTime)
                        {
                            Step(coroutine);
                        }
                        break;
                    case Coroutine.Wait.Routine:
                        if (coroutine.m_inner.m_done)
                        {
                            Step(coroutine);
                        }
                        break;
                }
            }
        }

        internal static void RunEndOfFrame()
        {
            foreach (Coroutine coroutine in s_running.ToArray())
            {
                if (!coroutine.m_done && coroutine.m_wait == Coroutine.Wait.EndOfFrame)
                {
                    Step(coroutine);
                }
            }
        }

        internal static void Invoke(MonoBehaviour owner, string methodName, float time)
        {
            MethodInfo method = null;
            for (Type type = owner.GetType(); type != null && method == null; type = type.BaseType)
            {
                method = type.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            }
            if (method == null)
            {
                Debug.LogError("Trying to Invoke method: " + owner.GetType().Name + "." + methodName + " couldn't be called.");
                return;
            }
            PendingInvoke invoke = new PendingInvoke();
            invoke.owner = owner;
            invoke.method = method;
            invoke.dueTime = Time.time + time;
            invoke.frame = Engine.FrameCount;
            s_invokes.Add(invoke);
        }

        internal static void RunInvokes()
        {
            foreach (PendingInvoke invoke in s_invokes.ToArray())
            {
                if (!Object.IsAlive(invoke.owner))
                {
                    s_invokes.Remove(invoke);
                    continue;
                }
                if (Engine.FrameCount > invoke.frame && Time.time >= invoke.dueTime)
                {
                    s_invokes.Remove(invoke);
                    try
                    {
                        invoke.method.Invoke(invoke.owner, null);
                    }
                    catch (TargetInvocationException exception)
                    {
                        Debug.LogException(exception.InnerException ?? exception);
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
            foreach (Coroutine coroutine in s_running)
            {
                coroutine.m_done = true;
            }
            s_running.Clear();
            s_invokes.Clear();
        }
    }
}

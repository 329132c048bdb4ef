// Stand-in for the network round trip: runs each queued answer on the engine's next frame, in order.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Kanga.StandIn
{
    // Made again when the engine destroyed it; it also keeps the clock (unscaled ms) for cache ages.
    internal sealed class Pump : MonoBehaviour
    {
        private static Pump s_instance;
        private static readonly Queue<Action> s_pending = new Queue<Action>();

        internal static double NowMs { get; private set; }

        internal static void NextFrame(Action action)
        {
            if (s_instance == null)
            {
                s_instance = new GameObject("KangaStandInServer").AddComponent<Pump>();
            }
            s_pending.Enqueue(action);
            s_instance.StartCoroutine(Deliver());
        }

        // Drops every answer not yet delivered.
        internal static void Clear()
        {
            s_pending.Clear();
            if (s_instance != null)
            {
                s_instance.StopAllCoroutines();
            }
        }

        // One coroutine per answer; they resume in the order they started.
        private static IEnumerator Deliver()
        {
            yield return null;
            s_pending.Dequeue()();
        }

        private void Update()
        {
            NowMs += Time.unscaledDeltaTime * 1000.0;
        }
    }
}

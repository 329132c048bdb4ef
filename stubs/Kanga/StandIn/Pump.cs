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
        private sealed class Entry
        {
            public Action action;
        }

        private static Pump s_instance;
        private static readonly List<Entry> s_pending = new List<Entry>();
        private static double s_clockMs;

        internal static double NowMs
        {
            get { return s_clockMs; }
        }

        internal static void NextFrame(Action action)
        {
            if (s_instance == null)
            {
                s_instance = new GameObject("KangaStandInServer").AddComponent<Pump>();
                // Answers queued on a destroyed pump go out from the new one.
                s_pending.ForEach(pending => s_instance.StartCoroutine(s_instance.Deliver(pending)));
            }
            Entry entry = new Entry { action = action };
            s_pending.Add(entry);
            s_instance.StartCoroutine(s_instance.Deliver(entry));
        }

        // Drops every answer not yet delivered.
        internal static void Clear()
        {
            s_pending.Clear();
        }

        private IEnumerator Deliver(Entry entry)
        {
            yield return null;
            // Earlier entries go first, so the answers keep the order of the requests.
            while (s_pending.Contains(entry))
            {
                Entry next = s_pending[0];
                s_pending.RemoveAt(0);
                next.action();
            }
        }

        private void Update()
        {
            s_clockMs += Time.unscaledDeltaTime * 1000.0;
        }
    }
}

// Stand-in for the network round trip: runs each queued answer on the engine's next frame, in order.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Kanga.StandIn
{
    /// <summary>
    /// A MonoBehaviour on its own object, created on the first use and again when the engine
    /// destroyed it. It also keeps the clock (milliseconds of unscaled frame time) used for
    /// cache ages.
    /// </summary>
    internal sealed class Pump : MonoBehaviour
    {
        private const string OBJECT_NAME = "KangaStandInServer";

        private class Entry
        {
            public Action action;
            public bool done;
        }

        private static Pump s_instance;
        private static readonly List<Entry> s_pending = new List<Entry>();
        private static double s_clockMs;

        internal static double NowMs
        {
            get { return s_clockMs; }
        }

        /// <summary>
        /// Runs action during the next frame, after everything queued before it.
        /// </summary>
        internal static void NextFrame(Action action)
        {
            Pump pump = GetInstance();
            Entry entry = new Entry();
            entry.action = action;
            s_pending.Add(entry);
            pump.StartCoroutine(pump.Deliver(entry));
        }

        /// <summary>
        /// Drops every answer not yet delivered.
        /// </summary>
        internal static void Clear()
        {
            foreach (Entry entry in s_pending)
            {
                entry.done = true;
            }
            s_pending.Clear();
        }

        private static Pump GetInstance()
        {
            if (s_instance == null)
            {
                s_instance = new GameObject(OBJECT_NAME).AddComponent<Pump>();
                // Answers queued on a destroyed pump go out from the new one.
                foreach (Entry entry in s_pending)
                {
                    s_instance.StartCoroutine(s_instance.Deliver(entry));
                }
            }
            return s_instance;
        }

        private IEnumerator Deliver(Entry entry)
        {
            yield return null;
            // Earlier entries go first, so the answers keep the order of the requests.
            while (!entry.done && s_pending.Count > 0)
            {
                Entry next = s_pending[0];
                s_pending.RemoveAt(0);
                next.done = true;
                next.action();
            }
        }

        private void Update()
        {
            s_clockMs += Time.unscaledDeltaTime * 1000.0;
        }
    }
}

// Stand-in for Unity's player loop (UnityEngine): Awake, Update, coroutines and frames of a fixed 1/30 s.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool gewekt;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine(this, routine);
            c.Stap();
            if (!c.klaar) Levensloop.Coroutines.Add(c);
            return c;
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconden;

        public WaitForSeconds(float seconds) => seconden = seconds;
    }

    public sealed class Coroutine : YieldInstruction
    {
        private readonly MonoBehaviour eigenaar;
        private readonly Stack<IEnumerator> stapel = new Stack<IEnumerator>();
        private float wachtTot;
        internal int beeld;
        internal bool klaar;

        internal Coroutine(MonoBehaviour eigenaar, IEnumerator routine)
        {
            this.eigenaar = eigenaar;
            stapel.Push(routine);
        }

        /// <summary>
        /// A coroutine stops here only when its owner is destroyed; Unity also stops it when the
        /// owner's GameObject is deactivated.
        /// </summary>
        internal bool Klaar => klaar || eigenaar == null;
        internal bool MagVerder => beeld < Time.frameCount && Time.time >= wachtTot;

        // Runs to the next yield; a nested IEnumerator runs to its end first
        internal void Stap()
        {
            beeld = Time.frameCount;
            while (true)
            {
                var top = stapel.Peek();
                bool verder;
                try
                {
                    verder = top.MoveNext();
                }
                catch (Exception e)
                {
                    Levensloop.Meld(e);
                    klaar = true;
                    return;
                }
                if (!verder)
                {
                    stapel.Pop();
                    if (stapel.Count > 0) continue;
                    klaar = true;
                    return;
                }
                if (top.Current is IEnumerator genest)
                {
                    stapel.Push(genest);
                    continue;
                }
                // Any other yielded value resumes on the next frame here; Unity resumes
                // WaitForEndOfFrame late in the same frame and waits for a yielded Coroutine to
                // finish.
                wachtTot = top.Current is WaitForSeconds w ? Time.time + w.seconden : 0f;
                return;
            }
        }
    }

    public static class Time
    {
        public static readonly float deltaTime = 1f / 30f;
        public static int frameCount { get; private set; }
        public static float time => (float)(frameCount / 30.0);

        // Runs one frame: Update on the active behaviours, then the coroutines that may go on.
        // Gives whether coroutines are still running
        public static bool VolgendBeeld()
        {
            frameCount++;
            // This frame runs only Update; Unity also calls Start before a behaviour's first
            // Update, plus FixedUpdate and LateUpdate.
            foreach (var b in Levensloop.Levend.ToArray())
                if (b != null && b.enabled && b.gameObject.activeInHierarchy)
                    Levensloop.Roep(b, "Update");
            foreach (var c in Levensloop.Coroutines.ToArray())
                if (!c.Klaar && c.MagVerder)
                    c.Stap();
            Levensloop.Coroutines.RemoveAll(c => c.Klaar);
            return Levensloop.Coroutines.Count > 0;
        }
    }

    internal static class Levensloop
    {
        internal static readonly List<MonoBehaviour> Levend = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        private static readonly Dictionary<(Type, string), MethodInfo> methoden = new Dictionary<(Type, string), MethodInfo>();

        // Awake, once, on every behaviour of this object and its children that is active in the hierarchy
        internal static void Wek(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (var c in go.GetComponentsInChildren<MonoBehaviour>()) Wek(c);
        }

        internal static void Wek(Component c)
        {
            if (!(c is MonoBehaviour b) || b.gewekt) return;
            b.gewekt = true;
            Levend.RemoveAll(l => l == null);
            Levend.Add(b);
            Roep(b, "Awake");
        }

        internal static void Roep(MonoBehaviour b, string naam)
        {
            var type = b.GetType();
            if (!methoden.TryGetValue((type, naam), out var methode))
            {
                for (var t = type; methode == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    methode = t.GetMethod(naam, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                        null, Type.EmptyTypes, null);
                methoden[(type, naam)] = methode;
            }
            try
            {
                methode?.Invoke(b, null);
            }
            catch (TargetInvocationException e)
            {
                Meld(e.InnerException);
            }
        }

        // Unity logs an exception in a script and goes on
        internal static void Meld(Exception e) => System.Console.WriteLine("[Error  :Unity] " + e);
    }
}

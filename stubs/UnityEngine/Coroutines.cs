// Stand-in for the Unity engine: coroutine yield instructions and the coroutine scheduler.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    /// <summary>Resumes the coroutine after the next physics step.</summary>
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    /// <summary>A yield instruction that waits while keepWaiting is true (checked each frame after Update).</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => !m_Predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => m_Predicate();
    }

    /// <summary>A running coroutine (returned by StartCoroutine; yielding it waits until it ends).</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait { Frame, Seconds, Coroutine, Fixed }
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Root;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal Wait m_Wait;
        internal int m_Frame;        // frame in which it last yielded
        internal double m_Until;     // WaitForSeconds end (Time.time)
        internal bool m_Done, m_Completed;
        internal readonly List<Coroutine> m_Waiters = new List<Coroutine>();
        internal Coroutine() { }
    }

    /// <summary>Runs coroutines: at once to the first yield, then in the coroutine pass after Update (WaitForFixedUpdate:
    /// after the physics step). Nested IEnumerators (CustomYieldInstructions too) run on the same stack.</summary>
    internal static class CoroutineRunner
    {
        static readonly List<Coroutine> s_All = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { m_Owner = owner, m_Root = routine };
            co.m_Stack.Push(routine);
            owner.m_Coroutines.Add(co);
            s_All.Add(co);
            Advance(co);
            return co;
        }

        internal static void Stop(Coroutine co)
        {
            // A stopped coroutine does not resume the coroutines waiting on it (as in Unity).
            co.m_Done = true;
            co.m_Owner.m_Coroutines.Remove(co);
        }

        static void Finish(Coroutine co)
        {
            Stop(co);
            co.m_Completed = true;
            foreach (var w in co.m_Waiters.ToArray())
                if (!w.m_Done && w.m_Wait == Coroutine.Wait.Coroutine) Advance(w);
            co.m_Waiters.Clear();
        }

        static string Describe(Coroutine co)
        {
            string n = co.m_Root.GetType().Name;
            int a = n.IndexOf('<'), b = n.IndexOf('>');
            return $"{co.m_Owner.GetType().Name}.{(a >= 0 && b > a ? n.Substring(a + 1, b - a - 1) : n)} (coroutine)";
        }

        /// <summary>Runs the coroutine until it yields something that waits, or ends.</summary>
        static void Advance(Coroutine co)
        {
            while (!co.m_Done)
            {
                var top = co.m_Stack.Peek();
                bool more;
                object cur;
                try
                {
                    more = top.MoveNext();
                    cur = more ? top.Current : null;
                }
                catch (Exception ex)
                {
                    Engine.LogException(Describe(co), ex);
                    Stop(co);
                    return;
                }
                if (co.m_Done) return; // stopped from inside
                if (!more)
                {
                    co.m_Stack.Pop();
                    if (co.m_Stack.Count == 0) { Finish(co); return; }
                    continue;
                }
                co.m_Frame = Time.frameCount;
                switch (cur)
                {
                    case WaitForSeconds w:
                        co.m_Wait = Coroutine.Wait.Seconds;
                        co.m_Until = Time.s_Time + w.m_Seconds;
                        return;
                    case WaitForFixedUpdate _:
                        co.m_Wait = Coroutine.Wait.Fixed;
                        return;
                    case Coroutine c:
                        if (c.m_Completed) continue;
                        co.m_Wait = Coroutine.Wait.Coroutine;
                        c.m_Waiters.Add(co);
                        return;
                    case IEnumerator e:
                        co.m_Stack.Push(e);
                        continue;
                    default:
                        co.m_Wait = Coroutine.Wait.Frame;
                        return;
                }
            }
        }

        /// <summary>The pass after Update: resumes coroutines whose null/WaitForSeconds/custom wait is over.</summary>
        internal static void RunPass()
        {
            int frame = Time.frameCount;
            foreach (var co in s_All.ToArray())
            {
                if (co.m_Done || co.m_Frame >= frame) continue;
                if (co.m_Wait == Coroutine.Wait.Frame || (co.m_Wait == Coroutine.Wait.Seconds && Time.s_Time + 1e-6 >= co.m_Until))
                    Advance(co);
            }
            s_All.RemoveAll(c => c.m_Done);
        }

        /// <summary>After each physics step: resumes coroutines waiting on WaitForFixedUpdate.</summary>
        internal static void ResumeFixed()
        {
            foreach (var co in s_All.ToArray())
                if (!co.m_Done && co.m_Wait == Coroutine.Wait.Fixed) Advance(co);
        }

        internal static void Reset()
        {
            foreach (var co in s_All) co.m_Done = true;
            s_All.Clear();
        }
    }
}

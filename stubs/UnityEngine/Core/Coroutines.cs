// Stand-in for the engine's coroutine scheduler, yield instructions and MonoBehaviour.Invoke. A yielded
// CustomYieldInstruction is asked keepWaiting once a frame after Update, from the frame after the yield.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public partial class YieldInstruction
    {
    }

    public sealed partial class WaitForSeconds
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed partial class WaitForFixedUpdate
    {
    }

    public sealed partial class WaitForEndOfFrame
    {
    }

    public abstract partial class CustomYieldInstruction
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public partial class WaitForSecondsRealtime
    {
        private float m_WaitUntilTime = -1f;

        public WaitForSecondsRealtime(float time) { waitTime = time; }

        public float waitTime { get; set; }

        public override bool keepWaiting
        {
            get
            {
                if (m_WaitUntilTime < 0f)
                {
                    m_WaitUntilTime = Time.realtimeSinceStartup + waitTime;
                }
                bool wait = Time.realtimeSinceStartup < m_WaitUntilTime;
                if (!wait)
                {
                    m_WaitUntilTime = -1f;
                }
                return wait;
            }
        }

        public override void Reset() { m_WaitUntilTime = -1f; }
    }

    public sealed partial class WaitUntil
    {
        private readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting { get { return !m_Predicate(); } }
    }

    public sealed partial class WaitWhile
    {
        private readonly Func<bool> m_Predicate;
        public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting { get { return m_Predicate(); } }
    }

    public sealed partial class Coroutine
    {
        internal enum Wait
        {
            None,
            NextFrame,
            Seconds,
            FixedUpdate,
            EndOfFrame,
            Coroutine,
            AsyncOp
        }

        internal MonoBehaviour m_Owner;
        internal string m_MethodName;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal bool m_Finished;
        internal Wait m_Wait;
        internal int m_YieldFrame;
        internal double m_ResumeTime;
        internal Coroutine m_WaitFor;
        internal AsyncOperation m_WaitOp;
        internal readonly List<Coroutine> m_Waiters = new List<Coroutine>();
        internal bool m_Running;

        internal Coroutine()
        {
        }
    }

    internal static class Coroutines
    {
        private static readonly List<Coroutine> s_All = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (owner.m_Destroyed || owner.m_GameObject == null)
            {
                return null;
            }
            if (!owner.m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine();
            c.m_Owner = owner;
            c.m_MethodName = methodName;
            c.m_Stack.Push(routine);
            s_All.Add(c);
            Advance(c);
            return c;
        }

        // Runs the coroutine until its next wait (or its end).
        private static void Advance(Coroutine c)
        {
            if (c.m_Finished || c.m_Running)
            {
                return;
            }
            c.m_Running = true;
            try
            {
                while (!c.m_Finished)
                {
                    IEnumerator top = c.m_Stack.Peek();
                    bool more;
                    try
                    {
                        more = top.MoveNext();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e, c.m_Owner);
                        Finish(c);
                        return;
                    }
                    if (c.m_Finished)
                    {
                        return;
                    }
                    if (!more)
                    {
                        c.m_Stack.Pop();
                        if (c.m_Stack.Count == 0)
                        {
                            Finish(c);
                            return;
                        }
                        continue;
                    }
                    object current = top.Current;
                    if (current == null)
                    {
                        SetWait(c, Coroutine.Wait.NextFrame);
                        return;
                    }
                    WaitForSeconds wfs = current as WaitForSeconds;
                    if (wfs != null)
                    {
                        SetWait(c, Coroutine.Wait.Seconds);
                        c.m_ResumeTime = Time.s_Time + wfs.m_Seconds;
                        return;
                    }
                    if (current is WaitForFixedUpdate)
                    {
                        SetWait(c, Coroutine.Wait.FixedUpdate);
                        return;
                    }
                    if (current is WaitForEndOfFrame)
                    {
                        SetWait(c, Coroutine.Wait.EndOfFrame);
                        return;
                    }
                    Coroutine other = current as Coroutine;
                    if (other != null)
                    {
                        if (other.m_Finished || other == c)
                        {
                            continue;
                        }
                        SetWait(c, Coroutine.Wait.Coroutine);
                        c.m_WaitFor = other;
                        other.m_Waiters.Add(c);
                        return;
                    }
                    AsyncOperation op = current as AsyncOperation;
                    if (op != null)
                    {
                        if (op.isDone)
                        {
                            SetWait(c, Coroutine.Wait.NextFrame);
                            return;
                        }
                        SetWait(c, Coroutine.Wait.AsyncOp);
                        c.m_WaitOp = op;
                        return;
                    }
                    IEnumerator nested = current as IEnumerator;
                    if (nested != null)
                    {
                        c.m_Stack.Push(nested);
                        if (nested is CustomYieldInstruction)
                        {
                            // asked keepWaiting (its MoveNext) once a frame, from the next frame on
                            SetWait(c, Coroutine.Wait.NextFrame);
                            return;
                        }
                        continue;
                    }
                    SetWait(c, Coroutine.Wait.NextFrame);
                    return;
                }
            }
            finally
            {
                c.m_Running = false;
            }
        }

        private static void SetWait(Coroutine c, Coroutine.Wait wait)
        {
            c.m_Wait = wait;
            c.m_YieldFrame = Time.s_FrameCount;
            c.m_WaitFor = null;
            c.m_WaitOp = null;
        }

        private static void Finish(Coroutine c)
        {
            if (c.m_Finished)
            {
                return;
            }
            c.m_Finished = true;
            c.m_Wait = Coroutine.Wait.None;
            s_All.Remove(c);
            Coroutine[] waiters = c.m_Waiters.ToArray();
            c.m_Waiters.Clear();
            foreach (Coroutine w in waiters)
            {
                if (!w.m_Finished && w.m_Wait == Coroutine.Wait.Coroutine && w.m_WaitFor == c)
                {
                    w.m_Wait = Coroutine.Wait.None;
                    w.m_WaitFor = null;
                    Advance(w);
                }
            }
        }

        private static void Kill(Coroutine c)
        {
            if (c.m_Finished)
            {
                return;
            }
            c.m_Finished = true;
            c.m_Wait = Coroutine.Wait.None;
            s_All.Remove(c);
            if (c.m_WaitFor != null)
            {
                c.m_WaitFor.m_Waiters.Remove(c);
            }
            // whoever waited on a stopped coroutine waits forever, as in the engine
        }

        /// <summary>
        /// The owner argument is ignored, so any coroutine passed here is stopped, whichever
        /// behaviour started it. Unity's StopCoroutine stops only coroutines running on the
        /// behaviour it is called on.
        /// </summary>
        internal static void Stop(MonoBehaviour owner, Coroutine routine)
        {
            if (routine != null)
            {
                Kill(routine);
            }
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            for (int i = s_All.Count - 1; i >= 0; i--)
            {
                if (i < s_All.Count && ReferenceEquals(s_All[i].m_Owner, owner))
                {
                    Kill(s_All[i]);
                }
            }
        }

        private static bool OwnerAlive(Coroutine c)
        {
            MonoBehaviour o = c.m_Owner;
            if (o.m_Destroyed || o.m_GameObject == null || !o.m_GameObject.activeInHierarchy)
            {
                Kill(c);
                return false;
            }
            return true;
        }

        internal static void ResumeFixed()
        {
            foreach (Coroutine c in s_All.ToArray())
            {
                if (!c.m_Finished && c.m_Wait == Coroutine.Wait.FixedUpdate && OwnerAlive(c))
                {
                    c.m_Wait = Coroutine.Wait.None;
                    Advance(c);
                }
            }
        }

        internal static void ResumeFrame()
        {
            int frame = Time.s_FrameCount;
            foreach (Coroutine c in s_All.ToArray())
            {
                if (c.m_Finished || c.m_YieldFrame >= frame)
                {
                    continue;
                }
                bool resume = false;
                switch (c.m_Wait)
                {
                    case Coroutine.Wait.NextFrame:
                        resume = true;
                        break;
                    case Coroutine.Wait.Seconds:
                        resume = Time.s_Time >= c.m_ResumeTime - 1e-7;
                        break;
                    case Coroutine.Wait.AsyncOp:
                        resume = c.m_WaitOp == null || c.m_WaitOp.isDone;
                        break;
                }
                if (resume && OwnerAlive(c))
                {
                    c.m_Wait = Coroutine.Wait.None;
                    Advance(c);
                }
            }
        }

        internal static void ResumeEndOfFrame()
        {
            foreach (Coroutine c in s_All.ToArray())
            {
                if (!c.m_Finished && c.m_Wait == Coroutine.Wait.EndOfFrame && OwnerAlive(c))
                {
                    c.m_Wait = Coroutine.Wait.None;
                    Advance(c);
                }
            }
        }

        internal static void Clear()
        {
            foreach (Coroutine c in s_All.ToArray())
            {
                Kill(c);
            }
            s_All.Clear();
        }
    }

    internal static class Invokes
    {
        private sealed class Entry
        {
            public MonoBehaviour target;
            public string name;
            public double time;
            public float repeat;
            public bool cancelled;
        }

        private static readonly List<Entry> s_All = new List<Entry>();

        internal static void Add(MonoBehaviour target, string name, float delay, float repeat)
        {
            Entry e = new Entry();
            e.target = target;
            e.name = name;
            e.time = Time.s_Time + Math.Max(0f, delay);
            e.repeat = repeat;
            s_All.Add(e);
        }

        internal static void Cancel(MonoBehaviour target, string name)
        {
            for (int i = s_All.Count - 1; i >= 0; i--)
            {
                Entry e = s_All[i];
                if (ReferenceEquals(e.target, target) && (name == null || e.name == name))
                {
                    e.cancelled = true;
                    s_All.RemoveAt(i);
                }
            }
        }

        internal static void Run()
        {
            if (s_All.Count == 0)
            {
                return;
            }
            Entry[] entries = s_All.ToArray();
            foreach (Entry e in entries)
            {
                if (e.cancelled || e.time > Time.s_Time + 1e-7)
                {
                    continue;
                }
                if (e.target.m_Destroyed)
                {
                    e.cancelled = true;
                    s_All.Remove(e);
                    continue;
                }
                if (e.repeat < 0f)
                {
                    e.cancelled = true;
                    s_All.Remove(e);
                }
                else
                {
                    e.time = e.repeat > 0f ? e.time + e.repeat : Time.s_Time + Time.s_DeltaTime;
                }
                MethodInfo m = Messages.FindParameterless(e.target.GetType(), e.name);
                if (m == null)
                {
                    Debug.LogError("Trying to Invoke method: " + e.target.GetType().Name + "." + e.name + " couldn't be called.");
                    continue;
                }
                Messages.Invoke(e.target, m, null);
            }
        }

        internal static void Clear()
        {
            s_All.Clear();
        }
    }
}

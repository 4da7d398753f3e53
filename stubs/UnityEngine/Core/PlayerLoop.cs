// Stand-in for the engine's player loop: component lifecycle (Awake/OnEnable/Start/OnDisable/OnDestroy), the per-frame
// passes in the engine's order, and deferred destruction.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public partial class Component
    {
        // OnEnable was called and OnDisable not yet: the component takes part in the loop.
        [NonSerialized] internal bool m_Live;
    }

    internal static class PlayerLoop
    {
        private struct PendingDestroy
        {
            public Object target;
            public double time;
        }

        private static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        private static MonoBehaviour[] s_Snapshot;
        private static readonly List<MonoBehaviour> s_StartPending = new List<MonoBehaviour>();
        private static readonly List<PendingDestroy> s_Destroys = new List<PendingDestroy>();
        private static long s_Serial;

        // ---- registration ----

        private static int Compare(MonoBehaviour a, MonoBehaviour b)
        {
            // Scripts with the same execution order run in the order they were registered, by
            // serial; Unity makes no promise about the order of such scripts, so tests here can
            // depend on an order the engine does not guarantee.
            if (a.m_Order != b.m_Order) return a.m_Order < b.m_Order ? -1 : 1;
            return a.m_Serial.CompareTo(b.m_Serial);
        }

        private static void Register(MonoBehaviour mb)
        {
            mb.m_Serial = ++s_Serial;
            mb.m_Order = Messages.GetLoopMethods(mb.GetType()).order;
            int lo = 0;
            int hi = s_Behaviours.Count;
            while (lo < hi)
            {
                int mid = (lo + hi) / 2;
                if (Compare(s_Behaviours[mid], mb) <= 0) lo = mid + 1;
                else hi = mid;
            }
            s_Behaviours.Insert(lo, mb);
            s_Snapshot = null;
        }

        private static void Unregister(MonoBehaviour mb)
        {
            if (s_Behaviours.Remove(mb))
            {
                s_Snapshot = null;
            }
        }

        private static MonoBehaviour[] Snapshot()
        {
            if (s_Snapshot == null)
            {
                s_Snapshot = s_Behaviours.ToArray();
            }
            return s_Snapshot;
        }

        // ---- adding components ----

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (Object.IsDead(go))
            {
                throw new MissingReferenceException("The object of type 'GameObject' has been destroyed but you are still trying to access it.");
            }
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type.IsInterface)
            {
                Debug.LogError("AddComponent asking for invalid type " + (type == null ? "null" : type.FullName));
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(type))
            {
                return ReplaceTransform(go, type);
            }
            if (Attribute.IsDefined(type, typeof(DisallowMultipleComponent), true))
            {
                if (go.GetComponent(type) != null)
                {
                    Debug.LogWarning("Can't add component '" + type.Name + "' to " + go.name + " because such a component is already added to the game object!");
                    return null;
                }
            }
            foreach (RequireComponent req in (RequireComponent[])Attribute.GetCustomAttributes(type, typeof(RequireComponent), true))
            {
                AddRequired(go, req.m_Type0);
                AddRequired(go, req.m_Type1);
                AddRequired(go, req.m_Type2);
            }
            Component c;
            try
            {
                c = (Component)Activator.CreateInstance(type, true);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
            Attach(go, c);
            if (go.activeInHierarchy)
            {
                Activate(c);
            }
            return c;
        }

        private static void AddRequired(GameObject go, Type t)
        {
            if (t == null || t.IsAbstract || t.IsInterface || !typeof(Component).IsAssignableFrom(t))
            {
                return;
            }
            if (go.GetComponent(t) == null)
            {
                AddComponent(go, t);
            }
        }

        // Attaches a component without running its messages (Instantiate activates the copies later).
        internal static void Attach(GameObject go, Component c)
        {
            c.m_GameObject = go;
            go.m_Components.Add(c);
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null)
            {
                Register(mb);
            }
        }

        private static Component ReplaceTransform(GameObject go, Type type)
        {
            Transform old = go.m_Transform;
            if (old.GetType() == type || type.IsAssignableFrom(old.GetType()))
            {
                return old;
            }
            Transform t = (Transform)Activator.CreateInstance(type, true);
            t.m_GameObject = go;
            t.m_LocalPosition = old.m_LocalPosition;
            t.m_LocalRotation = old.m_LocalRotation;
            t.m_LocalScale = old.m_LocalScale;
            t.m_Parent = old.m_Parent;
            if (old.m_Parent != null)
            {
                int index = old.m_Parent.m_Children.IndexOf(old);
                old.m_Parent.m_Children[index] = t;
            }
            foreach (Transform child in old.m_Children)
            {
                child.m_Parent = t;
                t.m_Children.Add(child);
            }
            old.m_Children.Clear();
            old.m_Destroyed = true;
            int ci = go.m_Components.IndexOf(old);
            go.m_Components[ci] = t;
            go.m_Transform = t;
            if (go.activeInHierarchy)
            {
                Activate(t);
            }
            return t;
        }

        // ---- lifecycle ----

        private static void Activate(Component c)
        {
            if (c.m_Destroyed)
            {
                return;
            }
            if (!c.m_Awoken)
            {
                c.m_Awoken = true;
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null)
                {
                    Messages.CallLoop(mb, Messages.GetLoopMethods(mb.GetType()).awake);
                }
                else
                {
                    Guard(c.EngineAwake);
                }
            }
            ApplyEnabled(c);
        }

        private static void Guard(Action a)
        {
            try
            {
                a();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        // Brings m_Live in line with (active in hierarchy && enabled), calling OnEnable/OnDisable.
        internal static void ApplyEnabled(Component c)
        {
            if (c.m_Destroyed || c.m_GameObject == null)
            {
                return;
            }
            bool want = c.m_Awoken && c.m_GameObject.activeInHierarchy && c.IsEnabledForLoop;
            if (want == c.m_Live)
            {
                return;
            }
            c.m_Live = want;
            MonoBehaviour mb = c as MonoBehaviour;
            if (want)
            {
                if (mb != null)
                {
                    if (!mb.m_Started && !mb.m_StartQueued)
                    {
                        mb.m_StartQueued = true;
                        s_StartPending.Add(mb);
                    }
                    Messages.CallLoop(mb, Messages.GetLoopMethods(mb.GetType()).onEnable);
                }
                else
                {
                    Guard(c.EngineEnable);
                }
            }
            else
            {
                if (mb != null)
                {
                    Messages.CallLoop(mb, Messages.GetLoopMethods(mb.GetType()).onDisable);
                }
                else
                {
                    Guard(c.EngineDisable);
                }
            }
        }

        internal static void OnBehaviourEnabledChanged(Behaviour b)
        {
            if (b.m_GameObject == null || !b.m_Awoken)
            {
                return;
            }
            ApplyEnabled(b);
        }

        // Re-evaluates activation of go and its children after SetActive or a parent change.
        internal static void RefreshActivation(GameObject go)
        {
            if (go.m_Destroyed)
            {
                return;
            }
            bool active = go.activeInHierarchy;
            bool was = go.m_ActiveInHierarchyCached;
            go.m_ActiveInHierarchyCached = active;
            if (active)
            {
                Component[] comps = go.m_Components.ToArray();
                for (int i = 0; i < comps.Length; i++)
                {
                    if (!go.activeInHierarchy) break;
                    Activate(comps[i]);
                }
            }
            else
            {
                Component[] comps = go.m_Components.ToArray();
                for (int i = 0; i < comps.Length; i++)
                {
                    ApplyEnabled(comps[i]);
                }
                if (was)
                {
                    for (int i = 0; i < comps.Length; i++)
                    {
                        MonoBehaviour mb = comps[i] as MonoBehaviour;
                        if (mb != null) Coroutines.StopAll(mb);
                    }
                }
            }
            Transform[] children = go.m_Transform.m_Children.ToArray();
            for (int i = 0; i < children.Length; i++)
            {
                RefreshActivation(children[i].m_GameObject);
            }
        }

        // Hook for other stand-ins that follow hierarchy changes (e.g. UI layout); nothing to do here.
        internal static event Action<Transform> ParentChanged;

        internal static void NotifyParentChanged(Transform t)
        {
            Action<Transform> handler = ParentChanged;
            if (handler != null) handler(t);
        }

        // Activates a freshly built hierarchy (Instantiate's copies): Awake and OnEnable now if active.
        internal static void ActivateHierarchy(GameObject root)
        {
            RefreshActivation(root);
        }

        // ---- the frame ----

        internal static void RunStarts()
        {
            while (s_StartPending.Count > 0)
            {
                List<MonoBehaviour> batch = new List<MonoBehaviour>(s_StartPending);
                s_StartPending.Clear();
                batch.Sort(Compare);
                foreach (MonoBehaviour mb in batch)
                {
                    mb.m_StartQueued = false;
                    if (mb.m_Started || mb.m_Destroyed || !mb.m_Live)
                    {
                        continue;
                    }
                    mb.m_Started = true;
                    MethodInfo start = Messages.GetLoopMethods(mb.GetType()).start;
                    if (start != null)
                    {
                        object result = Messages.CallLoop(mb, start);
                        IEnumerator routine = result as IEnumerator;
                        if (routine != null && !mb.m_Destroyed && mb.m_GameObject.activeInHierarchy)
                        {
                            Coroutines.Start(mb, routine, "Start");
                        }
                    }
                }
            }
        }

        internal enum Pass
        {
            FixedUpdate,
            Update,
            LateUpdate
        }

        internal static void RunPass(Pass pass)
        {
            MonoBehaviour[] all = Snapshot();
            for (int i = 0; i < all.Length; i++)
            {
                MonoBehaviour mb = all[i];
                if (!mb.m_Live || !mb.m_Started || mb.m_Destroyed)
                {
                    continue;
                }
                LoopMethods lm = Messages.GetLoopMethods(mb.GetType());
                MethodInfo m = pass == Pass.Update ? lm.update : pass == Pass.FixedUpdate ? lm.fixedUpdate : lm.lateUpdate;
                if (m != null)
                {
                    Messages.CallLoop(mb, m);
                }
            }
        }

        internal static void RunFrame()
        {
            Time.BeginFrame();
            SceneManagement.SceneRegistry.ProcessPending();
            RunStarts();
            while (Time.NextFixedStep())
            {
                Time.s_InFixedTimeStep = true;
                try
                {
                    RunStarts();
                    RunPass(Pass.FixedUpdate);
                    EngineHost.RaiseFixedStep();
                    Coroutines.ResumeFixed();
                }
                finally
                {
                    Time.s_InFixedTimeStep = false;
                }
            }
            EngineHost.RaiseFrameUpdate();
            RunStarts();
            RunPass(Pass.Update);
            Invokes.Run();
            Coroutines.ResumeFrame();
            RunPass(Pass.LateUpdate);
            Coroutines.ResumeEndOfFrame();
            ProcessDestroys();
        }

        // ---- destruction ----

        internal static void QueueDestroy(Object obj, float t)
        {
            double when = Time.s_Time + (t > 0f ? t : 0f);
            s_Destroys.Add(new PendingDestroy { target = obj, time = when });
        }

        internal static void ProcessDestroys()
        {
            if (s_Destroys.Count == 0)
            {
                return;
            }
            List<PendingDestroy> due = new List<PendingDestroy>();
            for (int i = s_Destroys.Count - 1; i >= 0; i--)
            {
                if (s_Destroys[i].time <= Time.s_Time + 1e-9)
                {
                    due.Add(s_Destroys[i]);
                    s_Destroys.RemoveAt(i);
                }
            }
            due.Reverse();
            foreach (PendingDestroy p in due)
            {
                if (!Object.IsDead(p.target))
                {
                    DestroyNow(p.target);
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            GameObject go = obj as GameObject;
            if (go != null)
            {
                DestroyGameObject(go, true);
                return;
            }
            Component c = obj as Component;
            if (c != null)
            {
                if (c is Transform)
                {
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    return;
                }
                DestroyComponent(c);
                if (c.m_GameObject != null)
                {
                    c.m_GameObject.m_Components.Remove(c);
                }
                return;
            }
            ScriptableObject so = obj as ScriptableObject;
            if (so != null)
            {
                so.DestroyAsset();
                return;
            }
            obj.m_Destroyed = true;
            try
            {
                obj.OnObjectDestroyed();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        private static void DestroyComponent(Component c)
        {
            if (c.m_Destroyed)
            {
                return;
            }
            if (c.m_Live)
            {
                c.m_Live = false;
                MonoBehaviour mbd = c as MonoBehaviour;
                if (mbd != null) Messages.CallLoop(mbd, Messages.GetLoopMethods(mbd.GetType()).onDisable);
                else Guard(c.EngineDisable);
            }
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null)
            {
                Coroutines.StopAll(mb);
                Invokes.Cancel(mb, null);
                if (mb.m_Awoken)
                {
                    Messages.CallLoop(mb, Messages.GetLoopMethods(mb.GetType()).onDestroy);
                }
                Unregister(mb);
            }
            else if (c.m_Awoken)
            {
                Guard(c.EngineDestroy);
            }
            c.m_Destroyed = true;
            try
            {
                c.OnObjectDestroyed();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        internal static void DestroyGameObject(GameObject go, bool detach)
        {
            if (go.m_Destroyed)
            {
                return;
            }
            // disable the whole subtree first, then destroy
            DisableSubtree(go);
            DestroySubtree(go);
            if (detach && go.m_Transform.m_Parent != null)
            {
                go.m_Transform.m_Parent.m_Children.Remove(go.m_Transform);
            }
        }

        private static void DisableSubtree(GameObject go)
        {
            go.m_ActiveInHierarchyCached = false;
            foreach (Component c in go.m_Components.ToArray())
            {
                if (c.m_Live && !c.m_Destroyed)
                {
                    c.m_Live = false;
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb != null) Messages.CallLoop(mb, Messages.GetLoopMethods(mb.GetType()).onDisable);
                    else Guard(c.EngineDisable);
                }
            }
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
            {
                DisableSubtree(child.m_GameObject);
            }
        }

        private static void DestroySubtree(GameObject go)
        {
            if (go.m_Destroyed)
            {
                return;
            }
            foreach (Component c in go.m_Components.ToArray())
            {
                if (!(c is Transform))
                {
                    DestroyComponent(c);
                }
            }
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
            {
                DestroySubtree(child.m_GameObject);
            }
            go.m_Transform.m_Destroyed = true;
            go.m_Destroyed = true;
            GameObject.s_All.Remove(go);
            try
            {
                go.OnObjectDestroyed();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        // ---- reset (tests) ----

        internal static void Reset()
        {
            foreach (GameObject go in GameObject.s_All.ToArray())
            {
                if (!go.m_Destroyed && go.m_Transform.m_Parent == null)
                {
                    DestroyGameObject(go, true);
                }
            }
            foreach (GameObject go in GameObject.s_All.ToArray())
            {
                if (!go.m_Destroyed)
                {
                    DestroyGameObject(go, true);
                }
            }
            GameObject.s_All.Clear();
            s_Behaviours.Clear();
            s_Snapshot = null;
            s_StartPending.Clear();
            s_Destroys.Clear();
            Coroutines.Clear();
            Invokes.Clear();
        }
    }
}

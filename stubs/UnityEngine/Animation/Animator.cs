// Stand-in for the engine's Animator: parameters, the current state per layer advancing with time, cross-fades,
// layer weights and StateMachineBehaviour calls. No pose is computed (no curves are kept).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public partial class Animator : Behaviour
    {
        private sealed class StateRun
        {
            public int fullPath;
            public int shortName;
            public string name;
            public AnimatorStateDefinition definition;
            public float time;

            public float Length
            {
                get
                {
                    if (definition == null)
                    {
                        return 1f;
                    }
                    if (definition.clip != null)
                    {
                        return Math.Max(0.0001f, definition.clip.length);
                    }
                    return Math.Max(0.0001f, definition.length);
                }
            }
        }

        private sealed class LayerRun
        {
            public string name;
            public float weight;
            public StateRun current;
            public StateRun next;
            public float fadeDuration;
            public float fadeTime;
            public bool fixedDuration;
            public readonly List<KeyValuePair<StateRun, bool>> pending = new List<KeyValuePair<StateRun, bool>>(); // state, entered?
        }

        private sealed class Parameter
        {
            public string name;
            public AnimatorControllerParameterType type;
            public float f;
            public int i;
            public bool b;
        }

        private static readonly List<Animator> all = new List<Animator>();
        private static readonly HashSet<Animator> known = new HashSet<Animator>(new RefComparer());
        private static bool hooked;

        private RuntimeAnimatorController controller;
        [NonSerialized] private readonly Dictionary<int, Parameter> parameterTable = new Dictionary<int, Parameter>();
        [NonSerialized] private readonly List<Parameter> parameterOrder = new List<Parameter>();
        [NonSerialized] private List<LayerRun> layers;

        private sealed class RefComparer : IEqualityComparer<Animator>
        {
            public bool Equals(Animator x, Animator y)
            {
                return ReferenceEquals(x, y);
            }

            public int GetHashCode(Animator obj)
            {
                return RuntimeHelpers.GetHashCode(obj);
            }
        }

        public Animator()
        {
            Register(this);
        }

        internal override void EngineEnable()
        {
            base.EngineEnable();
            Register(this);
            if (!keepAnimatorControllerStateOnDisable || layers == null)
            {
                Bind();
            }
        }

        private static void Register(Animator animator)
        {
            if (!hooked)
            {
                hooked = true;
                EngineHost.FrameUpdate += AdvanceAll;
                EngineHost.ResetHooks += ResetAll;
            }
            if (known.Add(animator))
            {
                all.Add(animator);
            }
        }

        private static void ResetAll()
        {
            all.Clear();
            known.Clear();
        }

        private static void AdvanceAll()
        {
            for (int i = all.Count - 1; i >= 0; i--)
            {
                if (all[i] == null)
                {
                    known.Remove(all[i]);
                    all.RemoveAt(i);
                }
            }
            Animator[] list = all.ToArray();
            for (int i = 0; i < list.Length; i++)
            {
                Animator a = list[i];
                if (a == null || !a.enabled || !a.gameObject.activeInHierarchy || a.controller == null)
                {
                    continue;
                }
                // Only UnscaledTime changes the step here; AnimatePhysics is advanced in this
                // frame update with Time.deltaTime. The engine steps such animators in the physics
                // loop instead.
                float dt = a.updateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
                a.Advance(dt);
            }
        }

        /// <summary>Animator.StringToHash: the CRC-32 of the name.</summary>
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            if (name != null)
            {
                for (int i = 0; i < name.Length; i++)
                {
                    char ch = name[i];
                    if (ch < 0x80)
                    {
                        crc = Crc(crc, (byte)ch);
                    }
                    else
                    {
                        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(ch.ToString());
                        for (int k = 0; k < bytes.Length; k++)
                        {
                            crc = Crc(crc, bytes[k]);
                        }
                    }
                }
            }
            return (int)(crc ^ 0xFFFFFFFFu);
        }

        private static uint Crc(uint crc, byte b)
        {
            crc ^= b;
            for (int k = 0; k < 8; k++)
            {
                crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return crc;
        }

        // ---- settings ----

        public float speed { get; set; } = 1f;

        public AnimatorUpdateMode updateMode { get; set; }

        public bool keepAnimatorControllerStateOnDisable { get; set; }

        public bool isInitialized
        {
            get { return controller != null && layers != null; }
        }

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return controller; }
            set
            {
                controller = value;
                Bind();
            }
        }

        public int layerCount
        {
            get { return controller != null ? controller.Layers.Count : 0; }
        }

        public AnimatorControllerParameter[] parameters
        {
            get
            {
                AnimatorControllerParameter[] result = new AnimatorControllerParameter[parameterOrder.Count];
                for (int i = 0; i < result.Length; i++)
                {
                    Parameter p = parameterOrder[i];
                    result[i] = new AnimatorControllerParameter { name = p.name, type = p.type, defaultBool = p.b, defaultFloat = p.f, defaultInt = p.i };
                }
                return result;
            }
        }

        // ---- binding ----

        private void Bind()
        {
            parameterTable.Clear();
            parameterOrder.Clear();
            layers = null;
            if (controller == null)
            {
                return;
            }
            foreach (AnimatorControllerParameter def in controller.Parameters)
            {
                Parameter p = new Parameter { name = def.name, type = def.type, f = def.defaultFloat, i = def.defaultInt, b = def.defaultBool };
                parameterTable[StringToHash(def.name)] = p;
                parameterOrder.Add(p);
            }
            layers = new List<LayerRun>();
            List<AnimatorLayerDefinition> defs = controller.Layers;
            for (int i = 0; i < defs.Count; i++)
            {
                LayerRun run = new LayerRun { name = defs[i].name, weight = i == 0 ? 1f : defs[i].defaultWeight };
                if (defs[i].defaultState != null)
                {
                    run.current = MakeRun(i, StringToHash(defs[i].defaultState));
                    run.pending.Add(new KeyValuePair<StateRun, bool>(run.current, true));
                }
                layers.Add(run);
            }
        }

        private bool OpenStates(int layer)
        {
            // A layer that lists no states is open: MakeRun builds a state for any hash there,
            // HasState is true for every id, and Go never warns. In Unity, HasState is false for a
            // state the layer doesn't have, and Play only logs that the state could not be found.
            return controller == null || layer < 0 || layer >= controller.Layers.Count || controller.Layers[layer].states.Count == 0;
        }

        private AnimatorStateDefinition FindState(int layer, int hash, out int fullPath, out int shortName)
        {
            fullPath = hash;
            shortName = hash;
            if (controller == null || layer < 0 || layer >= controller.Layers.Count)
            {
                return null;
            }
            AnimatorLayerDefinition l = controller.Layers[layer];
            foreach (AnimatorStateDefinition s in l.states)
            {
                int sh = StringToHash(s.name);
                int fp = StringToHash(l.name + "." + s.name);
                if (sh == hash || fp == hash)
                {
                    fullPath = fp;
                    shortName = sh;
                    return s;
                }
            }
            return null;
        }

        private StateRun MakeRun(int layer, int hash)
        {
            int fullPath, shortName;
            AnimatorStateDefinition def = FindState(layer, hash, out fullPath, out shortName);
            if (def == null && !OpenStates(layer))
            {
                return null;
            }
            if (def == null)
            {
                // An open controller: the full path is the name's hash under the layer when the name is known.
                string name;
                if (knownNames.TryGetValue(hash, out name) && name.IndexOf('.') < 0)
                {
                    fullPath = StringToHash(controller.Layers[layer].name + "." + name);
                }
            }
            StateRun run = new StateRun { fullPath = fullPath, shortName = shortName, definition = def };
            run.name = def != null ? def.name : null;
            return run;
        }

        private static readonly Dictionary<int, string> knownNames = new Dictionary<int, string>();

        private static int Remember(string name)
        {
            int h = StringToHash(name);
            knownNames[h] = name;
            return h;
        }

        public bool HasState(int layerIndex, int stateID)
        {
            if (controller == null || layerIndex < 0 || layerIndex >= controller.Layers.Count)
            {
                return false;
            }
            if (OpenStates(layerIndex))
            {
                return true;
            }
            int fp, sn;
            return FindState(layerIndex, stateID, out fp, out sn) != null;
        }

        // ---- parameters ----

        private Parameter Find(int id, AnimatorControllerParameterType type, string name, bool create)
        {
            Parameter p;
            if (parameterTable.TryGetValue(id, out p))
            {
                return p;
            }
            // With no controller, or one listing no parameters, setting an unknown parameter
            // creates it, and getting one that was never set gives false or 0 without a warning.
            // Unity keeps only the controller's parameters and warns that an unknown one does not
            // exist.
            bool open = controller == null || controller.Parameters.Count == 0;
            if (!create || !open)
            {
                if (!open)
                {
                    Debug.LogWarning("Parameter '" + (name ?? id.ToString()) + "' does not exist.");
                }
                return null;
            }
            string known;
            p = new Parameter { name = name ?? (knownNames.TryGetValue(id, out known) ? known : id.ToString()), type = type };
            parameterTable[id] = p;
            parameterOrder.Add(p);
            return p;
        }

        public void SetBool(string name, bool value)
        {
            SetBool(Remember(name), value, name);
        }

        public void SetBool(int id, bool value)
        {
            SetBool(id, value, null);
        }

        private void SetBool(int id, bool value, string name)
        {
            Parameter p = Find(id, AnimatorControllerParameterType.Bool, name, true);
            if (p != null)
            {
                p.b = value;
            }
        }

        public bool GetBool(string name)
        {
            return GetBool(StringToHash(name));
        }

        public bool GetBool(int id)
        {
            Parameter p = Find(id, AnimatorControllerParameterType.Bool, null, false);
            return p != null && p.b;
        }

        public void SetFloat(string name, float value)
        {
            SetFloat(Remember(name), value, name);
        }

        public void SetFloat(int id, float value)
        {
            SetFloat(id, value, null);
        }

        private void SetFloat(int id, float value, string name)
        {
            Parameter p = Find(id, AnimatorControllerParameterType.Float, name, true);
            if (p != null)
            {
                p.f = value;
            }
        }

        public float GetFloat(string name)
        {
            return GetFloat(StringToHash(name));
        }

        public float GetFloat(int id)
        {
            Parameter p = Find(id, AnimatorControllerParameterType.Float, null, false);
            return p != null ? p.f : 0f;
        }

        public void SetInteger(string name, int value)
        {
            SetInteger(Remember(name), value, name);
        }

        private void SetInteger(int id, int value, string name)
        {
            Parameter p = Find(id, AnimatorControllerParameterType.Int, name, true);
            if (p != null)
            {
                p.i = value;
            }
        }

        public int GetInteger(string name)
        {
            return GetInteger(StringToHash(name));
        }

        public int GetInteger(int id)
        {
            Parameter p = Find(id, AnimatorControllerParameterType.Int, null, false);
            return p != null ? p.i : 0;
        }

        public void SetTrigger(string name)
        {
            SetTrigger(Remember(name), name);
        }

        public void SetTrigger(int id)
        {
            SetTrigger(id, null);
        }

        private void SetTrigger(int id, string name)
        {
            Parameter p = Find(id, AnimatorControllerParameterType.Trigger, name, true);
            if (p != null)
            {
                p.b = true;
            }
        }

        public void ResetTrigger(string name)
        {
            ResetTrigger(StringToHash(name));
        }

        public void ResetTrigger(int id)
        {
            Parameter p;
            if (parameterTable.TryGetValue(id, out p))
            {
                p.b = false;
            }
        }

        // ---- layers ----

        private LayerRun Layer(int index)
        {
            if (layers == null || index < 0 || index >= layers.Count)
            {
                return null;
            }
            return layers[index];
        }

        public float GetLayerWeight(int layerIndex)
        {
            LayerRun l = Layer(layerIndex);
            return l != null ? l.weight : 0f;
        }

        public void SetLayerWeight(int layerIndex, float weight)
        {
            LayerRun l = Layer(layerIndex);
            if (l != null && layerIndex > 0)
            {
                l.weight = weight;
            }
        }

        // ---- playing states ----

        public void Play(string stateName)
        {
            Play(Remember(stateName), -1, float.NegativeInfinity);
        }

        public void Play(string stateName, int layer)
        {
            Play(Remember(stateName), layer, float.NegativeInfinity);
        }

        public void Play(string stateName, int layer, float normalizedTime)
        {
            Play(Remember(stateName), layer, normalizedTime);
        }

        public void Play(int stateNameHash)
        {
            Play(stateNameHash, -1, float.NegativeInfinity);
        }

        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            Go(stateNameHash, layer, normalizedTime, false, 0f, 0f);
        }

        public void CrossFade(string stateName, float normalizedTransitionDuration)
        {
            CrossFade(Remember(stateName), normalizedTransitionDuration, -1, float.NegativeInfinity, 0f);
        }

        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer)
        {
            CrossFade(Remember(stateName), normalizedTransitionDuration, layer, float.NegativeInfinity, 0f);
        }

        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer, float normalizedTimeOffset)
        {
            CrossFade(Remember(stateName), normalizedTransitionDuration, layer, normalizedTimeOffset, 0f);
        }

        public void CrossFade(int stateHashName, float normalizedTransitionDuration, int layer, float normalizedTimeOffset, float normalizedTransitionTime)
        {
            Go(stateHashName, layer, normalizedTimeOffset, false, normalizedTransitionDuration, normalizedTransitionTime);
        }

        private void Go(int hash, int layer, float offset, bool fixedTime, float duration, float transitionTime)
        {
            if (layers == null)
            {
                if (controller == null)
                {
                    Debug.LogWarning("Animator is not playing an AnimatorController");
                    return;
                }
                Bind();
            }
            int index = layer;
            if (index < 0)
            {
                index = 0;
                for (int i = 0; i < layers.Count; i++)
                {
                    int fp, sn;
                    if (FindState(i, hash, out fp, out sn) != null)
                    {
                        index = i;
                        break;
                    }
                }
            }
            LayerRun l = Layer(index);
            if (l == null)
            {
                return;
            }
            StateRun run = MakeRun(index, hash);
            if (run == null)
            {
                Debug.LogWarning("Animator.GotoState: State could not be found");
                return;
            }
            if (!float.IsNegativeInfinity(offset))
            {
                run.time = fixedTime ? offset : offset * run.Length;
            }
            else if (duration <= 0f && l.current != null && l.current.fullPath == run.fullPath)
            {
                // Play of the state that is already playing, without a time, keeps it going.
                return;
            }
            if (duration > 0f && l.current != null)
            {
                if (l.next != null)
                {
                    Switch(l, l.next);
                }
                l.next = run;
                l.fadeDuration = duration;
                l.fadeTime = 0f;
                l.fixedDuration = fixedTime;
                l.pending.Add(new KeyValuePair<StateRun, bool>(run, true));
                return;
            }
            if (l.next != null)
            {
                l.pending.Add(new KeyValuePair<StateRun, bool>(l.next, false));
                l.next = null;
            }
            Switch(l, run);
            l.pending.Add(new KeyValuePair<StateRun, bool>(run, true));
        }

        private void Switch(LayerRun l, StateRun run)
        {
            if (l.current != null && !ReferenceEquals(l.current, run))
            {
                l.pending.Add(new KeyValuePair<StateRun, bool>(l.current, false));
            }
            l.current = run;
        }

        // ---- state queries ----

        private AnimatorStateInfo Info(StateRun run)
        {
            AnimatorStateInfo info = new AnimatorStateInfo();
            if (run == null)
            {
                return info;
            }
            float length = run.Length;
            info.m_FullPath = run.fullPath;
            info.m_ShortName = run.shortName;
            info.m_Tag = run.definition != null ? StringToHash(run.definition.tag) : 0;
            info.m_Length = length;
            info.m_Loop = run.definition == null || run.definition.loop;
            info.m_Speed = run.definition != null ? run.definition.speed : 1f;
            info.m_NormalizedTime = run.time / length;
            return info;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            LayerRun l = Layer(layerIndex);
            return Info(l != null ? l.current : null);
        }

        public bool IsInTransition(int layerIndex)
        {
            LayerRun l = Layer(layerIndex);
            return l != null && l.next != null;
        }

        private AnimatorClipInfo[] Clips(StateRun run, float weight)
        {
            if (run == null || run.definition == null || run.definition.clip == null)
            {
                return new AnimatorClipInfo[0];
            }
            AnimatorClipInfo info = new AnimatorClipInfo();
            info.m_Clip = controller.Resolve(run.definition.clip);
            info.m_Weight = weight;
            return new AnimatorClipInfo[] { info };
        }

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            LayerRun l = Layer(layerIndex);
            if (l == null)
            {
                return new AnimatorClipInfo[0];
            }
            return Clips(l.current, l.next != null && l.fadeDuration > 0f ? 1f - Math.Min(1f, l.fadeTime / l.fadeDuration) : 1f);
        }

        public void GetCurrentAnimatorClipInfo(int layerIndex, List<AnimatorClipInfo> clips)
        {
            clips.Clear();
            clips.AddRange(GetCurrentAnimatorClipInfo(layerIndex));
        }

        // ---- state scripts ----

        // ---- time ----

        /// <summary>Advances the states by deltaTime seconds (scaled by speed), as the engine does each frame.</summary>
        public void Update(float deltaTime)
        {
            if (layers == null)
            {
                if (controller == null)
                {
                    return;
                }
                Bind();
            }
            Advance(deltaTime);
        }

        private void Advance(float deltaTime)
        {
            if (layers == null)
            {
                return;
            }
            float dt = deltaTime * speed;
            for (int index = 0; index < layers.Count; index++)
            {
                LayerRun l = layers[index];
                ApplyTransitions(l, index);
                RunPending(l, index);
                if (l.current != null)
                {
                    float stateSpeed = l.current.definition != null ? l.current.definition.speed : 1f;
                    float before = l.current.time;
                    l.current.time += dt * stateSpeed;
                    FireEvents(l.current, before, l.current.time);
                }
                if (l.next != null)
                {
                    float stateSpeed = l.next.definition != null ? l.next.definition.speed : 1f;
                    l.next.time += dt * stateSpeed;
                    l.fadeTime += l.fixedDuration ? dt : dt / (l.current != null ? l.current.Length : 1f);
                    if (l.fadeTime >= l.fadeDuration)
                    {
                        StateRun next = l.next;
                        l.next = null;
                        Switch(l, next);
                        RunPending(l, index);
                    }
                }
                if (l.current != null)
                {
                    AnimatorStateInfo info = Info(l.current);
                    if (l.current.definition != null)
                    {
                        foreach (StateMachineBehaviour b in l.current.definition.behaviours.ToArray())
                        {
                            b.OnStateUpdate(this, info, index);
                        }
                    }
                }
            }
        }

        private void RunPending(LayerRun l, int index)
        {
            while (l.pending.Count > 0)
            {
                KeyValuePair<StateRun, bool> item = l.pending[0];
                l.pending.RemoveAt(0);
                if (item.Key.definition == null)
                {
                    continue;
                }
                AnimatorStateInfo info = Info(item.Key);
                foreach (StateMachineBehaviour b in item.Key.definition.behaviours.ToArray())
                {
                    if (item.Value)
                    {
                        b.OnStateEnter(this, info, index);
                    }
                    else
                    {
                        b.OnStateExit(this, info, index);
                    }
                }
            }
        }

        private void FireEvents(StateRun run, float from, float to)
        {
            if (run.definition == null || run.definition.clip == null || to <= from)
            {
                return;
            }
            AnimationClip clip = controller.Resolve(run.definition.clip);
            AnimationEvent[] events = clip.events;
            if (events.Length == 0)
            {
                return;
            }
            float length = Math.Max(0.0001f, clip.length);
            bool loop = run.definition.loop;
            int firstCycle = (int)Math.Floor(from / length);
            int lastCycle = (int)Math.Floor(to / length);
            if (!loop)
            {
                firstCycle = 0;
                lastCycle = 0;
            }
            for (int cycle = firstCycle; cycle <= lastCycle; cycle++)
            {
                for (int i = 0; i < events.Length; i++)
                {
                    float at = cycle * length + events[i].time;
                    if (at > from && at <= to || (from == 0f && at == 0f))
                    {
                        AnimationEvents.Fire(gameObject, events[i]);
                    }
                }
            }
        }
    }

    internal static class AnimationEvents
    {
        /// <summary>Calls the event's function on the object's scripts, with the parameter it takes.</summary>
        internal static void Fire(GameObject go, AnimationEvent e)
        {
            if (go == null || string.IsNullOrEmpty(e.functionName))
            {
                return;
            }
            // If no script has a method with that name, the event is dropped without any message.
            // Unity logs that the animation event has no receiver.
            MonoBehaviour[] scripts = go.GetComponents<MonoBehaviour>();
            for (int i = 0; i < scripts.Length; i++)
            {
                MonoBehaviour script = scripts[i];
                if (script == null)
                {
                    continue;
                }
                for (Type t = script.GetType(); t != null; t = t.BaseType)
                {
                    System.Reflection.MethodInfo m = null;
                    foreach (System.Reflection.MethodInfo candidate in t.GetMethods(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
                    {
                        if (candidate.Name == e.functionName && candidate.GetParameters().Length <= 1)
                        {
                            m = candidate;
                            break;
                        }
                    }
                    if (m == null)
                    {
                        continue;
                    }
                    System.Reflection.ParameterInfo[] ps = m.GetParameters();
                    object[] args = null;
                    if (ps.Length == 1)
                    {
                        Type pt = ps[0].ParameterType;
                        if (pt == typeof(AnimationEvent))
                        {
                            args = new object[] { e };
                        }
                        else if (pt == typeof(string))
                        {
                            args = new object[] { e.stringParameter };
                        }
                        else if (pt == typeof(float))
                        {
                            args = new object[] { e.floatParameter };
                        }
                        else if (pt == typeof(int))
                        {
                            args = new object[] { e.intParameter };
                        }
                        else if (pt.IsEnum)
                        {
                            args = new object[] { Enum.ToObject(pt, e.intParameter) };
                        }
                        else
                        {
                            args = new object[] { e.objectReferenceParameter };
                        }
                    }
                    try
                    {
                        m.Invoke(script, args);
                    }
                    catch (System.Reflection.TargetInvocationException ex)
                    {
                        Debug.LogException(ex.InnerException ?? ex);
                    }
                    break;
                }
            }
        }
    }
}

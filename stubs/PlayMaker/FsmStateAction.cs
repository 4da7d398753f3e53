// Stand-in for PlayMaker's action base classes (FsmStateAction, ComponentAction<T>, EaseFsmAction; the real library can't be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace HutongGames.PlayMaker
{
    /// <summary>
    /// Base of every action. The FSM calls Init and Awake once, OnPreprocess once, OnEnter when its state
    /// is entered, OnUpdate/OnFixedUpdate/OnLateUpdate each frame until Finish(), and OnExit on leaving.
    /// </summary>
    [Serializable]
    public abstract partial class FsmStateAction
    {
        private bool enabled = true;

        public string Name { get; set; }
        public Fsm Fsm { get; set; }
        public FsmState State { get; set; }
        public bool Finished { get; internal set; }
        public bool Active { get; internal set; }
        internal bool Entered { get; set; }
        public bool BlocksFinish { get; set; }

        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }

        public GameObject Owner
        {
            get { return Fsm == null ? null : Fsm.GameObject; }
        }

        protected FsmStateAction()
        {
            BlocksFinish = true;
        }

        public virtual void Init(FsmState state)
        {
            State = state;
            Fsm = state == null ? null : state.Fsm;
        }

        public virtual void Reset()
        {
        }

        public virtual void Awake()
        {
        }

        public virtual void OnPreprocess()
        {
        }

        public virtual void OnEnter()
        {
        }

        public virtual void OnUpdate()
        {
        }

        public virtual void OnFixedUpdate()
        {
        }

        public virtual void OnLateUpdate()
        {
        }

        public virtual void OnExit()
        {
        }

        public virtual void OnDrawActionGizmos()
        {
        }

        /// <summary>Marks the action finished: no more updates; the state finishes when all its actions have.</summary>
        public void Finish()
        {
            Active = false;
            Finished = true;
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Fsm.Owner.StartCoroutine(routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && Fsm != null && Fsm.Owner != null)
            {
                Fsm.Owner.StopCoroutine(routine);
            }
        }

        public void LogWarning(string text)
        {
            Debug.LogWarning(text);
        }

        public override string ToString()
        {
            return string.IsNullOrEmpty(Name) ? GetType().Name : Name;
        }

        /// <summary>A copy for a copied FSM: variable fields shared with the FSM point at its copies (variableMap); other variable fields are copied.</summary>
        internal FsmStateAction CloneAction(Dictionary<NamedVariable, NamedVariable> variableMap)
        {
            FsmStateAction copy = (FsmStateAction)MemberwiseClone();
            copy.Fsm = null;
            copy.State = null;
            copy.Finished = false;
            copy.Active = false;
            copy.Entered = false;
            for (Type type = GetType(); type != null && type != typeof(FsmStateAction); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value = field.GetValue(this);
                    if (value == null)
                    {
                        continue;
                    }
                    object copied = CopyVariableValue(value, variableMap);
                    if (!ReferenceEquals(copied, value))
                    {
                        field.SetValue(copy, copied);
                    }
                }
            }
            return copy;
        }

        private static object CopyVariableValue(object value, Dictionary<NamedVariable, NamedVariable> variableMap)
        {
            NamedVariable variable = value as NamedVariable;
            if (variable != null)
            {
                NamedVariable mapped;
                return variableMap.TryGetValue(variable, out mapped) ? mapped : variable.Clone();
            }
            FsmOwnerDefault ownerDefault = value as FsmOwnerDefault;
            if (ownerDefault != null)
            {
                FsmOwnerDefault ownerCopy = new FsmOwnerDefault(ownerDefault);
                if (ownerDefault.GameObject != null)
                {
                    ownerCopy.GameObject = (FsmGameObject)CopyVariableValue(ownerDefault.GameObject, variableMap);
                }
                return ownerCopy;
            }
            FsmVar fsmVar = value as FsmVar;
            if (fsmVar != null)
            {
                FsmVar varCopy = new FsmVar(fsmVar);
                if (fsmVar.NamedVar != null)
                {
                    varCopy.NamedVar = (NamedVariable)CopyVariableValue(fsmVar.NamedVar, variableMap);
                }
                return varCopy;
            }
            Array array = value as Array;
            if (array != null && array.Rank == 1)
            {
                Type elementType = array.GetType().GetElementType();
                if (typeof(NamedVariable).IsAssignableFrom(elementType) || elementType == typeof(FsmOwnerDefault) || elementType == typeof(FsmVar))
                {
                    Array arrayCopy = Array.CreateInstance(elementType, array.Length);
                    for (int i = 0; i < array.Length; i++)
                    {
                        object element = array.GetValue(i);
                        arrayCopy.SetValue(element == null ? null : CopyVariableValue(element, variableMap), i);
                    }
                    return arrayCopy;
                }
            }
            return value;
        }
    }

    /// <summary>An action working on one component of a target game object, cached between frames.</summary>
    public abstract partial class ComponentAction<T> : FsmStateAction where T : Component
    {
        protected GameObject cachedGameObject;
        protected T cachedComponent;

        /// <summary>Caches the T of go; false when go is null or has no T.</summary>
        protected bool UpdateCache(GameObject go)
        {
            if (go == null)
            {
                return false;
            }
            if (cachedComponent == null || cachedGameObject != go)
            {
                cachedComponent = go.GetComponent<T>();
                cachedGameObject = go;
                if (cachedComponent == null)
                {
                    LogWarning("Missing component: " + typeof(T).FullName + " on: " + go.name);
                }
            }
            return cachedComponent != null;
        }
    }

    /// <summary>
    /// An action easing resultFloats from fromFloats to toFloats over time (seconds) or at speed, after
    /// delay. When the ease ends, finished and finishAction are set; on the next update the action sends
    /// finishEvent and finishes unless a subclass cleared finishAction (to loop).
    /// </summary>
    public abstract partial class EaseFsmAction : FsmStateAction
    {
        public enum EaseType
        {
            easeInQuad,
            easeOutQuad,
            easeInOutQuad,
            easeInCubic,
            easeOutCubic,
            easeInOutCubic,
            easeInQuart,
            easeOutQuart,
            easeInOutQuart,
            easeInQuint,
            easeOutQuint,
            easeInOutQuint,
            easeInSine,
            easeOutSine,
            easeInOutSine,
            easeInExpo,
            easeOutExpo,
            easeInOutExpo,
            easeInCirc,
            easeOutCirc,
            easeInOutCirc,
            linear,
            spring,
            bounce,
            easeInBack,
            easeOutBack,
            easeInOutBack,
            elastic,
            punch
        }

        [RequiredField]
        public FsmFloat time = 1f;
        public FsmFloat speed = new FsmFloat { UseVariable = true };
        public FsmFloat delay = new FsmFloat { UseVariable = true };
        public EaseType easeType = EaseType.linear;
        public FsmBool reverse = new FsmBool { Value = false };
        public FsmEvent finishEvent;
        public bool realTime;

        protected float[] fromFloats = new float[0];
        protected float[] toFloats = new float[0];
        protected float[] resultFloats = new float[0];
        protected bool finishAction;
        protected bool start;
        protected bool finished;
        protected bool isRunning;
        protected float runningTime;
        protected float percentage;
        protected float delayTime;

        public override void Reset()
        {
            easeType = EaseType.linear;
            time = 1f;
            delay = new FsmFloat { UseVariable = true };
            speed = new FsmFloat { UseVariable = true };
            reverse = new FsmBool { Value = false };
            realTime = false;
            finishEvent = null;
        }

        public override void OnPreprocess()
        {
        }

        public override void OnEnter()
        {
            finished = false;
            finishAction = false;
            isRunning = false;
            start = true;
            runningTime = 0f;
            delayTime = delay == null || delay.IsNone ? 0f : delay.Value;
            percentage = reverse != null && !reverse.IsNone && reverse.Value ? 1f : 0f;
        }

        public override void OnExit()
        {
        }

        public override void OnUpdate()
        {
            float deltaTime = realTime ? Time.unscaledDeltaTime : Time.deltaTime;
            if (start && !isRunning)
            {
                if (delayTime > 0f)
                {
                    delayTime -= deltaTime;
                    return;
                }
                isRunning = true;
                start = false;
            }
            if (isRunning && !finished)
            {
                runningTime += deltaTime;
                float duration = Duration();
                float progress = duration <= 0f ? 1f : Mathf.Clamp01(runningTime / duration);
                bool backwards = reverse != null && !reverse.IsNone && reverse.Value;
                percentage = backwards ? 1f - progress : progress;
                int count = Math.Min(fromFloats.Length, Math.Min(toFloats.Length, resultFloats.Length));
                for (int i = 0; i < count; i++)
                {
                    resultFloats[i] = Ease(fromFloats[i], toFloats[i], percentage);
                }
                if (progress >= 1f)
                {
                    finished = true;
                    finishAction = true;
                    isRunning = false;
                }
                return;
            }
            if (finishAction && finished)
            {
                finishAction = false;
                if (finishEvent != null)
                {
                    Fsm.Event(finishEvent);
                }
                Finish();
            }
        }

        private float Duration()
        {
            if (speed != null && !speed.IsNone && speed.UseVariable == false && speed.Value > 0f)
            {
                float distance = 0f;
                int count = Math.Min(fromFloats.Length, toFloats.Length);
                for (int i = 0; i < count; i++)
                {
                    distance += (toFloats[i] - fromFloats[i]) * (toFloats[i] - fromFloats[i]);
                }
                return Mathf.Sqrt(distance) / speed.Value;
            }
            return time == null ? 1f : time.Value;
        }

        protected float Ease(float from, float to, float t)
        {
            return from + (to - from) * EaseFactor(easeType, t);
        }

        private static float EaseFactor(EaseType type, float t)
        {
            switch (type)
            {
                case EaseType.easeInQuad: return t * t;
                case EaseType.easeOutQuad: return -t * (t - 2f);
                case EaseType.easeInOutQuad: return t < 0.5f ? 2f * t * t : -1f + (4f - 2f * t) * t;
                case EaseType.easeInCubic: return t * t * t;
                case EaseType.easeOutCubic: { float u = t - 1f; return u * u * u + 1f; }
                case EaseType.easeInOutCubic: return t < 0.5f ? 4f * t * t * t : (t - 1f) * (2f * t - 2f) * (2f * t - 2f) + 1f;
                case EaseType.easeInSine: return 1f - Mathf.Cos(t * Mathf.PI / 2f);
                case EaseType.easeOutSine: return Mathf.Sin(t * Mathf.PI / 2f);
                case EaseType.easeInOutSine: return -0.5f * (Mathf.Cos(Mathf.PI * t) - 1f);
                case EaseType.easeInExpo: return t <= 0f ? 0f : Mathf.Pow(2f, 10f * (t - 1f));
                case EaseType.easeOutExpo: return t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
                case EaseType.easeInCirc: return 1f - Mathf.Sqrt(1f - t * t);
                case EaseType.easeOutCirc: { float u = t - 1f; return Mathf.Sqrt(1f - u * u); }
                // In this stub every ease type without its own case here (the quart and quint
                // curves, easeInOutExpo, easeInOutCirc, spring, bounce, the three back curves,
                // elastic and punch) falls through to linear, so t of 0.25 gives a factor of 0.25.
                // PlayMaker's EaseFsmAction, unlike this stub, has its own curve for each of
                // these.
                default: return t;
            }
        }
    }
}

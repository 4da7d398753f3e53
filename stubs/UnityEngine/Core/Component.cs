// Stand-in for the engine's Component, Behaviour and MonoBehaviour (lookup, enabled with OnEnable/OnDisable, coroutines, Invoke).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Component
    {
        [NonSerialized] internal GameObject m_GameObject;
        [NonSerialized] internal bool m_Awoken;

        public GameObject gameObject { get { return m_GameObject; } }
        public Transform transform { get { return m_GameObject != null ? m_GameObject.m_Transform : null; } }

        internal override string GetObjectName() { return m_GameObject != null ? m_GameObject.name : base.GetObjectName(); }

        internal override void SetObjectName(string value)
        {
            if (m_GameObject != null) m_GameObject.name = value;
            else base.SetObjectName(value);
        }

        public string tag
        {
            get { return m_GameObject.tag; }
            set { m_GameObject.tag = value; }
        }

        public bool CompareTag(string tag) { return m_GameObject.CompareTag(tag); }

        // Engine components (other stand-ins) override these to follow the player loop's lifecycle.
        internal virtual void EngineAwake() { }
        internal virtual void EngineEnable() { }
        internal virtual void EngineDisable() { }
        internal virtual void EngineDestroy() { }

        // Whether the component counts as enabled (Behaviour.enabled; engine types with their own 'enabled' override).
        internal virtual bool IsEnabledForLoop { get { return true; } }

        public Component GetComponent(Type type) { return m_GameObject.GetComponent(type); }
        public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
        public T[] GetComponents<T>() { return m_GameObject.GetComponents<T>(); }
        public void GetComponents<T>(List<T> results) { m_GameObject.GetComponents(results); }
        public Component GetComponentInChildren(Type t) { return m_GameObject.GetComponentInChildren(t); }
        public T GetComponentInChildren<T>() { return m_GameObject.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>() { return m_GameObject.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_GameObject.GetComponentsInChildren<T>(includeInactive); }
        public void GetComponentsInChildren<T>(List<T> results) { m_GameObject.GetComponentsInChildren(results); }
        public T GetComponentInParent<T>() { return m_GameObject.GetComponentInParent<T>(); }
    }

    public partial class Behaviour
    {
        [NonSerialized] internal bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value || m_Destroyed)
                {
                    m_Enabled = value;
                    return;
                }
                m_Enabled = value;
                PlayerLoop.OnBehaviourEnabledChanged(this);
            }
        }

        internal override bool IsEnabledForLoop { get { return m_Enabled; } }

        public bool isActiveAndEnabled
        {
            get { return m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy && m_Awoken; }
        }
    }

    public partial class MonoBehaviour
    {
        [NonSerialized] internal bool m_Started;
        [NonSerialized] internal bool m_StartQueued;
        [NonSerialized] internal int m_Order;
        [NonSerialized] internal long m_Serial;

        // ---- coroutines ----

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            return Coroutines.Start(this, routine, null);
        }

        public void StopCoroutine(Coroutine routine)
        {
            Coroutines.Stop(this, routine);
        }

        public void StopAllCoroutines()
        {
            Coroutines.StopAll(this);
        }

        // ---- Invoke ----

        public void Invoke(string methodName, float time)
        {
            Invokes.Add(this, methodName, time, -1f);
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            if (repeatRate <= 1E-05f && repeatRate != 0f)
            {
                throw new UnityException("Invoke repeat rate has to be larger than 0.00001F)");
            }
            Invokes.Add(this, methodName, time, repeatRate);
        }

        public void CancelInvoke(string methodName)
        {
            Invokes.Cancel(this, methodName);
        }
    }

    public partial class UnityException : Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
    }

    public partial class MissingReferenceException : Exception
    {
        public MissingReferenceException() { }
        public MissingReferenceException(string message) : base(message) { }
    }
}

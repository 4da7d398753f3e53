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
        public Component GetComponent(string type) { return m_GameObject.GetComponent(type); }
        public bool TryGetComponent<T>(out T component) { return m_GameObject.TryGetComponent(out component); }
        public bool TryGetComponent(Type type, out Component component) { return m_GameObject.TryGetComponent(type, out component); }
        public Component[] GetComponents(Type type) { return m_GameObject.GetComponents(type); }
        public T[] GetComponents<T>() { return m_GameObject.GetComponents<T>(); }
        public void GetComponents(Type type, List<Component> results) { m_GameObject.GetComponents(type, results); }
        public void GetComponents<T>(List<T> results) { m_GameObject.GetComponents(results); }
        public Component GetComponentInChildren(Type t) { return m_GameObject.GetComponentInChildren(t); }
        public Component GetComponentInChildren(Type t, bool includeInactive) { return m_GameObject.GetComponentInChildren(t, includeInactive); }
        public T GetComponentInChildren<T>() { return m_GameObject.GetComponentInChildren<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive) { return m_GameObject.GetComponentInChildren<T>(includeInactive); }
        public Component[] GetComponentsInChildren(Type t) { return m_GameObject.GetComponentsInChildren(t); }
        public Component[] GetComponentsInChildren(Type t, bool includeInactive) { return m_GameObject.GetComponentsInChildren(t, includeInactive); }
        public T[] GetComponentsInChildren<T>() { return m_GameObject.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_GameObject.GetComponentsInChildren<T>(includeInactive); }
        public void GetComponentsInChildren<T>(List<T> results) { m_GameObject.GetComponentsInChildren(results); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result) { m_GameObject.GetComponentsInChildren(includeInactive, result); }
        public Component GetComponentInParent(Type t) { return m_GameObject.GetComponentInParent(t); }
        public Component GetComponentInParent(Type t, bool includeInactive) { return m_GameObject.GetComponentInParent(t, includeInactive); }
        public T GetComponentInParent<T>() { return m_GameObject.GetComponentInParent<T>(); }
        public T GetComponentInParent<T>(bool includeInactive) { return m_GameObject.GetComponentInParent<T>(includeInactive); }
        public Component[] GetComponentsInParent(Type t) { return m_GameObject.GetComponentsInParent(t); }
        public Component[] GetComponentsInParent(Type t, bool includeInactive) { return m_GameObject.GetComponentsInParent(t, includeInactive); }
        public T[] GetComponentsInParent<T>() { return m_GameObject.GetComponentsInParent<T>(); }
        public T[] GetComponentsInParent<T>(bool includeInactive) { return m_GameObject.GetComponentsInParent<T>(includeInactive); }
        public void GetComponentsInParent<T>(bool includeInactive, List<T> results) { m_GameObject.GetComponentsInParent(includeInactive, results); }

        public void SendMessage(string methodName) { m_GameObject.SendMessage(methodName); }
        public void SendMessage(string methodName, object value) { m_GameObject.SendMessage(methodName, value); }
        public void SendMessage(string methodName, SendMessageOptions options) { m_GameObject.SendMessage(methodName, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { m_GameObject.SendMessage(methodName, value, options); }
        public void SendMessageUpwards(string methodName) { m_GameObject.SendMessageUpwards(methodName); }
        public void SendMessageUpwards(string methodName, object value) { m_GameObject.SendMessageUpwards(methodName, value); }
        public void SendMessageUpwards(string methodName, SendMessageOptions options) { m_GameObject.SendMessageUpwards(methodName, options); }
        public void SendMessageUpwards(string methodName, object value, SendMessageOptions options) { m_GameObject.SendMessageUpwards(methodName, value, options); }
        public void BroadcastMessage(string methodName) { m_GameObject.BroadcastMessage(methodName); }
        public void BroadcastMessage(string methodName, object parameter) { m_GameObject.BroadcastMessage(methodName, parameter); }
        public void BroadcastMessage(string methodName, SendMessageOptions options) { m_GameObject.BroadcastMessage(methodName, options); }
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) { m_GameObject.BroadcastMessage(methodName, parameter, options); }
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
        [NonSerialized] private bool m_UseGUILayout = true;

        public bool useGUILayout
        {
            get { return m_UseGUILayout; }
            set { m_UseGUILayout = value; }
        }

        public static void print(object message) { Debug.Log(message); }

        // ---- coroutines ----

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            return Coroutines.Start(this, routine, null);
        }

        public Coroutine StartCoroutine(string methodName)
        {
            return StartCoroutine(methodName, null);
        }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            System.Reflection.MethodInfo m = Messages.FindMethod(GetType(), methodName, value);
            if (m == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            object result;
            try
            {
                result = m.Invoke(this, m.GetParameters().Length == 0 ? null : new object[] { value });
            }
            catch (System.Reflection.TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
            IEnumerator routine = result as IEnumerator;
            if (routine == null)
            {
                return null;
            }
            return Coroutines.Start(this, routine, methodName);
        }

        public void StopCoroutine(Coroutine routine)
        {
            Coroutines.Stop(this, routine);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            Coroutines.Stop(this, routine);
        }

        public void StopCoroutine(string methodName)
        {
            Coroutines.Stop(this, methodName);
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

        public bool IsInvoking()
        {
            return Invokes.IsInvoking(this, null);
        }

        public bool IsInvoking(string methodName)
        {
            return Invokes.IsInvoking(this, methodName);
        }
    }

    public partial class UnityException : Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
        public UnityException(string message, Exception innerException) : base(message, innerException) { }
    }

    public partial class MissingReferenceException : Exception
    {
        public MissingReferenceException() { }
        public MissingReferenceException(string message) : base(message) { }
    }

    public partial class MissingComponentException : Exception
    {
        public MissingComponentException() { }
        public MissingComponentException(string message) : base(message) { }
    }

    public partial class UnassignedReferenceException : Exception
    {
        public UnassignedReferenceException() { }
        public UnassignedReferenceException(string message) : base(message) { }
    }
}

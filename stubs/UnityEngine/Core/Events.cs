// Stand-in for the engine's UnityEngine.Events (UnityEvent with run-time listeners; persistent calls come from assets,
// which are not here, so there are none).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public enum PersistentListenerMode
    {
        EventDefined = 0,
        Void = 1,
        Object = 2,
        Int = 3,
        Float = 4,
        String = 5,
        Bool = 6
    }

    public enum UnityEventCallState
    {
        Off = 0,
        EditorAndRuntime = 1,
        RuntimeOnly = 2
    }

    public abstract partial class UnityEventBase : ISerializationCallbackReceiver
    {
        [NonSerialized] internal readonly List<Delegate> m_Listeners = new List<Delegate>();

        protected UnityEventBase()
        {
        }

        internal void AddDelegate(Delegate d)
        {
            if (d != null) m_Listeners.Add(d);
        }

        internal void RemoveDelegate(Delegate d)
        {
            for (int i = m_Listeners.Count - 1; i >= 0; i--)
            {
                if (m_Listeners[i].Equals(d))
                {
                    m_Listeners.RemoveAt(i);
                }
            }
        }

        public void RemoveAllListeners()
        {
            m_Listeners.Clear();
        }

        internal Delegate[] Snapshot()
        {
            return m_Listeners.ToArray();
        }

        void ISerializationCallbackReceiver.OnBeforeSerialize() { }
        void ISerializationCallbackReceiver.OnAfterDeserialize() { }

        public override string ToString() { return base.ToString() + " " + GetType().FullName; }
    }

    public partial class UnityEvent
    {
        public UnityEvent() { }

        public void AddListener(UnityAction call) { AddDelegate(call); }
        public void RemoveListener(UnityAction call) { RemoveDelegate(call); }

        public void Invoke()
        {
            foreach (Delegate d in Snapshot())
            {
                ((UnityAction)d)();
            }
        }
    }

    public abstract partial class UnityEvent<T0>
    {
        protected UnityEvent() { }

        public void AddListener(UnityAction<T0> call) { AddDelegate(call); }
        public void RemoveListener(UnityAction<T0> call) { RemoveDelegate(call); }

        public void Invoke(T0 arg0)
        {
            foreach (Delegate d in Snapshot())
            {
                ((UnityAction<T0>)d)(arg0);
            }
        }
    }

    public abstract partial class UnityEvent<T0, T1>
    {
        protected UnityEvent() { }

        public void AddListener(UnityAction<T0, T1> call) { AddDelegate(call); }
        public void RemoveListener(UnityAction<T0, T1> call) { RemoveDelegate(call); }

        public void Invoke(T0 arg0, T1 arg1)
        {
            foreach (Delegate d in Snapshot())
            {
                ((UnityAction<T0, T1>)d)(arg0, arg1);
            }
        }
    }

    public abstract partial class UnityEvent<T0, T1, T2>
    {
        protected UnityEvent() { }

        public void AddListener(UnityAction<T0, T1, T2> call) { AddDelegate(call); }
        public void RemoveListener(UnityAction<T0, T1, T2> call) { RemoveDelegate(call); }

        public void Invoke(T0 arg0, T1 arg1, T2 arg2)
        {
            foreach (Delegate d in Snapshot())
            {
                ((UnityAction<T0, T1, T2>)d)(arg0, arg1, arg2);
            }
        }
    }

    public abstract partial class UnityEvent<T0, T1, T2, T3>
    {
        protected UnityEvent() { }

        public void AddListener(UnityAction<T0, T1, T2, T3> call) { AddDelegate(call); }
        public void RemoveListener(UnityAction<T0, T1, T2, T3> call) { RemoveDelegate(call); }

        public void Invoke(T0 arg0, T1 arg1, T2 arg2, T3 arg3)
        {
            foreach (Delegate d in Snapshot())
            {
                ((UnityAction<T0, T1, T2, T3>)d)(arg0, arg1, arg2, arg3);
            }
        }
    }
}

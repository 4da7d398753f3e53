// Stand-in for the engine's UnityEngine.Events (UnityEvent with run-time listeners; persistent calls come from assets,
// which are not here, so there are none).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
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

        public void Invoke(T0 arg0)
        {
            foreach (Delegate d in Snapshot())
            {
                ((UnityAction<T0>)d)(arg0);
            }
        }
    }
}

// Stand-in for the Unity engine's UnityEvent (UnityEngine.Events): a list of listeners invoked
// in order.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public abstract partial class UnityEventBase
    {
        public abstract int GetPersistentEventCount();
    }

    public partial class UnityEvent : UnityEventBase
    {
        public List<UnityAction> u_listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => u_listeners.Add(call);
        public void RemoveListener(UnityAction call) => u_listeners.Remove(call);
        public void RemoveAllListeners() => u_listeners.Clear();
        public void Invoke() { foreach (var l in u_listeners.ToArray()) l(); }
        public override int GetPersistentEventCount() => 0;
    }

    public partial class UnityEvent<T0> : UnityEventBase
    {
        public List<UnityAction<T0>> u_listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => u_listeners.Add(call);
        public void RemoveListener(UnityAction<T0> call) => u_listeners.Remove(call);
        public void RemoveAllListeners() => u_listeners.Clear();
        public void Invoke(T0 arg) { foreach (var l in u_listeners.ToArray()) l(arg); }
        public override int GetPersistentEventCount() => 0;
    }
}

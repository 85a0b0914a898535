// Stand-in for the Unity engine's UnityEvent (UnityEngine.Events): listeners invoked in order.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public partial class UnityEvent
    {
        public List<UnityAction> u_listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => u_listeners.Add(call);
        public void Invoke() { foreach (var l in u_listeners.ToArray()) l(); }
    }

    public partial class UnityEvent<T0>
    {
        public List<UnityAction<T0>> u_listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => u_listeners.Add(call);
        public void Invoke(T0 arg) { foreach (var l in u_listeners.ToArray()) l(arg); }
    }
}

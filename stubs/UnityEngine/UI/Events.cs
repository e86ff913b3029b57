// Stand-in for Unity (UnityEngine.Events): UnityEvent and UnityAction, listeners added at run time.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase<TCall> where TCall : Delegate
    {
        // Not serialized, so Instantiate does not share the listeners.
        [NonSerialized] private protected List<TCall> calls = new List<TCall>();

        public void AddListener(TCall call) => calls.Add(call);
        public void RemoveListener(TCall call) => calls.Remove(call);
        public void RemoveAllListeners() => calls.Clear();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase<UnityAction>
    {
        public void Invoke()
        {
            foreach (UnityAction call in calls.ToArray()) call();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase<UnityAction<T0>>
    {
        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in calls.ToArray()) call(arg0);
        }
    }
}

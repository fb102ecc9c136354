// Stand-in for Unity's events (UnityEngine.Events): UnityEvent with persistent (prefab-stored) and runtime listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public enum UnityEventCallState { Off = 0, RuntimeOnly = 2 }

    public abstract class UnityEventBase
    {
        class PersistentCall
        {
            public Delegate call;
            public UnityEventCallState state = UnityEventCallState.RuntimeOnly;
        }

        List<PersistentCall> persistent = new List<PersistentCall>();
        List<Delegate> runtime = new List<Delegate>();

        public int GetPersistentEventCount() => persistent.Count;
        public void SetPersistentListenerState(int index, UnityEventCallState state) { persistent[index].state = state; }

        // Only the runtime listeners; persistent ones stay, as in the engine.
        public void RemoveAllListeners() { runtime.Clear(); }

        protected void AddPersistent(Delegate call) { if (call != null) persistent.Add(new PersistentCall { call = call }); }
        protected void AddRuntime(Delegate call) { if (call != null) runtime.Add(call); }

        // Persistent listeners that aren't Off, then the runtime ones, in the order they were added.
        protected List<Delegate> Calls()
        {
            var calls = new List<Delegate>();
            foreach (PersistentCall p in persistent) if (p.state != UnityEventCallState.Off) calls.Add(p.call);
            calls.AddRange(runtime);
            return calls;
        }

        // For Instantiate: the copy keeps the persistent listeners (with their states, re-bound to the copied
        // objects) and starts with no runtime listeners, as a copy made from serialized data does.
        internal UnityEventBase CloneFor(Dictionary<Object, Object> map)
        {
            var copy = (UnityEventBase)MemberwiseClone();
            copy.persistent = persistent.ConvertAll(p => new PersistentCall { call = Cloner.Remap(p.call, map), state = p.state });
            copy.runtime = new List<Delegate>();
            return copy;
        }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddRuntime(call);

        public void Invoke()
        {
            foreach (Delegate d in Calls()) ((UnityAction)d)();
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddRuntime(call);
        // Stand-in only: a listener stored with the event, as one set up on a prefab.
        public void AddPersistentListener(UnityAction<T0> call) => AddPersistent(call);

        public void Invoke(T0 arg0)
        {
            foreach (Delegate d in Calls()) ((UnityAction<T0>)d)(arg0);
        }
    }
}

// Stand-in for the Unity engine's events (UnityEngine.Events: UnityEventBase, UnityEvent<T0>, UnityAction<T0>),
// for running the game's scripts off-engine. The listeners a test adds play the part of the inspector-set ones.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        public abstract int GetPersistentEventCount();
    }

    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase
    {
        // Copied by Instantiate, as Unity copies persistent listeners.
        List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
        public void RemoveListener(UnityAction<T0> call) { listeners.Remove(call); }
        public override int GetPersistentEventCount() => listeners.Count;

        public void Invoke(T0 arg0)
        {
            foreach (var call in listeners.ToArray()) call(arg0);
        }
    }
}

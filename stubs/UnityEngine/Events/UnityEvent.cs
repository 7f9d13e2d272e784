// Stand-in for the Unity engine's events (UnityEngine.Events: UnityEvent<T0>, UnityAction<T0>),
// for running the game's scripts off-engine. The listeners a test adds play the part of the inspector-set ones.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEvent<T0>
    {
        // Copied by Instantiate, as Unity copies persistent listeners.
        List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
        public int GetPersistentEventCount() => listeners.Count;

        public void Invoke(T0 arg0)
        {
            foreach (var call in listeners.ToArray()) call(arg0);
        }
    }
}

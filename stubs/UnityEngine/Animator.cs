// Stand-in for the Unity engine's animation components (UnityEngine: Animator, AnimatorStateInfo, RuntimeAnimatorController,
// Animation), for running the game's scripts off-engine. No state machine runs: parameters and the played state are stored.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object { }

    public struct AnimatorStateInfo
    {
        string m_Name;
        float m_Length;

        internal AnimatorStateInfo(string name, float length) { m_Name = name; m_Length = length; }

        public int shortNameHash => m_Name == null ? 0 : Animator.StringToHash(m_Name);
        public float length => m_Length;
        public bool IsName(string name) => m_Name != null && name == m_Name;
    }

    public class Animator : Behaviour
    {
        [NonSerialized] Dictionary<string, bool> bools = new Dictionary<string, bool>();
        [NonSerialized] string state;

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public bool applyRootMotion { get; set; }

        // FNV-1a; stable for a name, which is all the game relies on.
        public static int StringToHash(string name)
        {
            uint h = 2166136261;
            foreach (char c in name ?? string.Empty) { h ^= c; h *= 16777619; }
            return (int)h;
        }

        public void SetTrigger(string name) { bools[name] = true; }
        public void ResetTrigger(string name) { bools[name] = false; }
        public void SetBool(string name, bool value) { bools[name] = value; }

        public void Play(string stateName) { state = stateName; }
        /// <summary>
        /// Empty, so nothing moves on. In Unity, Update(deltaTime) steps the state machine and its
        /// transitions by that time.
        /// </summary>
        public void Update(float deltaTime) { }

        /// <summary>
        /// layerIndex is ignored and length is always 0; Unity reports each layer's own state with
        /// its real clip length. The state named here is only the one the last Play call set.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo(state, 0f);
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo(null, 0f);
    }

    public sealed class Animation : Behaviour, IEnumerable
    {
        [field: NonSerialized] public bool isPlaying { get; private set; }
        [field: NonSerialized] public string playing { get; private set; }

        public bool Play() { isPlaying = true; return true; }
        public bool Play(string animation) { playing = animation; isPlaying = true; return true; }
        public void Stop() { isPlaying = false; }
        public IEnumerator GetEnumerator() { yield break; }
    }
}

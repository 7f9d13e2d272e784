// Stand-in for the Unity engine's AnimationCurve and Keyframe (UnityEngine), for running the game's scripts off-engine.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public struct Keyframe
    {
        public float m_Time;
        public float m_Value;
        public float m_InTangent;
        public float m_OutTangent;
        public int m_TangentMode;

        public Keyframe(float time, float value)
        {
            m_Time = time; m_Value = value; m_InTangent = 0f; m_OutTangent = 0f; m_TangentMode = 0;
        }

        public float time { get => m_Time; set => m_Time = value; }
        public float value { get => m_Value; set => m_Value = value; }
        public float inTangent { get => m_InTangent; set => m_InTangent = value; }
        public float outTangent { get => m_OutTangent; set => m_OutTangent = value; }
        public int tangentMode { get => m_TangentMode; set => m_TangentMode = value; }
    }

    [Serializable]
    public sealed class AnimationCurve
    {
        public Keyframe[] m_Keys;

        public AnimationCurve() { m_Keys = new Keyframe[0]; }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public Keyframe[] keys
        {
            get => (Keyframe[])(m_Keys ?? new Keyframe[0]).Clone();
            set
            {
                var list = new List<Keyframe>(value ?? new Keyframe[0]);
                list.Sort((a, b) => a.time.CompareTo(b.time));
                m_Keys = list.ToArray();
            }
        }

        public int length => m_Keys == null ? 0 : m_Keys.Length;
        public Keyframe this[int index] => m_Keys[index];

        // Inserts in time order; a key at an existing time is refused (-1), as in Unity.
        public int AddKey(Keyframe key)
        {
            var list = new List<Keyframe>(m_Keys ?? new Keyframe[0]);
            int i = 0;
            while (i < list.Count && list[i].time < key.time) i++;
            if (i < list.Count && list[i].time == key.time) return -1;
            list.Insert(i, key);
            m_Keys = list.ToArray();
            return i;
        }

        public int AddKey(float time, float value) => AddKey(new Keyframe(time, value));

        // Cubic Hermite between neighbouring keys; clamped to the end values outside the keys.
        public float Evaluate(float time)
        {
            int n = length;
            if (n == 0) return 0f;
            if (time <= m_Keys[0].time) return m_Keys[0].value;
            if (time >= m_Keys[n - 1].time) return m_Keys[n - 1].value;
            int i = 0;
            while (time > m_Keys[i + 1].time) i++;
            Keyframe k0 = m_Keys[i], k1 = m_Keys[i + 1];
            float dt = k1.time - k0.time;
            if (dt <= 0f) return k1.value;
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) return k0.value;
            // Each segment is always the plain unweighted Hermite form. In Unity a key can also
            // carry in and out weights (weightedMode) that reshape the segment, and this Keyframe
            // has no weights.
            float s = (time - k0.time) / dt, s2 = s * s, s3 = s2 * s;
            return (2f * s3 - 3f * s2 + 1f) * k0.value + (s3 - 2f * s2 + s) * k0.outTangent * dt
                 + (-2f * s3 + 3f * s2) * k1.value + (s3 - s2) * k1.inTangent * dt;
        }
    }
}

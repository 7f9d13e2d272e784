// Stand-in for the Unity engine's Mesh and BoneWeight (UnityEngine), for running the game's scripts off-engine: plain arrays.
using System;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        /// <summary>
        /// These array getters hand back the stored array itself, unlike Unity's, which return a
        /// fresh copy on each call.
        /// </summary>
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public int[] triangles { get; set; } = new int[0];
        public BoneWeight[] boneWeights { get; set; } = new BoneWeight[0];
        public Matrix4x4[] bindposes { get; set; } = new Matrix4x4[0];
        public Bounds bounds { get; set; }

        public void RecalculateBounds()
        {
            var v = vertices;
            if (v == null || v.Length == 0) { bounds = new Bounds(); return; }
            var b = new Bounds(v[0], Vector3.zero);
            for (int i = 1; i < v.Length; i++) b.Encapsulate(v[i]);
            bounds = b;
        }
    }

    [Serializable]
    public struct BoneWeight { }
}

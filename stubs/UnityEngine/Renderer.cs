// Stand-in for the Unity engine's renderers (UnityEngine: Renderer, MeshRenderer, SkinnedMeshRenderer, SkinQuality,
// SpriteRenderer, TrailRenderer, ParticleSystemRenderer), for running the game's scripts off-engine. They only hold values.
using System;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material m_Material;
        [NonSerialized] bool m_Instanced;
        // Bounds in the object's own space; `bounds` reports them in world space.
        public Bounds m_LocalBounds;

        public bool enabled { get; set; } = true;
        public int lightmapIndex { get; set; } = -1;
        public Vector4 lightmapScaleOffset { get; set; } = new Vector4(1f, 1f, 0f, 0f);

        public Material sharedMaterial { get => m_Material; set { m_Material = value; m_Instanced = false; } }

        // As in Unity, the first read of `material` gives this renderer its own copy of the shared material.
        public Material material
        {
            get
            {
                if (!m_Instanced && m_Material != null) { m_Material = new Material(m_Material); m_Instanced = true; }
                return m_Material;
            }
            set { m_Material = value; m_Instanced = true; }
        }

        public Bounds bounds
        {
            get
            {
                Vector3 s = WorldScale();
                return new Bounds(transform.TransformPoint(m_LocalBounds.center),
                    Vector3.Scale(m_LocalBounds.size, new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z))));
            }
            set
            {
                Vector3 s = WorldScale();
                m_LocalBounds = new Bounds(transform.InverseTransformPoint(value.center),
                    new Vector3(Div(value.size.x, s.x), Div(value.size.y, s.y), Div(value.size.z, s.z)));
            }
        }

        Vector3 WorldScale()
        {
            Vector3 s = Vector3.one;
            for (Transform t = transform; t != null; t = t.parent) s = Vector3.Scale(s, t.localScale);
            return s;
        }

        static float Div(float a, float b) => b == 0f ? 0f : Math.Abs(a / b);
    }

    public sealed class MeshRenderer : Renderer { }

    public sealed class ParticleSystemRenderer : Renderer { }

    public sealed class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Color color { get; set; } = Color.white;
    }

    public enum SkinQuality { Bone2 = 2, Bone4 = 4 }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];
        public Transform rootBone { get; set; }
        public SkinQuality quality { get; set; }
        public bool updateWhenOffscreen { get; set; }
        public Bounds localBounds { get => m_LocalBounds; set => m_LocalBounds = value; }
    }
}

// Stand-in for the Unity engine's canvas and settings types (UnityEngine: Canvas, CanvasGroup, RenderMode, LightmapData,
// LightmapSettings, LightmapsMode, QualitySettings, BlendWeights, Gizmos), for running the game's scripts off-engine.
namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceCamera = 1 }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
    }

    public sealed class CanvasGroup : Component
    {
        public float alpha { get; set; } = 1f;
    }

    public sealed class LightmapData
    {
        public Texture2D lightmapFar { get; set; }
    }

    public enum LightmapsMode { NonDirectional = 0 }

    public sealed class LightmapSettings : Object
    {
        public static LightmapData[] lightmaps { get; set; } = new LightmapData[0];
        public static LightmapsMode lightmapsMode { get; set; }
    }

    public enum BlendWeights { FourBones = 4 }

    public sealed class QualitySettings : Object
    {
        public static BlendWeights blendWeights { get; set; } = BlendWeights.FourBones;
    }

    // Editor drawing: nothing is drawn.
    public sealed class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawSphere(Vector3 center, float radius) { }
    }
}

// Stand-in for the Unity engine's Physics, Physics2D, RaycastHit, RaycastHit2D and LayerMask (UnityEngine):
// there is no physics simulation, so raycasts hit nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo) { hitInfo = default(RaycastHit); return false; }
    }

    public class Physics2D
    {
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction) { return default(RaycastHit2D); }
    }

    public struct RaycastHit
    {
        public Collider collider { get; set; }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; set; }
    }

    public struct LayerMask
    {
        // Unity's built-in layers and the project's user layers (8 and up).
        static readonly Dictionary<string, int> layers = new Dictionary<string, int>
        {
            { "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 },
            { "BackGroundPlate", 8 }, { "BodyParts", 9 }, { "Effectors", 10 }, { "Obstacles", 11 }, { "UICharacter", 12 }
        };

        public static int NameToLayer(string layerName) { return layerName != null && layers.TryGetValue(layerName, out int l) ? l : -1; }
    }
}

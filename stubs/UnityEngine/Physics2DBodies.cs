// Stand-in for the Unity engine's physics bodies (UnityEngine: Rigidbody2D, RigidbodyConstraints2D, ForceMode2D, Collider,
// Collider2D, BoxCollider2D, CircleCollider2D, Collision2D, Joint2D, AnchoredJoint2D, DistanceJoint2D, HingeJoint2D),
// for running the game's scripts off-engine. Values only: nothing is simulated.
using System;

namespace UnityEngine
{
    public enum ForceMode2D { Force = 0, Impulse = 1 }

    [Flags]
    public enum RigidbodyConstraints2D { FreezeRotation = 4 }

    public sealed class Rigidbody2D : Component
    {
        public Vector2 velocity { get; set; }
        public float gravityScale { get; set; } = 1f;
        public bool isKinematic { get; set; }
        public RigidbodyConstraints2D constraints { get; set; }

        public void AddForce(Vector2 force) { AddForce(force, ForceMode2D.Force); }
        public void AddForce(Vector2 force, ForceMode2D mode)
        {
            if (isKinematic) return;
            float k = mode == ForceMode2D.Impulse ? 1f : Time.fixedDeltaTime;
            velocity += force * k;
        }
    }

    public class Collider : Component { }

    public class Collider2D : Behaviour
    {
        public Vector2 offset { get; set; }
        public bool isTrigger { get; set; }
    }

    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
    }

    public sealed class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;
    }

    // Built by whoever delivers a collision message (a test or the Player).
    public class Collision2D
    {
        public Collision2D() { }
        public Collision2D(Collider2D collider) { this.collider = collider; }

        public Collider2D collider { get; set; }
        public GameObject gameObject => collider != null ? collider.gameObject : null;
        public Transform transform => collider != null ? collider.transform : null;
        public bool enabled { get; set; } = true;
    }

    public class Joint2D : Behaviour
    {
        public Rigidbody2D connectedBody { get; set; }
    }

    public class AnchoredJoint2D : Joint2D
    {
        public Vector2 anchor { get; set; }
        public Vector2 connectedAnchor { get; set; }
    }

    public sealed class DistanceJoint2D : AnchoredJoint2D { }

    public sealed class HingeJoint2D : AnchoredJoint2D { }
}

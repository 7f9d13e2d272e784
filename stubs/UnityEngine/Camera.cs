// Stand-in for the Unity engine's Camera (UnityEngine): no rendering; screen points map through the
// transform with a perspective view.
using System;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public RenderTexture targetTexture { get; set; }
        public float aspect { get { return Screen.width / (float)Screen.height; } }

        // The first live enabled camera tagged "MainCamera", else the first live enabled camera.
        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (GameObject go in Engine.objects)
                {
                    if (go.destroyed || go.IsAsset || !go.activeInHierarchy) continue;
                    Camera c = go.GetComponent<Camera>();
                    if (c == null || !c.enabled) continue;
                    if (go.CompareTag("MainCamera")) return c;
                    if (first == null) first = c;
                }
                return first;
            }
        }

        // A point at the given depth in front of the camera, in camera space.
        Vector3 ViewPoint(float sx, float sy, float depth)
        {
            float half = depth * (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
            return new Vector3((sx / Screen.width * 2f - 1f) * half * aspect, (sy / Screen.height * 2f - 1f) * half, depth);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return transform.position + transform.rotation * ViewPoint(position.x, position.y, position.z);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 near = transform.position + transform.rotation * ViewPoint(position.x, position.y, nearClipPlane);
            Vector3 dir = near - transform.position;
            return new Ray(near, dir);
        }

        public void Render() { }
    }
}

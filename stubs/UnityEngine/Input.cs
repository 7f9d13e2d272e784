// Stand-in for the Unity engine's Input, Touch, TouchPhase and KeyCode (UnityEngine); tests set the state.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; set; }
        public static Touch[] touches { get; set; } = new Touch[0];
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }

        // Marks GetKeyDown(key) for the next frame.
        public static void SetKey(KeyCode key, bool isDown) { if (isDown) down.Add(key); else down.Remove(key); }

        internal static void EndFrame() { down.Clear(); }

        internal static void Clear()
        {
            down.Clear();
            mousePosition = Vector3.zero;
            touches = new Touch[0];
        }
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public TouchPhase phase { get; set; }
        public Vector2 position { get; set; }
    }

    public enum TouchPhase { Began, Ended, Canceled }

    public enum KeyCode { Escape = 27 }
}

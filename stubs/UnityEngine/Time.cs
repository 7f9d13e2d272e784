// Stand-in for the Unity engine's Time (UnityEngine): simulated time advanced by Engine.Step.
namespace UnityEngine
{
    public static class Time
    {
        static float s_Delta, s_Smooth;
        internal static float fixedTime;
        internal static bool inFixed;

        public static float deltaTime { get { return inFixed ? fixedDeltaTime : s_Delta; } }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float smoothDeltaTime { get { return s_Smooth; } }
        public static float time { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }

        internal static void Advance(float dt)
        {
            frameCount++;
            // This advances by the simulated step, not by wall-clock time as in Unity, though,
            // like Unity's, it ignores timeScale.
            realtimeSinceStartup += dt;
            s_Delta = dt * timeScale;
            s_Smooth = frameCount == 1 ? s_Delta : s_Smooth + (s_Delta - s_Smooth) * 0.2f;
            time += s_Delta;
        }

        internal static void Clear()
        {
            s_Delta = s_Smooth = fixedTime = time = realtimeSinceStartup = 0f;
            frameCount = 0;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
            inFixed = false;
        }
    }
}

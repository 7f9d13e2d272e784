// Stand-in for the Unity engine's Screen and SleepTimeout (UnityEngine), for running the game's scripts off-engine.
namespace UnityEngine
{
    public sealed class Screen
    {
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }
}

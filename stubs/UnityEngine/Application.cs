// Stand-in for the Unity engine's Application and SystemLanguage (UnityEngine), for running the game's scripts off-engine.
using System;
using System.IO;

namespace UnityEngine
{
    public sealed class Application
    {
        public static string persistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "UnityStandIn", "PersistentData");
        public static string streamingAssetsPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        public static int targetFrameRate { get; set; } = -1;
        public static void Quit() { Debug.Log("Application.Quit()"); }
    }

    // Value names matter: the game builds localisation file names from them.
    public enum SystemLanguage
    {
        English, Icelandic
    }
}

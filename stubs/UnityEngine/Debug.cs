// Stand-in for the Unity engine's Debug (UnityEngine): the log goes to the console.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message ?? "Null"); }
        public static void LogWarning(object message) { Console.WriteLine("Warning: " + (message ?? "Null")); }
        public static void LogError(object message) { Console.WriteLine("Error: " + (message ?? "Null")); }
        public static void LogException(Exception exception) { Console.WriteLine("Exception: " + exception); }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
    }
}

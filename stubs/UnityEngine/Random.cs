// Stand-in for the Unity engine's Random (UnityEngine), backed by System.Random.
namespace UnityEngine
{
    public static class Random
    {
        static System.Random rng = new System.Random();

        public static void InitState(int seed) { rng = new System.Random(seed); }

        // Max exclusive; with max <= min, min comes back (as Unity does for equal bounds).
        public static int Range(int min, int max) { return max > min ? rng.Next(min, max) : min; }

        // Max inclusive.
        public static float Range(float min, float max) { return min + value * (max - min); }

        public static float value { get { return (float)(rng.Next() / (double)(int.MaxValue - 1)); } }
    }
}

// Stand-in for the Unity engine's AsyncOperation (UnityEngine), for running the game's scripts off-engine.
namespace UnityEngine
{
    public class AsyncOperation
    {
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
    }
}

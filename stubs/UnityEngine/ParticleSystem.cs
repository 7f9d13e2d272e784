// Stand-in for the Unity engine's ParticleSystem (UnityEngine), for running the game's scripts off-engine: play state and values only.
namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        [field: System.NonSerialized] public bool isPlaying { get; private set; }
        public float duration { get; set; } = 5f;
        public Color startColor { get; set; } = Color.white;
        public float startSize { get; set; } = 1f;

        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
    }
}

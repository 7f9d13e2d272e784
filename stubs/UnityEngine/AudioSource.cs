// Stand-in for the Unity engine's audio (UnityEngine: AudioClip, AudioSource, AudioRolloffMode;
// UnityEngine.Audio: AudioMixer, AudioMixerGroup), for running the game's scripts off-engine. Nothing is heard; values are kept.
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        // Settable here so a test can give a clip its length.
        public float length { get; set; }
    }

    public enum AudioRolloffMode { }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        [field: NonSerialized] public bool isPlaying { get; private set; }
        public bool loop { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public float time { get; set; }
        public float spatialBlend { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public float reverbZoneMix { get; set; } = 1f;
        public AudioRolloffMode rolloffMode { get; set; }
        public bool playOnAwake { get; set; } = true;
        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        public void Play() { isPlaying = clip != null; }
        public void PlayDelayed(float delay) { Play(); }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
        public void Stop() { isPlaying = false; time = 0f; }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        [NonSerialized] Dictionary<string, float> values = new Dictionary<string, float>();

        public bool SetFloat(string name, float value) { values[name] = value; return true; }
        public bool GetFloat(string name, out float value) => values.TryGetValue(name, out value);
    }

    public class AudioMixerGroup : Object
    {
        // Settable here so a test can wire a group to its mixer.
        public AudioMixer audioMixer { get; set; }
    }
}

// Stand-in for Unity (UnityEngine): AudioSource, AudioClip and AudioListener. Nothing is heard; a source
// remembers what it was asked to play and counts as playing for the clip's length.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        // Seconds at pitch 1; a blank clip lasts no time. The host's art sets it.
        public float length { get; set; }
    }

    public sealed class AudioSource : Behaviour
    {
        float _volume = 1f;
        [NonSerialized] float _until = float.NegativeInfinity;

        public AudioClip clip { get; set; }
        public float pitch { get; set; } = 1f;
        public float volume { get => _volume; set => _volume = Mathf.Clamp01(value); }
        public bool isPlaying => Time.time < _until;
        /// <summary>Every clip played, with the volume it was played at.</summary>
        public readonly List<(AudioClip clip, float volume)> played = new List<(AudioClip, float)>();

        public void Play() => Begin(clip, _volume);
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f) => Begin(clip, _volume * volumeScale);
        public void Stop() => _until = float.NegativeInfinity;

        void Begin(AudioClip c, float v)
        {
            if (c == null || !isActiveAndEnabled) return;
            played.Add((c, v));
            _until = Math.Max(_until, pitch == 0f ? float.PositiveInfinity : Time.time + c.length / Math.Abs(pitch));
        }

        void OnDisable() => Stop();
    }

    public sealed class AudioListener : Behaviour { }
}

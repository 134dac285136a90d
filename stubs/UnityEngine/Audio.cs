// Part of the stand-in for the Unity engine: silent audio clips and sources.
// Clips know their length; a source "plays" for the clip's length in game time.
using System;
using NVorbis;

namespace UnityEngine
{
    public enum AudioVelocityUpdateMode { Auto = 0, Fixed = 1, Dynamic = 2 }

    public sealed class AudioClip : Object
    {
        private AudioClip() { }

        public float length { get; private set; }

        // Length from the Ogg Vorbis file's headers (nothing is decoded for playback).
        internal static AudioClip FromFile(string path)
        {
            AudioClip clip = new AudioClip();
            try
            {
                using (VorbisReader reader = new VorbisReader(path))
                    clip.length = (float)reader.TotalTime.TotalSeconds;
            }
            catch (Exception e)
            {
                Debug.LogWarning("AudioClip: cannot read " + path + ": " + e.Message);
            }
            return clip;
        }
    }

    /// <summary>
    /// Plays silently. Unity sends the clip to the audio system, but here Play only starts a
    /// position counter that EngineUpdate moves on by game time until the clip's length.
    /// </summary>
    public sealed class AudioSource : Behaviour
    {
        private AudioClip clipValue;
        private bool playing;
        private bool paused;

        public AudioClip clip
        {
            get { return clipValue; }
            set
            {
                if (value == clipValue) return;
                Stop();
                clipValue = value;
            }
        }

        /// <summary>
        /// Volume and pan are only stored here and affect nothing, whereas Unity applies them to
        /// the sound it outputs.
        /// </summary>
        public bool loop { get; set; }
        public float volume { get; set; } = 1f;
        public float pan { get; set; }
        public float pitch { get; set; } = 1f;
        public AudioVelocityUpdateMode velocityUpdateMode { get; set; }
        public float time { get; set; }
        public bool isPlaying { get { return playing; } }

        // After Pause, Play resumes where it stopped (Unity 4).
        public void Play()
        {
            if (clipValue == null) return;
            if (!paused) time = 0f;
            paused = false;
            playing = true;
        }

        public void Pause()
        {
            if (!playing) return;
            playing = false;
            paused = true;
        }

        public void Stop()
        {
            playing = false;
            paused = false;
            time = 0f;
        }

        internal override void EngineUpdate(float deltaTime)
        {
            if (!playing) return;
            if (clipValue == null || clipValue.isDestroyed) { Stop(); return; }
            time += deltaTime * Math.Abs(pitch);
            if (time < clipValue.length) return;
            if (loop && clipValue.length > 0f) time %= clipValue.length;
            else Stop();
        }

        internal override void OnDeactivated() { Stop(); }

        internal override void CopyFrom(Component original, Cloner cloner)
        {
            AudioSource s = (AudioSource)original;
            clipValue = s.clipValue;
            loop = s.loop;
            volume = s.volume;
            pan = s.pan;
            pitch = s.pitch;
            velocityUpdateMode = s.velocityUpdateMode;
        }
    }
}

// Stand-in for the engine's audio (UnityEngine AudioSource, AudioClip, AudioListener; UnityEngine.Audio AudioMixer): values kept, play time kept by the clock, no sound.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed partial class AudioClip : Object
    {
        private int samplesField;
        private int frequencyField = 44100;

        public AudioClip()
        {
            name = string.Empty;
        }

        /// <summary>Makes a clip of silence of the given size (also the host's way to give a clip a length).</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            var clip = new AudioClip();
            clip.name = name;
            clip.samplesField = Math.Max(0, lengthSamples);
            clip.frequencyField = Math.Max(1, frequency);
            return clip;
        }

        public float length
        {
            get { return frequencyField > 0 ? (float)samplesField / frequencyField : 0f; }
        }

        public int frequency
        {
            get { return frequencyField; }
        }
    }

    public partial class AudioBehaviour : Behaviour
    {
    }

    public sealed partial class AudioListener : AudioBehaviour
    {
    }

    /// <summary>
    /// Keeps its settings and a play position that follows the unscaled clock (times pitch); a clip that
    /// doesn't loop stops at its end. Nothing is heard.
    /// </summary>
    public sealed partial class AudioSource : AudioBehaviour
    {
        private AudioClip clipField;
        [NonSerialized] private bool playing;
        [NonSerialized] private bool paused;
        [NonSerialized] private float position;
        [NonSerialized] private float lastSync = float.NaN;

        public AudioClip clip
        {
            get { return clipField; }
            set
            {
                if (value != clipField)
                {
                    Sync();
                    clipField = value;
                    position = 0f;
                }
            }
        }

        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;

        public bool isPlaying
        {
            get { Sync(); return playing && !paused; }
        }

        // The engine plays a source with playOnAwake and a clip when it becomes enabled, and stops it when disabled.
        internal override void EngineEnable()
        {
            if (playOnAwake && clipField != null)
            {
                Play();
            }
        }

        internal override void EngineDisable()
        {
            Stop();
        }

        public float time
        {
            get { Sync(); return position; }
            set { Sync(); position = Math.Max(0f, value); }
        }

        public int timeSamples
        {
            get { return clipField != null ? (int)(time * clipField.frequency) : 0; }
            set { time = clipField != null && clipField.frequency > 0 ? (float)value / clipField.frequency : 0f; }
        }

        private void Sync()
        {
            float now = Time.unscaledTime;
            if (float.IsNaN(lastSync))
            {
                lastSync = now;
                return;
            }
            float dt = now - lastSync;
            lastSync = now;
            if (!playing || paused || dt <= 0f)
            {
                return;
            }
            position += dt * Math.Abs(pitch);
            float len = clipField != null ? clipField.length : 0f;
            if (position >= len)
            {
                if (loop && len > 0f)
                {
                    position %= len;
                }
                else
                {
                    playing = false;
                    position = 0f;
                }
            }
        }

        public void Play()
        {
            Sync();
            playing = clipField != null;
            paused = false;
            position = 0f;
        }

        public void Stop()
        {
            Sync();
            playing = false;
            paused = false;
            position = 0f;
        }

        public void Pause()
        {
            Sync();
            if (playing) paused = true;
        }

        public void UnPause()
        {
            Sync();
            paused = false;
        }

    }
}

namespace UnityEngine.Audio
{
    /// <summary>Exposed parameters kept by name (no mixer assets here).</summary>
    public partial class AudioMixer : Object
    {
        private readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

        public AudioMixer()
        {
            name = string.Empty;
        }

        public bool SetFloat(string name, float value)
        {
            if (name == null) return false;
            parameters[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value)
        {
            if (name != null && parameters.TryGetValue(name, out value))
            {
                return true;
            }
            value = 0f;
            return false;
        }

    }
}

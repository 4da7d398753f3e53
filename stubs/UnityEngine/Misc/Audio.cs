// Stand-in for the engine's audio (UnityEngine AudioSource, AudioClip, AudioListener; UnityEngine.Audio AudioMixer): values kept, play time kept by the clock, no sound.
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public enum AudioDataLoadState
    {
        Unloaded = 0,
        Loading = 1,
        Loaded = 2,
        Failed = 3
    }

    public enum AudioRolloffMode
    {
        Logarithmic = 0,
        Linear = 1,
        Custom = 2
    }

    public enum AudioVelocityUpdateMode
    {
        Auto = 0,
        Fixed = 1,
        Dynamic = 2
    }

    public sealed partial class AudioClip : Object
    {
        private int samplesField;
        private int channelsField = 1;
        private int frequencyField = 44100;
        private float[] data;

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
            clip.channelsField = Math.Max(1, channels);
            clip.frequencyField = Math.Max(1, frequency);
            clip.data = new float[clip.samplesField * clip.channelsField];
            return clip;
        }

        public float length
        {
            get { return frequencyField > 0 ? (float)samplesField / frequencyField : 0f; }
        }

        public int samples
        {
            get { return samplesField; }
        }

        public int channels
        {
            get { return channelsField; }
        }

        public int frequency
        {
            get { return frequencyField; }
        }

        public bool loadInBackground
        {
            get { return false; }
        }

        public bool preloadAudioData
        {
            get { return true; }
        }

        public AudioDataLoadState loadState
        {
            get { return AudioDataLoadState.Loaded; }
        }

        public bool SetData(float[] buffer, int offsetSamples)
        {
            if (data == null) return false;
            for (int i = 0; i < buffer.Length; i++)
            {
                int j = offsetSamples * channelsField + i;
                if (j < data.Length) data[j] = buffer[i];
            }
            return true;
        }
    }

    public partial class AudioBehaviour : Behaviour
    {
    }

    public sealed partial class AudioListener : AudioBehaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
        public AudioVelocityUpdateMode velocityUpdateMode { get; set; }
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
        [NonSerialized] private float startDelay;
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
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool ignoreListenerPause { get; set; }
        public bool ignoreListenerVolume { get; set; }
        public bool bypassEffects { get; set; }
        public bool bypassListenerEffects { get; set; }
        public bool bypassReverbZones { get; set; }
        public int priority { get; set; } = 128;
        public float panStereo { get; set; }
        public float spatialBlend { get; set; }
        public bool spatialize { get; set; }
        public float reverbZoneMix { get; set; } = 1f;
        public float dopplerLevel { get; set; } = 1f;
        public float spread { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public AudioRolloffMode rolloffMode { get; set; }
        public AudioVelocityUpdateMode velocityUpdateMode { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }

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

        public bool isVirtual
        {
            get { return false; }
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
            if (startDelay > 0f)
            {
                float used = Math.Min(startDelay, dt);
                startDelay -= used;
                dt -= used;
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
            startDelay = 0f;
        }

        public void Play(ulong delay)
        {
            PlayDelayed(clipField != null && clipField.frequency > 0 ? (float)delay / clipField.frequency : 0f);
        }

        public void PlayDelayed(float delay)
        {
            Play();
            startDelay = Math.Max(0f, delay);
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

    public enum FFTWindow
    {
        Rectangular = 0,
        Triangle = 1,
        Hamming = 2,
        Hanning = 3,
        Blackman = 4,
        BlackmanHarris = 5
    }
}

namespace UnityEngine.Audio
{
    public partial class AudioMixerGroup : Object
    {
        public AudioMixerGroup()
        {
            name = string.Empty;
        }

        public AudioMixer audioMixer { get; internal set; }
    }

    public partial class AudioMixerSnapshot : Object
    {
        public AudioMixerSnapshot()
        {
            name = string.Empty;
        }

        public AudioMixer audioMixer { get; internal set; }

        public void TransitionTo(float timeToReach)
        {
            if (audioMixer != null) audioMixer.currentSnapshot = this;
        }
    }

    public enum AudioMixerUpdateMode
    {
        Normal = 0,
        UnscaledTime = 1
    }

    /// <summary>Exposed parameters kept by name; groups and snapshots are made by the host (no mixer assets here).</summary>
    public partial class AudioMixer : Object
    {
        private readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
        private readonly List<AudioMixerGroup> groups = new List<AudioMixerGroup>();
        private readonly List<AudioMixerSnapshot> snapshots = new List<AudioMixerSnapshot>();

        public AudioMixer()
        {
            name = string.Empty;
        }

        public AudioMixerGroup outputAudioMixerGroup { get; set; }
        public AudioMixerUpdateMode updateMode { get; set; }
        public AudioMixerSnapshot currentSnapshot { get; internal set; }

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

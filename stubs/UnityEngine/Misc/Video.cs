// Stand-in for the engine's video player (UnityEngine.Video): Prepare succeeds at once, a played clip ends on the next frame (loopPointReached sent); nothing is shown.
using System;

namespace UnityEngine.Video
{
    public enum VideoSource
    {
        VideoClip = 0,
        Url = 1
    }

    public enum VideoRenderMode
    {
        CameraFarPlane = 0,
        CameraNearPlane = 1,
        RenderTexture = 2,
        MaterialOverride = 3,
        APIOnly = 4
    }

    public enum VideoAudioOutputMode
    {
        None = 0,
        AudioSource = 1,
        Direct = 2,
        APIOnly = 3
    }

    public enum VideoAspectRatio
    {
        NoScaling = 0,
        FitVertically = 1,
        FitHorizontally = 2,
        FitInside = 3,
        FitOutside = 4,
        Stretch = 5
    }

    public sealed partial class VideoClip : Object
    {
        public VideoClip()
        {
            name = string.Empty;
        }
    }

    public sealed partial class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        [NonSerialized] private bool prepared;
        [NonSerialized] private bool playing;
        [NonSerialized] private bool paused;
        [NonSerialized] private bool prepareEventPending;
        [NonSerialized] private bool startedPending;
        [NonSerialized] private bool endPending;
        [NonSerialized] private bool hooked;
        private readonly AudioSource[] targetAudioSources = new AudioSource[64];

        [field: NonSerialized]
        public event EventHandler prepareCompleted;
        [field: NonSerialized]
        public event EventHandler loopPointReached;
        [field: NonSerialized]
        public event EventHandler started;

        public VideoSource source { get; set; }
        public string url { get; set; } = string.Empty;
        public VideoClip clip { get; set; }
        public VideoRenderMode renderMode { get; set; }
        public RenderTexture targetTexture { get; set; }
        public VideoAspectRatio aspectRatio { get; set; }
        public VideoAudioOutputMode audioOutputMode { get; set; }
        public ushort controlledAudioTrackCount { get; set; }
        public bool isLooping { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool waitForFirstFrame { get; set; } = true;
        /// <summary>
        /// Never read in this stub, so it has no effect on playback; in Unity it scales the
        /// playback rate.
        /// </summary>
        public float playbackSpeed { get; set; } = 1f;
        public long frame { get; set; } = -1;
        public double time { get; set; }

        // The engine starts a player with playOnAwake and something to play when it becomes enabled, and stops it when disabled.
        internal override void EngineEnable()
        {
            if (playOnAwake && (source == VideoSource.Url ? !string.IsNullOrEmpty(url) : clip != null))
            {
                Play();
            }
        }

        internal override void EngineDisable()
        {
            Stop();
        }

        public bool isPrepared
        {
            get { return prepared; }
        }

        public bool isPlaying
        {
            get { return playing && !paused; }
        }

        /// <summary>
        /// This stub only stores the source and plays no audio; in Unity the track's sound goes to
        /// the given AudioSource.
        /// </summary>
        public void SetTargetAudioSource(ushort trackIndex, AudioSource source)
        {
            if (trackIndex < targetAudioSources.Length) targetAudioSources[trackIndex] = source;
        }

        /// <summary>Prepared at once; prepareCompleted is sent on the next frame.</summary>
        public void Prepare()
        {
            if (prepared)
            {
                return;
            }
            prepared = true;
            prepareEventPending = true;
            Hook();
        }

        /// <summary>Plays (preparing first if needed); the clip ends on the next frame.</summary>
        public void Play()
        {
            Prepare();
            if (paused)
            {
                paused = false;
                endPending = true;
                Hook();
                return;
            }
            if (playing)
            {
                return;
            }
            playing = true;
            startedPending = true;
            endPending = true;
            // In this stub, frame and time stay at zero for the whole play because the clip ends
            // on the next frame; in Unity they advance as the video plays.
            frame = 0;
            time = 0.0;
            Hook();
        }

        public void Pause()
        {
            if (!prepared)
            {
                Prepare();
            }
            if (playing)
            {
                paused = true;
                endPending = false;
            }
        }

        public void Stop()
        {
            playing = false;
            paused = false;
            prepared = false;
            startedPending = false;
            endPending = false;
            prepareEventPending = false;
            frame = -1;
            time = 0.0;
        }

        private void Hook()
        {
            if (!hooked)
            {
                hooked = true;
                EngineHost.FrameUpdate += OnFrame;
            }
        }

        private void Unhook()
        {
            if (hooked)
            {
                hooked = false;
                EngineHost.FrameUpdate -= OnFrame;
            }
        }

        private void OnFrame()
        {
            if (this == null)
            {
                Unhook();
                return;
            }
            if (prepareEventPending)
            {
                prepareEventPending = false;
                var h = prepareCompleted;
                if (h != null) h(this);
            }
            if (startedPending && playing && !paused)
            {
                startedPending = false;
                var h = started;
                if (h != null) h(this);
            }
            if (endPending && playing && !paused)
            {
                var h = loopPointReached;
                if (isLooping)
                {
                    if (h != null) h(this);
                    frame = 0;
                    time = 0.0;
                    return;
                }
                endPending = false;
                playing = false;
                frame = -1;
                time = 0.0;
                if (h != null) h(this);
            }
            if (!prepareEventPending && !startedPending && !endPending)
            {
                Unhook();
            }
        }
    }
}

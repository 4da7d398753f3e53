// Stand-in for Master Audio's sound groups: MasterAudioGroup, SoundGroupVariation, PlaySoundResult and CustomEvent (DarkTonic.MasterAudio; the real one can't be had here). Variations keep their state (playing, paused, volume, fading) without output.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    /// <summary>A named group of variations; a play takes the first variation that is not playing.</summary>
    public partial class MasterAudioGroup
    {
        readonly List<SoundGroupVariation> variations = new List<SoundGroupVariation>();

        public float groupMasterVolume { get; set; }

        public List<SoundGroupVariation> groupVariations
        {
            get { return variations; }
        }

        internal SoundGroupVariation NextFreeVariation()
        {
            foreach (SoundGroupVariation v in variations)
            {
                if (!v.IsPlaying)
                    return v;
            }
            return null;
        }
    }

    /// <summary>One playable sound of a group. It plays for its clip length (0: until stopped), follows or sits at a transform, fades and pauses.</summary>
    public partial class SoundGroupVariation
    {
        float maVolume = 1f;
        float fadeFrom;
        float fadeTarget;
        float fadeDuration;
        float fadeElapsed;
        bool stopAfterFade;
        float delayLeft;

        public string name { get; private set; }
        public MasterAudioGroup ParentGroup { get; private set; }
        /// <summary>Seconds a play lasts (0: until stopped).</summary>
        public float ClipLength { get; set; }
        public bool IsPlaying { get; private set; }
        public bool IsPaused { get; private set; }
        public bool IsFading { get; private set; }
        /// <summary>The output volume: the play's volume percentage, adjusted and faded.</summary>
        public float VarVolume { get; private set; }
        public float? Pitch { get; private set; }
        public float TimePlayed { get; private set; }
        public Transform ObjectToFollow { get; private set; }
        public bool FollowsTransform { get; private set; }
        public Vector3 Position { get; private set; }

        internal void Play(float volumePercentage, float? pitch, float delay, Transform source, Vector3 position, bool follow)
        {
            maVolume = volumePercentage;
            VarVolume = volumePercentage * (ParentGroup != null ? ParentGroup.groupMasterVolume : 1f);
            Pitch = pitch;
            ObjectToFollow = source;
            FollowsTransform = follow;
            Position = position;
            TimePlayed = 0f;
            delayLeft = Math.Max(0f, delay);
            IsFading = false;
            stopAfterFade = false;
            IsPaused = MasterAudio.IsEverythingPaused;
            IsPlaying = true;
        }

        /// <summary>Sets the volume to this percentage of the group's volume.</summary>
        public void AdjustVolume(float volumePercentage)
        {
            maVolume = volumePercentage;
            VarVolume = volumePercentage * (ParentGroup != null ? ParentGroup.groupMasterVolume : 1f);
        }

        public void Stop()
        {
            IsPlaying = false;
            IsPaused = false;
            IsFading = false;
            ObjectToFollow = null;
        }

        public void Pause()
        {
            if (IsPlaying)
                IsPaused = true;
        }

        public void Unpause()
        {
            IsPaused = false;
        }

        public void FadeOutNow(float fadeTime)
        {
            StartFade(0f, fadeTime, true);
        }

        void StartFade(float target, float time, bool stop)
        {
            if (!IsPlaying)
                return;
            if (time <= 0f)
            {
                VarVolume = target;
                if (stop)
                    Stop();
                return;
            }
            fadeFrom = VarVolume;
            fadeTarget = target;
            fadeDuration = time;
            fadeElapsed = 0f;
            stopAfterFade = stop;
            IsFading = true;
        }

        internal void Advance(float delta)
        {
            if (!IsPlaying || IsPaused)
                return;
            if (FollowsTransform && ObjectToFollow != null)
                Position = ObjectToFollow.position;
            if (delayLeft > 0f)
            {
                delayLeft -= delta;
                return;
            }
            TimePlayed += delta;
            if (IsFading)
            {
                fadeElapsed += delta;
                float t = Math.Min(1f, fadeElapsed / fadeDuration);
                VarVolume = fadeFrom + (fadeTarget - fadeFrom) * t;
                if (t >= 1f)
                {
                    IsFading = false;
                    if (stopAfterFade)
                    {
                        Stop();
                        return;
                    }
                }
            }
            if (ClipLength > 0f && TimePlayed >= ClipLength)
                Stop();
        }
    }

    /// <summary>What a play answers: whether it played (or was scheduled with a delay) and the variation playing.</summary>
    public partial class PlaySoundResult
    {
        public PlaySoundResult(SoundGroupVariation actingVariation, bool played)
        {
            ActingVariation = actingVariation;
            SoundPlayed = played;
            SoundScheduled = !played;
        }

        public bool SoundPlayed { get; set; }
        public bool SoundScheduled { get; set; }
        public SoundGroupVariation ActingVariation { get; set; }
    }

    /// <summary>A declared custom event (scene data in the real library).</summary>
    [Serializable]
    public partial class CustomEvent
    {
    }

    /// <summary>A component that receives custom events (EventSounds is one).</summary>
    public partial interface ICustomEventReceiver
    {
        void ReceiveEvent(string customEventName, Vector3 originPoint);
        bool SubscribesToEvent(string customEventName);
    }
}

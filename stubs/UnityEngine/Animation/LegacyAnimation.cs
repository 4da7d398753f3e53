// Stand-in for the engine's legacy Animation component and AnimationState: named clips played, queued and
// cross-faded, their time advancing each frame; no pose is computed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public sealed partial class AnimationState
    {
        [NonSerialized] internal Animation owner;
        [NonSerialized] internal bool playing;

        public string name { get; set; }

        public AnimationClip clip { get; internal set; }

        public float time { get; set; }

        public float speed { get; set; } = 1f;

        internal int layer;

        public WrapMode wrapMode { get; set; }

        public float length
        {
            get { return clip != null ? clip.length : 0f; }
        }

        internal bool Loops
        {
            get
            {
                WrapMode mode = wrapMode != WrapMode.Default ? wrapMode : (owner != null ? owner.wrapMode : WrapMode.Default);
                if (mode == WrapMode.Default && clip != null)
                {
                    mode = clip.wrapMode;
                }
                return mode == WrapMode.Loop || mode == WrapMode.PingPong || mode == WrapMode.ClampForever;
            }
        }
    }

    public sealed partial class Animation : Behaviour
    {
        private readonly List<AnimationState> states = new List<AnimationState>();
        [NonSerialized] private readonly Queue<string> queued = new Queue<string>();
        private static readonly List<Animation> all = new List<Animation>();
        private static bool hooked;

        public Animation()
        {
            if (!hooked)
            {
                hooked = true;
                EngineHost.FrameUpdate += AdvanceAll;
                EngineHost.ResetHooks += () => all.Clear();
            }
            all.Add(this);
        }

        public AnimationClip clip { get; set; }

        public WrapMode wrapMode { get; set; }

        public bool isPlaying
        {
            get
            {
                for (int i = 0; i < states.Count; i++)
                {
                    if (states[i].playing)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        private AnimationState GetState(string name)
        {
            for (int i = 0; i < states.Count; i++)
            {
                if (states[i].name == name)
                {
                    states[i].owner = this;
                    return states[i];
                }
            }
            return null;
        }

        /// <summary>The state of the default clip, made on first use.</summary>
        private AnimationState DefaultState()
        {
            if (clip == null)
            {
                return states.Count > 0 ? states[0] : null;
            }
            AnimationState s = GetState(clip.name);
            if (s == null)
            {
                AddClip(clip, clip.name);
                s = GetState(clip.name);
            }
            return s;
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            if (clip == null)
            {
                return;
            }
            AnimationState s = GetState(newName);
            if (s == null)
            {
                s = new AnimationState { name = newName, owner = this };
                states.Add(s);
            }
            s.clip = clip;
        }

        public bool Play()
        {
            AnimationState s = DefaultState();
            return s != null && Start(s, PlayMode.StopSameLayer);
        }

        public bool Play(string animation)
        {
            return Play(animation, PlayMode.StopSameLayer);
        }

        public bool Play(string animation, PlayMode mode)
        {
            AnimationState s = GetState(animation);
            if (s == null)
            {
                Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!");
                return false;
            }
            return Start(s, mode);
        }

        private bool Start(AnimationState s, PlayMode mode)
        {
            queued.Clear();
            for (int i = 0; i < states.Count; i++)
            {
                AnimationState other = states[i];
                if (!ReferenceEquals(other, s) && (mode == PlayMode.StopAll || other.layer == s.layer))
                {
                    other.playing = false;
                    other.time = 0f;
                }
            }
            if (!s.playing)
            {
                s.time = 0f;
            }
            s.playing = true;
            return true;
        }

        /// <summary>
        /// The fadeLength argument is ignored. This stub switches at once, as Play does, while the
        /// engine blends the weights of the old and new states over fadeLength seconds.
        /// </summary>
        public void CrossFade(string animation, float fadeLength)
        {
            Play(animation);
        }

        /// <summary>
        /// The state returned here is the named state itself. The engine instead creates and
        /// returns a new copy of the state for each queued play.
        /// </summary>
        public AnimationState PlayQueued(string animation)
        {
            AnimationState s = GetState(animation);
            if (s == null)
            {
                return null;
            }
            if (!isPlaying)
            {
                Play(animation);
            }
            else
            {
                queued.Enqueue(animation);
            }
            return s;
        }

        /// <summary>
        /// The fadeLength argument is ignored, and the call acts exactly as PlayQueued. The engine
        /// fades the queued clip in over fadeLength seconds.
        /// </summary>
        public AnimationState CrossFadeQueued(string animation, float fadeLength)
        {
            return PlayQueued(animation);
        }

        public bool IsPlaying(string name)
        {
            AnimationState s = GetState(name);
            return s != null && s.playing;
        }

        private static void AdvanceAll()
        {
            all.RemoveAll(a => ReferenceEquals(a, null) || a == null);
            Animation[] list = all.ToArray();
            for (int i = 0; i < list.Length; i++)
            {
                Animation a = list[i];
                if (a.enabled && a.gameObject.activeInHierarchy)
                {
                    a.Advance(Time.deltaTime);
                }
            }
        }

        private void Advance(float dt)
        {
            bool anyPlaying = false;
            for (int i = 0; i < states.Count; i++)
            {
                AnimationState s = states[i];
                if (!s.playing)
                {
                    continue;
                }
                s.time += dt * s.speed;
                if (!s.Loops && s.length >= 0f && s.time >= s.length)
                {
                    s.playing = false;
                    s.time = 0f;
                }
                anyPlaying |= s.playing;
            }
            if (!anyPlaying && queued.Count > 0)
            {
                string next = queued.Dequeue();
                AnimationState s = GetState(next);
                if (s != null)
                {
                    s.time = 0f;
                    s.playing = true;
                        }
            }
        }
    }
}

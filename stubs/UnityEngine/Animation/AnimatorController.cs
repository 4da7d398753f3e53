// Stand-in for the engine's RuntimeAnimatorController and AnimatorOverrideController. The controller assets are
// absent, so a controller is described in code (layers, states, parameters, state scripts); a controller that
// names no states or parameters accepts any that the game asks for.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>One state of a controller layer.</summary>
    public sealed class AnimatorStateDefinition
    {
        public string name;
        public string tag = "";
        public float length = 1f;
        public bool loop = true;
        public float speed = 1f;
        public AnimationClip clip;
        public readonly List<StateMachineBehaviour> behaviours = new List<StateMachineBehaviour>();
    }

    /// <summary>One layer of a controller: its states, the first one being the default.</summary>
    public sealed class AnimatorLayerDefinition
    {
        public string name;
        public float defaultWeight;
        public string defaultState;
        public readonly List<AnimatorStateDefinition> states = new List<AnimatorStateDefinition>();
    }

    public partial class RuntimeAnimatorController : Object
    {
        internal readonly List<AnimatorLayerDefinition> layerList = new List<AnimatorLayerDefinition>();
        internal readonly List<AnimatorControllerParameter> parameterList = new List<AnimatorControllerParameter>();

        public RuntimeAnimatorController()
        {
            layerList.Add(new AnimatorLayerDefinition { name = "Base Layer", defaultWeight = 1f });
        }

        public virtual AnimationClip[] animationClips
        {
            get
            {
                List<AnimationClip> clips = new List<AnimationClip>();
                foreach (AnimatorLayerDefinition layer in Layers)
                {
                    foreach (AnimatorStateDefinition state in layer.states)
                    {
                        if (state.clip != null && !clips.Contains(state.clip))
                        {
                            clips.Add(state.clip);
                        }
                    }
                }
                return clips.ToArray();
            }
        }

        internal virtual List<AnimatorLayerDefinition> Layers
        {
            get { return layerList; }
        }

        internal virtual List<AnimatorControllerParameter> Parameters
        {
            get { return parameterList; }
        }

        internal virtual AnimationClip Resolve(AnimationClip clip)
        {
            return clip;
        }

        // ---- host API: describing a controller in code ----

        /// <summary>Adds a state to a layer (the first state of a layer is its default state).</summary>
        public AnimatorStateDefinition AddState(string name, float length = 1f, bool loop = true, string tag = "", int layer = 0)
        {
            AnimatorStateDefinition state = new AnimatorStateDefinition { name = name, length = length, loop = loop, tag = tag ?? "" };
            // A new controller has only layer 0, so any other layer index throws
            // ArgumentOutOfRangeException from the list indexer.
            AnimatorLayerDefinition l = layerList[layer];
            l.states.Add(state);
            if (l.defaultState == null)
            {
                l.defaultState = name;
            }
            return state;
        }

        public AnimatorControllerParameter AddParameter(string name, AnimatorControllerParameterType type)
        {
            AnimatorControllerParameter p = new AnimatorControllerParameter { name = name, type = type };
            parameterList.Add(p);
            return p;
        }
    }

    public partial class AnimatorOverrideController : RuntimeAnimatorController
    {
        private RuntimeAnimatorController baseController;
        private readonly Dictionary<AnimationClip, AnimationClip> overrides = new Dictionary<AnimationClip, AnimationClip>();

        internal override List<AnimatorLayerDefinition> Layers
        {
            get { return baseController != null ? baseController.Layers : layerList; }
        }

        internal override List<AnimatorControllerParameter> Parameters
        {
            get { return baseController != null ? baseController.Parameters : parameterList; }
        }

        internal override AnimationClip Resolve(AnimationClip clip)
        {
            AnimationClip over;
            if (clip != null && overrides.TryGetValue(clip, out over) && over != null)
            {
                return over;
            }
            return clip;
        }

        private AnimationClip[] OriginalClips
        {
            get { return baseController != null ? baseController.animationClips : base.animationClips; }
        }

        public override AnimationClip[] animationClips
        {
            get
            {
                AnimationClip[] clips = OriginalClips;
                for (int i = 0; i < clips.Length; i++)
                {
                    clips[i] = Resolve(clips[i]);
                }
                return clips;
            }
        }

        public void GetOverrides(List<KeyValuePair<AnimationClip, AnimationClip>> overrides)
        {
            // A null list throws NullReferenceException here, whereas Unity's GetOverrides checks
            // first and throws ArgumentNullException.
            overrides.Clear();
            foreach (AnimationClip clip in OriginalClips)
            {
                AnimationClip over;
                this.overrides.TryGetValue(clip, out over);
                overrides.Add(new KeyValuePair<AnimationClip, AnimationClip>(clip, over));
            }
        }

        public void ApplyOverrides(IList<KeyValuePair<AnimationClip, AnimationClip>> overrides)
        {
            // A null list is silently ignored in this stub, whereas Unity's ApplyOverrides throws
            // ArgumentNullException.
            if (overrides == null)
            {
                return;
            }
            for (int i = 0; i < overrides.Count; i++)
            {
                if (overrides[i].Key != null)
                {
                    this.overrides[overrides[i].Key] = overrides[i].Value;
                }
            }
        }
    }
}

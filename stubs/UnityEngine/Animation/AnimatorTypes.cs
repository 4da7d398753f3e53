// Stand-in for the engine's animation data types (AnimatorStateInfo, AnimatorClipInfo, AnimatorControllerParameter,
// AnimationClip, AnimationEvent, StateMachineBehaviour and the enums): plain data, filled by the Animator stand-in.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType
    {
        Float = 1,
        Int = 3,
        Bool = 4,
        Trigger = 9
    }

    public enum AnimatorUpdateMode
    {
        Normal = 0,
        AnimatePhysics = 1,
        UnscaledTime = 2
    }

    public enum PlayMode
    {
        StopSameLayer = 0,
        StopAll = 4
    }

    public partial struct AnimatorStateInfo
    {
        internal int m_FullPath;
        internal int m_ShortName;
        internal int m_Tag;
        internal float m_NormalizedTime;
        internal float m_Length;
        internal float m_Speed;
        internal bool m_Loop;

        public int shortNameHash
        {
            get { return m_ShortName; }
        }

        public float normalizedTime
        {
            get { return m_NormalizedTime; }
        }

        public float length
        {
            get { return m_Length; }
        }

        public bool loop
        {
            get { return m_Loop; }
        }

        /// <summary>True for the short name ("Run") or the full path ("Base Layer.Run").</summary>
        public bool IsName(string name)
        {
            int h = Animator.StringToHash(name);
            return h == m_FullPath || h == m_ShortName;
        }

        public bool IsTag(string tag)
        {
            return Animator.StringToHash(tag) == m_Tag;
        }
    }

    public partial struct AnimatorClipInfo
    {
        internal AnimationClip m_Clip;
        internal float m_Weight;

        public AnimationClip clip
        {
            get { return m_Clip; }
        }

        public float weight
        {
            get { return m_Weight; }
        }
    }

    public partial class AnimatorControllerParameter
    {
        internal string m_Name = "";
        internal AnimatorControllerParameterType m_Type = AnimatorControllerParameterType.Float;
        internal float m_DefaultFloat;
        internal int m_DefaultInt;
        internal bool m_DefaultBool;

        public string name
        {
            get { return m_Name; }
            set { m_Name = value ?? ""; }
        }

        public int nameHash
        {
            get { return Animator.StringToHash(m_Name); }
        }

        public AnimatorControllerParameterType type
        {
            get { return m_Type; }
            set { m_Type = value; }
        }

        public float defaultFloat
        {
            get { return m_DefaultFloat; }
            set { m_DefaultFloat = value; }
        }

        public int defaultInt
        {
            get { return m_DefaultInt; }
            set { m_DefaultInt = value; }
        }

        public bool defaultBool
        {
            get { return m_DefaultBool; }
            set { m_DefaultBool = value; }
        }
    }

    public sealed partial class AnimationEvent
    {
        public float time;
        public string functionName = "";
        public string stringParameter = "";
        public float floatParameter;
        public int intParameter;
        public Object objectReferenceParameter;
    }

    public sealed partial class AnimationClip : Object
    {
        private readonly List<AnimationEvent> eventList = new List<AnimationEvent>();
        private float lengthField = 1f;

        public AnimationClip()
        {
        }

        /// <summary>Host API (assets are absent): a clip of the given name and length in seconds.</summary>
        public AnimationClip(string name, float length)
        {
            this.name = name;
            lengthField = length;
        }

        /// <summary>
        /// Unlike Unity, where AnimationClip.length can only be read, this stub also lets it be
        /// set, and the setter clamps negative values to zero; the two-argument constructor stores
        /// its length without that clamp.
        /// </summary>
        public float length
        {
            get { return lengthField; }
            set { lengthField = Math.Max(0f, value); }
        }

        public WrapMode wrapMode { get; set; }

        public AnimationEvent[] events
        {
            get { return eventList.ToArray(); }
            set
            {
                eventList.Clear();
                if (value != null)
                {
                    eventList.AddRange(value);
                }
                eventList.Sort((a, b) => a.time.CompareTo(b.time));
            }
        }

        // Curves are not kept: sampling draws nothing and moves nothing.
    }

    /// <summary>A script on an Animator state: called when the state is entered, updated and left.</summary>
    public abstract partial class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }
    }
}

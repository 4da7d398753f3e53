// Stand-in for the transitions of the engine's AnimatorController state machines: a transition taken when a
// trigger is set (from any state or from one state), when a bool parameter has a value, or when a state's clip
// ends (exit time). Described in code.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>One transition of a controller layer. fromState null = Any State; trigger null = at exit time.</summary>
    public sealed class AnimatorTransitionDefinition
    {
        public int layer;
        public string fromState;
        public string trigger;
        public string boolParameter;
        public bool boolValue;
        public string toState;
        public float exitTime = 1f;
    }

    public partial class RuntimeAnimatorController
    {
        internal readonly List<AnimatorTransitionDefinition> transitionList = new List<AnimatorTransitionDefinition>();

        internal virtual List<AnimatorTransitionDefinition> Transitions
        {
            get { return transitionList; }
        }

        /// <summary>A transition to toState when the trigger is set, from fromState (null: from any state).</summary>
        public AnimatorTransitionDefinition AddTriggerTransition(string trigger, string toState, string fromState = null, int layer = 0)
        {
            AnimatorTransitionDefinition t = new AnimatorTransitionDefinition { layer = layer, fromState = fromState, trigger = trigger, toState = toState };
            transitionList.Add(t);
            return t;
        }

        /// <summary>A transition to toState as soon as the bool parameter has the value, from fromState (null: from any state).</summary>
        public AnimatorTransitionDefinition AddBoolTransition(string boolParameter, bool value, string toState, string fromState = null, int layer = 0)
        {
            AnimatorTransitionDefinition t = new AnimatorTransitionDefinition { layer = layer, fromState = fromState, boolParameter = boolParameter, boolValue = value, toState = toState };
            transitionList.Add(t);
            return t;
        }

        /// <summary>A transition from fromState to toState once fromState has played exitTime (normalized) of its length.</summary>
        public AnimatorTransitionDefinition AddExitTransition(string fromState, string toState, float exitTime = 1f, int layer = 0)
        {
            AnimatorTransitionDefinition t = new AnimatorTransitionDefinition { layer = layer, fromState = fromState, toState = toState, exitTime = exitTime };
            transitionList.Add(t);
            return t;
        }
    }

    public partial class AnimatorOverrideController
    {
        internal override List<AnimatorTransitionDefinition> Transitions
        {
            get { return baseController != null ? baseController.Transitions : transitionList; }
        }
    }

    public partial class Animator
    {
        // Takes the first transition of the layer whose condition holds (a trigger is consumed when taken).
        private void ApplyTransitions(LayerRun l, int index)
        {
            if (controller == null || controller.Transitions.Count == 0)
            {
                return;
            }
            foreach (AnimatorTransitionDefinition t in controller.Transitions)
            {
                if (t.layer != index)
                {
                    continue;
                }
                StateRun from = l.next ?? l.current;
                bool fromMatches = t.fromState == null || (from != null && from.shortName == StringToHash(t.fromState));
                if (!fromMatches)
                {
                    continue;
                }
                if (t.boolParameter != null)
                {
                    Parameter p;
                    bool current = parameterTable.TryGetValue(StringToHash(t.boolParameter), out p) && p.b;
                    if (current != t.boolValue)
                    {
                        continue;
                    }
                }
                else if (t.trigger != null)
                {
                    Parameter p;
                    if (!parameterTable.TryGetValue(StringToHash(t.trigger), out p) || !p.b)
                    {
                        continue;
                    }
                    p.b = false;
                }
                else if (from == null || from.time < t.exitTime * from.Length)
                {
                    continue;
                }
                Go(StringToHash(t.toState), index, 0f, false, 0f, 0f);
                return;
            }
        }
    }
}

/*
 * PlayMaker action that finds the first AnimationEventsHandler under the target and either applies
 * a named skeleton shader preset with the configured priority or removes that same preset, then
 * finishes.
 */
using Magic.Helpers;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Magic/Visual"),
     Tooltip("Change Spine Shader Preset"),
     HelpUrlAttribute("http://team-wiki.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
    public class ChangeSpineShaderPreset : FsmStateAction
    {
        [Tooltip("The object that have a AnimationEventHandler in its childs"), RequiredField]
        public FsmGameObject target;
        public FsmString newPreset;

        public bool resetToNormal;

        public float priority = 1;

        // Code that runs on entering the state.
        public override void OnEnter()
        {
            // A null target GameObject ends the action at once, with no handler lookup.
            if (!MagicPlayMakerUtility.IsSafe(target) || !MagicPlayMakerUtility.IsSafe(newPreset) ||
                target.Value == null)
            {
                Finish();
                return;
            }

            AnimationEventsHandler animHandler = target.Value.GetComponentInChildren<AnimationEventsHandler>();
            if (animHandler)
            {
                if (resetToNormal)
                {
                    // Removal uses only the preset name; priority plays no part in this branch.
                    animHandler.RemoveSkeletonShaderPreset(newPreset.Value);
                }
                else
                {
                    animHandler.ChangeSkeletonShaderPreset(newPreset.Value, priority, 1f);
                }
            }
            Finish();
        }
    }
}

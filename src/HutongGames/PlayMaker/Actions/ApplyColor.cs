/*
 * PlayMaker action that applies one color to every GameObject in an FsmArray through
 * IColorHelper.ApplyColorToGameObject, passing along the recursion, alpha and controller-objects
 * flags, and finishes on the same frame.
 */
using Magic.Helpers;
using Magic.Visual;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Magic/Visual"),
     Tooltip("Change Color of renderer"),
     HelpUrlAttribute("http://team-wiki.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
    public class ApplyColor : FsmStateAction
    {
        [Tooltip("The Objects that hold Renderers you want to change"), ArrayEditor(VariableType.GameObject)]
        public FsmArray renderersToChange;

        [Tooltip("The new color applied to renderers")]
        public FsmColor newColor;

        [Tooltip(
            "If set to true, will get all children recursivly of each object in renderersToChange, then apply color to them")]
        public FsmBool applyOnAllChildrenRecursivly;

        [Tooltip("If set to true, will override alpha")]
        public FsmBool applyAlpha;

        [Tooltip("If set to true, if target is a controller, will apply color on other gameobjects")]
        public FsmBool applyToControllerOtherObjects;

        // Code that runs on entering the state.
        public override void OnEnter()
        {
            // If any of the five variables fails MagicPlayMakerUtility.IsSafe, no renderer is
            // touched and the action only finishes.
            if (!MagicPlayMakerUtility.IsSafe(newColor) || !MagicPlayMakerUtility.IsSafe(renderersToChange) ||
                !MagicPlayMakerUtility.IsSafe(applyOnAllChildrenRecursivly) || !MagicPlayMakerUtility.IsSafe(applyAlpha) ||
                !MagicPlayMakerUtility.IsSafe(applyToControllerOtherObjects))
            {
                Finish();
                return;
            }

            Color col = newColor.Value;

            // The color is read once before the loop, so every listed object gets the same value.
            // Each array entry is cast to GameObject by the foreach.
            foreach (GameObject go in renderersToChange.Values)
            {
                IColorHelper.ApplyColorToGameObject(col, go,
                        applyOnAllChildrenRecursivly.Value, applyAlpha.Value, applyToControllerOtherObjects.Value);
            }
            Finish();
        }
    }
}

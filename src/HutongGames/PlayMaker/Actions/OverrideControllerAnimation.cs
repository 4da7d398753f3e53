/*
 * Swaps one animation clip for another on a single controller through the controller's own
 * override method, then finishes at once; nothing happens when the object is unset or has no
 * Custom2DController.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{

    [ActionCategory("Magic/Controller"), Tooltip("Override specified animation in controller animator at runtime.")]
    [HelpUrl("http://studio-wiki.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
    public class OverrideControllerAnimation : FsmStateAction
    {

        public FsmGameObject characterController;

        public AnimationClip animToOverride;
        public AnimationClip newAnim;

        public override void OnEnter()
        {
            if (characterController.Value)
            {
                Custom2DController controller = characterController.Value.GetComponent<Custom2DController>();


                if (controller)
                {
                    var animator = controller.Animator;
                    // The override is skipped when the controller has no animator, even though the
                    // swap itself is done by the controller.
                    if (animator)
                    {
                        controller.OverrideAnimation(animToOverride, newAnim);
                    }
                }
            }
            Finish();
        }
    }
}

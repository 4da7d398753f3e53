/*
 * Restores one controller's overridden animations to their initial clips, either all of them or
 * just animToReinit, through the controller's own methods, then finishes. It acts only when the
 * object has a Custom2DController with an animator.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Magic/Controller"), Tooltip("Reinit Override animation in controller animator to initial one.")]
    [HelpUrl("http://studio-wiki.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
    public class ReinitOverrideControllerAnimation : FsmStateAction
    {

        public FsmGameObject characterController;
        public FsmBool reinitAllOverrideAnimation;
        public AnimationClip animToReinit;

        public override void OnEnter()
        {
            if (characterController.Value)
            {
                Custom2DController controller = characterController.Value.GetComponent<Custom2DController>();


                if (controller)
                {
                    // The animator reference is only checked for presence.
                    var animator = controller.Animator;
                    if (animator)
                    {

                        // reinitAllOverrideAnimation selects the parameterless reset; otherwise
                        // only animToReinit is restored.
                        if (reinitAllOverrideAnimation.Value)
                        {
                            controller.ReinitOverrideAnim();
                        }
                        else
                        {
                            controller.ReinitOverrideAnim(animToReinit);
                        }
                    }
                }
            }
            Finish();
        }
    }
}

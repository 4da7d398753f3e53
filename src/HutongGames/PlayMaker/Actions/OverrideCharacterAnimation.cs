/*
 * For a player controller, hands the global override manager one clip to replace plus four
 * candidate replacements, then has the manager apply overrides for that player's input index.
 * Non-player controllers and controllers without an animator are left alone.
 */
using System.Collections.Generic;
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{

    [ActionCategory("Magic/Controller"), Tooltip("Override specified animation in player animator at runtime.")]
    [HelpUrl("http://studio-wiki.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
    public class OverrideCharacterAnimation : FsmStateAction
    {

        public FsmGameObject characterController;

        public AnimationClip animToOverride;
        public AnimationClip MonkeyKingNewAnim;
        public AnimationClip ShiffuNewAnim;
        public AnimationClip KiHongNewAnim;
        public AnimationClip SandMonkNewAnim;

        public override void OnEnter()
        {

            // With no manager singleton, nothing is registered and the method returns immediately.
            if (PlayerOverrideAnimationManager.singleton == null) return;
                
            if (characterController.Value)
            {
                Custom2DController controller = characterController.Value.GetComponent<Custom2DController>();
                if (controller)
                {
                    var animator = controller.Animator;

                    // The animator is only tested for presence; the override goes through the
                    // manager, not through this reference.
                    if (animator)
                    {
                        if (controller.isPlayer)
                        {
                            // The four replacements are passed as one list in this fixed order;
                            // choosing among them is left to the manager.
                            List<AnimationClip> newAnims = new List<AnimationClip>()
                            {
                                MonkeyKingNewAnim,
                                ShiffuNewAnim,
                                KiHongNewAnim,
                                SandMonkNewAnim

                            };

                            PlayerOverrideAnimationManager.singleton.AddPlayerOverrideAnimation(controller, animToOverride, newAnims);
                            // Applying is a separate call from registering, keyed by the
                            // controller's playerIdInputs.
                            PlayerOverrideAnimationManager.singleton.AppplyOverrideAnimForIndex(controller.playerIdInputs);
                        }
                    }
                }
            }
            Finish();
        }
    }
}

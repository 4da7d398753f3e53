/*
 * Undoes player animation overrides through the global manager, either for one controller's input
 * index or for indices 0 to 3, and either all overrides or a single clip. Nothing happens without
 * the manager singleton.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Magic/Controller"), Tooltip("Renit Override animation to intitial one.")]
    [HelpUrl("http://studio-wiki.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
    public class ReinitOverrideCharacterAnimation : FsmStateAction
    {

        public FsmGameObject characterController;
        public FsmBool reinitAllOverrideAnimation;
        public AnimationClip animToReinit;

        public FsmBool reinitAllPlayer;

        public override void OnEnter()
        {
            if (PlayerOverrideAnimationManager.singleton == null) return;

            if(reinitAllPlayer.Value)
            {
                // Covers the four player indices whichever players are present.
                for(var i = 0; i < 4; i++)
                {
                    // reinitAllOverrideAnimation takes precedence; the clip is only used when that
                    // flag is unset and animToReinit is assigned.
                    if (reinitAllOverrideAnimation.Value)
                    {
                        PlayerOverrideAnimationManager.singleton.ReinitOverrideAnimForPlayerIndex(i);
                    }
                    else if (animToReinit != null)
                    {
                        // For all players a single clip goes through UnAppplyOverrideAnimForIndex,
                        // while the single-player path below uses a
                        // ReinitOverrideAnimForPlayerIndex overload.
                        PlayerOverrideAnimationManager.singleton.UnAppplyOverrideAnimForIndex(i, animToReinit);
                    }
                }
            }
            else
            {
                // Used only when reinitAllPlayer is false; the controller's playerIdInputs selects
                // the index.
                if (characterController.Value)
                {
                    Custom2DController controller = characterController.Value.GetComponent<Custom2DController>();
                    if (controller)
                    {
                        if (reinitAllOverrideAnimation.Value)
                        {
                            PlayerOverrideAnimationManager.singleton.ReinitOverrideAnimForPlayerIndex(controller.playerIdInputs);
                        }
                        else if (animToReinit != null)
                        {
                            PlayerOverrideAnimationManager.singleton.ReinitOverrideAnimForPlayerIndex(controller.playerIdInputs,animToReinit);
                        }
                    }
                }
            }

            Finish();
        }
    }
}

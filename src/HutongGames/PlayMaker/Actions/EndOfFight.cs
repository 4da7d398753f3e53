/*
 * Fires the end-of-fight sound event and makes each living player play the end-of-fight animation
 * once they are on the ground. OnEnter starts a coroutine and calls Finish in the same frame,
 * without waiting for the animations. PlayAnimOnPlayersWhenGrounded takes a snapshot of the
 * spawned players. Each frame it drops those that are null, are not players or are dead, and
 * passes grounded ones to StopAndPlayAnim. That coroutine disables input, forces the Puppet state,
 * and waits until the animation is 90% done. It then restores Idle, input and the controller's
 * behavior.
 */
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using HutongGames.PlayMaker;        //required for all playmaker con

namespace HutongGames.PlayMaker.Actions
{
    /// <summary>
    /// Play end of fight sound and animations
    /// </summary>
    [ActionCategory("Magic/General")]
    [Tooltip("Will trigger anim, sounds and all that should happen at the end of a fight")]
    [HelpUrl("http://wiki.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
    public class EndOfFight : FsmStateAction
    {
        public const string endOfFightAnim = "EndOfFight";

        /// <summary>
        /// Execut on enter
        /// </summary>
        public override void OnEnter()
        {
            MasterAudio.FireCustomEventOnMasterAudio(GlobalGameParam.singleton.endOfFightSoundEvent);

            StartCoroutine(PlayAnimOnPlayersWhenGrounded());

            Finish();
        }

        private IEnumerator PlayAnimOnPlayersWhenGrounded()
        {
            // The players are copied so that RemoveAt below shrinks only this local list, not the
            // spawner's list.
            List<Custom2DController> allPlayers = new List<Custom2DController>();
            for (int i = 0; i < PlayerNetSpawner.SpawnedPlayers.Count; i++)
            {
                allPlayers.Add(PlayerNetSpawner.SpawnedPlayers[i]);
            }
            while (allPlayers.Count>0)
            {
                for (var i = 0; i < allPlayers.Count; i++)
                {
                    if (allPlayers[i] == null || !allPlayers[i].GetIsPlayer() || allPlayers[i].IsDead)
                    {
                        allPlayers.RemoveAt(i);
                        // Stepping i back after RemoveAt keeps the element that shifted into slot
                        // i from being skipped.
                        i--;
                        continue;
                    }
                    if (allPlayers[i].IsGrounded)
                    {
                        StartCoroutine(StopAndPlayAnim(allPlayers[i]));
                        allPlayers.RemoveAt(i);
                        i--;
                    }
                }
                yield return null;
            }
        }

        private IEnumerator StopAndPlayAnim(Custom2DController controller)
        {
            controller.EnableInputs = false;
            controller.stateMachine.TransitionTo("Puppet");

            var animinfo = controller.CurrentStateInfo;

            // AnimatorPlay is called every frame until the current state reports the clip, because
            // the state info read at the top of each pass reflects the previous frame's Play.
            while (!animinfo.IsName(endOfFightAnim))
            {
                animinfo = controller.CurrentStateInfo;

                controller.AnimatorPlay(endOfFightAnim);
                yield return null;
            }
            animinfo = controller.CurrentStateInfo;

            // The loop also ends as soon as the animator leaves the clip, so the coroutine cannot
            // wait forever on an interrupted animation.
            while (animinfo.IsName(endOfFightAnim) && animinfo.normalizedTime<0.9f)
            {
                animinfo = controller.CurrentStateInfo;
                yield return null;
            }
            controller.AnimatorPlay("Idle");
            controller.EnableInputs = true;
            controller.ResetBehavior(false, true, false);
        }
    }
}

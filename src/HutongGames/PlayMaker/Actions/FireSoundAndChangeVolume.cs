/*
 * Runs as a PlayMaker action that keeps a looping 3D sound on the target while an FSM float stays
 * above a threshold. The volume follows an animation curve sampled at that float. OnUpdate decides
 * each frame whether to start or stop the sound, then adjusts the volume. Play and Stop share the
 * psr field, which is non-null exactly while this action holds a playing sound.
 */
using DarkTonic.MasterAudio;
using HutongGames.PlayMaker;
using Magic.Helpers;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Magic/Sound")]
    [Tooltip("Fire a sound and change volume depending on looking parameter.")]
    [HelpUrl("http://studio-wiki.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
    public class FireSoundAndChangeVolume : FsmStateAction
    {
        public FsmOwnerDefault target;
        public FsmFloat parameterToCheck;
        public FsmAnimationCurve volumeDependingOnParameter;
        public string soundGroup = "PC_BB_Gen_Soul_Roll_Lp";
        public FsmFloat stopWhenParameterUnder;
        public float fadeOutTime = 0f;

        /// <summary>
        /// Not read or written by any code of this action.
        /// </summary>
        private bool isPlayed;
        /// <summary>
        /// Handle of the currently playing sound; Play sets it and Stop clears it.
        /// </summary>
        private PlaySoundResult psr;

        public override void OnEnter()
        {
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            // If any of the three inputs is unset, nothing happens that frame, including stopping
            // a sound that is already playing.
            if (parameterToCheck.IsNone || stopWhenParameterUnder.IsNone || target.GameObject.IsNone)
            {
                return;
            }

            // The comparison is inclusive. For example, with a threshold of 0.1, a value of 0.1
            // stops the sound and 0.11 keeps it playing.
            if (parameterToCheck.Value <= stopWhenParameterUnder.Value)
            {
                Stop();
            }
            else
            {
                // Passing false makes Play a no-op while a sound is already held, so calling it
                // every frame does not restart the loop.
                Play(false);
            }

            if (this.psr != null)
            {
                // Runs every frame after the start or stop decision, so volume changes follow the
                // parameter without restarting the sound.
                this.psr.ActingVariation.AdjustVolume(volumeDependingOnParameter.curve.Evaluate(parameterToCheck.Value));
            }
        }

        /// <summary>
        /// With relaunch true, any sound already held is stopped first and a new one starts. The
        /// starting volume is the curve evaluated at the current parameter.
        /// </summary>
        public void Play(bool relaunch = true)
        {
            if (!relaunch && psr != null)
            {
                return;
            }

            if (psr != null)
            {
                Stop();
            }

            this.psr = MasterAudio.PlaySound3DFollowTransform(this.soundGroup, Fsm.GetOwnerDefaultTarget(this.target).transform, this.volumeDependingOnParameter.curve.Evaluate(parameterToCheck.Value), null, 0f);
        }

        public void Stop()
        {
            if (psr == null)
            {
                return;
            }

            // A fadeOutTime of exactly zero stops the group on the target at once; any other value
            // fades it over that many seconds.
            if (this.fadeOutTime == 0f)
            {
                MasterAudio.StopSoundGroupOfTransform(Fsm.GetOwnerDefaultTarget(this.target).transform, this.soundGroup);
            }
            else
            {
                MasterAudio.FadeOutSoundGroupOfTransform(Fsm.GetOwnerDefaultTarget(this.target).transform, this.soundGroup, this.fadeOutTime);
            }

            this.psr = null;
        }
    }
}

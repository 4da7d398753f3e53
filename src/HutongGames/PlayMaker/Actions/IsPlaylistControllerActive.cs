/*
 * Runs as a PlayMaker action that looks up a MasterAudio playlist controller by name and reports
 * whether its active audio source is playing. The answer goes out as one of two FSM events and,
 * optionally, into a bool variable.
 */
using DarkTonic.MasterAudio;
using HutongGames.PlayMaker;
using Magic.Helpers;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Magic/Sound")]
    [Tooltip("Check if a playlistController is active.")]
    [HelpUrl("http://studio-wiki.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
    public class IsPlaylistControllerActive : FsmStateAction
    {
        public string playlistControllerName;
        public FsmEvent onIsActive;
        public FsmEvent onIsNotActive;
        [UIHint(UIHint.Variable)]
        public FsmBool storeResult;

        public override void OnEnter()
        {
            PlaylistController instanceByName = PlaylistController.InstanceByName(this.playlistControllerName);
            // This branch needs both a controller with that name and an active audio source on it;
            // otherwise the else branch runs.
            if (instanceByName && instanceByName.ActiveAudioSource)
            {
                if (instanceByName.ActiveAudioSource.isPlaying)
                {
                    if (onIsActive != null)
                    {
                        base.Fsm.Event(onIsActive);
                    }
                }
                else if (onIsNotActive != null)
                {
                    base.Fsm.Event(onIsNotActive);
                }

                // The result is stored after the event is sent, from a second read of isPlaying.
                if (!storeResult.IsNone)
                {
                    storeResult.Value = instanceByName.ActiveAudioSource.isPlaying;
                }
            }
            else
            {
                // Finish is called only when no usable controller or source is found.
                this.Finish();
            }
        }
    }
}

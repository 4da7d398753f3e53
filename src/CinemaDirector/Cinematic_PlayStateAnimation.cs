/*
 * Cross-fades the animator field to the named state using blend as the transition value when
 * triggered. The Actor passed to Trigger is ignored, and nothing happens if no animator is
 * assigned.
 */
using CinemaDirector;
using UnityEngine;
using UnityEngine.Serialization;

namespace CinemaDirector
{
    [CutsceneItem("Custom", "Play State Animation", CutsceneItemGenre.ActorItem)]
    public class Cinematic_PlayStateAnimation : CinemaActorEvent
    {
        public string state = string.Empty;
        public float blend = 0f;
        public Animator animator;

        public override void Trigger(GameObject Actor)
        {
            if (animator)
            {
                animator.CrossFade(state, blend);
            }
        }
    }
}

/*
 * Waits for the state currently playing on layer 0 of the first Animator on the owner or its
 * children to end, then plays stateToPlay on layer 0 and finishes. When animationEndedEvent is
 * set, a second coroutine watches the new state and sends the event once it completes or is
 * replaced. OnEnter never calls Finish itself; only the first coroutine does. So if no coroutine
 * starts (null target, missing or disabled Animator, or a state name layer 0 lacks), the action
 * stays active.
 */
using UnityEngine;
using System.Collections;
namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory(ActionCategory.Animator)]
    [Tooltip("Look for an animator in child objects and play the specified animation at end of current anim.")]
    [HelpUrl("http://help.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
    public class PlayAnimatorStateAtEndOfAnim : FsmStateAction
    {
        [RequiredField]
        public FsmOwnerDefault gameObject;
        public string stateToPlay;
        public FsmEvent animationEndedEvent;
        /// <summary>
        /// IsNone is checked before use; when unset, the new state starts at normalized time 0.
        /// </summary>
        public FsmFloat playAtTime = 0f;

        public override void OnEnter()
        {
            GameObject go = Fsm.GetOwnerDefaultTarget(gameObject);
            if (go != null)
            {
                Animator anim = go.GetComponentInChildren<Animator>();
                if (anim == null)
                {
                    Magic.Helpers.MagicDebug.DebugLogError("PlayAnimatorState Error : " + Fsm.GameObject + " tried to play anim on " + go.name + " , that does not have any Animator");
                }
                else if (!anim.gameObject.activeSelf || !anim.enabled)
                {
                    Magic.Helpers.MagicDebug.DebugLogError("PlayAnimatorState Error : " + Fsm.GameObject + " tried to play anim on " + go.name + " , that has a disabled Animator");
                }
                if (anim != null)
                {
                    // An empty stateToPlay skips the state check, so the action only waits for the
                    // current animation to end and then plays nothing. Only layer 0 is checked,
                    // matching the layer used by Play below.
                    if (stateToPlay == string.Empty || anim.HasState(0, Animator.StringToHash(stateToPlay)))
                    {
                        if (anim.gameObject.activeSelf && anim.enabled)
                        {
                            StartCoroutine(WaitUntilAnimationEndsThenPlay(anim, stateToPlay));
                        }
                    }
                }
            }
            else
                Magic.Helpers.MagicDebug.DebugLogError("PlayAnimatorState Error : " + Fsm.GameObject + " tried to play anim on null gameobject ");
        }

        public IEnumerator WaitUntilAnimationEndsThenPlay(Animator animator, string animation)
        {
            // Records the state running on layer 0 before any waiting, so a later change of state
            // can be detected.
            int currentAnimAsh = animator.GetCurrentAnimatorStateInfo(0).shortNameHash;

            yield return null;
            while (true)
            {
                // While the object is inactive in the hierarchy nothing is tested and the loop
                // just waits, so the wait resumes when the object is reactivated.
                if (animator.gameObject.activeInHierarchy)
                {
                    AnimatorStateInfo info = animator.GetCurrentAnimatorStateInfo(0);
                    // Any other state appearing on layer 0, for example from a transition started
                    // elsewhere, ends the wait at once.
                    if (info.shortNameHash != currentAnimAsh)
                        break;

                    // Looping states wrap their normalized time into 0..1, while one-shot states
                    // are clamped. For example, a loop at 2.995 gives 0.995 and ends the wait near
                    // the end of its current cycle; a one-shot at 1.3 gives 1.
                    float nt = info.loop ? info.normalizedTime % 1f : Mathf.Clamp(info.normalizedTime, 0, 1);
                    if (nt >= 0.99f)
                        break;


                }
                yield return null;
            }
            if (animation != string.Empty)
            {
                animator.Play(animation, 0, playAtTime.IsNone ? 0f : playAtTime.Value);
            }
            Finish();
            // The event watcher is only started when an event is assigned. It is given the
            // stateToPlay field, which equals the animation parameter here.
            if(animationEndedEvent != null)
            {
                StartCoroutine(WaitUntilAnimationEndsThenLaunchEvent(animator, stateToPlay));
            }
        }

        public IEnumerator WaitUntilAnimationEndsThenLaunchEvent(Animator animator, string animation)
        {
            // Waits one frame so the Play call above has been applied before layer 0 is first
            // inspected.
            yield return null;
            bool hasStarted = false;
            int currentAnimAsh =0;
            while (true)
            {
                if (animator.gameObject.activeInHierarchy)
                {
                    // Until layer 0 reports the requested state, only that test runs. Once it
                    // does, the state's short name hash is stored so a later state change can be
                    // spotted.
                    if (!hasStarted)
                    {
                        AnimatorStateInfo info = animator.GetCurrentAnimatorStateInfo(0);
                        hasStarted = info.IsName(animation);
                        if (hasStarted)
                            currentAnimAsh = info.shortNameHash;

                    }
                    else
                    {
                        AnimatorStateInfo info = animator.GetCurrentAnimatorStateInfo(0);
                        // Ends when the state reaches normalized time 1 or layer 0 moves to
                        // another state. A looping state reaches 1 at the end of its first cycle,
                        // because normalizedTime keeps counting up across loops.
                        if (info.normalizedTime >= 1f || currentAnimAsh != info.shortNameHash)
                            break;
                    }
                }
                yield return null;
            }
            Fsm.Event(animationEndedEvent);
        }
    }
}

/*
 * Waits for the current animation of the first Animator on the owner object or its children to
 * end, then sends animationEndedEvent. OnEnter logs and finishes when the object or Animator is
 * missing or the Animator is disabled. Otherwise it starts a coroutine that watches layer 0 each
 * frame.
 */
using System.Collections;
using HutongGames.PlayMaker;
using UnityEngine;
using Magic.Helpers;

namespace HutongGames.PlayMaker.Actions
{
	/// <summary>
	/// Look for an animator in child objects and wait end of current anim.
	/// </summary>
	[ActionCategory(ActionCategory.GameLogic)]
	[Tooltip ("Look for an animator in child objects and wait end of current anim.")]
	[HelpUrlAttribute("http://studio-docs.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
	public class WaitEndOfAnim : FsmStateAction
	{
		#region Actions
        [RequiredField]
        public FsmOwnerDefault gameObject;
        public FsmEvent animationEndedEvent;
		#endregion
		public override void OnEnter()
		{
			GameObject go = Fsm.GetOwnerDefaultTarget (gameObject);
			if (go != null) 
			{
				var animator = go.GetComponentInChildren<Animator>();

				if (animator == null)
				{
					MagicDebug.DebugLogError("PlayAnimatorState Error : " + Fsm.GameObject + " tried to play anim on " +go.name + " , that does not have any Animator",null);
				}
				else if (!animator.gameObject.activeSelf || !animator.enabled)
				{
					MagicDebug.DebugLogError("PlayAnimatorState Error : " + Fsm.GameObject + " tried to play anim on " +go.name + " , that has a disabled Animator",null);
				}

				// Finish is not called on this path; completion is signalled only by the event
				// sent when the coroutine ends.
				if ((animator != null) && (animator.gameObject.activeSelf) && (animator.enabled))
				{
					StartCoroutine(WaitUntilAnimationEndsThenLaunchEvent(animator));
				}
				else
				{
					Finish();
				}
			}
			else 
			{
				Finish();
				MagicDebug.DebugLogError("PlayAnimatorState Error : " + Fsm.GameObject + " tried to play anim on null gameobject ",null);
			}
		}

		public IEnumerator WaitUntilAnimationEndsThenLaunchEvent(Animator animator)
		{
			AnimatorStateInfo state = animator.GetCurrentAnimatorStateInfo (0);
			var currentAnimAsh = state.shortNameHash;
			// The whole cycle count at the start lets the loop detect when the next cycle begins;
			// for example, a normalizedTime of 2.3 gives 2.
			float startCycle = Mathf.Floor (state.normalizedTime);
			
			yield return null;
			
			while (true)
			{
				// While the animator's object is inactive in the hierarchy, no check is made and
				// the loop just waits another frame.
				if (animator.gameObject.activeInHierarchy)
				{
					state = animator.GetCurrentAnimatorStateInfo (0);
					
					// This is the fractional part of the progress. With startCycle 0, the wait
					// ends at a value of 0.995, or at a progress of 1.02 because that starts the
					// next cycle.
					float normalisedTime = state.normalizedTime % 1;
					
					// Ends near the end of a cycle, when a new cycle is reached, or when the state
					// changes.
					if (normalisedTime >= 0.99f || Mathf.Floor (state.normalizedTime) > startCycle || currentAnimAsh != state.shortNameHash)
					{
						break;
					}
				}
				yield return null;
			}
			
			Fsm.Event (animationEndedEvent);
		}
	}
}

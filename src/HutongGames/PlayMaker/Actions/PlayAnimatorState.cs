/*
 * Finds the first Animator on the owner or its children and checks that it exists, that it is
 * enabled on an active object, and that it has the named state. It then plays or cross-fades into
 * that state and starts a coroutine that sends animationEndedEvent once the state has played
 * through. Problems are reported through MagicDebug.DebugLogError instead of exceptions. OnEnter
 * calls Finish in every path, right after starting the coroutine when one is started.
 */
using UnityEngine;
using System.Collections;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory(ActionCategory.Animator)]
	[Tooltip("Look for an animator in child objects and play the specified animation.")]
	[HelpUrl("http://help.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
	public class PlayAnimatorState : FsmStateAction
	{
		[RequiredField]
		public FsmOwnerDefault gameObject;
		/// <summary>
		/// Sent by WaitUntilAnimationEnds. It fires when the state ends, and also when the animator
		/// is destroyed or its object becomes inactive.
		/// </summary>
		public FsmEvent animationEndedEvent;
		/// <summary>
		/// Zero or below uses Animator.Play, which jumps straight to the state. Above zero uses
		/// CrossFade, with this value as the transition duration.
		/// </summary>
		public float blend;
		public string stateToPlay;
		/// <summary>
		/// When unset (IsNone), playback starts at normalized time 0.
		/// </summary>
		public FsmFloat playAtTime;

		[Tooltip("If set to -1, will take any layer.")]
		public int layer = -1;
		

		public override void OnEnter()
		{
			GameObject go = Fsm.GetOwnerDefaultTarget(gameObject);
			if(go != null)
			{
				Animator anim = go.GetComponentInChildren<Animator>();
				if(anim == null)
				{
					Magic.Helpers.MagicDebug.DebugLogError("PlayAnimatorState Error : " + Fsm.GameObject+" tried to play anim on " + go.name +" , that does not have any Animator");
				}
				else if(!anim.gameObject.activeSelf || !anim.enabled)
				{
					Magic.Helpers.MagicDebug.DebugLogError("PlayAnimatorState Error : "+Fsm.GameObject+" tried to play anim on " + go.name +" , that has a disabled Animator");
				}
				
				if(anim)
				{
					// A layer of -1 means "any layer" for Play, but HasState needs a real index,
					// so every layer is checked instead.
					if(!StateExists(anim))
					{
						Magic.Helpers.MagicDebug.DebugLogError("PlayAnimatorState Error : "+Fsm.GameObject+" tried to play anim on " + go.name +" , but the animator does not have the state : "+stateToPlay);
					}
				}
				
				if(anim != null)
				{
					// The same three conditions logged above gate playback here, so any logged
					// error means nothing is played.
					if(StateExists(anim) && anim.gameObject.activeSelf && anim.enabled)
					{
						if(blend <= 0)
							anim.Play(stateToPlay, layer, playAtTime.IsNone?0f:playAtTime.Value);
						else
							anim.CrossFade(stateToPlay, blend, layer, playAtTime.IsNone?0f:playAtTime.Value);
						StartCoroutine(WaitUntilAnimationEnds(anim, stateToPlay));
					}

				}
			}
			else
				Magic.Helpers.MagicDebug.DebugLogError("PlayAnimatorState Error : " + Fsm.GameObject + " tried to play anim on null gameobject ");
			Finish();
		}

		/// <summary>
		/// Hashes the state name and calls HasState on the configured layer. When layer is -1 it
		/// tries each layer in turn and returns true at the first layer that has the state, or
		/// false if none does (including an animator with no layers).
		/// </summary>
		private bool StateExists(Animator anim)
		{
			int hash = Animator.StringToHash(stateToPlay);
			if(layer != -1)
				return anim.HasState(layer, hash);
			for(int i = 0; i < anim.layerCount; i++)
			{
				if(anim.HasState(i, hash))
					return true;
			}
			return false;
		}

		public IEnumerator WaitUntilAnimationEnds(Animator animator, string animation)
		{
			// Play and CrossFade take effect on the animator's next update, so the first check
			// waits one frame.
			yield return null;
			bool hasStarted = false;
			// Waiting stops as soon as the animator is destroyed or its object is inactive in the
			// hierarchy, and the event is still sent in that case.
			while(animator && animator.gameObject && animator.gameObject.activeInHierarchy)
			{
				// Phase one waits until any layer reports the requested state as current. If the
				// state never becomes current, this keeps waiting for as long as the object stays
				// active.
				if(!hasStarted)
				{
					for(int i = 0; i < animator.layerCount; i++)
					{
						hasStarted |= animator.GetCurrentAnimatorStateInfo(i).IsName(animation);
					}
					
				}
				else
				{
					bool needToEnd = true;
					AnimatorStateInfo info = new AnimatorStateInfo();
					for(int i = 0; i < animator.layerCount; i++)
					{
						 info = animator.GetCurrentAnimatorStateInfo(i);
						if(info.IsName(animation))
						{
							needToEnd = false;
							break;
						}
					}

					// When a layer matches, info belongs to that layer because the loop breaks
					// there. For example, a normalizedTime of 0.985 ends the wait. A cross-fade
					// that leaves no layer on the state ends it through needToEnd instead.
					if(needToEnd || info.normalizedTime >= 0.98f)
						break;
				}
				yield return null;
			}
			Fsm.Event(animationEndedEvent);
		}
	}
}

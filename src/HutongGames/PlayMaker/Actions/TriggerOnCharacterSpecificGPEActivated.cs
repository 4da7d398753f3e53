/*
 * Finds a CharacterSpecificTrigger on the owner or its children on entry, then polls it every
 * frame and sends onHoldableTaken while it reports activation.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Magic/LD")]
	[Tooltip("Send event when the GPE is Used")]
	[HelpUrl("http://studio-wiki.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
	public class TriggerOnCharacterSpecificGPEActivated : FsmStateAction
	{

		public FsmOwnerDefault target;
		
		public FsmEvent onHoldableTaken;


		CharacterSpecificTrigger trigger;

		public TriggerOnCharacterSpecificGPEActivated()
		{
		}

		// Code that runs on entering the state.
		public override void OnEnter()
		{
			GameObject go = Fsm.GetOwnerDefaultTarget (target);
			if (go != null) {
				trigger = go.GetComponentInChildren<CharacterSpecificTrigger> ();
			} else {
				Finish ();
			}

			
			base.OnEnter();
		}
		
		

		// Code that runs every frame.
		public override void OnUpdate()
		{

			if (trigger) {

				// The event is sent on each frame the trigger stays activated, until a transition
				// leaves the state.
				if (trigger.IsActivated()) {
					Fsm.Event (onHoldableTaken);
				}

			} else {
				// A missing or destroyed trigger ends the action instead of being polled.
				Finish ();
			}

			base.OnUpdate();
		}
		
	}
}

/*
 * Sets whether the owner's Rigidbody2D takes part in physics simulation to the enable flag, once
 * on state entry, then finishes at once.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Magic/Physic")]
	[Tooltip("Make rigidbody2D of an object simulated or not")]
	[HelpUrl("http://studio-wiki.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
	public class ActivateRigidbody2D : FsmStateAction
	{
		public FsmOwnerDefault owner;
		public FsmBool enable;

		public ActivateRigidbody2D()
		{
		}

		// Code that runs on entering the state.
		public override void OnEnter()
		{
			base.OnEnter();

			GameObject go = Fsm.GetOwnerDefaultTarget (owner);
			if (go != null) {
				
				Rigidbody2D rigid = go.GetComponent<Rigidbody2D> ();
				
				// A missing Rigidbody2D is skipped silently, and the action still finishes.
				if (rigid) {
					rigid.simulated = enable.Value;
				}
				
			}


			
			Finish ();
		}
		
	}
}

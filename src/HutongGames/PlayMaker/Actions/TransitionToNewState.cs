/*
 * Makes the Custom2DController found on the owner object or any of its parents transition its
 * state machine to the named state.
 */
using HutongGames.PlayMaker;
using Magic.Helpers;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	/// <summary>
	/// Make a state machine transition to a new state
	/// </summary>
	[ActionCategory("Magic/Controller")]
	[Tooltip ("Make a state machine transition to a new state")]
	[HelpUrlAttribute("http://studio-docs.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
	public class TransitionToNewState : FsmStateAction
	{
		[RequiredField]
		public FsmOwnerDefault gameObject;

		public string stateName;

		public override void OnEnter()
		{
			GameObject go = Fsm.GetOwnerDefaultTarget (gameObject);
			// Only a successful transition calls Finish. A missing object, an empty name or a
			// missing controller returns with the action still active.
			if (go == null || string.IsNullOrEmpty(stateName))
			{
				return;
			}
			
			Custom2DController cont = go.transform.GetComponentInParent<Custom2DController>();
			
			if (cont == null)
			{
				return;
			}
			cont.stateMachine.TransitionTo(stateName);

			Finish ();
		}
	}
}

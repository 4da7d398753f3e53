/*
 * Stuns the controller on the target object for a duration. If its state machine is already in the
 * Stun state, it sends a duration update message and sets the damage delay flag. Otherwise it
 * builds StunParameters from the inputs and transitions the state machine to Stun. It finishes on
 * entry in every path.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	/// <summary>
	/// Will stun a controller during time.
	/// </summary>
	[ActionCategory("Magic/Controller")]
	[Tooltip ("Will stun a controller during time.")]
	[HelpUrlAttribute("http://studio-docs.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
	public class StunController : ComponentAction<Custom2DController>
	{
		[RequiredField]
		public FsmGameObject targetObject;
		
		public FsmFloat duration;
		
		public FsmString shaderPresetToApply;
		
		public FsmBool changeCapeColor;
		public FsmColor colorToApplyToCape;

		public FsmBool delayCanApplyDamage;

		public FsmBool cannotDefend;
		
		private Custom2DController controller;
		
		// called when the state becomes active
		public override void OnEnter()
		{
			var go = targetObject.Value;
			
			if (UpdateCache(go))
			{
				controller = go.GetComponent<Custom2DController>();
				
				if (controller)
				{
					// A running stun is updated by message instead of restarted, so the shader
					// preset, cape and cannotDefend inputs are not applied on this path.
					if (controller.stateMachine.IsStateActive("Stun"))
					{
						controller.SendMessageToStateMachine(PlayerStateMachineMessage.UpdateStunDuration, duration.Value);
						controller.Fight.DelayCanApplyDamage = delayCanApplyDamage.Value;
					}
					else
					{
						Stunner.StunParameters.CapeChanges cape = new Stunner.StunParameters.CapeChanges();
						cape.changeCapeColor = changeCapeColor.Value;
						cape.newColor = colorToApplyToCape.Value;
						
						// Cape changes are passed only when changeCapeColor is true; otherwise
						// null is passed.
						Stunner.StunParameters param = new Stunner.StunParameters( 
							duration.Value , 
							duration.Value , 
							false , 
							shaderPresetToApply.Value , 
							delayCanApplyDamage.Value , 
							cape.changeCapeColor ? cape : null,
							cannotDefend.Value);
						
						controller.stateMachine.TransitionTo("Stun", param, true);
					}
				}
			}
			
			Finish();
		}
	}
}

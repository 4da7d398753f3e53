/*
 * Restores the jump count of the Custom2DController on the target and, for a player controller,
 * its air dash. A flag that is unset or false leaves its part unchanged.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Magic/Controller")]
	[Tooltip("Reset a controller jump/dash.")]
	[HelpUrl("http://help.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
	public class ResetJumpDash : FsmStateAction
	{
		[RequiredField]
		[UIHint(UIHint.Variable)]
		[CheckForComponent(typeof(Custom2DController))]
		public FsmOwnerDefault controllerGameObject;

		public FsmBool jump;
		public FsmBool dash;

		public override void OnEnter()
		{

			GameObject target = Fsm.GetOwnerDefaultTarget(controllerGameObject);
			if (target != null)
			{
				Custom2DController controller = target.GetComponent<Custom2DController>();
				if (controller != null)
				{
					if (!jump.IsNone && jump.Value)
					{
						// A grounded controller gets all of maxPossibleJumps back; an airborne one
						// gets one fewer, never below 0. For example, a maximum of 2 in the air
						// gives 1, and a maximum of 0 gives 0.
						controller.AvailableJumps = (controller.IsGrounded ? controller.maxPossibleJumps : Mathf.Max(controller.maxPossibleJumps - 1, 0));

                    }


					// The dash reset only applies when the controller is a PlayerControllerCustom.
					if (!dash.IsNone && dash.Value && controller is PlayerControllerCustom)
					{
						PlayerControllerCustom player = controller as PlayerControllerCustom;
						player.ResetAvailableAirDash();
					}
				}
			}
			Finish();
		}

	}
}

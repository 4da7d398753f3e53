/*
 * Resets the Custom2DController on the target through ResetBehavior, passing the goOutOfTransform,
 * changeState and resetPhysicCols options, and can also adjust the camera movement multipliers. A
 * missing target or controller leaves everything untouched, and Finish is called either way.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Magic/Controller")]
	[Tooltip("Reset a controller behavior.")]
	[HelpUrl("http://help.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
	public class ResetController : FsmStateAction
	{
		[RequiredField]
		[UIHint(UIHint.Variable)]
		[CheckForComponent(typeof(Custom2DController))]
		public FsmOwnerDefault controllerGameObject;

		public FsmBool goOutOfTransform;
		public bool smoothCamera = true;
		public bool resetPhysicCols;
		public bool changeState = true;

		public override void OnEnter()
		{

			GameObject target = Fsm.GetOwnerDefaultTarget(controllerGameObject);
			if (target != null)
			{
				Custom2DController controller = target.GetComponent<Custom2DController>();
				if (controller != null)
				{
					controller.ResetBehavior(goOutOfTransform.Value, changeState, resetPhysicCols);
					// The camera call uses fixed arguments and only happens after a reset has
					// actually been made.
					if (smoothCamera)
					{
						PlayerCamera.ChangeAllMovementMultiplier(0f, 1f, 2f, PlayerCamera.AllMov.both);
					}
				}	
			}
			Finish();
		}

		public override void Reset()
		{
			goOutOfTransform = true;
			base.Reset();
		}
	}
}

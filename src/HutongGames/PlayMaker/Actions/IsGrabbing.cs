/*
 * Checks once, on entering the state, whether the owner's controller is holding something, and
 * fires one of two events. Grabbing means the GrabIdle state is active and the Grab state's target
 * exists and is active in the hierarchy.
 */
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Magic/Controller"), Tooltip("Check if a controller is in a certain state.")]
	public class IsGrabbing : FsmStateAction
	{
		[RequiredField]
		public FsmOwnerDefault gameObject;

		public FsmEvent isGrabbingEvt;
		public FsmEvent isNotGrabbingEvt;

		public override void OnEnter()
		{
			UnityEngine.GameObject go = Fsm.GetOwnerDefaultTarget(gameObject);
			if (go)
			{
				Custom2DController controller = go.GetComponent<Custom2DController>();
				// The active state tested is GrabIdle, but the target is read from the Grab state
				// object.
				if (controller && controller.stateMachine.IsStateActive(Magic.StateMachine.StateNames.GrabIdle))
				{
					var grabState = controller.stateMachine.GetState(Magic.StateMachine.StateNames.Grab) as PlayerState_Grab;
					if(grabState != null && grabState.target && grabState.target.gameObject.activeInHierarchy)
                    {
                        if (isGrabbingEvt != null)
                        {
                            Fsm.Event(isGrabbingEvt);
                        }
                        return;
                    }
				}
			}
            // Every other case ends here, including a missing owner, controller or target; without
            // a not-grabbing event the action simply finishes.
            if (isNotGrabbingEvt != null)
            {
                Fsm.Event(isNotGrabbingEvt);
            }
            else
            {
                Finish();
            }
        }
	}
}

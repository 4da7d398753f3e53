/*
 * Reports which attack set and attack index a Custom2DController is playing, and writes -1 to both
 * outputs when its "Attack" state is not active. The read happens once on enter and, when
 * everyFrame is set, again on every update.
 */
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
	/// <summary>
	/// Get the current attack set and attack index of a controller.
	/// </summary>
	[ActionCategory("Magic/Controller")]
	[Tooltip("Check if a controller is in a certain state.")]
	public class GetAttackSet : FsmStateAction
	{
		#region public members
		[RequiredField]
		[CheckForComponent(typeof(Custom2DController))]
		public FsmOwnerDefault gameObject;
		[UIHint(UIHint.FsmInt)]
		public FsmInt storeAttackSetIndex;
		[UIHint(UIHint.FsmInt)]
		public FsmInt storeAttackIndex;
		public bool everyFrame;
		#endregion

		#region Actions code
		/// <summary>
		/// Called when a state is activated in the editor
		/// </summary>
		public override void OnEnter()
		{
			CheckAttack();

			// Without everyFrame the action finishes after one read; otherwise OnUpdate keeps the
			// outputs current.
			if (!everyFrame)
			{
				base.Finish();
			}
		}

		/// <summary>
		/// Called at each tick of the FSM
		/// </summary>
		public override void OnUpdate()
		{
			CheckAttack();
		}

		private void CheckAttack()
		{
            UnityEngine.GameObject controllerGo = base.Fsm.GetOwnerDefaultTarget(this.gameObject);
            // A missing object or controller leaves both outputs at their previous values.
            if (controllerGo == null)
            {
                return;
            }
            Custom2DController controller = controllerGo.GetComponent<Custom2DController>();
            if (controller == null)
            {
                return;
            }
			
            // The indices are taken from controller.Fight only while the state machine reports
            // "Attack" active.
            if(controller.stateMachine.IsStateActive("Attack"))
            {
                if(!storeAttackSetIndex.IsNone) {
                    storeAttackSetIndex.Value = controller.Fight.CurrentAnimAttackSetIndex;
                }
                if(!storeAttackIndex.IsNone) {
                    storeAttackIndex.Value = controller.Fight.CurrentAttackIndex;
                }
            }
            else
            {
                // The -1 marks "not attacking". Outputs set to none are never written in either
                // branch.
                if(!storeAttackSetIndex.IsNone) {
                    storeAttackSetIndex.Value = -1;
                }
                if(!storeAttackIndex.IsNone) {
                    storeAttackIndex.Value = -1;
                }
            }
		}
		#endregion
	}
}

/*
 * When an animator state exits while the state machine's "Attack" state is still active, this
 * behaviour moves the machine to tagAfterAttack, but only if the animator's current state on this
 * layer is not tagged "Attack". The state machine is looked up on the parents each time the
 * animation state is entered.
 */
using Magic.StateMachine;
using UnityEngine;

public class Attack_AnimState : StateMachineBehaviour
{
	private StateMachine stateMachine;

	public string tagAfterAttack = "NormalMovement";

	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		this.stateMachine = animator.gameObject.GetComponentInParent<StateMachine>();
	}

	public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
	}

	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if (this.stateMachine.IsStateActive("Attack"))
		{
			// Chained clips that are all tagged "Attack" leave the logic state untouched.
			if (!animator.GetCurrentAnimatorStateInfo(layerIndex).IsTag("Attack"))
			{
				this.stateMachine.TransitionTo(tagAfterAttack, null, false);
				return;
			}
		}
	}
}

/*
 * Builds the state tree for the player-controlled flying enemy. DoItOnlyOnce clears the root down
 * to the base state, drops the inherited Grabbed and Dead states, and re-adds WaitForControl,
 * WaitForTrigger and GodMode at root. Movement, attack, jump, defend and other action states
 * become children of the base state. ResetStateMachine restarts at TransitionControlled. Photon
 * serialization only forwards aiming UI sync while the loop attack is aiming.
 */
using System.Collections.Generic;

public class EnemyFlyControlledStateMachine : ControlledStateMachine
{
	public EnemyFlyControlledBaseState baseStateC;
	public EnemyGroundControlledWaitControl waitControl;
	public EnemyFlyControlledNormalMovement normalMovStateC = new EnemyFlyControlledNormalMovement();
	public EnemyGroundAttackState attack;
	public EnemyGroundLoopAttackState loopAttack;
	public EnemyGroundDefend defend;
	public EnemyGroundControlled_Howl howl;
	public EnemyFlyControlled_SpecialJump specialJump;

	EnemyGroundControlledTransition transition = new EnemyGroundControlledTransition();

	public override void DoItOnlyOnce()
	{
		base.DoItOnlyOnce ();
		controller = GetComponent<AI2DController> ();
		rootState.AddChildAndClear (baseStateC, "Base");
		Magic.StateMachine.State grabbedState = rootState.GetState ("Grabbed");
		if (grabbedState != null)
		{
			grabbedState.RemoveState ();
		}
		// Unlike Grabbed, Dead is removed without a null check, so the inherited tree must contain
		// a Dead state.
		rootState.GetState ("Dead").RemoveState ();
		// WaitForControl is registered under the Dead tag too, so a transition to Dead lands in
		// the wait-for-control state.
		List<string> stringList = new List<string>();
		stringList.Add("WaitForControl");
		stringList.Add ("Dead");
		rootState.AddChild(waitControl, stringList);
		rootState.AddChild(waitForTrigger, "WaitForTrigger");
		rootState.AddChild(godMode, "GodMode");

		baseStateC.AddChild(transition, "TransitionControlled");

		stringList = new List<string>();
		// NormalMovement and AfterAttack both resolve to the same movement state.
		stringList.Add("NormalMovement");
		stringList.Add("AfterAttack");

		baseStateC.AddChild(normalMovStateC, stringList);
		baseStateC.AddChild(attack, "Attack");
		baseStateC.AddChild(defend, "Defend");
		baseStateC.AddChild(dash, "Dash");
		baseStateC.AddChild(specialJump, "FlySpecialJump");
		baseStateC.AddChild(thrown, "Thrown");
		baseStateC.AddChild(grabbed, "Grabbed");
		baseStateC.AddChild(loopAttack, "LoopAttack");
		baseStateC.AddChild (howl, "Howl");
		baseStateC.AddChild (fastRunTransition, "FastRunTransition");
		// Flying enemies never leave the grounded animation set while controlled.
		controller.AlwaysGrounded = true;
	}

	public override void ResetStateMachine()
	{
		base.ResetStateMachine ();
		InitStateMachine("TransitionControlled");
	}

	public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
	{
		if (loopAttack.isActive && loopAttack.aimingBehavior)
		{
			loopAttack.OnlineSyncAimingUI(stream);
		}
	}
}

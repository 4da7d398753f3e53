/*
 * Runs a charging run attack. After an optional pre-charge loop of random length and an enter
 * animation, the character runs forward in the charge loop with its attack collider on. It stops
 * on hitting a wall, which leads to "ChargeStun", or after maxTimeInCharge, which leads to
 * "AfterAttack". Enter multiplies runSpeed and Exit divides it back, so the two must stay paired.
 * Exit also restores movement ratios and animator speed and faces the closest player.
 */
using System;
using System.Collections.Generic;
using VelveTec;
using UnityEngine;

[Serializable]
public class EnemyGroundChargeState : global::Magic.StateMachine.State
{
    [MinMaxRange(0f, 10f)]
    public MinMaxRange rangeEnterLoopAnim;

    [Header("Behavior")]
	public float maxTimeInCharge = 3f;

	public float runSpeedRatio = 5f;

    public bool skipPreCharge = false;

    [Header("Anims")]
	public string enterChargeAttack = "EnterChargeAttack";

	public string enterChargeLoop = "EnterChargeLoop";

	public string chargeAttackLoop = "ChargeAttackLoop";

	public string exitChargeAttack = "ExitChargeAttack";

    [Header("Attack")]
    public int attackSetIndex = 0;
    public int attackIndex = 0;

	private AI2DController controller;

	/// <summary>
	/// Distance ahead of the character, in its facing direction, used as the movement target while
	/// charging.
	/// </summary>
	private const float targetDist = 20f;

	private float timeSinceCharging;

	private bool charging;

    private float enterLoopAnimTime = 0f;
    private float timeSinceEnterLoop = 0f;

	public override void Init()
	{
		controller = base.StateMachine.controllerAI;
		base.Init();
	}

	public override void Enter()
	{
		controller.Fight.AttackColliderOff();
		controller.IsJumping = false;
		controller.SetAlwaysFace(false);
		controller.ResetTarget();
		controller.DesiredSpeedX = 0f;
		controller.Fight2D.isInterruptible = false;
		controller.CanChooseToMove = true;
		controller.AlwaysFaceTarget = false;
		controller.SetRun(true);
		// For example, runSpeed 2 with runSpeedRatio 5 becomes 10 and is divided back to 2 in
		// Exit.
		controller.runSpeed *= runSpeedRatio;
		timeSinceCharging = 0f;

        timeSinceEnterLoop = 0f;
        // The pre-charge loop lasts a random time within rangeEnterLoopAnim; skipPreCharge sets it
        // to 0 and starts directly in the charge loop.
        enterLoopAnimTime = skipPreCharge ? 0f : UnityEngine.Random.Range(rangeEnterLoopAnim.rangeStart, rangeEnterLoopAnim.rangeEnd);

		controller.FightE.ChooseAttack(attackIndex, attackSetIndex);

		if (skipPreCharge)
        {
            charging = true;
            controller.AnimatorPlay(chargeAttackLoop);
        }
        else
        {
            charging = false;
            controller.AnimatorCrossFade(enterChargeLoop, 0.05f);
        }

		base.Enter();
	}

	public override void UpdateState()
	{
		// The pre-charge sequence goes from the loop animation, after its random time, to the
		// enter-attack animation, and then to charging once that animation passes 90%.
		if (!charging)
		{
			if (controller.IsAnimatorStateWithNameActive(enterChargeLoop))
			{
				timeSinceEnterLoop += Time.deltaTime;
				if (timeSinceEnterLoop > enterLoopAnimTime)
				{
					controller.AnimatorPlay(enterChargeAttack);
				}
			}
			else if (controller.IsAnimatorStateWithNameActive(enterChargeAttack) && controller.GetAnimatorStateTime() >= 0.9f)
			{
				charging = true;
				controller.AnimatorPlay(chargeAttackLoop);
			}
		}
		// The wall check is tested before the timeout, so a wall hit on the same frame leads to
		// the stun state.
		if (charging && controller.IsAnimatorStateWithNameActive(chargeAttackLoop))
		{
			timeSinceCharging += Time.deltaTime;
			if (controller.WallFront)
			{
				base.StateMachine.TransitionTo("ChargeStun");
				return;
			}
			else if(timeSinceCharging > maxTimeInCharge)
			{
                controller.AnimatorCrossFade(exitChargeAttack, 0.1f);
                base.StateMachine.TransitionTo("AfterAttack");
				return;
			}
		}
		// This is a fallback: after one second in the state, if none of the four charge animations
		// is playing, the state gives up and goes to "AfterAttack".
		if (base.timeSinceInState > 1f && !controller.IsAnimatorStateWithNameActive(chargeAttackLoop) && !controller.IsAnimatorStateWithNameActive(enterChargeLoop) && !controller.IsAnimatorStateWithNameActive(enterChargeAttack) && !controller.IsAnimatorStateWithNameActive(exitChargeAttack))
		{
            base.StateMachine.TransitionTo("AfterAttack");
			return;
		}
		base.UpdateState();
	}

	public override void FixedUpdateState()
	{
		if (controller.IsAnimatorStateWithNameActive(chargeAttackLoop))
		{
			// The attack collider is not switched on while the controller is frozen.
			if (!controller.Frozen)
			{
				controller.Fight2D.AttackColliderOn();
			}
			// The target is reset every physics step to 20 units ahead, so NormalMovement keeps
			// running straight in the facing direction.
			controller.SetTarget(controller.GetPosition() + Vector3.right * controller.GetSpriteDirection() * targetDist);
			controller.NormalMovement(1 << controller.groundLayer);
		}
		base.FixedUpdateState();
	}

	public override void Exit()
	{
		controller.Fight2D.isInterruptible = true;
		controller.CanChooseToMove = true;
		controller.CurrentXAnimMovementRatio = 1f;
		controller.CurrentYAnimMovementRatio = 1f;
		controller.ResetTarget();
		controller.runSpeed /= runSpeedRatio;
		// Animator speed goes back to 1. While frozen it is written through SetOldAnimatorSpeed,
		// and otherwise through SetAnimatorSpeed.
		if (controller.Frozen)
		{
			controller.SetOldAnimatorSpeed(1f);
		}
		else
		{
			controller.SetAnimatorSpeed(1f);
		}
		controller.Fight.AttackColliderOff();
		List<Custom2DController> playerList = null;
		controller.GetplayersList(ref playerList);
		if (playerList.Count > 0)
		{
			controller.SetFaceTarget(VelveTec.TordeLinGeometry.GetClosestController(playerList, controller.transform.position).transform.position);
		}
		base.Exit();
	}

	public override void GetTransitionParam(object param)
	{
		base.GetTransitionParam(param);
	}

	public override void ReceiveMessage(Enum enumValue, object value)
	{
		EnemyStateMachineMessage enemyStateMachineMessage = (EnemyStateMachineMessage)enumValue;
		if (enemyStateMachineMessage == EnemyStateMachineMessage.SpawnProjectile && ((EnemyAttack)controller.FightE.CurrentAttack).waitEventForSpawnProjectile && (!PlayerNetSpawner.isOnline || controller.MyPhotonView.isMine))
		{
			int projectileIndex = (int)value;
			if (projectileIndex != -1)
			{
				controller.FightE.SpawnProjectile((int)value, default(Vector2));
			}
			else
			{
				controller.FightE.SpawnProjectiles();
			}
		}
	}

	public override bool TransitionOverride(string tag)
	{
		return true;
	}

	public override bool CanExitState(string tag)
	{
		// A stun can never interrupt the charge.
		if (tag == "Stun")
		{
			return false;
		}
		return base.CanExitState(tag);
	}
}

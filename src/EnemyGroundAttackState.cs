/*
 * Runs one ground attack for an AI or player-controlled character: Enter flips facing from input,
 * picks and starts the attack, spawns its projectile now or on an animation event, and blocks new
 * attacks for the attack's duration. UpdateState applies the attack's movement and gravity curves
 * and can end early on landing, on a wall or when airborne late in the animation. It also steers
 * an optional aiming marker toward the closest player. FixedUpdateState waits for the attack
 * animation to start and leaves for "AfterAttack" once it ends. GetTransitionParam must run before
 * Enter, because Enter reads the parameters it stores.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VelveTec;
using UnityEngine;

[Serializable]
public class EnemyGroundAttackState : global::Magic.StateMachine.State
{
	[Header("TargetShoot")]
	public GameObject targetShoot;

	public bool triggerLanding = true;

	public float targetShootSpeed = 5f;

	/// <summary>
	/// Normalized animator time after which the aiming marker stops following the closest player;
	/// with the default 0.8 it tracks for the first 80% of the animation.
	/// </summary>
	public float targetShootAnimRatioStopFollow = 0.8f;
	private AI2DController controller;
	private AttackStateParam parameters;
	/// <summary>
	/// Attack index from the last transition parameter, or -1 when none was given; a value of -2
	/// makes Enter skip ChooseAttack and keep the attack already chosen.
	/// </summary>
	private int attackIndex = -1;
	private bool startedAttackAnim;
	private float normalXMovementRatio;
	private float normalYMovementRatio;
	private bool wasOffGround;
	/// <summary>
	/// Number of physics steps FixedUpdateState waits for an "Attack" animation before treating the
	/// attack as started anyway.
	/// </summary>
	private const int MAX_FRAME_WAIT_ANIM = 20;
	private int framesSinceStart;
	private Coroutine resetCanAttackCoroutine;
	/// <summary>
	/// Set when Enter finds an "Attack"-tagged state already playing, so the tail of the previous
	/// attack is not taken for the end of this one.
	/// </summary>
	private bool comeFromAttackAnim;
    private float normalGravity;
    private GameObject targetShootInstance;
	public override void Init()
	{
		controller = base.StateMachine.controllerAI;
		base.Init();
	}

	public override void Enter()
	{
		// In online play, a copy not owned locally that enters with attack set 2 chooses special
		// attack 0 before the regular choice below.
		if (PlayerNetSpawner.isOnline && !controller.MyPhotonView.isMine && parameters.attackSetIndex == 2)
		{
			controller.FightE.ChooseSpecialAttack(0);
		}
		// Only a controlled character is turned: input must point against the sprite, exceed
		// minHorizontalChangeSide, no U-turn may be in progress, and the attack must not forbid
		// flipping.
		if (controller.GetIsControlled() && (!controller.FightE || !controller.FightE.noFlipAttackType) && controller.inputHandler && controller.inputHandler.data.horizontal != 0f && controller.GetSpriteDirection() != Mathf.Sign(controller.inputHandler.data.horizontal) && Mathf.Abs(controller.inputHandler.data.horizontal) > controller.minHorizontalChangeSide && controller.PerformUturn <= 0f)
		{
			controller.FlipCharacter(true);
		}
		framesSinceStart = 0;
		startedAttackAnim = false;
        // These values are captured before the attack changes them, so UpdateState can scale from
        // them and Exit can restore gravity.
        comeFromAttackAnim = controller.IsAnimatorStateWithTagActive("Attack");
        wasOffGround = false;
		normalXMovementRatio = controller.CurrentXAnimMovementRatio;
		normalYMovementRatio = controller.CurrentYAnimMovementRatio;
        normalGravity = controller.CustomGravity;
		if (attackIndex != -2)
		{
			controller.FightE.ChooseAttack(attackIndex, parameters.attackSetIndex, parameters.randomChoose);
		}
		controller.FightE.InitAttack(true);
		// Attacks that wait for an animation event get their projectile from ReceiveMessage
		// instead; online, only the locally owned copy spawns it.
		if (!((EnemyAttack)controller.FightE.CurrentAttack).waitEventForSpawnProjectile && (!PlayerNetSpawner.isOnline || controller.MyPhotonView.isMine))
		{
			controller.FightE.SpawnProjectile(0, default(Vector2));
		}
		// The reset coroutine runs on FightE, so it keeps counting after this state exits. Any
		// earlier timer is stopped first so it cannot re-enable attacking before the new duration
		// has passed.
		controller.FightE.CanAttack = false;
		if (resetCanAttackCoroutine != null)
		{
			controller.FightE.StopCoroutine(resetCanAttackCoroutine);
		}
        resetCanAttackCoroutine = controller.FightE.StartCoroutine(ResetCanAttack(controller.FightE.CurrentAttack.duration));
		if (controller.GetIsControlled())
		{
			Magic.Helpers.EventManager.SendMessage(controller.transform.position, CustomMessage.PlayerAttack);
		}

        // The aiming marker is only taken from the pool when a prefab is assigned and the chosen
        // attack has a projectile to spawn.
        if (targetShoot && controller.FightE.CurrentEnemyAttack.ProjectileToSpawn)
        {
            targetShootInstance = PrefabPool.Instantiate(targetShoot, controller.GetPosition(), controller.GetRotation());
        }
        base.Enter();
	}

    IEnumerator ResetCanAttack(float duration)
    {
        yield return new WaitForSeconds(duration);
        controller.FightE.CanAttack = true;
    }

	public override void UpdateState()
	{
		// wasOffGround latches once the character leaves the ground. Touching ground again
		// afterwards ends the attack with a landing, so an attack that starts grounded does not
		// end on its first frame.
		if (controller.FightE.CurrentEnemyAttack.stoppedByGroundOrWall)
		{
			if (!wasOffGround && !controller.IsGrounded)
			{
				wasOffGround = true;
			}
			if (triggerLanding && wasOffGround && controller.IsGrounded)
			{
				controller.AnimatorCrossFade("Landing", 0f);
				base.StateMachine.TransitionTo("AfterAttack");
				return;
			}
			// An uncontrolled enemy facing a wall stops its attack unless tryToAttackThroughWall
			// is set.
			if (!controller.tryToAttackThroughWall && controller.WallFront && !controller.isControlled)
			{
				base.StateMachine.TransitionTo("AfterAttack");
				return;
			}
		}
		// Each curve is sampled at normalized animator time and multiplies the ratio saved on
		// Enter. For example, a saved X ratio of 1 and a curve value of 0.3 at time 0.5 give 0.3.
		// Gravity is clamped so it never goes negative.
		if (startedAttackAnim && controller.FightE != null && controller.FightE.CurrentAttack != null)
		{
			controller.AnimationEventHandler.SetCanMoveMagicBox();
			if (controller.FightE.CurrentAttack.xMovement.length > 0)
			{
				controller.CurrentXAnimMovementRatio = normalXMovementRatio * controller.FightE.CurrentAttack.xMovement.Evaluate(controller.GetAnimatorStateTime());
			}
			if (controller.FightE.CurrentAttack.yMovement.length > 0)
			{
				controller.CurrentYAnimMovementRatio = normalYMovementRatio * controller.FightE.CurrentAttack.yMovement.Evaluate(controller.GetAnimatorStateTime());
			}
            if (controller.Fight.CurrentAttack.gravityMovement.length > 0)
            {
                controller.CustomGravity = Mathf.Max(0f, normalGravity * controller.Fight.CurrentAttack.gravityMovement.Evaluate(controller.GetAnimatorStateTime()));
            }
			// An attack still airborne past goToFallingAnimIfNotGroundedAtRatio switches to the
			// falling animation instead of finishing in the air.
			if (!controller.GetIsGrounded() && controller.GetAnimatorStateTime() > controller.FightE.CurrentEnemyAttack.goToFallingAnimIfNotGroundedAtRatio)
			{
				controller.AnimatorCrossFade("Falling", 0.1f);
				base.StateMachine.TransitionTo("AfterAttack");
				return;
			}
		}
		// A non-ally that ends up in a loop-attack animation drops to Idle and leaves this state.
		if (!controller.GetIsAlly() && (controller.IsAnimatorStateWithNameActive("LoopAttackLoop") || controller.IsAnimatorStateWithNameActive("EnterLoopAttack")))
		{
			controller.AnimatorCrossFade("Idle", 0.05f);
			base.StateMachine.TransitionTo("AfterAttack");
			return;
		}

        // The marker eases toward the face target plus the closest player's visual center offset.
        // With targetShootSpeed 5 and a 0.016 s frame, t is 0.08, so the marker covers 8% of the
        // remaining gap each frame.
        if (targetShootInstance && targetShootInstance.activeInHierarchy && controller.GetAnimatorStateTime() < targetShootAnimRatioStopFollow)
        {
            List<Custom2DController> playerList = null;
            controller.GetplayersList(ref playerList);
            Custom2DController closestController = null;
            if (playerList.Count > 0)
			{
				closestController = VelveTec.TordeLinGeometry.GetClosestController(playerList, controller.transform.position);
                if (closestController)
				{
					controller.SetFaceTarget(closestController.transform.position);	
				}
			}
            if (closestController)
            {
                targetShootInstance.transform.position = Vector2.Lerp(targetShootInstance.transform.position, controller.GetFaceTarget() + closestController.VisualCenterOffset, Time.deltaTime * targetShootSpeed);
            }
        }

		// When ControlledAttacksCheck returns true, the base update is skipped for this frame.
		if (controller.GetIsControlled() && controller.FightE.ControlledAttacksCheck())
		{
			return;
		}
		base.UpdateState();
	}

	public override void FixedUpdateState()
	{
		framesSinceStart++;
		bool isInAttackAnim = controller.IsAnimatorStateWithTagActive("Attack") || controller.IsAnimatorStateWithNameActive("Attack");
		float animatorStateTime = controller.GetAnimatorStateTime();
		// When entering mid-attack, tracking waits until the animator time drops below 0.5, which
		// shows the new animation has restarted.
		if (comeFromAttackAnim)
		{
			if (animatorStateTime < 0.5f)
			{
				comeFromAttackAnim = false;
			}
		}
		else
		{
			// startedAttackAnim is set once an attack animation is active, or after 20 steps even
			// if none appears, so the state cannot hang.
			if (!startedAttackAnim && (isInAttackAnim || framesSinceStart > MAX_FRAME_WAIT_ANIM))
			{
				startedAttackAnim = true;
			}
			// The attack ends as soon as the animation leaves the attack state or passes 90% of
			// its length.
			if (startedAttackAnim && (!isInAttackAnim || animatorStateTime > 0.9f))
			{
				base.StateMachine.TransitionTo("AfterAttack");
				return;
			}
		}
		if (controller.GetIsControlled() && controller.FightE.ControlledAttacksCheck())
		{
			return;
		}
		// While animation events drive movement, the ground distance is refreshed by a 10-unit
		// downward ray on the ground layer; on a miss, the old values stay.
		if (controller.AnimationEventHandler.OverrideForcesWithMovement())
		{
			RaycastHit2D raycastHit2D = Physics2D.Raycast(controller.RigidB2D.position, -Vector2.up, 10f, 1 << controller.groundLayer);
			if (raycastHit2D)
			{
				controller.LastDistanceToGround = raycastHit2D.distance;
				controller.LastAvrgDistanceToGround = raycastHit2D.distance;
			}
		}
		base.FixedUpdateState();
	}

	public override void Exit()
	{
		startedAttackAnim = false;
		// Gravity is restored from the value saved on Enter. The marker is released only if still
		// active, since ReceiveMessage may already have released it when the projectile spawned.
		controller.FightE.EndOfAttack();
		controller.CustomGravity = normalGravity;
        if (targetShootInstance && targetShootInstance.activeInHierarchy)
        {
            PrefabPool.Release(targetShootInstance);
        }
		base.Exit();
	}

	public override void GetTransitionParam(object param)
	{
		base.GetTransitionParam(param);
		// Any other parameter type resets both indexes to -1 so no earlier attack choice carries
		// over.
		if (param is AttackStateParam)
		{
			parameters = (AttackStateParam)param;
			attackIndex = parameters.attackIndex;
		}
		else
		{
			parameters.attackSetIndex = -1;
			parameters.attackIndex = -1;
			attackIndex = -1;
		}
	}

	public override void ReceiveMessage(Enum enumValue, object value)
	{
		EnemyStateMachineMessage enemyStateMachineMessage = (EnemyStateMachineMessage)enumValue;
		// This only handles the event-driven spawn path that Enter skipped. An index of -1 spawns
		// every projectile of the attack, and any other value spawns just that one.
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

            if (targetShootInstance)
            {
                PrefabPool.Release(targetShootInstance);
            }
		}
	}

	/// <summary>
	/// This always returns true, whatever the tag.
	/// </summary>
	public override bool TransitionOverride(string tag)
	{
		return true;
	}

	public override bool CanExitState(string tag)
	{
		// A stun only interrupts the attack when the fighter is flagged as interruptible during
		// attacks; other tags are left to the base class.
		if (tag == "Stun" && !controller.Fight2D.isInterruptibleDuringAttacks)
		{
			return false;
		}
		return base.CanExitState(tag);
	}
}

/*
 * Runs one player attack from start to finish. Enter saves the movement ratios, gravity and
 * velocity, sets the animator speed and applies per-set changes: crush camera and collider, and
 * the hidden Monkey up-heavy. UpdateState scales movement and gravity by the attack's animation
 * curves and watches for dash, jump, combo, heavy and charged-attack input. FixedUpdateState
 * steers in the air, drifts the crush camera and ends the state on landing or near the end of the
 * animation. Exit restores what Enter saved. The wasInterrupted and nextStateIsAttack flags, set
 * before transitions, decide in Exit whether the next attack is readied.
 */
using System;
using Magic.Helpers;
using System.Linq;
using Magic.StateMachine;
using UnityEngine;
using System.Collections.Generic;

[Serializable]
public class PlayerState_Attack : State, IFxReferences
{
	/// <summary>
	/// Set true on every Enter so that a stick already pushed when the attack starts cannot trigger
	/// a dash. UpdateState clears it once the combined dash axes drop below 0.65.
	/// </summary>
	private bool needToResetStickForNewDash = true;

	[HeaderAttribute("SpecialAttack")]
	[FxName]
	public string fxSpecialAttack = "loadedAttack";
	public float maxScaleOnCharge = 1.5f;
	public float maxTimeAfterMaxCharge = 1.5f;
	public AnimationCurve scaleToNormalRatio;
	/// <summary>
	/// Passed to SetGlindingCD on every physics step while the attack runs.
	/// </summary>
	public float cannotGlideAfter = 0.5f;

	public bool removeCollidersAndGravityOnRelease;
	public bool destroyFxAtEndOfAnim = false;

	private PlayerStateMachine_Generic playerStatemachine;
	/// <summary>
	/// Captured from FightP.CurrentPlayerAttack on Enter. Its duration, animator speed and
	/// interuptibleByJumpDash flag drive the timeout and the jump and dash cancels for the whole
	/// stay.
	/// </summary>
	private PlayerAttack currentAttack;
	/// <summary>
	/// Set when a follow-up, heavy or special attack is launched from this state. Exit then skips
	/// EffectiveReadyForNextAttack even if wasInterrupted is set.
	/// </summary>
	private bool nextStateIsAttack = false;
	private bool wasInterrupted = false;
	/// <summary>
	/// Latches an attack press made mid-animation so the next combo attack is buffered. It is held
	/// false on the last attack of the set.
	/// </summary>
	private bool inputForNextAttackWasDone = false;
	/// <summary>
	/// Gates curve sampling and air steering. It turns true once an Attack-tagged animator state is
	/// seen before its halfway point, or after 0.25 s in the state.
	/// </summary>
	private bool startedAttackAnim = false;
	/// <summary>
	/// Normalized animator time that the attack's movement and gravity curves are evaluated at.
	/// </summary>
	private float bestAnimRatio = 0f;
	private bool firstFrame = true;
	/// <summary>
	/// True only for the player's Monkey prefab on an UpHeavy set. Exit uses it to undo the forced
	/// hidden shadow and to make the character grabbable again.
	/// </summary>
	private bool specialHideAttack = false;

	/// <summary>
	/// Ratios captured on Enter. The curves multiply these values rather than the current ones, so
	/// scaling never compounds from frame to frame.
	/// </summary>
	private float normalXMovementRatio;
	private float normalYMovementRatio;
	/// <summary>
	/// Gravity saved on Enter. It is the base for the gravity curve and is written back in Exit.
	/// </summary>
	private float normalGravity;
	/// <summary>
	/// Whether the attack began airborne. Landing later ends a non-crush attack early.
	/// </summary>
	private bool wasInAir;
	/// <summary>
	/// Velocity after Enter has zeroed it for airborne starts. Exit writes it back, so an air
	/// attack leaves at rest while a grounded one resumes its entry velocity.
	/// </summary>
	private Vector2 oldVel;

	private PlayerCamera playerCam;
	/// <summary>
	/// Camera offset this state has added to RuntimeOffset during a crush. Exit subtracts exactly
	/// this amount when needResetCamPos is set.
	/// </summary>
	private Vector3 lastCamOffset = Vector3.zero;
	private bool needResetCamPos = false;

    private bool animSpeedReset;
	
	// Cache for GC
	private float _dash, _vdash;

	public override List<string> FxReferences
	{
		get { return new List<string> { fxSpecialAttack }; }
	}

	public override void Init()
	{
		// Every other method reaches the controller through this reference, so Init must run
		// before Enter.
		playerStatemachine = (PlayerStateMachine_Generic)StateMachine;

		base.Init();
	}

	public override void Enter()
	{
		lastCamOffset = Vector3.zero;
		needResetCamPos = false;

		bestAnimRatio = 0f;
		startedAttackAnim = false;
		firstFrame = true;

		playerStatemachine.controller.IsJumping = false;
		// Bone-follower colliders stay off for the whole attack, and Exit turns them back on.
		playerStatemachine.controller.EnableCollidersBoneFollowers(false);
		needToResetStickForNewDash = true;

		wasInterrupted = false;

		animSpeedReset = false;

		inputForNextAttackWasDone = false;

		playerStatemachine.controller.CanPerformUturn = false;

		playerStatemachine.controller.Fight.HitSomethingThisAttack = false;

		wasInAir = !playerStatemachine.controller.IsGrounded;

		// Up, UpHeavy and HeavyDown sets leave AlwaysUpdateDesiredSpeedX untouched. Every other
		// set forces it on until Exit clears it.
		if (playerStatemachine.controller.FightP.currentAttackSet.type != PlayerAttackSetType.Up &&
			playerStatemachine.controller.FightP.currentAttackSet.type != PlayerAttackSetType.UpHeavy &&
			playerStatemachine.controller.FightP.currentAttackSet.type != PlayerAttackSetType.HeavyDown)
		{
			playerStatemachine.controller.AlwaysUpdateDesiredSpeedX = true;
		}
		normalGravity = playerStatemachine.controller.CustomGravity;

		nextStateIsAttack = false;

		currentAttack = playerStatemachine.controller.FightP.CurrentPlayerAttack;

		// Inputs are disabled only for grounded starts, but Exit re-enables them in every case.
		if(playerStatemachine.controller.IsGrounded)
			playerStatemachine.controller.EnableInputs = false;

		normalXMovementRatio = playerStatemachine.controller.CurrentXAnimMovementRatio;
		normalYMovementRatio = playerStatemachine.controller.CurrentYAnimMovementRatio;

		// A crush makes the camera follow Y fully and turns off the character collider. Exit eases
		// FollowY back and re-enables the collider through a coroutine.
		if (playerStatemachine.controller.FightP.currentAttackSet.type == PlayerAttackSetType.Crush)
		{
			if (!playerCam)
				playerCam = SingletonNoEdit<PlayerCamera>.singleton;

			if (playerCam)
				playerCam.FollowY = 1f;


			playerStatemachine.controller.EnableCharacterCollider(false);
		}

		// The owning online player starts with attack colliders off and an animator speed scaled
		// by ownerAttackSpeed. FixedUpdateState returns to the attack's own speed later.
		if (PlayerNetSpawner.isOnline && playerStatemachine.controller.MyPhotonView.isMine && playerStatemachine.controller.isPlayer)
		{
			playerStatemachine.controller.Fight.AttackColliderOn(false, false);
			playerStatemachine.controller.SetAnimatorSpeed(currentAttack.animatorSpeed * GlobalNetworkParam.instance.ownerAttackSpeed);
		}
		else
		{
			playerStatemachine.controller.SetAnimatorSpeed(currentAttack.animatorSpeed);
		}
		playerStatemachine.controller.AnimationEventHandler.ResetMagicBox();
		EventManager.SendMessage(playerStatemachine.controller.transform.position, CustomMessage.PlayerAttack);

		// Airborne attacks start from rest, and this zeroed velocity is what oldVel stores.
		if (!playerStatemachine.controller.GetIsGrounded())
			playerStatemachine.controller.RigidB2D.velocity = Vector2.zero;

		oldVel = playerStatemachine.controller.RigidB2D.velocity;

		playerStatemachine.controller.FightP.ResetLastAttackFXs();

		// Only for the player's Monkey prefab on an UpHeavy set: the shadow is forced hidden and
		// the character cannot be grabbed until Exit.
		if (playerStatemachine.controller.GetIsPlayer() &&
			playerStatemachine.controller.FightP.currentAttackSet.type == PlayerAttackSetType.UpHeavy &&
			playerStatemachine.controller.GetPlayerPrefabType() == PlayerPrefabType.Monkey)
		{
			specialHideAttack = true;
			playerStatemachine.controller.ForceShadowHidden();
			playerStatemachine.controller.Fight2D.canBeGrabbed = false;
		}
		else
		{
			specialHideAttack = false;
		}
		
		base.Enter();
	}

	public override void UpdateState()
	{
		// Cancel the first frame to make Freeze working
		if (firstFrame)
		{
			firstFrame = false;
			return;
		}

		// Cache for GC
		_dash = !PauseManager.IsTimePaused ? playerStatemachine.controller.inputHandler.data.dash : 0f;
		_vdash = !PauseManager.IsTimePaused ? playerStatemachine.controller.inputHandler.data.verticalDash : 0f;

		// Example: dash 0.4 and verticalDash 0.2 sum to 0.6, which is below 0.65, so the lock
		// clears. After that, a push summing above 0.8, or the dash button, cancels into Dash if
		// the attack is interruptible and CanDash holds.
		if (needToResetStickForNewDash && Mathf.Abs(_dash) + Mathf.Abs(_vdash) < 0.65f)
		{
			needToResetStickForNewDash = false;
		}

		if (playerStatemachine.controller.CanDash() && currentAttack.interuptibleByJumpDash && !needToResetStickForNewDash)
		{
			if (Mathf.Abs(_dash) + Mathf.Abs(_vdash) > 0.8f || playerStatemachine.controller.inputHandler.GetInputValue(InputType.dashButton, DisabledType.none))
			{
				wasInterrupted = true;
				playerStatemachine.controller.PerformUturn = 0f;
				playerStatemachine.TransitionTo("Dash");
				return;
			}
		}

		if (startedAttackAnim)
		{
			// Curves apply to non-special attacks, or to special attacks once ReleaseSpecialAttack
			// plays. A crush also needs the Attack state; otherwise the saved ratios and gravity
			// are put back.
			if (!currentAttack.isSpecialAttack || playerStatemachine.controller.IsAnimatorStateWithNameActive("ReleaseSpecialAttack"))
			{
				if (playerStatemachine.controller.FightP.currentAttackSet.type != PlayerAttackSetType.Crush
				|| playerStatemachine.controller.IsAnimatorStateWithNameActive("Attack"))
				{
					bestAnimRatio = playerStatemachine.controller.GetAnimatorStateTime(false);

					// An empty curve leaves its value as it is. Example: normalXMovementRatio 1
					// with xMovement evaluating to 0.3 at bestAnimRatio 0.5 gives a ratio of 0.3.
					if (playerStatemachine.controller.Fight.CurrentAttack.xMovement.length > 0)
					{
						playerStatemachine.controller.CurrentXAnimMovementRatio = normalXMovementRatio *
																				  playerStatemachine.controller.Fight.CurrentAttack.xMovement.Evaluate(bestAnimRatio);
					}
					if (playerStatemachine.controller.Fight.CurrentAttack.yMovement.length > 0)
					{
						playerStatemachine.controller.CurrentYAnimMovementRatio = normalYMovementRatio *
																				  playerStatemachine.controller.Fight.CurrentAttack.yMovement.Evaluate(bestAnimRatio);
					}
					if (playerStatemachine.controller.Fight.CurrentAttack.gravityMovement.length > 0)
					{
						// Clamped at 0 so that a negative curve value cannot invert gravity.
						// Example: gravity 2 times a curve value of 0.5 gives 1.
						playerStatemachine.controller.CustomGravity = Mathf.Max(0, normalGravity * playerStatemachine.controller.Fight.CurrentAttack.gravityMovement.Evaluate(bestAnimRatio));
					}
				}
				else
				{
					playerStatemachine.controller.CurrentXAnimMovementRatio = normalXMovementRatio;
					playerStatemachine.controller.CurrentYAnimMovementRatio = normalYMovementRatio;
					playerStatemachine.controller.CustomGravity = normalGravity;

				}
			}
		}

		// Cache for GC
		var time = (currentAttack.duration * currentAttack.maxAttackDurationRatio) + currentAttack.stunPhysicDuration;

		// Hard timeout of duration times maxAttackDurationRatio plus stunPhysicDuration. Example:
		// 0.6 * 1.5 + 0.2 = 1.1 s. A crush that times out triggers the air-recovery animation and
		// counts as interrupted.
		if (timeSinceInState > time)
		{

			if (playerStatemachine.controller.FightP.currentAttackSet.type == PlayerAttackSetType.Crush)
			{
				playerStatemachine.controller.Animator.SetTrigger("Perform_AirRecovery");
				wasInterrupted = true;
			}

			StateMachine.TransitionTo("NormalMovement");
			return;
		}

		// A press is buffered only while the current attack is not the last of its set. On the
		// last attack the buffer stays false, so the combo cannot run past the end of the set.
		if (playerStatemachine.controller.FightP.currentAttackSet.attacks.IndexOfCustom(playerStatemachine.controller.FightP.CurrentAttack) <
			playerStatemachine.controller.FightP.currentAttackSet.attacks.Length - 1)
		{
			if (!inputForNextAttackWasDone)
				inputForNextAttackWasDone = playerStatemachine.controller.inputHandler.GetInputValue(InputType.attack, DisabledType.none);
		}
		else
		{
			inputForNextAttackWasDone = false;
		}

		// Follow-ups need CanAttack, PVPCanMoveHit and no freeze, and crush sets never chain. The
		// charged attack is tried only when no heavy attack is ready. It needs the character
		// grounded, not jumping and not already releasing one.
		if (playerStatemachine.controller.FightP.CanAttack && playerStatemachine.controller.PVPCanMoveHit && !playerStatemachine.controller.Frozen)
		{
			if (!PauseManager.IsTimePaused && inputForNextAttackWasDone && playerStatemachine.controller.FightP.currentAttackSet.type != PlayerAttackSetType.Crush)
			{
				nextStateIsAttack = true;
				playerStatemachine.controller.FightP.PerformAttack();
			}
			if (playerStatemachine.controller.FightP.CanPerformHeavyAttack() && playerStatemachine.controller.FightP.currentAttackSet.type != PlayerAttackSetType.Crush)
			{
				nextStateIsAttack = true;
				playerStatemachine.controller.FightP.PerformAttack(false, true);
			}
			else if (GlobalGameParam.singleton.chargedAttackAvailable && playerStatemachine.controller.inputHandler.GetInputChargedAttackHold() && !playerStatemachine.controller.IsJumping && playerStatemachine.controller.IsGrounded && !playerStatemachine.controller.IsAnimatorStateWithNameActive("ReleaseSpecialAttack"))
			{
				nextStateIsAttack = true;
				playerStatemachine.controller.FightP.PerformSpecialAttack();
			}
		}
		// Jump cancels need the interruptible flag and either ground contact or a jump left. A
		// crush additionally requires being grounded.
		if (currentAttack.interuptibleByJumpDash)
		{
			if (playerStatemachine.controller.IsGrounded || playerStatemachine.controller.AvailableJumps > 0)
			{
				if ((playerStatemachine.controller.FightP.currentAttackSet.type != PlayerAttackSetType.Crush) || playerStatemachine.controller.GetIsGrounded())
				{
					if (!PauseManager.IsTimePaused && playerStatemachine.controller.inputHandler.GetInputValue(InputType.jump, DisabledType.none))
					{
						wasInterrupted = true;

						playerStatemachine.controller.PerformJump();
						playerStatemachine.TransitionTo("NormalMovement");
						return;
					}
				}
			}
		}
		// Disable uturn during crush
		if (playerStatemachine.controller.FightP.currentAttackSet.type == PlayerAttackSetType.Crush)
		{
			playerStatemachine.controller.CanPerformUturn = false;
		}
		base.UpdateState();
	}

	public void OnlineReleaseSpecialAttacks(float chargedSinceValue)
    {

    }


	public override void FixedUpdateState()
	{
        // Happens at most once per attack, latched by animSpeedReset. The threshold is
        // SlowAttackAnimationTime divided by the clip length; for example, 0.2 s over a 0.8 s clip
        // is 0.25. It is skipped while online slow motion is on.
        if(PlayerNetSpawner.isOnline && playerStatemachine.controller.MyPhotonView.isMine  && playerStatemachine.controller.GetAnimatorStateTime(false) > GlobalNetworkParam.instance.SlowAttackAnimationTime / playerStatemachine.controller.GetAnimatorStateLength() && !animSpeedReset && playerStatemachine.controller.IsAnimatorStateWithTagActive("Attack") && !playerStatemachine.controller.isInSlowMotionOnline)
        {
            animSpeedReset = true;
			playerStatemachine.controller.SetAnimatorSpeed(currentAttack.animatorSpeed);
		}

		if (startedAttackAnim)
		{
			// Air steering: airborne or crush attacks move at half the stick input, against the
			// ground and OnlyPlayerGround layers.
			if (!playerStatemachine.controller.IsGrounded || playerStatemachine.controller.FightP.currentAttackSet.type == PlayerAttackSetType.Crush)
			{
				// Cache for GC
				float horizontalPower;

				if (!PauseManager.IsTimePaused)
					horizontalPower = playerStatemachine.controller.inputHandler.data.horizontal;
				else
					horizontalPower = 0f;

				int ground = (1 << playerStatemachine.controller.groundLayer | 1 << LayerMask.NameToLayer("OnlyPlayerGround") | 0);

				playerStatemachine.controller.NormalMovement(horizontalPower * 0.5f, ground);
			}
		}

		// && binds tighter than ||, so the 0.25 s fallback starts the animation phase even if the
		// Attack tag was never seen early.
		if (!startedAttackAnim && playerStatemachine.controller.IsAnimatorStateWithTagActive("Attack")
							   && playerStatemachine.controller.GetAnimatorStateTime(false) < 0.5f
				|| timeSinceInState > 0.25f)
		{
			startedAttackAnim = true;
		}

		playerStatemachine.controller.DesiredSpeedX = Mathf.Abs(playerStatemachine.controller.inputHandler.data.horizontal);

		playerStatemachine.controller.SetGlindingCD(cannotGlideAfter);

		// Only with at most one spawned player, during CrushIdle. The old offset is removed and
		// the new one added, so RuntimeOffset changes only by the step. With fixedDeltaTime 0.02,
		// each step covers 4% of the remaining gap to 5 units down.
		if (PlayerNetSpawner.SpawnedPlayersAndDeadPlayers.Count <= 1 &&
			playerStatemachine.controller.FightP.currentAttackSet.type == PlayerAttackSetType.Crush
			&& playerStatemachine.controller.IsAnimatorStateWithNameActive("CrushIdle"))
		{
			needResetCamPos = true;

			Vector3 diff = -lastCamOffset;

			lastCamOffset = Vector3.Lerp(lastCamOffset, -Vector3.up * 5f, Time.fixedDeltaTime * 2f);

			playerCam.RuntimeOffset += diff + lastCamOffset;
		}

		// A landing after an airborne start, or any Landing-tagged state, ends non-crush attacks.
		// Crush attacks continue into their own landing.
		if ((wasInAir && playerStatemachine.controller.IsGrounded)
			|| playerStatemachine.controller.IsAnimatorStateWithTagActive("Landing"))
		{
			if (playerStatemachine.controller.FightP.currentAttackSet.type != PlayerAttackSetType.Crush)
			{
				wasInterrupted = true;
				StateMachine.TransitionTo("NormalMovement");
				return;
			}
		}

		// Cache for GC
		bool crushAndLanded = playerStatemachine.controller.FightP.currentAttackSet.type != PlayerAttackSetType.Crush || (playerStatemachine.controller.IsGrounded || playerStatemachine.controller.IsAnimatorStateWithNameActive("CrushLanding"));

		// Normal completion at 90% of the Attack animation, and wasInterrupted is not set here. A
		// crush must also be grounded or in CrushLanding. A zero animator speed blocks this exit.
		if (startedAttackAnim
			&& playerStatemachine.controller.IsAnimatorStateWithTagActive("Attack")
			&& playerStatemachine.controller.GetAnimatorStateTime(false) >= 0.9f
			&& crushAndLanded
			&& playerStatemachine.controller.Animator.speed > 0f)
		{
			StateMachine.TransitionTo("NormalMovement");
			return;
		}
		// Leaving the Attack-tagged state, or passing 90% on a non-crush attack when the exit
		// above was skipped, counts as an interruption. Special attacks also reset the attack
		// chain first.
		if (startedAttackAnim
		&& (!playerStatemachine.controller.IsAnimatorStateWithTagActive("Attack")
			|| playerStatemachine.controller.FightP.currentAttackSet.type != PlayerAttackSetType.Crush
			&& playerStatemachine.controller.GetAnimatorStateTime(false) > 0.9f))
		{
			if (currentAttack.isSpecialAttack)
			{
				playerStatemachine.controller.FightP.EffectiveResetAttacks();
				playerStatemachine.controller.FightP.EffectiveReadyForNextAttack(true);
			}
			wasInterrupted = true;
			StateMachine.TransitionTo("NormalMovement");
			return;
		}

		// Outside CrushLanding, AddForceX runs along the sprite direction with every speed cap at
		// zero. It uses slope compensation and raycasts against the ground layer only.
		if (!(playerStatemachine.controller.IsAnimatorStateWithNameActive("CrushLanding")))
		{

			int mask = 1 << playerStatemachine.controller.groundLayer;

			MovementUtility.MouvementParameters mvt = new MovementUtility.MouvementParameters
			{
				horizontal = playerStatemachine.controller.GetSpriteDirection(),
				run = true,
				controller = playerStatemachine.controller,
				rigidB2D = playerStatemachine.controller.RigidB2D,
				maxSlopeAngle = playerStatemachine.controller.maxSlopeAngle,
				direction = playerStatemachine.controller.GetPlayerDirection(playerStatemachine.controller.GetSpriteDirection()),
				isJumping = playerStatemachine.controller.IsJumping,
				xDirectionChangeMalusRatioInJump = playerStatemachine.controller.xDirectionChangeMalusRatioJumps,

				runSpeed = 0f,
				maxRunSpeedX = 0f,
				maxSpeedY = 0f,
				maxWalkSpeedX = 0f,
				walkSpeed = 0f,

				compensateSlopeRatio = playerStatemachine.controller.compensateSlopeRatio,
				compensateSlopeYRatio = playerStatemachine.controller.compensateSlopeYRatio,
				slopeChecks = playerStatemachine.controller.slopeChecks,
				slopeRatioPerAngle = playerStatemachine.controller.slopeRatioPerAngle,
				useRaycast = true,
			};

			MovementUtility.AddForceX(ref mvt, false, mask, playerStatemachine.controller.IsGrounded);
		}
		base.FixedUpdateState();
	}

	public override void Exit()
	{
		playerStatemachine.controller.EnableCollidersBoneFollowers(true);

		if (playerStatemachine.controller.FightP.currentAttackSet.type == PlayerAttackSetType.Crush)
		{
			if (playerCam)
			{
				if (needResetCamPos)
				{
					// Removes only the offset this state added, so other RuntimeOffset
					// contributions stay.
					playerCam.RuntimeOffset -= lastCamOffset;
				}

				playerCam.LerpFollowYToFull(0f);
			}

			// The collider stays off for now. The callback that re-enables it goes to the
			// coroutine built from the last character collider, with a mask of CharacterCollision,
			// plus PlayerCharacterCollision in PvP modes.
			playerStatemachine.controller.EnableCharacterCollider(false);

			// Enable collider 
			var layers = (SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyPvp()) ?
				(1 << LayerMask.NameToLayer("PlayerCharacterCollision")) | (1 << LayerMask.NameToLayer("CharacterCollision")) :
				(1 << LayerMask.NameToLayer("CharacterCollision"));

			// Cache for GC
			var co = playerStatemachine.controller.CharacterCollider.LastCustom()
				.ApplyActionIfCollisionIfNotTouchingLayer(layers, () =>
				{
					playerStatemachine.controllerPlayer.EnableCharacterCollider(true);
				});

			playerStatemachine.controller.StartCoroutine(co);
		}

		if (specialHideAttack)
		{
			playerStatemachine.controller.ForceShadowHidden(false);
			playerStatemachine.controller.Fight2D.canBeGrabbed = true;
		}


		// The next attack is readied only when this attack ended early and no follow-up was
		// launched from it.
		if (!nextStateIsAttack && wasInterrupted)
		{
			playerStatemachine.controller.FightP.EffectiveReadyForNextAttack(true);
		}

		playerStatemachine.controller.Fight.AttackColliderOff();
		playerStatemachine.controller.EnableInputs = true;
		
		playerStatemachine.controller.AddForceStop();
		TimeManager.ResetTimeScale();

		// Pending u-turns are cleared unless a crush attack ends grounded.
		if (!playerStatemachine.controller.IsGrounded || 
			playerStatemachine.controller.FightP.currentAttackSet.type != PlayerAttackSetType.Crush)
		{
			playerStatemachine.controller.PerformUturn = 0;
			playerStatemachine.controller.Animator.ResetTrigger("Uturn");
		}

		playerStatemachine.controller.CanPerformUturn = true;

		playerStatemachine.controller.Animator.ResetTrigger("ReleaseSpecialAttack");

		playerStatemachine.controller.AlwaysUpdateDesiredSpeedX = false;
		playerStatemachine.controller.CustomGravity = normalGravity;

		if (playerStatemachine.controller.Frozen)
			playerStatemachine.controller.SetOldAnimatorSpeed(1f);
		else
			playerStatemachine.controller.SetAnimatorSpeed(1f);

		// Resets the combo meter when that option is on and the attack collider registered no
		// touches since it was last enabled.
		if(GlobalGameParam.singleton.resetComboMeterIfHitNothing 
			&& playerStatemachine.controllerPlayer.FightP.attackColliders.attackColFightCollider 
			&& playerStatemachine.controllerPlayer.FightP.attackColliders.attackColFightCollider.touchCountSinceLastEnable <= 0)
		{
			var addId = playerStatemachine.controllerPlayer.GetIdPlayerUI_ID();
			SingletonMagic<GlobalGameplayManager>.singleton.ResetCombo(addId);
		}

		playerStatemachine.controller.AnimationEventHandler.SetCannotMoveMagicBox();

		playerStatemachine.controller.ResetGravityInertia();

		// Restores the velocity saved in Enter, which is zero for an air attack.
		playerStatemachine.controller.RigidB2D.velocity = oldVel;

		
		playerStatemachine.controller.DesiredSpeedX = Mathf.Abs(playerStatemachine.controller.inputHandler.data.horizontal);
		playerStatemachine.controller.FightP.ResetLastAttackFXs();
		base.Exit();
	}

	public override void ReceiveMessage(Enum enumValue, object value)
	{
		switch ((PlayerStateMachineMessage)enumValue)
		{
			case PlayerStateMachineMessage.SpawnSpecialAttack:
				{
					break;
				}
		}
	}

	public override bool CanExitState(string nextStateTag)
	{
		return base.CanExitState(nextStateTag);
	}

	public override void FixedUpdatePlayerIAState()
	{
		base.FixedUpdatePlayerIAState();
	}
}

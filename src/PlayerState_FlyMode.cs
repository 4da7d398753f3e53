/*
 * Lets the player fly while the AlwaysFlyMode special rule is active, with a companion object
 * spawned once and reused across entries. The object moves toward the player each frame and is
 * parented to the player once within maxDistMakeObjectSon. With onlyFlyIfObjectAttached,
 * gravity-free physics (StartInit) waits until that attach, and maxSpeedY is reduced meanwhile.
 * UpdateState handles per-frame input: leaving, dash, attack, lightning charge, jump exit, player
 * change and the jump-mash speed bonus. FixedUpdateState applies forces and rotation for the
 * chosen FlyType. The flags physicInitDone and maxSpeedYReduced pair each physics or speed change
 * with exactly one undo, in StartInit, the jump exit or Exit.
 */
using System;
using Magic.Helpers;
using Magic.StateMachine;
using Rewired;
using UnityEngine;

[Serializable]
public class PlayerState_FlyMode : State
{
	[Header("General")]
	public PlayerState_FlyMode.FlyMode_Type FlyType;

	/// <summary>
	/// A hit from an object with this tag throws the player out of fly mode, through the
	/// ReceivedHit case of ReceiveMessage.
	/// </summary>
	public string hitGetOutOfFlyObjectTag = "RemoveFlyMode";

	/// <summary>
	/// Applied to the player's Rigidbody2D in StartInit and reverted on the jump exit or in Exit,
	/// as tracked by physicInitDone.
	/// </summary>
	public ChangeTransformRigidbodyRandom.ChangeRigidbody2DValues newValuesOnActivation;

	[Header("FollowingObject")]
	public GameObject objectFollowingPlayerPrefab;

	[Tooltip("Wait the object to be attached to player to make player have a flying behavior")]
	public bool onlyFlyIfObjectAttached;

	/// <summary>
	/// Distance at which the following object is parented to the player; it is compared squared
	/// against sqrMagnitude.
	/// </summary>
	public float maxDistMakeObjectSon = 1f;

	/// <summary>
	/// Units per second for MoveTowards, multiplied by 10 while the object is outside the camera.
	/// </summary>
	public float followObjectSpeed = 150f;

	public float followRotationObjectSpeed = 5f;

	[ShowOnCondition("onlyFlyIfObjectAttached", false)]
	public float maxYSpeedRatioBeforeObjectAttached = 0.1f;

	/// <summary>
	/// Seconds after a lightning release before charging can start again.
	/// </summary>
	public float lightningAttackCooldown = 0.3f;

	[Header("Plane")]
	public float planeSpeed;

	public float brakeSpeed;

	public float rotateSpeed;

	/// <summary>
	/// Limit passed to ClampAngle360 for the tilt in Normal and MixNormalPlane modes.
	/// </summary>
	public float maxAngle;

	[ActionIdProperty(typeof(RewiredActions))]
	public int moveInput;

	[ActionIdProperty(typeof(RewiredActions))]
	public int brakeInput;

	[Header("Normal")]
	public float speedX = 1f;

	public float speedY = 1f;

	public float goBackToIdentityRotationSpeed = 1f;

	[Header("JetPack")]
	public float jetpackSpeed = 1f;

	/// <summary>
	/// Caps the horizontal stick value at maxAngleJetPack / 90; 45 gives a cap of 0.5.
	/// </summary>
	public float maxAngleJetPack = 45f;

	public float rotateSpeedJetPack = 1f;

	[ActionIdProperty(typeof(RewiredActions))]
	public int moveJetPackInput;

	[Header("Speed Up Jump Button")]
	public bool mashingJumpSpeedUp;

	[ShowOnCondition("mashingJumpSpeedUp", false)]
	public float bonusSpeedRatioPerInput = 0.1f;

	[ShowOnCondition("mashingJumpSpeedUp", false)]
	public float totalMaxBonusSpeed = 1f;

	[ShowOnCondition("mashingJumpSpeedUp", false)]
	public float timeBeforeBonusSpeedGoBackToZero = 2f;

	[ShowOnCondition("mashingJumpSpeedUp", false)]
	public float timeBonusSpeedGoBackToZero = 2f;

	private PlayerStateMachine_Generic playerStatemachine;

	private float currentBonusSpeed;

	/// <summary>
	/// Seconds since the last counted jump press; reset by each press.
	/// </summary>
	private float lastInputWas;

	private bool bonusDecreasing;

	private float timeSinceDecreasing;

	/// <summary>
	/// Bonus captured when decay began; the Lerp start point, so the decay stays linear.
	/// </summary>
	private float bonusWhenStartDecreasing;

	/// <summary>
	/// Created in Init with the dash cooldown of the "NormalMovement" state when that state is a
	/// PlayerState_WalkRun; the dashResetTimer message resets it.
	/// </summary>
	private MagicTimer dashTimer;

	/// <summary>
	/// A stick dash needs the stick to drop below 0.65 combined before a push above 0.8 counts.
	/// Setting this on Enter stops a stick held while entering from dashing at once.
	/// </summary>
	private bool needToResetStickForNewDash = true;

	/// <summary>
	/// Set when the object is parented to the player. It gates vertical force, dash, lightning, the
	/// jump bonus and the tilt.
	/// </summary>
	private bool objectAttached;

	/// <summary>
	/// True while newValuesOnActivation are applied, so they are reverted only once.
	/// </summary>
	private bool physicInitDone;

	private bool maxSpeedYReduced;

	/// <summary>
	/// Comes from the transition param. When true, Enter attaches the object immediately instead of
	/// letting it travel.
	/// </summary>
	private bool instantTpFollowingObject;

	/// <summary>
	/// Set by CanExitState when leaving for "SlowMoHit"; Exit then keeps the animation, parenting
	/// and cloud state.
	/// </summary>
	private bool nextIsSlowMoHit;

	/// <summary>
	/// Lightning charge level. It grows by deltaTime / timeToGoMax while heavy attack is held.
	/// </summary>
	private float currentCloudFeedbackScale;

	private float currentCloudCD;

	private PlaySoundAndChangeVolume sound;

	public GameObject objectFollowingPlayerInstance { get; set; }

	public CloudLightning cloudLightningInstance { get; set; }

	public enum FlyMode_Type
	{
		Normal,
		Plane,
		JetPack,
		MixNormalPlane
	}

	public override void Init()
	{
		this.playerStatemachine = (PlayerStateMachine_Generic)base.StateMachine;
		PlayerState_WalkRun playerState_WalkRun = base.StateMachine.GetState("NormalMovement") as PlayerState_WalkRun;
		if (playerState_WalkRun != null)
		{
			this.dashTimer = MagicTimer.Init(this.playerStatemachine, playerState_WalkRun.dashCooldown, true, this.dashTimer);
		}
		base.Init();
	}

	public override void Enter()
	{
		// Entering without the AlwaysFlyMode rule removes the fly object and bounces straight back
		// to NormalMovement.
		if (!SingletonNoEdit<SpecialRules>.singleton.IsRuleActive(SpecialRules.RuleType.AlwaysFlyMode))
		{
			this.playerStatemachine.controller.UnspawnFlyModeObject();
			this.playerStatemachine.TransitionTo("NormalMovement", null, false);
			return;
		}
		this.playerStatemachine.controller.ForceShadowHidden(true);
		this.nextIsSlowMoHit = false;
		this.currentBonusSpeed = 0f;
		this.lastInputWas = 0f;
		this.bonusDecreasing = false;
		this.bonusWhenStartDecreasing = 0f;
		this.physicInitDone = false;
		this.playerStatemachine.controller.AvailableJumps = this.playerStatemachine.controller.maxPossibleJumps;
		this.playerStatemachine.controller.ResetGravityInertia();
		// Without the attach requirement, physics switch to flight on entry. Otherwise only the
		// vertical speed cap is lowered until the object arrives.
		if (!this.onlyFlyIfObjectAttached)
		{
			this.StartInit();
		}
		else
		{
			this.playerStatemachine.controller.maxSpeedY *= this.maxYSpeedRatioBeforeObjectAttached;
			this.maxSpeedYReduced = true;
		}
		// Detaching on each entry makes a reused object travel to the player again, unless
		// instantTpFollowingObject attaches it below.
		if (this.objectFollowingPlayerInstance)
		{
			this.objectFollowingPlayerInstance.transform.SetParent(null);
		}
		this.needToResetStickForNewDash = true;
		this.objectAttached = false;
		if (this.playerStatemachine.controller.canAirDash)
		{
			this.playerStatemachine.controller.ResetAvailableAirDash();
		}
		// The object is spawned only when none exists, at the player's position and rotation. The
		// cloud and sound components are looked up among its children.
		if (!this.objectFollowingPlayerInstance)
		{
			this.objectFollowingPlayerInstance = UnityEngine.Object.Instantiate<GameObject>(this.objectFollowingPlayerPrefab, this.playerStatemachine.controller.transform.position, this.playerStatemachine.controller.GetRotation());
			if (this.objectFollowingPlayerInstance)
			{
				this.cloudLightningInstance = this.objectFollowingPlayerInstance.GetComponentInChildren<CloudLightning>();
				this.sound = this.objectFollowingPlayerInstance.GetComponentInChildren<PlaySoundAndChangeVolume>();
				if (this.sound)
				{
					// Hands the player's Rigidbody2D to the sound component; Exit clears it again.
					this.sound.toCheckSpeed = this.playerStatemachine.controller.RigidB2D;
				}
			}
		}
		else
		{
			if (!this.sound)
			{
				this.sound = this.objectFollowingPlayerInstance.GetComponentInChildren<PlaySoundAndChangeVolume>();
			}
			if (this.sound)
			{
				this.sound.toCheckSpeed = this.playerStatemachine.controller.RigidB2D;
			}
		}
		if (this.instantTpFollowingObject)
		{
			this.AttachFollowingObjectToPlayer();
		}
		if (this.cloudLightningInstance)
		{
			this.currentCloudFeedbackScale = 0f;
			this.cloudLightningInstance.SetFeedBackScale(0f);
		}
		base.Enter();
	}

	private void StartInit()
	{
		// Runs from Enter or from the attach. The maxSpeedY restore is skipped when no reduction
		// is pending.
		this.physicInitDone = true;
		this.playerStatemachine.controller.DisabledGravity = true;
		this.playerStatemachine.controller.ResetGravityInertia();
		this.newValuesOnActivation.ApplyChanges(this.playerStatemachine.controller.RigidB2D);
		if (this.maxSpeedYReduced)
		{
			this.playerStatemachine.controller.maxSpeedY *= 1f / this.maxYSpeedRatioBeforeObjectAttached;
			this.maxSpeedYReduced = false;
		}
	}

	public override void UpdateState()
	{
		// Checked every frame, so losing the rule or CanEnterFlyMode ends flight mid-air.
		if (!SingletonNoEdit<SpecialRules>.singleton.IsRuleActive(SpecialRules.RuleType.AlwaysFlyMode) || !this.playerStatemachine.controller.CanEnterFlyMode)
		{
			this.playerStatemachine.controller.UnspawnFlyModeObject();
			this.playerStatemachine.TransitionTo("NormalMovement", null, false);
			return;
		}
		float horizontalInput = (!PauseManager.IsPaused) ? this.playerStatemachine.controller.inputHandler.data.horizontal : 0f;
		if (this.mashingJumpSpeedUp)
		{
			// Example with both times at 2: after 2 s without a press, decay starts. One second
			// later the bonus is half its start value, and after 2 s it is zero. Lerp clamps, so
			// it stays at zero.
			if (!this.bonusDecreasing)
			{
				this.lastInputWas += Time.deltaTime;
				if (this.lastInputWas > this.timeBeforeBonusSpeedGoBackToZero)
				{
					this.bonusDecreasing = true;
					this.timeSinceDecreasing = 0f;
					this.bonusWhenStartDecreasing = this.currentBonusSpeed;
				}
			}
			else if (this.timeBonusSpeedGoBackToZero > 0f)
			{
				this.timeSinceDecreasing += Time.deltaTime;
				float decayProgress = this.timeSinceDecreasing / this.timeBonusSpeedGoBackToZero;
				this.currentBonusSpeed = Mathf.Lerp(this.bonusWhenStartDecreasing, 0f, decayProgress);
			}
		}
		// A MaxFlyModeTime above zero turns on a time limit. The remaining time counts down, and
		// the state leaves on the first frame it is found at or below zero.
		if (this.playerStatemachine.controller.MaxFlyModeTime > 0f)
		{
			if (this.playerStatemachine.controller.FlyModeRemainingTime > 0f)
			{
				this.playerStatemachine.controller.FlyModeRemainingTime -= Time.deltaTime;
			}
			else
			{
				base.StateMachine.TransitionTo("NormalMovement", null, false);
				return;
			}
		}
		// The object keeps moving toward the player even when inputs are blocked below.
		this.MakeObjectFollowPlayer();
		if (!PauseManager.IsPaused && !CinematicManager.isInCinematic && this.playerStatemachine.controller.EnableInputs && !this.playerStatemachine.controllerPlayer.LastHitWasStun)
		{
			if (this.objectAttached && this.mashingJumpSpeedUp && this.playerStatemachine.controller.inputHandler.GetInputValue(InputType.jump, DisabledType.none))
			{
				this.currentBonusSpeed = Mathf.Min(this.totalMaxBonusSpeed, this.currentBonusSpeed + this.bonusSpeedRatioPerInput);
				this.lastInputWas = 0f;
				this.bonusDecreasing = false;
			}
			switch (this.FlyType)
			{
			case PlayerState_FlyMode.FlyMode_Type.Plane:
			case PlayerState_FlyMode.FlyMode_Type.MixNormalPlane:
				// Plane modes face the mesh along the horizontal stick.
				this.playerStatemachine.controller.MeshDirectionChoose(horizontalInput, false, false, 1f, true);
				break;
			case PlayerState_FlyMode.FlyMode_Type.JetPack:
			{
				// Only the upper bound is applied; the rotation lerps toward an up vector whose x
				// is the capped stick.
				float cappedStick = horizontalInput;
				float stickCap = this.maxAngleJetPack / 90f;
				cappedStick = Mathf.Min(cappedStick, stickCap);
				Vector2 upDirection = new Vector2(cappedStick, this.playerStatemachine.controller.GetSpriteDirection() * Mathf.Cos(cappedStick));
				this.playerStatemachine.controller.SetRotation(Quaternion.Lerp(this.playerStatemachine.controller.GetRotation(), Quaternion.LookRotation(Vector3.forward, upDirection), Time.fixedDeltaTime * this.rotateSpeedJetPack));
				break;
			}
			}
			if (this.playerStatemachine.controller.inputHandler.GetInputValue(InputType.controlledAction, DisabledType.none))
			{
				base.StateMachine.TransitionTo("NormalMovement", null, false);
				return;
			}
			float dash = this.playerStatemachine.controller.inputHandler.data.dash;
			float verticalDash = this.playerStatemachine.controller.inputHandler.data.verticalDash;
			if (this.needToResetStickForNewDash && Mathf.Abs(dash) + Mathf.Abs(verticalDash) < 0.65f)
			{
				this.needToResetStickForNewDash = false;
			}
			// A dash needs the object attached, CanDash, a re-armed stick, and a cooldown that has
			// elapsed or never started. It also needs stick deflection above 0.8 or the dash
			// button.
			if (this.objectAttached && this.playerStatemachine.controller.CanDash() && !this.needToResetStickForNewDash && (this.dashTimer.IsElapsed() || !this.dashTimer.IsTimerStarted()) && (Mathf.Abs(dash) + Mathf.Abs(verticalDash) > 0.8f || this.playerStatemachine.controller.inputHandler.GetInputValue(InputType.dashButton, DisabledType.none)))
			{
				base.StateMachine.TransitionTo("Dash", null, false);
				return;
			}
			// An attack keeps the player in this state but ends this frame's input handling, so
			// lightning and the jump exit wait for a later frame.
			if (this.playerStatemachine.controller.inputHandler.GetInputValue(InputType.attack, DisabledType.none) && !PauseManager.IsPaused && this.playerStatemachine.controller.PVPCanMoveHit)
			{
				this.playerStatemachine.controller.FightP.PerformAttack(true, false, false);
				return;
			}
			if (this.objectAttached && this.cloudLightningInstance)
			{
				// Holding charges the cloud, unless the cooldown is running. Releasing fires a big
				// strike when the charge exceeds ratioBig. Example: timeToGoMax 1, held 0.6 s,
				// gives 0.6; with ratioBig 0.5 the strike is big.
				if (this.playerStatemachine.controller.inputHandler.GetInputValue(InputType.heavyAttackHold, DisabledType.none))
				{
					if (this.currentCloudCD <= 0f)
					{
						this.currentCloudFeedbackScale += Time.deltaTime / this.cloudLightningInstance.timeToGoMax;
						this.cloudLightningInstance.SetFeedBackScale(this.currentCloudFeedbackScale);
					}
				}
				else if (this.currentCloudFeedbackScale > 0f)
				{
					this.cloudLightningInstance.SpawnLight(this.currentCloudFeedbackScale > this.cloudLightningInstance.ratioBig);
					this.currentCloudFeedbackScale = 0f;
					this.currentCloudCD = this.lightningAttackCooldown;
				}
				// The cooldown ticks only while the object is attached and has a cloud component.
				if (this.currentCloudCD > 0f)
				{
					this.currentCloudCD -= Time.deltaTime;
				}
			}
			// With mashing off, jump leaves fly mode. Physics are reverted first and the flag
			// cleared, so Exit does not revert a second time.
			if (!this.mashingJumpSpeedUp && this.playerStatemachine.controller.inputHandler.GetInputValue(InputType.jump, DisabledType.none) && this.physicInitDone)
			{
				this.newValuesOnActivation.RevertLastChanges(this.playerStatemachine.controller.RigidB2D);
				this.physicInitDone = false;
				this.playerStatemachine.controller.PerformJump(0, 0, default(Quaternion), false);
				base.StateMachine.TransitionTo("NormalMovement", null, false);
				return;
			}
			bool changePlayerPressed = this.playerStatemachine.controller.inputHandler.GetInputValue(InputType.changePlayerShortPress, DisabledType.none) || this.playerStatemachine.controller.inputHandler.GetInputValue(InputType.changePlayerLeftShortPress, DisabledType.none);
			// When both change-player inputs read true, the right-side press (+1) wins.
			if (this.playerStatemachine.controller.HealthManager && PlayerNetSpawner.canSpawnPlayer && changePlayerPressed && this.playerStatemachine.controller.IsAbilityAvailable(AbilityType.ChangePlayer) && !this.playerStatemachine.controller.isTransformation && SingletonMagic<GlobalGameplayManager>.singleton.CanChangePlayerInCurrentGameMode() && this.playerStatemachine.controller.IsOnSafePlace(false, true) && !this.playerStatemachine.controller.IsAnimatorStateWithTagActive("Hit"))
			{
				if (this.playerStatemachine.controller.inputHandler.GetInputValue(InputType.changePlayerShortPress, DisabledType.none))
				{
					base.StateMachine.TransitionTo("ChangePlayer", 1, false);
					UnrulyAnalytics.OnChangePlayer();
					return;
				}
				if (this.playerStatemachine.controller.inputHandler.GetInputValue(InputType.changePlayerLeftShortPress, DisabledType.none))
				{
					base.StateMachine.TransitionTo("ChangePlayer", -1, false);
					UnrulyAnalytics.OnChangePlayer();
					return;
				}
			}
		}
		if (!this.playerStatemachine.controller.CurrentStateInfo.IsTag("Attack"))
		{
			this.playerStatemachine.controller.Fight.AttackColliderOff();
		}
		// Clears jump flags every frame, so no jump state carries over while flying.
		this.playerStatemachine.controller.Jumped = false;
		this.playerStatemachine.controller.IsJumping = false;
		base.UpdateState();
	}

	/// <summary>
	/// Fixed-step half of the following logic. A detached object within range is attached; a
	/// farther one is turned toward the player, and the player is tilted toward the object. A
	/// destroyed object is spawned again.
	/// </summary>
	private void MakeObjectFollowPlayerFixed()
	{
		if (this.objectFollowingPlayerInstance)
		{
			if (this.objectFollowingPlayerInstance.transform.parent == null)
			{
				if ((this.objectFollowingPlayerInstance.transform.position - this.playerStatemachine.controller.transform.position).sqrMagnitude < this.maxDistMakeObjectSon * this.maxDistMakeObjectSon)
				{
					this.AttachFollowingObjectToPlayer();
				}
				else
				{
					Vector3 toPlayer = this.playerStatemachine.controller.GetPosition() - this.objectFollowingPlayerInstance.transform.position;
					float angleToPlayer = MagicGeometry.AngleFromVector2(toPlayer, true);
					Quaternion cloudRotation = Quaternion.Euler(new Vector3(0f, 0f, angleToPlayer));
					// An angle of exactly 0 skips both rotations this step.
					if (angleToPlayer != 0f)
					{
						this.objectFollowingPlayerInstance.transform.rotation = Quaternion.Lerp(this.objectFollowingPlayerInstance.transform.rotation, cloudRotation, this.followRotationObjectSpeed * Time.deltaTime);
						// When the player is to the object's left, 180 is subtracted, so the
						// player tilts along the same line but turned to the other side.
						angleToPlayer = ((toPlayer.x >= 0f) ? cloudRotation.eulerAngles.z : (cloudRotation.eulerAngles.z - 180f));
						this.playerStatemachine.controller.SetRotation(Quaternion.RotateTowards(this.playerStatemachine.controller.GetRotation(), Quaternion.Euler(0f, 0f, angleToPlayer), this.followRotationObjectSpeed * Time.deltaTime));
					}
				}
			}
		}
		else
		{
			this.objectFollowingPlayerInstance = UnityEngine.Object.Instantiate<GameObject>(this.objectFollowingPlayerPrefab, this.playerStatemachine.controller.transform.position, this.playerStatemachine.controller.GetRotation());
		}
	}

	private void MakeObjectFollowPlayer()
	{
		// Frame-rate movement applies only while the object is detached and out of range. Example:
		// speed 150 at 0.016 s per frame moves 2.4 units on camera and 24 off camera.
		if (this.objectFollowingPlayerInstance && this.objectFollowingPlayerInstance.transform.parent == null && (this.objectFollowingPlayerInstance.transform.position - this.playerStatemachine.controller.transform.position).sqrMagnitude >= this.maxDistMakeObjectSon * this.maxDistMakeObjectSon)
		{
			this.objectFollowingPlayerInstance.transform.position = Vector3.MoveTowards(this.objectFollowingPlayerInstance.transform.position, this.playerStatemachine.controller.transform.position, ((!SingletonNoEdit<PlayerCamera>.singleton.IsInCamera(this.objectFollowingPlayerInstance.transform.position)) ? 10f : 1f) * this.followObjectSpeed * Time.deltaTime);
		}
	}

	private void AttachFollowingObjectToPlayer()
	{
		if (this.cloudLightningInstance)
		{
			this.cloudLightningInstance.OnGetOnCloud();
		}
		// Zeroing the local position and rotation puts the object at the player's origin, riding
		// with every move and tilt.
		this.objectFollowingPlayerInstance.transform.SetParent(this.playerStatemachine.controller.transform);
		this.objectFollowingPlayerInstance.transform.localPosition = Vector3.zero;
		this.objectFollowingPlayerInstance.transform.localRotation = Quaternion.identity;
		if (!this.playerStatemachine.controller.IsAnimatorStateWithTagActive("Attack"))
		{
			this.playerStatemachine.controller.AnimatorPlay("FlyMode");
		}
		this.playerStatemachine.controller.Animator.SetBool("FlyMode", true);
		this.playerStatemachine.controller.AnimationEventHandler.Sound("PC_VO_Cloud_In");
		this.objectAttached = true;
		// In attach-required mode, flight physics begin only at this moment.
		if (this.onlyFlyIfObjectAttached)
		{
			this.StartInit();
		}
	}

	public override void FixedUpdateState()
	{
		// Pause or a cinematic zeroes both axes, so the movement forces become zero.
		float horizontal = (!PauseManager.IsPaused && !CinematicManager.isInCinematic) ? this.playerStatemachine.controller.inputHandler.data.horizontal : 0f;
		float vertical = (!PauseManager.IsPaused && !CinematicManager.isInCinematic) ? this.playerStatemachine.controller.inputHandler.data.vertical : 0f;
		this.FlyModeMovement(horizontal, vertical);
		if (this.objectAttached)
		{
			switch (this.FlyType)
			{
			case PlayerState_FlyMode.FlyMode_Type.Normal:
			case PlayerState_FlyMode.FlyMode_Type.MixNormalPlane:
			{
				// The target vector is (1 - |v|, facing * v). With v = 0 the angle is 0; with full
				// vertical input it points up or down relative to facing. It is then clamped by
				// maxAngle. Vertical input uses rotateSpeed; no vertical input eases back at
				// goBackToIdentityRotationSpeed.
				float targetAngle = MagicGeometry.AngleFromVector2(new Vector2(1f - Mathf.Abs(vertical), this.playerStatemachine.controller.GetSpriteDirection() * vertical), true);
				targetAngle = MagicGeometry.ClampAngle360(targetAngle, this.maxAngle);
				Quaternion targetRotation = Quaternion.Euler(0f, 0f, targetAngle);
				float rotationSpeed = (vertical != 0f) ? this.rotateSpeed : this.goBackToIdentityRotationSpeed;
				this.playerStatemachine.controller.SetRotation(Quaternion.Lerp(this.playerStatemachine.transform.rotation, targetRotation, Time.fixedDeltaTime * rotationSpeed));
				break;
			}
			}
		}
		this.MakeObjectFollowPlayerFixed();
		// Before the object arrives in attach-required mode, the player walks and falls with
		// normal ground movement and gravity.
		if (this.onlyFlyIfObjectAttached && !this.objectAttached)
		{
			this.playerStatemachine.controller.NormalMovement(horizontal, 1 << this.playerStatemachine.controller.groundLayer, false);
			this.playerStatemachine.controller.HandleGravity(1 << this.playerStatemachine.controller.groundLayer, true);
		}
		base.FixedUpdateState();
	}

	private void FlyModeMovement(float horizontal, float vertical)
	{
		switch (this.FlyType)
		{
		case PlayerState_FlyMode.FlyMode_Type.Normal:
		case PlayerState_FlyMode.FlyMode_Type.MixNormalPlane:
			this.NormalFlyMovement(horizontal, vertical);
			return;
		case PlayerState_FlyMode.FlyMode_Type.Plane:
			// Brake takes priority over thrust and eases velocity toward zero. Thrust pushes along
			// the current z rotation, times the sprite direction.
			if (this.playerStatemachine.controller.PlayerInput.GetButton(this.brakeInput))
			{
				this.playerStatemachine.controller.RigidB2D.velocity = Vector2.Lerp(this.playerStatemachine.controller.RigidB2D.velocity, Vector2.zero, Time.fixedDeltaTime * this.brakeSpeed);
				return;
			}
			if (this.playerStatemachine.controller.PlayerInput.GetButton(this.moveInput))
			{
				Vector2 thrustDirection = MagicGeometry.Vector2FromAngle(this.playerStatemachine.controller.GetRotation().eulerAngles.z).normalized;
				thrustDirection *= this.playerStatemachine.controller.GetSpriteDirection();
				this.playerStatemachine.controller.AddForceToRigidBody(thrustDirection * this.planeSpeed);
				return;
			}
			break;
		case PlayerState_FlyMode.FlyMode_Type.JetPack:
			// JetPack applies the controller's air x inertia every step and pushes along
			// transform.up while the button is held.
			this.playerStatemachine.controller.EffectiveAirXInertia();
			if (this.playerStatemachine.controller.PlayerInput.GetButton(this.moveJetPackInput))
			{
				Vector2 upward = this.playerStatemachine.controller.transform.up;
				this.playerStatemachine.controller.AddForceToRigidBody(upward * this.jetpackSpeed);
				return;
			}
			break;
		default:
			return;
		}
	}

	private void NormalFlyMovement(float horizontal, float vertical)
	{
		// Force is speed * input * RunSpeed * (1 + bonus). Example: speedX 1, input 0.5, RunSpeed
		// 10, bonus 0.2 gives 6. Before the object attaches, there is no vertical force and
		// horizontal force is halved.
		float forceX = this.speedX * horizontal * this.playerStatemachine.controller.RunSpeed;
		forceX += forceX * this.currentBonusSpeed;
		float forceY = this.speedY * vertical * this.playerStatemachine.controller.RunSpeed;
		forceY += forceY * this.currentBonusSpeed;
		if (!this.objectAttached)
		{
			forceY = 0f;
			forceX *= 0.5f;
		}
		this.playerStatemachine.controller.AddForceToRigidBody(new Vector2(forceX, forceY));
	}

	public override void Exit()
	{
		// When heading into SlowMoHit, the animation, the object parenting and the cloud are left
		// as they are.
		if (!this.nextIsSlowMoHit)
		{
			this.playerStatemachine.controller.AnimatorCrossFade("Idle", 0.05f);
			this.playerStatemachine.controller.ResetAvailableAirDash();
			this.playerStatemachine.controller.ResetGravityInertia();
			this.playerStatemachine.controller.Animator.SetBool("FlyMode", false);
			if (this.objectFollowingPlayerInstance)
			{
				this.objectFollowingPlayerInstance.transform.SetParent(null);
			}
			if (this.cloudLightningInstance)
			{
				this.cloudLightningInstance.OnGetOutCloud();
			}
		}
		this.playerStatemachine.controller.Fight.AttackColliderOff();
		// Gravity and the shadow are restored whatever the next state is.
		this.playerStatemachine.controller.DisabledGravity = false;
		if (this.maxSpeedYReduced)
		{
			this.playerStatemachine.controller.maxSpeedY *= 1f / this.maxYSpeedRatioBeforeObjectAttached;
			this.maxSpeedYReduced = false;
		}
		this.playerStatemachine.controller.ForceShadowHidden(false);
		// Reverts only when still applied; the jump exit may already have done it.
		if (this.physicInitDone)
		{
			this.newValuesOnActivation.RevertLastChanges(this.playerStatemachine.controller.RigidB2D);
		}
		if (this.cloudLightningInstance)
		{
			this.currentCloudFeedbackScale = 0f;
			this.cloudLightningInstance.SetFeedBackScale(0f);
		}
		if (this.sound)
		{
			this.sound.Stop();
			// Detaches the sound from the player's Rigidbody2D until the next Enter.
			this.sound.toCheckSpeed = null;
		}
		// The "out" voice line is skipped when the player is dead.
		if (this.playerStatemachine.controller.AnimationEventHandler && !this.playerStatemachine.controller.IsDead)
		{
			this.playerStatemachine.controller.AnimationEventHandler.Sound("PC_VO_Cloud_Out");
		}
		base.Exit();
	}

	public override void ReceiveMessage(Enum enumValue, object value = null)
	{
		PlayerStateMachineMessage playerStateMachineMessage = (PlayerStateMachineMessage)enumValue;
		// dashResetTimer resets the dash cooldown and is forwarded. ReceivedHit is handled here
		// only and never forwarded. Every other message is forwarded, with a null value.
		if (playerStateMachineMessage != PlayerStateMachineMessage.dashResetTimer)
		{
			if (playerStateMachineMessage == PlayerStateMachineMessage.ReceivedHit)
			{
				if (value != null && value is GameObject)
				{
					GameObject hitObject = value as GameObject;
					if (hitObject.CompareTag(this.hitGetOutOfFlyObjectTag))
					{
						base.StateMachine.TransitionTo("NormalMovement", null, false);
					}
				}
				return;
			}
		}
		else
		{
			this.dashTimer.ResetTimer();
		}
		base.ReceiveMessage(enumValue, null);
	}

	public override bool TransitionOverride(string tag)
	{
		return base.TransitionOverride(tag);
	}

	public override bool CanExitState(string nextStateTag)
	{
		// Only records the next state for Exit; whether leaving is allowed is still decided by the
		// base class.
		if (nextStateTag == "SlowMoHit")
		{
			this.nextIsSlowMoHit = true;
		}
		return base.CanExitState(nextStateTag);
	}

	public override void GetTransitionParam(object param)
	{
		// A bool param sets instant attach. Any other param clears it, so it applies only to the
		// entry it arrived with.
		if (param != null && param is bool)
		{
			this.instantTpFollowingObject = (bool)param;
		}
		else
		{
			this.instantTpFollowingObject = false;
		}
		base.GetTransitionParam(param);
	}
}

/*
 * Runs the holding phase of a grab as a child of the grab state. The player aims the held target
 * with the stick, then throws it, jumps out, or drops it when a countdown runs out. Enter copies
 * the target from the parent grab state and picks a starting angle. UpdateState reads aim, throw
 * and jump input and spawns the pooled aiming arrow, while FixedUpdateState runs the countdown.
 * ThrowEnemy locks the player and starts the throw animation, and EffectiveThrow launches the
 * target and returns to NormalMovement: at once when online, or on the grabOFF message when
 * offline.
 */
using System;
using Magic.Helpers;
using Magic.StateMachine;
using UnityEngine;

[Serializable]
public class PlayerState_GrabIdle : State
{
	private PlayerStateMachine_Generic playerStatemachine;

	/// <summary>
	/// Seconds left before the grab ends by itself. It is set once when initTimeDone flips and
	/// counts down only while no throw has started.
	/// </summary>
	private float countdownSinceStarted;

	/// <summary>
	/// Set by EndOfGrab and cleared in Enter; while it is true, both update methods return at once.
	/// </summary>
	private bool finished;

	private PlayerState_Grab grabState;

	public bool aimingBehavior = true;

	public Vector3 aimingUIOffset = new Vector3(0f, 0f, 0f);

	private bool startedThrowing;

	/// <summary>
	/// Re-entering within this many seconds after Exit, still facing the same way, keeps the
	/// previous aim angle.
	/// </summary>
	private const float MAX_TIME_RESET_ANGLE = 30f;

	private Custom2DController targetC;

	private Transform target;

	private GameObject spawnedAimingUI;

	/// <summary>
	/// Set when the owner sends the throw RPC, so the countdown cannot end the grab while the
	/// networked throw is pending.
	/// </summary>
	private bool cannotLeaveBeforeThrow;

	/// <summary>
	/// For AI players only: a random delay of 0.2 to 0.8 s before FixedUpdatePlayerIAState presses
	/// the throw inputs.
	/// </summary>
	private float aiTimeBeforeRelease;

	private float aiReleaseTimer;

	/// <summary>
	/// Aim angle in degrees. The value -1 means "choose a default"; the angle is kept across
	/// entries together with lastTime and lastDir.
	/// </summary>
	private float angle;

	private float lastTime;

	private float lastDir;

	private bool initTimeDone;

	public override void Init()
	{
		// The casts require the parent state to be a PlayerState_Grab and the machine to be a
		// PlayerStateMachine_Generic; otherwise they throw.
		grabState = (PlayerState_Grab)base.ParentState;
		playerStatemachine = (PlayerStateMachine_Generic)base.StateMachine;
		base.Init();
	}

	public override void Enter()
	{
		playerStatemachine.controller.EveryStartEndAnim = false;
		cannotLeaveBeforeThrow = false;
		// Blocks throwing until UpdateState sees the buttons released and the grab animation far
		// enough along, so the press that started the grab cannot also throw.
		grabState.readyToChoose = false;
		finished = false;
		target = grabState.target;
		countdownSinceStarted = 0f;
		targetC = grabState.targetController;
		startedThrowing = false;
		initTimeDone = false;
		if (spawnedAimingUI)
		{
			PrefabPool.Release(spawnedAimingUI, false);
			spawnedAimingUI = null;
		}
		// Example: the player exited facing 1 at time 100. Re-entering at 120 facing 1 keeps the
		// angle; re-entering at 131, or facing -1, resets it.
		if (playerStatemachine.controller.GetSpriteDirection() != lastDir || lastTime + MAX_TIME_RESET_ANGLE < Time.time)
		{
			angle = -1f;
		}
		if (angle == -1f)
		{
			// The default is 45 when facing the positive direction and 135 otherwise, mirrored
			// about 90.
			angle = ((!(playerStatemachine.controller.GetSpriteDirection() > 0f)) ? 135 : 45);
		}
		if (playerStatemachine.controller.GetIsPlayerIA())
		{
			aiTimeBeforeRelease = UnityEngine.Random.Range(0.2f, 0.8f);
			aiReleaseTimer = 0f;
		}
		base.Enter();
	}

	public override void UpdateState()
	{
		if (finished)
		{
			return;
		}
		if (aimingBehavior && !startedThrowing && grabState.target)
		{
			// Only the local owner, or any player when offline, turns input into an angle; other
			// copies get it from OnlineSyncAimingUI.
			if (!PlayerNetSpawner.isOnline || playerStatemachine.controller.MyPhotonView.isMine)
			{
				float vertical = playerStatemachine.controller.inputHandler.data.vertical;
				float horizontal = playerStatemachine.controller.inputHandler.data.horizontal;
				angle = MovementUtility.Aiming(vertical, horizontal, angle, playerStatemachine.controller);
				// Angles between 90 and 270, or below -90, face -1. For example, 120 gives -1, 30
				// gives 1 and -100 gives -1.
				playerStatemachine.controller.MeshDirectionChoose(((angle > 90f && angle < 270f) || angle < -90f) ? (-1f) : 1f, false, false, 0.5f, true);
			}
			if (spawnedAimingUI)
			{
				// The arrow follows the target, with its x offset mirrored by the facing
				// direction, and turns with the aim.
				spawnedAimingUI.transform.position = grabState.target.position + new Vector3(aimingUIOffset.x * playerStatemachine.controller.GetSpriteDirection(), aimingUIOffset.y, -1f);
				spawnedAimingUI.transform.rotation = Quaternion.Euler(0f, 0f, angle - 90f);
			}
			// A target deactivated mid-grab ends the grab with the loose animations.
			if (!grabState.target.gameObject.activeInHierarchy)
			{
				EndOfGrab();
			}
		}
		if (grabState.readyToChoose && !PauseManager.IsTimePaused && !startedThrowing)
		{
			// Grab, attack or heavy attack each trigger a throw, but only while grounded.
			if (playerStatemachine.controller.IsGrounded && !PauseManager.IsTimePaused && (playerStatemachine.controller.inputHandler.GetInputValue(InputType.grab) || playerStatemachine.controller.inputHandler.GetInputValue(InputType.attack) || playerStatemachine.controller.inputHandler.GetInputValue(InputType.heavyAttack)))
			{
				if (PlayerNetSpawner.isOnline)
				{
					if (playerStatemachine.controller.MyPhotonView.isMine)
					{
						// Online, this only sends the RPC. startedThrowing stops repeat sends, and
						// cannotLeaveBeforeThrow keeps the countdown from dropping the target
						// while waiting.
						playerStatemachine.controller.MyPhotonView.RPC("ThrowEnnemyRPC", PhotonTargets.AllViaServer, playerStatemachine.controller.inputHandler.data.horizontal);
						cannotLeaveBeforeThrow = true;
						startedThrowing = true;
					}
				}
				else
				{
					ThrowEnemy();
					return;
				}
			}
			bool jumped = playerStatemachine.controller.IsGrounded && !PauseManager.IsTimePaused && playerStatemachine.controller.inputHandler.GetInputValue(InputType.jump);
			// Short-circuiting means PerformJump is tried only with jump input while grounded, and
			// the jump counts only if PerformJump succeeds.
			jumped = jumped && playerStatemachine.controller.PerformJump(Quaternion.identity, true);
			if (jumped)
			{
				// grabLoose false: the target still gets Grabbed_Loose, but the player does not
				// play Grab_Loose since it is jumping.
				EndOfGrab(grabLoose: false);
				base.StateMachine.TransitionTo("NormalMovement");
				return;
			}
			// The arrow appears only once readyToChoose is set, and never if GlobalGameParam has
			// no arrow prefab.
			if (aimingBehavior && spawnedAimingUI == null && grabState.target && GlobalGameParam.singleton.aimingUIArrowPrefab)
			{
				spawnedAimingUI = PrefabPool.Instantiate(GlobalGameParam.singleton.aimingUIArrowPrefab);
				spawnedAimingUI.transform.rotation = Quaternion.Euler(0f, 0f, angle - 90f);
				spawnedAimingUI.transform.position = grabState.target.position + new Vector3(aimingUIOffset.x * playerStatemachine.controller.GetSpriteDirection(), aimingUIOffset.y, -1f);
			}
		}
		// Sets readyToChoose once grab and attack are both released, the Grab state is not active,
		// and any GrabSuccess animation is at normalized time 0.5 or later.
		if (!grabState.readyToChoose && !playerStatemachine.controller.inputHandler.GetInputValue(InputType.grab) && !playerStatemachine.controller.inputHandler.GetInputValue(InputType.attack) && (!playerStatemachine.controller.IsAnimatorStateWithNameActive("GrabSuccess") || !(playerStatemachine.controller.GetAnimatorStateTime() < 0.5f)) && !playerStatemachine.controller.IsAnimatorStateWithNameActive("Grab"))
		{
			grabState.readyToChoose = true;
		}
		base.UpdateState();
	}

	/// <summary>
	/// Photon serialization hook. The writer sends a flag, plus the angle only while its arrow
	/// exists. The reader always consumes the flag and the angle when flagged, which keeps the
	/// stream aligned, but applies the angle only if its own arrow exists.
	/// </summary>
	public void OnlineSyncAimingUI(PhotonStream stream)
	{
		if (stream == null)
		{
			return;
		}
		if (stream.isWriting)
		{
			if (spawnedAimingUI != null)
			{
				stream.SendNext(true);
				stream.SendNext(angle);
			}
			else
			{
				stream.SendNext(false);
			}
			return;
		}
		if ((bool)stream.ReceiveNext())
		{
			float newAngle = (float)stream.ReceiveNext();
			if (spawnedAimingUI != null)
			{
				angle = newAngle;
			}
		}
	}

	/// <summary>
	/// horizontal is 0 for local and timeout calls; online, 0 means no turn. Offline, the launch
	/// waits for grabOFF to reach EffectiveThrow.
	/// </summary>
	private void ThrowEnemy(float horizontal = 0f)
	{
		PlayerState_Grab playerState_Grab = (PlayerState_Grab)base.ParentState;
		if (playerState_Grab.target)
		{
			_ = playerStatemachine.controller.GetSpriteDirection();
			if (!playerStatemachine.controller.IsAnimatorStateWithTagActive("Uturn"))
			{
				if (!PlayerNetSpawner.isOnline)
				{
					playerStatemachine.controller.MeshDirectionChoose(playerStatemachine.controller.inputHandler.data.horizontal, true, true);
				}
				else if (horizontal != 0f)
				{
					// Turn when facing and input signs differ, for example facing 1 with
					// horizontal -0.7.
					bool turnAround = playerStatemachine.controller.GetSpriteDirection() > 0f && horizontal < 0f;
					turnAround = turnAround || (playerStatemachine.controller.GetSpriteDirection() < 0f && horizontal > 0f);
					if (turnAround)
					{
						playerStatemachine.controller.FlipCharacter(false);
					}
				}
			}
			target = playerState_Grab.target;
			targetC = playerState_Grab.targetController;
			playerStatemachine.controller.EnableInputs = false;
			playerStatemachine.controller.CanPerformUturn = false;
			playerStatemachine.controller.CanFlipCharacter = false;
			playerStatemachine.controller.Animator.SetBool("Grab_Project", value: true);
			playerStatemachine.controller.AnimatorPlay("Grab_Project");
			startedThrowing = true;
			if (spawnedAimingUI)
			{
				PrefabPool.Release(spawnedAimingUI, false);
				spawnedAimingUI = null;
			}
			if (PlayerNetSpawner.isOnline)
			{
				EffectiveThrow();
			}
		}
	}

	public void ThrowEnnemyFromNetwork(float horizontal)
	{
		// Ignores network throws that arrive after this state is no longer active.
		if (isActive)
		{
			ThrowEnemy(horizontal);
		}
	}

	public override void FixedUpdateState()
	{
		if (finished)
		{
			return;
		}
		// The countdown starts on the first fixed step that has a target. Example:
		// timeBeforeLeaveGrab 2 and grabMaxTimeMultiplier 1.5 give 3 s. A target without a
		// controller gets 100 times the base time.
		if (!initTimeDone && grabState.target)
		{
			initTimeDone = true;
			if (grabState.targetController)
			{
				countdownSinceStarted = GlobalGameParam.singleton.timeBeforeLeaveGrab * ((targetC && targetC.Fight2D) ? targetC.Fight2D.grabMaxTimeMultiplier : 1f);
			}
			else
			{
				countdownSinceStarted = GlobalGameParam.singleton.timeBeforeLeaveGrab * 100f;
			}
		}
		if (initTimeDone && !finished && !startedThrowing)
		{
			countdownSinceStarted -= Time.fixedDeltaTime;
			// When time runs out, enemies are thrown and anything else is released.
			if (countdownSinceStarted <= 0f && !cannotLeaveBeforeThrow)
			{
				if (grabState.targetController && grabState.targetController.GetIsEnemy())
				{
					ThrowEnemy();
				}
				else
				{
					EndOfGrab();
				}
			}
		}
		base.FixedUpdateState();
	}

	/// <summary>
	/// Restores the flags that Enter and ThrowEnemy changed, and records the time and facing used
	/// to reuse the angle.
	/// </summary>
	public override void Exit()
	{
		playerStatemachine.controller.EveryStartEndAnim = true;
		playerStatemachine.controller.EnableInputs = true;
		playerStatemachine.controller.CanPerformUturn = true;
		playerStatemachine.controller.CanFlipCharacter = true;
		playerStatemachine.controller.Animator.SetBool("Grab_Project", value: false);
		playerStatemachine.controller.Animator.SetBool("Grab_Run", value: false);
		targetC = null;
		target = null;
		lastTime = Time.time;
		lastDir = playerStatemachine.controller.GetSpriteDirection();
		if (spawnedAimingUI)
		{
			PrefabPool.Release(spawnedAimingUI, false);
			spawnedAimingUI = null;
		}
		base.Exit();
	}

	/// <summary>
	/// The animations fire once per entry, but the arrow is released on every call. This method
	/// does not leave the state; callers such as the jump path transition afterwards.
	/// </summary>
	public void EndOfGrab(bool grabLoose = true)
	{
		if (!finished)
		{
			finished = true;
			if (grabState.target)
			{
				Animator targetAnimator = grabState.target.GetComponentInChildren<Animator>();
				if (targetAnimator)
				{
					targetAnimator.SetTrigger("Grabbed_Loose");
				}
			}
			if (grabLoose)
			{
				playerStatemachine.controller.Animator.SetTrigger("Grab_Loose");
			}
		}
		if (spawnedAimingUI)
		{
			PrefabPool.Release(spawnedAimingUI, false);
			spawnedAimingUI = null;
		}
	}

	/// <summary>
	/// InteruptGrabIdle leaves only when no Grab-tagged animation plays; endOfGrab is ignored once
	/// a throw has started. The value is not passed on to the base.
	/// </summary>
	public override void ReceiveMessage(Enum enumValue, object value)
	{
		switch ((PlayerStateMachineMessage)enumValue)
		{
		case PlayerStateMachineMessage.InteruptGrabIdle:
			if (!playerStatemachine.controller.IsAnimatorStateWithTagActive("Grab"))
			{
				base.StateMachine.TransitionTo("NormalMovement");
			}
			break;
		case PlayerStateMachineMessage.grabOFF:
			EffectiveThrow();
			break;
		case PlayerStateMachineMessage.endOfGrab:
			if (!startedThrowing)
			{
				EndOfGrab();
			}
			break;
		}
		base.ReceiveMessage(enumValue, null);
	}

	private void EffectiveThrow()
	{
		// Needs ThrowEnemy to have run. Clearing target at the end makes a repeated grabOFF do
		// nothing.
		if (!startedThrowing || !(target != null))
		{
			return;
		}
		if (targetC)
		{
			Vector2 throwDirection = MagicGeometry.Vector2FromAngle(angle).normalized;
			if (playerStatemachine.controller.WallFront)
			{
				// Against a wall, the target is moved to the player's position before launch.
				targetC.SetTransformPosition(playerStatemachine.controller.GetTransformPosition());
			}
			// Offline, x is mirrored to match facing; for example, x -0.7 while facing 1 becomes
			// 0.7.
			if (!PlayerNetSpawner.isOnline && Mathf.Sign(throwDirection.x) != playerStatemachine.controller.GetSpriteDirection())
			{
				throwDirection.x *= -1f;
			}
			targetC.stateMachine.TransitionTo("Thrown", throwDirection);
			targetC = null;
		}
		else
		{
			Grabbable grabbable = target.GetComponent<Grabbable>();
			if (grabbable)
			{
				grabbable.Throw(MagicGeometry.Vector2FromAngle(angle).normalized);
			}
		}
		grabState.isThrowing = true;
		target = null;
		base.StateMachine.TransitionTo("NormalMovement");
	}

	public override bool TransitionOverride(string tag)
	{
		return base.TransitionOverride(tag);
	}

	public override void GetTransitionParam(object param)
	{
		base.GetTransitionParam(param);
	}

	public override void FixedUpdatePlayerIAState()
	{
		// Accumulates Time.deltaTime until the delay passes, then holds all three throw inputs
		// each step; UpdateState acts on them once readyToChoose is set and the player is
		// grounded.
		if (aiReleaseTimer < aiTimeBeforeRelease)
		{
			aiReleaseTimer += Time.deltaTime;
		}
		else
		{
			playerStatemachine.controller.inputHandler.SetInputValue(InputType.grab, value: true);
			playerStatemachine.controller.inputHandler.SetInputValue(InputType.attack, value: true);
			playerStatemachine.controller.inputHandler.SetInputValue(InputType.heavyAttack, value: true);
		}
		base.FixedUpdatePlayerIAState();
	}
}

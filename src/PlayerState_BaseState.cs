/*
 * Shared input and physics handling for the player state machine. UpdateState checks a two-button
 * god-mode combo, counts down cannotChangePlayerTime, and starts power-ups or character changes;
 * when inputs are disabled, it does so only while Attack is active. FixedUpdateState does nothing
 * for remote players synced by transform view. Otherwise it applies ground sticking, moving
 * platforms and ground alignment, and enters the Transform state when a transformation transition
 * begins. The power-up and god-mode checks use release flags so that a held button fires only
 * once.
 */
using System;
using UnityEngine;
using Magic.StateMachine;

public class PlayerState_BaseState : State
{
	private PlayerStateMachine_Generic playerStatemachine;
	/// <summary>
	/// Mask of the ground layer plus OnlyPlayerGround. It is built once in Init and reused by
	/// HandleGravity.
	/// </summary>
	private int layerGround;
	/// <summary>
	/// Set on Enter so that buttons already held at that moment cannot trigger god mode. It clears
	/// once either button is released, and a fresh press of both then transitions.
	/// </summary>
	private bool wasPushingGodModeButtons = false;
	/// <summary>
	/// Requires the power-up button to be released between uses, so holding it does not retrigger
	/// PowerUp.
	/// </summary>
	private bool powerupReleasedSinceLastOne = false;

	#region Public vars	

	/// <summary>
	/// Counts down by frame time in UpdateState. PvP controlled-character swaps wait until it
	/// reaches zero or below.
	/// </summary>
	public float cannotChangePlayerTime { get; set; }

	#endregion Public vars

	#region Public methods

	public override void Init()
	{
		playerStatemachine = (PlayerStateMachine_Generic)StateMachine;

		layerGround = (1 << playerStatemachine.controller.groundLayer | 1 << LayerMask.NameToLayer("OnlyPlayerGround") | 0);
		base.Init();
	}

	public override void Enter()
	{
		wasPushingGodModeButtons = true;
		base.Enter();
	}

	public override void UpdateState()
	{
		base.UpdateState();

		// God mode other way
		if (GlobalGameParam.singleton.canGodModeDuringPVP || !SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyPvp())
		{
			// God mode needs the setting enabled, time running and a PlayerInput. In PvP modes it
			// also needs canGodModeDuringPVP.
			if (!PauseManager.IsTimePaused && GlobalSettingsInfo.singleton.godModeEnabled && playerStatemachine.controller.PlayerInput != null)
			{
				if (wasPushingGodModeButtons)
				{
					wasPushingGodModeButtons = playerStatemachine.controller.PlayerInput.GetButton(20)
												&& playerStatemachine.controller.PlayerInput.GetButton(14);
				}

				if (!wasPushingGodModeButtons && playerStatemachine.controller.PlayerInput.GetButton(20) &&
					playerStatemachine.controller.PlayerInput.GetButton(14))
				{
					playerStatemachine.TransitionTo("GodMode");
					return;
				}
			}
		}

		if (cannotChangePlayerTime > 0)
			cannotChangePlayerTime -= Time.deltaTime;

		if (!playerStatemachine.controllerPlayer.IsDead && !PauseManager.IsTimePaused)
		{
			// Abilities are read while inputs are enabled or during Attack, which disables inputs
			// on grounded starts.
			if (playerStatemachine.controller.EnableInputs || playerStatemachine.IsStateActive("Attack"))
			{
				if (!playerStatemachine.controllerPlayer.LastHitWasStun &&
					!playerStatemachine.controller.IsAnimatorStateWithTagActive("Grabbed") &&
					!playerStatemachine.controller.IsAnimatorStateWithTagActive("Hit"))
				{
					if (!playerStatemachine.controller.inputHandler.GetInputPowerUpHold())
						powerupReleasedSinceLastOne = true;

					// When resource is short, the NoPowerUp animation and UI cue play, except
					// during an attack. Either way, the button must be released before the next
					// try.
					if (
						// Can hold powerUp if released once
						powerupReleasedSinceLastOne && playerStatemachine.controller.inputHandler.GetInputPowerUpHold()
						&& playerStatemachine.controller.IsAbilityAvailable(AbilityType.PowerUp)
					    && !playerStatemachine.controller.stateMachine.IsStateActive("PowerUp"))
					{
						if (playerStatemachine.controller.normalPowerUps)
						{
							// The second IsOnSafePlace argument is true only for the Chifu prefab
							// with canPowerUpInAir set. Starting a power-up while airborne clears
							// canPowerUpInAir.
							if (playerStatemachine.controller.IsOnSafePlace(false, 
								playerStatemachine.controller.IsPlayerPrefabType(PlayerPrefabType.Chifu) && playerStatemachine.controller.canPowerUpInAir))
							{
								if (playerStatemachine.controller.FightP.CurrentPowerUpRessource >= playerStatemachine.controller.FightP.powerUpUseRessource)
								{
									if(!playerStatemachine.controller.IsGrounded)
										playerStatemachine.controller.canPowerUpInAir = false;

									playerStatemachine.TransitionTo("PowerUp");
									return;
								}
								if(!playerStatemachine.controller.stateMachine.IsStateActive("Attack"))
								{ 
								       playerStatemachine.controller.AnimatorCrossFade("NoPowerUp", 0.1f);
								       PlayerUI.GetPlayerUI().PlayNoMana(playerStatemachine.controller.GetIdPlayerUI_ID());
								}
							}
						}

						powerupReleasedSinceLastOne = false;
					}


					if ((playerStatemachine.controller.inputHandler.GetInputValue(InputType.changePlayerShortPress) ||
						playerStatemachine.controller.inputHandler.GetInputValue(InputType.changePlayerLeftShortPress)) &&
						playerStatemachine.controller.HealthManager &&
						PlayerNetSpawner.canSpawnPlayer &&
						playerStatemachine.controller.IsAbilityAvailable(AbilityType.ChangePlayer))
					{
						// Outside PvP, short presses cycle characters forward (1) or backward
						// (-1). During an attack this needs the current attack to be null or
						// interruptible.
						if (!SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyPvp())
						{
							if (!playerStatemachine.controller.isTransformation && SingletonMagic<GlobalGameplayManager>.singleton.CanChangePlayerInCurrentGameMode() &&
								playerStatemachine.controller.IsOnSafePlace(false, true) &&
								!playerStatemachine.controller.IsAnimatorStateWithTagActive("Hit") &&
								!playerStatemachine.controller.stateMachine.IsStateActive("PowerUp"))
							{
								if (!playerStatemachine.IsStateActive("Attack") ||
									playerStatemachine.controller.FightP.CurrentAttack == null ||
									playerStatemachine.controller.FightP.CurrentAttack.interuptibleByJumpDash)
								{
									if (playerStatemachine.controller.inputHandler.GetInputValue(InputType.changePlayerShortPress))
									{
										StateMachine.TransitionTo("ChangePlayer", 1);
										UnrulyAnalytics.OnChangePlayer();
										return;
									}
									else if (playerStatemachine.controller.inputHandler.GetInputValue(InputType.changePlayerLeftShortPress))
									{
										StateMachine.TransitionTo("ChangePlayer", -1);
										UnrulyAnalytics.OnChangePlayer();
										return;
									}
								}
							}
						}
						else
						{
							// In PvP the press grants a controlled prefab for an infinite duration
							// instead, falling back to defaultPvPControllable. This requires
							// non-Child hardware, no Dash, and an expired cannotChangePlayerTime.
							if (!playerStatemachine.controller.Frozen && cannotChangePlayerTime <= 0 &&
								!playerStatemachine.controller.isTransformation &&
								playerStatemachine.controller.IsOnSafePlace(false) &&
								!playerStatemachine.controller.stateMachine.IsStateActive("Dash") &&
								!playerStatemachine.controller.IsAnimatorStateWithTagActive("Hit") &&
								PlayerNetSpawner.GetHardWareFromPlayer(playerStatemachine.controller).playerSubTypeIndex != PlayerSubType.Child)
							{
								// No ChangeCharacter during PvP
								if (SingletonMagic<GlobalGameplayManager>.singleton.GetCurrentModeData().UseControlled &&
									(playerStatemachine.controller.inputHandler.GetInputValue(InputType.changePlayerShortPress) ||
									 playerStatemachine.controller.inputHandler.GetInputValue(InputType.changePlayerLeftShortPress)))
								{
									GameObject go =
										PlayerNetSpawner.GetHardWareFromPlayer(playerStatemachine.controller).pvpData.controllablePrefab;

									if (!go)
										go = GlobalGameParam.singleton.defaultPvPControllable;

									if (go)
									{
										playerStatemachine.controller.ReceiveBonusControlled(go, Mathf.Infinity);
									}

									UnrulyAnalytics.OnChangePlayer();
								}
							}
						}
					}
				}
			}
		}
	}

	public override void LateUpdateState()
	{
		base.LateUpdateState();
	}

	public override void FixedUpdateState()
	{
		// Cache for GC if offline
		if (PhotonNetwork.connected && !playerStatemachine.controller.MyPhotonView.isMine &&
			SingletonNoEdit<CustomNetworkManager>.singleton.useTransformViewForPosSync)
		{
			// Remote players synced by transform view skip all of this, including
			// base.FixedUpdateState.
			return;
		}

		float horizontalPower;

		if (!PauseManager.IsTimePaused)
			horizontalPower = playerStatemachine.controller.inputHandler.data.horizontal;
		else
			horizontalPower = 0f;

		playerStatemachine.controller.GetPlayerDirection(horizontalPower);
		
		// Possible problem here with ground layer and slope (it work anyway)
		if (playerStatemachine.controller.classicStickToGround)
		{
			playerStatemachine.controller.HandleGravity(layerGround, true);
		}

		playerStatemachine.controller.StickOnMovingPlatform();

		if (playerStatemachine.controller.alignToGround)
		{
			// Alignment strength is 50 while animation events override forces with movement, and 1
			// otherwise.
			Custom2DController.AlignToGround(playerStatemachine.controller,
			(playerStatemachine.controller.AnimationEventHandler && playerStatemachine.controller.AnimationEventHandler.OverrideForcesWithMovement())
					    ? 50f : 1f);
		}


		if (playerStatemachine.controller.transformationManager)
		{
			if (playerStatemachine.controller.transformationManager.IsInTransitionTransform_In ||
				playerStatemachine.controller.transformationManager.IsInTransitionTransform_Out)
			{
				// Starting or ending a transformation forces the Transform state, unless the
				// character is dead, already in Transform, or in FastRunTransition or Slide.
				if (!playerStatemachine.controller.IsDead && !playerStatemachine.IsStateActive("Transform"))
				{
					bool allowTransitChecking = !playerStatemachine.IsStateActive("FastRunTransition");

					allowTransitChecking = allowTransitChecking && !playerStatemachine.IsStateActive("Slide");

					if (allowTransitChecking)
					{
						playerStatemachine.TransitionTo("Transform");
						return;
					}
				}
			}
		}

		if (playerStatemachine.controller.NoStickOnWall > 0)
		{
			// Wall-stick cooldown, counted down in fixed time.
			playerStatemachine.controller.NoStickOnWall -= Time.fixedDeltaTime;
		}

		playerStatemachine.controller.PowerUpChooseInput();

		base.FixedUpdateState();
	}


	public override void Exit()
	{
		base.Exit();
	}

	public override void ReceiveMessage(Enum enumValue, object value)
	{
		switch ((PlayerStateMachineMessage)enumValue)
		{
			case PlayerStateMachineMessage.StopIdleWaitingAnim:
				// Returns the idle animation to its normal variant.
				playerStatemachine.controller.IdleType = IdleType.normal;
				playerStatemachine.controller.IdleTypeAnimParam = 0;
				break;
		}
	}

	public override bool TransitionOverride(string tag)
	{
		// Disable strict inputs
		return base.TransitionOverride(String.Empty);
	}

	public override void FixedUpdatePlayerIAState()
	{
		// Enable charge of fx which allow instant hold
		if (playerStatemachine.controller.transformationManager && playerStatemachine.controller.transformationManager.IsTransformed && playerStatemachine.controller.transformationManager.holdButton && timeSinceInState < playerStatemachine.controller.playerAI.maxTimeInPowerup * 0.5f)
		{
			// Only during the first half of maxTimeInPowerup (4 s gives 2 s) and only while
			// transformed with holdButton set.
			playerStatemachine.controller.inputHandler.SetInputValue(InputType.powerUpHold, true);
		}

		base.FixedUpdatePlayerIAState();
	}
	#endregion Public methods
}

/*
 * Runs the player's death sequence. Enter handles a regular player by recording the death and
 * zeroing its UI and stored ratios, and by sending events, stats and a UI death effect. For every
 * player it zeroes life and power, turns off inputs and the damage receiver, starts the Invisible
 * shader preset and blends into the Death animation. LateUpdateState ramps the invisibility over
 * the clip, and FixedUpdateState spawns the death effect early in the clip, then hides the body
 * and plays a mode-dependent sound. UpdateState resurrects the player after a delay in modes that
 * allow it. An int transition parameter stores the online killer for a kill credit.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using DarkTonic.MasterAudio;
using Magic.Helpers;
using Magic.StateMachine;
using UnityEngine;

[Serializable]
public class PlayerState_Dead : global::Magic.StateMachine.State
{
	private PlayerStateMachine_Generic playerStatemachine;

	/// <summary>
	/// Latched once the body is hidden, so the hide and the sound happen a single time.
	/// </summary>
	private bool deathAnimFinished;

	private bool startedDeathAnim;

	private float timeSinceDead;

	private bool deathFxSpawned;

	private const float ANIM_RATIO_SPAWN_FX = 0.05f;

	private const float ANIM_RATIO_HIDE = 0.9f;

	private const float MIN_TIME_DEADSOUL = 1.5f;

	/// <summary>
	/// A value of -1 means no killer. It is set by GetTransitionParam and cleared in Exit.
	/// </summary>
	private int onlineKillerId = -1;

	public override void Init()
	{
		playerStatemachine = (PlayerStateMachine_Generic)StateMachine;
		base.Init();
	}

	public override void Enter()
	{
		PlayerControllerCustom controllerPlayer = playerStatemachine.controller;
		// Transformations skip all bookkeeping and only spawn the death effect right away.
		if (!controllerPlayer.isTransformation)
		{
			PlayerNetSpawner.DeadPlayers.Add(controllerPlayer);
			if (controllerPlayer == SingletonNoEdit<PlayerCamera>.singleton.farthestTargetController)
			{
				PlayerCamera.ChangeAllMovementMultiplier(0f, 1f, 3f, PlayerCamera.AllMov.both);
			}
			PlayerUI playerUI = PlayerUI.GetPlayerUI();
			playerUI.NotFullManaFx(controllerPlayer.GetIdPlayerUI_ID());
			// Human players always get their UI slot and stored ratios cleared. AI players get
			// this only when their UI is not set by prefab.
			if (!controllerPlayer.GetIsPlayerIA() || !SingletonMagic<GlobalGameplayManager>.singleton.IsPlayerUIDeterminedByPrefab())
			{
				int uiId = controllerPlayer.GetIdPlayerUI_ID();
				playerUI.UpdateLifeBar(0f, uiId, controllerPlayer);
				playerUI.UpdatePowerUpBar(0f, uiId);
				playerUI.SetPlayerDead(uiId, true);
				playerUI.SetPlayerChoosed(uiId, false, controllerPlayer.playerIdInputs);
				playerUI.RemovePlayerIcon(controllerPlayer.playerIdInputs);
				PlayerNetSpawner.availablePlayers[controllerPlayer.UniquePlayerPrefabID].spawningInfo.lastLifeRatio = 0f;
				PlayerNetSpawner.availablePlayers[controllerPlayer.UniquePlayerPrefabID].spawningInfo.lastPowerUpRatio = 0f;
				PlayerNetSpawner.ResetHardwareRespawn(PlayerNetSpawner.hardwareController[controllerPlayer.playerIdInputs]);
			}
			EventManager.SendMessage(controllerPlayer, CustomMessage.PlayerUnspawned);
			controllerPlayer.StartCoroutine(DestroyArrow());
			EventManager.SendMessage(controllerPlayer, CustomMessage.PlayerDead);
			StatisticsManager.LifeLost(controllerPlayer);
			StatisticsManager.StopCharacterTimer(controllerPlayer);
			// The flying UI death effect is skipped only for Child-subtype players in PvP. It
			// takes the player's UI id and color.
			if (!SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyPvp() || PlayerNetSpawner.hardwareController[controllerPlayer.playerIdInputs].playerSubTypeIndex != PlayerSubType.Child)
			{
				GameObject deathUiFx = FxSpawner.SpawnFx(GlobalParam.FxList.fxReferences.uiDeathPlayerFx, controllerPlayer.GetTransformPosition());
				if (deathUiFx)
				{
					MoveToUI moveToUI = deathUiFx.GetComponent<MoveToUI>();
					moveToUI.playerId = controllerPlayer.GetIdPlayerUI_ID();
					moveToUI.ChangeColor(playerUI.GetColorOfPlayer(controllerPlayer.playerIdInputs));
				}
			}
		}
		else
		{
			deathFxSpawned = true;
			FxSpawner.SpawnFx(GlobalParam.FxList.fxReferences.playerDeathFx, playerStatemachine.transform.position, playerStatemachine.transform.rotation);
		}
		deathAnimFinished = false;
		// Transformations already spawned the effect above, so only regular players leave this
		// false. FixedUpdateState then spawns the effect once the clip reaches 0.05.
		deathFxSpawned = controllerPlayer.isTransformation;
		startedDeathAnim = false;
		controllerPlayer.FightP.CurrentPowerUpRessource = 0f;
		controllerPlayer.IsDead = true;
		controllerPlayer.EnableInputs = false;
		if (controllerPlayer.damageReceiverCollider)
		{
			controllerPlayer.DesactivateDamageReceiver(true);
		}
		if (controllerPlayer.pixelShaderPresetsComponent)
		{
			controllerPlayer.pixelShaderPresetsComponent.ApplyChange(PixelShaderPresets.SpecialPreset.Invisible, 5f, 0f);
		}
		controllerPlayer.HealthManager.CurrentLife = 0f;
		controllerPlayer.IKDisable();
		controllerPlayer.Fight.AttackColliderOffEvenAlwaysOn();
		controllerPlayer.AnimatorCrossFade("Death", 0.3f);
		if (controllerPlayer.transformationManager != null)
		{
			controllerPlayer.transformationManager.IsInTransitionTransform_In = false;
			controllerPlayer.transformationManager.IsInTransitionTransform_Out = false;
		}
		controllerPlayer.ResetSkeletonPose();
		controllerPlayer.SetAllButTransformationVisible();
		if (controllerPlayer.AnimationEventHandler != null && controllerPlayer.AnimationEventHandler.attachedFxAnimators != null)
		{
			// Returns attached effect animators to the pool so they do not outlive the body.
			controllerPlayer.AnimationEventHandler.attachedFxAnimators.ForEach(delegate(Animator animator)
			{
				PrefabPool.Release(animator.gameObject);
			});
		}
		timeSinceDead = 0f;
		// Only regular players lose their colliders and physics collider. A transformation keeps
		// them.
		if (!controllerPlayer.isTransformation)
		{
			controllerPlayer.colliders.SetActive(false);
			Collider2D physCol = controllerPlayer.GetPhysCol();
			physCol.enabled = false;
		}
		if (controllerPlayer.underworldSoul)
		{
			FxSpawner.SpawnFx(controllerPlayer.underworldSoul.fxOnDeath, controllerPlayer.underworldSoul.transform.position);
			// The soul's death effect spawns now, and the soul object is released 0.1 s later.
			MagicUtility.RunAfter(controllerPlayer, delegate
			{
				PrefabPool.Release(controllerPlayer.underworldSoul.gameObject);
			}, 0.1f);
		}
		controllerPlayer.Animator.SetBool(AnimToHashCode.dead, true);
		base.Enter();
		if (!StateMachine.controller.GetIsPlayerIA())
		{
			SingletonNoEdit<AchievementManager>.singleton.CheckAchievementsStatusByName(AchievementName.KillFriend, null);
		}
		// The kill is credited only online and only when a killer id arrived before Enter. A
		// missing controller entry is skipped.
		if (PlayerNetSpawner.isOnline && onlineKillerId != -1)
		{
			HardwareControllerAndInfo hardwareControllerAndInfo = PlayerNetSpawner.hardwareController[onlineKillerId];
			if (hardwareControllerAndInfo != null)
			{
				hardwareControllerAndInfo.pvpData.kills++;
			}
		}
	}

	/// <summary>
	/// Has to be run as a coroutine. After 2 s it hides the arrow icon and the life bar, each only
	/// if present.
	/// </summary>
	public IEnumerator DestroyArrow()
	{
		yield return new WaitForSeconds(2f);
		GameObject toDelete = playerStatemachine.controller.ArrowIcon;
		if (toDelete)
		{
			toDelete.SetActive(false);
		}
		toDelete = playerStatemachine.controller.LifeBar;
		if (toDelete)
		{
			toDelete.SetActive(false);
		}
	}

	public override void LateUpdateState()
	{
		if (!startedDeathAnim && playerStatemachine.controller.IsAnimatorStateWithTagActive("Death"))
		{
			startedDeathAnim = true;
		}
		if (startedDeathAnim && playerStatemachine.controller.pixelShaderPresetsComponent)
		{
			float animatorStateLength = playerStatemachine.controller.GetAnimatorStateLength();
			// Example: a clip length of 1.2, an offset of 0.3 and 0.75 s in state give a blend of
			// 0.5. A zero denominator with zero time gives NaN, which the check skips.
			float blend = Mathf.Clamp(timeSinceInState / (animatorStateLength + GlobalGameParam.singleton.deathDurationOffset), 0f, 1f);
			if (!float.IsNaN(blend))
			{
				playerStatemachine.controller.pixelShaderPresetsComponent.UpdateBlend(PixelShaderPresets.SpecialPreset.Invisible, blend);
			}
		}
		base.LateUpdateState();
	}

	public override void FixedUpdateState()
	{
		if (!deathAnimFinished)
		{
			bool isDeathStateActive = playerStatemachine.controller.IsAnimatorStateWithTagActive("Death");
			float animatorStateTime = playerStatemachine.controller.GetAnimatorStateTime();
			// The effect spawns at an animator state time of at least 0.05 of the Death-tagged
			// state. At 0.9 the body is hidden and the sound plays.
			if (isDeathStateActive && animatorStateTime >= ANIM_RATIO_SPAWN_FX)
			{
				if (!deathFxSpawned)
				{
					deathFxSpawned = true;
					FxSpawner.SpawnFx(GlobalParam.FxList.fxReferences.playerDeathFx, playerStatemachine.transform.position, playerStatemachine.transform.rotation);
				}
				if (animatorStateTime >= ANIM_RATIO_HIDE)
				{
					deathAnimFinished = true;
					playerStatemachine.controller.HideAll();
					PlayGenericDeathSound();
				}
			}
		}
		base.FixedUpdateState();
	}

	private void PlayGenericDeathSound()
	{
		// In PvP with lives, the one-life sound plays while lives remain and the final sound
		// otherwise. PvP without lives always plays the final sound, and other modes play the
		// adventure sound.
		if (SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyPvp())
		{
			if (SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyLifes())
			{
				if (PvPBehavior.singleton.GetInstance().LivesLeft(playerStatemachine.controller) > 0f)
				{
					MasterAudio.FireCustomEventOnMasterAudio(GlobalGameParam.singleton.deathPvpOneLife);
				}
				else
				{
					MasterAudio.FireCustomEventOnMasterAudio(GlobalGameParam.singleton.deathPvpFinal);
				}
			}
			else
			{
				MasterAudio.FireCustomEventOnMasterAudio(GlobalGameParam.singleton.deathPvpFinal);
			}
		}
		else
		{
			MasterAudio.FireCustomEventOnMasterAudio(GlobalGameParam.singleton.deathAdventureSoundEvent);
		}
	}

	public override void UpdateState()
	{
		// A separate timer reset in Enter, used only for the respawn delay.
		timeSinceDead += Time.deltaTime;
		// Resurrection needs PvP spawning with respawn allowed, a non-transformation, and lives
		// left when the mode counts lives. The wait must also be past TimeBeforeRespawn.
		if (SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyPvpSpawning() && SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeAllowRespawn() && !playerStatemachine.controller.isTransformation && (!SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyLifes() || PvPBehavior.singleton.GetInstance().LivesLeft(playerStatemachine.controller) > 0f) && timeSinceDead > SingletonMagic<GlobalGameplayManager>.singleton.TimeBeforeRespawn)
		{
			PlayerNetSpawner.ResurectOnePlayer(playerStatemachine.controller);
		}
		base.UpdateState();
	}

	public override void Exit()
	{
		playerStatemachine.controller.Animator.SetBool(AnimToHashCode.dead, false);
		if (playerStatemachine.controller.pixelShaderPresetsComponent)
		{
			playerStatemachine.controller.pixelShaderPresetsComponent.RemoveChanges(PixelShaderPresets.SpecialPreset.Invisible);
		}
		onlineKillerId = -1;
		base.Exit();
	}

	public override bool CanExitState(string nextStateTag)
	{
		// Blocks every exit while IsDead is true, so resurrection must clear IsDead before the
		// state can change. Stun is refused in any case.
		if (nextStateTag == "Stun" || playerStatemachine.controller.IsDead)
		{
			return false;
		}
		return base.CanExitState(nextStateTag);
	}

	public override void GetTransitionParam(object param)
	{
		base.GetTransitionParam(param);
		// An int parameter is taken as the killer's id. Enter reads it, so it only counts when it
		// is delivered before Enter.
		if (param is int)
		{
			onlineKillerId = (int)param;
		}
	}
}

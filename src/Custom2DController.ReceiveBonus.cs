/*
 * Handles animator clip overrides, routes received bonuses to their handlers, and runs two bonus
 * flows: the shrink trap, which swaps the player for a pooled child controller and swaps back
 * after a countdown, and the control bonus, which spawns an NPC for the player to drive until time
 * runs out or the player leaves. Running bonuses follow the player between controllers through
 * EffectiveTransferBonus, which replays each timer through ReceiveBonus and rebuilds its graphic.
 * Online, the owner of the PhotonView spawns the new object and tells other clients to bind it
 * through RPCs by view ID. The flows share childController, overridedAnims, currentBonusGraphics,
 * the per-bonus remaining-time fields, isInControlledBonus and getOutOfControlled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Magic.Helpers;
using UnityEngine;
using ExitGames.Client.Photon;
using Magic.StateMachine;
using I2.Loc;
using HutongGames.PlayMaker;

public partial class Custom2DController : CustomBehavior, PrefabPool.IPooled, IPunObservable
{
	/// <summary>
	/// Replaces the clip overriding animationToOverride (matched by name) in the animator's
	/// AnimatorOverrideController, and stores the clip it replaced in overridedAnims so
	/// ReinitOverrideAnim can restore it. Does nothing if either clip is null or the animator has
	/// no override controller; if no name matches, the unchanged list is still applied.
	/// </summary>
	public void OverrideAnimation(AnimationClip animationToOverride, AnimationClip newAnimationClip)
	{
		if (newAnimationClip == null || animationToOverride == null)
			return;

		AnimatorOverrideController animatorOverrideController = Animator.runtimeAnimatorController as AnimatorOverrideController;
		if (animatorOverrideController == null)
			return;
		
		// anims is a reused field, so it is emptied first or GetOverrides output would be appended
		// after stale pairs.
		anims.Clear();
		animatorOverrideController.GetOverrides(anims);

		// Replace animation
		string animClipName = animationToOverride.name;
		int animIndexFound = -1;
		for (int i = 0; i < anims.Count; i++)
		{
			if (anims[i].Key.name == animClipName)
			{
				animIndexFound = i;
				break;
			}
		}
		if (animIndexFound != -1)
		{
			AnimationClip originAnimationClip = anims[animIndexFound].Value;
			// KeyValuePair is immutable, so the entry is replaced with a new pair keeping the
			// original key.
			anims[animIndexFound] = new KeyValuePair<AnimationClip, AnimationClip>(anims[animIndexFound].Key, newAnimationClip);
			int overridedAnimIndexFound = -1;
			for (int i = 0; i < overridedAnims.Count; i++)
			{
				if (overridedAnims[i].Key.name == animClipName)
				{
					overridedAnimIndexFound = i;
					break;
				}
			}
			// Only the first override of a clip name is recorded: overriding A with B and then
			// with C still stores the clip A had before B, so a restore returns to the true
			// original.
			if (overridedAnimIndexFound == -1)
				overridedAnims.Add(new KeyValuePair<AnimationClip, AnimationClip>(animationToOverride, originAnimationClip));
		}
		
		animatorOverrideController.ApplyOverrides(anims);
		Animator.runtimeAnimatorController = animatorOverrideController;
	}
	
	/// <summary>
	/// Restores clips recorded by OverrideAnimation. With no argument every recorded override is
	/// restored and the record cleared; with a clip, only entries whose key is that exact clip
	/// object are restored and removed. Returns early with no animator, no override controller or
	/// nothing recorded.
	/// </summary>
	public void ReinitOverrideAnim(AnimationClip animationToOverride = null)
	{
		if (Animator == null || Animator.runtimeAnimatorController == null)
			return;
		AnimatorOverrideController animatorOverrideController = Animator.runtimeAnimatorController as AnimatorOverrideController;
		if (animatorOverrideController == null)
			return;

		if (overridedAnims.Count == 0)
			return;

		// This local list hides the anims field, so the buffer used by OverrideAnimation is left
		// untouched.
		List<KeyValuePair<AnimationClip, AnimationClip>> anims = new List<KeyValuePair<AnimationClip, AnimationClip>>();
		animatorOverrideController.GetOverrides(anims);

		for (int i = 0; i < overridedAnims.Count; i++)
		{
			// Selection here compares clip references, while the lookup in the animator's
			// overrides below matches by name.
			if (animationToOverride != null && overridedAnims[i].Key != animationToOverride)
				continue;
			int index = anims.FindIndex(_ => _.Key.name.Equals(overridedAnims[i].Key.name));
			if (index != -1)
			{
				AnimationClip originAnimationClip = anims[index].Value;
				anims[index] = new KeyValuePair<AnimationClip, AnimationClip>(anims[index].Key, overridedAnims[i].Value);
			}
			if (animationToOverride != null)
			{
				// Removing during the forward loop needs i-- so the entry that shifts into slot i
				// is not skipped.
				overridedAnims.RemoveAt(i);
				i--;
			}
		}

		animatorOverrideController.ApplyOverrides(anims);
		Animator.runtimeAnimatorController = animatorOverrideController;
		if (animationToOverride == null)
			overridedAnims.Clear();
	}

	/// <summary>
	/// Set true by EndOfControlBonus while a control bonus runs; ReceiveTrapSmaller defers the
	/// shrink while it is set, and WaitEndOfControlled polls it.
	/// </summary>
	public bool isInControlledBonus { get; set; } = false;
	public PlayerControllerCustom ControllingPlayer
	{
		get
		{
			return controllingPlayer;
		}
		protected set
		{
			controllingPlayer = value;
		}
	}

	/// <summary>
	/// Applies a bonus only when GetIsPlayerOrControlled is true; the analytics call below runs
	/// either way. A graphic lacking a prefab or a live instance is replaced by null before
	/// dispatch. Size ignores bonusValue and goes through ReceiveTrapSmaller.
	/// </summary>
	public void ReceiveBonus(BonusType bonusType, float bonusValue, float duration, BonusGraphic bonusGraphic = null, bool instant = false)
	{
		if (GetIsPlayerOrControlled())
		{
			if (bonusGraphic != null)
			{
				if (bonusGraphic.graphicPrefab == null || bonusGraphic.currentGraphic == null)
				{
					bonusGraphic = null;
				}
			}
		
			switch (bonusType)
			{
				case BonusType.Life:
					ReceiveLifeBonus(bonusValue);
					break;
				case BonusType.PowerUp:
					PowerUpBonus(bonusValue);
					break;
				case BonusType.Invincibility:
					InvincibleBonus(duration, bonusGraphic);
					break;
				case BonusType.Gravity:
					GravityBonus(bonusValue, duration, bonusGraphic);
					break;
				case BonusType.Damage:
					DamageBonus(bonusValue, duration, bonusGraphic);
					break;
				case BonusType.Speed:
					SpeedBonus(bonusValue, duration, bonusGraphic);
					break;
				case BonusType.Size:
					ReceiveTrapSmaller(duration, bonusGraphic);
					break;
				case BonusType.DamageReceiveMultiplier:
					DamageReceiveMultiplierBonus(bonusValue, duration, bonusGraphic);
					break;
				case BonusType.SwapPlayers:
					SwapPlayers();
					break;
				case BonusType.CheckpointActivation:
					ReceiveCheckpointActivationBonus(bonusValue);
					break;
			}
		}
		UnrulyAnalytics.OnGetPvPBonus();
	}

	/// <summary>
	/// Moves the player's identity onto childController, which must already be set by
	/// EffectiveTrapSmaller or TrapSmallerRPC: skin, AI state, input id, the shared HealthManager
	/// with its controller link repointed, arrow icon and life bar. Bonuses are then transferred,
	/// the original player is disabled and hidden, and the camera retargeted.
	/// </summary>
	public void SwitchToChildController()
	{
		childController.ChangeSkin(currentSkinID);
		childController.UnspawnArrowIcon();

		childController.playerAI.Activate(PlayerController.GetIsPlayerIA());
		childController.controllingPlayer = PlayerController;
		childController.UpdatePlayerInput(playerIdInputs);
		childController.HealthManager = HealthManager;
		childController.HealthManager.controller = childController;
		childController.ArrowIcon = PlayerController.ArrowIcon;
		childController.ArrowIcon.transform.parent = childController.transform;
		// Offsets are divided by the child's lossyScale so the icon keeps its world-space offset
		// once parented; an offset y of 2 with scale 0.5 gives local y 4.
		childController.ArrowIcon.transform.localPosition = new Vector3(childController.TeamIconOffset.x / childController.transform.lossyScale.x,
			childController.TeamIconOffset.y / childController.transform.lossyScale.y, childController.TeamIconOffset.z / childController.transform.lossyScale.z);

		childController.LifeBar = PlayerController.LifeBar;
		childController.LifeBar.transform.parent = childController.transform;
		childController.LifeBar.transform.localPosition = new Vector3(childController.lifeBarIconOffset.x / childController.transform.lossyScale.x,
			childController.lifeBarIconOffset.y / childController.transform.lossyScale.y, childController.lifeBarIconOffset.z / childController.transform.lossyScale.z);

		// Uses the default removeCurrentBonuses, so this controller's timers are zeroed and its
		// graphics sent "Bypass" after replaying them on the child.
		TransferBonusToOtherController(childController);

		PlayerController.SendMessageToStateMachine(PlayerStateMachineMessage.endOfGrab);
		PlayerController.CanPerformUturn = false;
		PlayerController.EnableInputs = false;
		PlayerController.ActivateCape(false);
		PlayerController.DisableShadowInstant();
		PlayerController.DesactivateAllForHidingTransformOrControl();
		
		// AI is initialised only when the hardware slot for this input is flagged as AI.
		if (childController.playerAI && PlayerNetSpawner.hardwareController[childController.playerIdInputs].isAI)
		{
			childController.playerAI.InitAI(childController);
		}
		
		SingletonNoEdit<PlayerCamera>.singleton.UpdatePlayerTarget(PlayerController, childController);
		EventManager.SendMessage(CustomMessage.PlayerSpawned);
	}

	/// <summary>
	/// Reverses SwitchToChildController: slot back to Normal, health link restored, player placed
	/// where the child stands and shown, icons reparented, camera retargeted, the child's FX
	/// removed and the child returned to the pool. If the flag or the child reports death, the
	/// player dies after being restored.
	/// </summary>
	public void SwitchToNormalController(bool isControllerDead)
	{
		PlayerNetSpawner.hardwareController[playerIdInputs].playerSubTypeIndex = PlayerSubType.Normal;
		
		PlayerController.HealthManager.controller = PlayerController;
		PlayerController.transform.position = childController.transform.position;
		PlayerController.ActivateAllForShowingTransformOrControl();
		PlayerController.damageReceiveBonusRatio = 1f;
		PlayerController.ArrowIcon.transform.parent = PlayerController.transform;
		PlayerController.ArrowIcon.transform.localPosition = new Vector3(PlayerController.TeamIconOffset.x / PlayerController.transform.lossyScale.x,
		PlayerController.TeamIconOffset.y / PlayerController.transform.lossyScale.y, PlayerController.TeamIconOffset.z / PlayerController.transform.lossyScale.z);

		// The life bar goes under the graphics transform rather than the player root, so offsets
		// are scaled by that transform's lossyScale.
		PlayerController.LifeBar.transform.parent = PlayerController.graphics.transform;
		PlayerController.LifeBar.transform.localPosition = new Vector3(PlayerController.lifeBarIconOffset.x / PlayerController.graphics.transform.lossyScale.x,
			PlayerController.lifeBarIconOffset.y / PlayerController.graphics.transform.lossyScale.y, PlayerController.lifeBarIconOffset.z / PlayerController.graphics.transform.lossyScale.z);
		AutoScaleSprite autoScaleSprite = PlayerController.LifeBar.GetComponent<AutoScaleSprite>();
		if (autoScaleSprite)
		{
			autoScaleSprite.ResizeNow();
		}

		PlayerController.CanPerformUturn = true;
		PlayerController.EnableInputs = true;
		PlayerController.ActivateCape(true);
		PlayerController.EnableShadow();

		SingletonNoEdit<PlayerCamera>.singleton.UpdatePlayerTarget(childController, PlayerController);

		FxSpawner.RemoveAllFXsOfController(childController);
		// Cleared before release so the pooled child no longer references the player's arrow icon.
		childController.ArrowIcon = null;

		PrefabPool.Release(childController.gameObject);
		PlayerNetSpawner.InstanciateSpawnFX(PlayerController.transform.position, PlayerController);
		EventManager.SendMessage(CustomMessage.PlayerSpawned);

		if (isControllerDead || childController.IsDead)
		{
			PlayerController.damageReceiveBonusRatio = 1f;
			PlayerController.Death(childController.gameObject);
		}
	}

	/// <summary>
	/// Entry for the shrink trap. A slot already in Child subtype is logged and refused, and online
	/// non-owners ignore the call. A transformed player is first untransformed (offline here,
	/// online inside EffectiveTrapSmaller); a controlled NPC forwards to its controlling player
	/// without the graphic; a player in a control bonus is pulled out before shrinking.
	/// </summary>
	public void ReceiveTrapSmaller(float duration, BonusGraphic bonusGraphic = null)
	{
		if (playerIdInputs >= 0 && PlayerNetSpawner.GetHardWareFromPlayerV2(this).playerSubTypeIndex == PlayerSubType.Child)
		{
			MagicDebug.DebugLogError("ReceiveTrapSmaller NOT DONE : playerSubTypeIndex already child", null);
			return;
		}

		if (PlayerNetSpawner.isOnline && !MyPhotonView.isMine)
			return;

		if (PlayerController && PlayerController.transformationManager.IsTransformed)
		{
			if (PlayerNetSpawner.isOnline)
			{
				EffectiveTrapSmaller(duration);
			}
			else
			{
				Custom2DController controller = GoOutOfTransformationInstant();
				controller.EffectiveTrapSmaller(duration);
			}
		}
		else if (isControlled)
		{
			controllingPlayer.ReceiveTrapSmaller(duration);
		}
		else if (isInControlledBonus)
		{
			// Makes the EndOfControlBonus loop exit on its next frame with instant set; the shrink
			// waits until isInControlledBonus clears plus 0.1 s.
			getOutOfControlled = true;
			Coroutine waitCoroutine = StartCoroutine(WaitEndOfControlled());
			MagicUtility.RunAfterCoroutine(PlayerController, () =>
			{
				EffectiveTrapSmaller(duration);
			}, waitCoroutine);
		}
		else
		{
			EffectiveTrapSmaller(duration);
		}
	}

	/// <summary>
	/// Marks the slot as Child, spawns this slot's player prefab from the pool at this position,
	/// then switches to it and starts the countdown. Online, other clients receive the child's view
	/// ID so they bind the same object.
	/// </summary>
	private void EffectiveTrapSmaller(float duration)
	{
		// Recurses on the controller returned by GoOutOfTransformationInstant, which performs the
		// shrink instead of this one.
		if (PlayerNetSpawner.isOnline && PlayerController && PlayerController.transformationManager.IsTransformed)
		{
			Custom2DController controller = GoOutOfTransformationInstant();
			controller.EffectiveTrapSmaller(duration);
			return;
		}

		int prefabIndex = PlayerNetSpawner.hardwareController[playerIdInputs].playerprefabIndex;
		// Set before the child exists; the Child check at the start of ReceiveTrapSmaller relies
		// on it to refuse a second shrink.
		PlayerNetSpawner.hardwareController[playerIdInputs].playerSubTypeIndex = PlayerSubType.Child;
		GameObject childObject = PrefabPool.Instantiate(PlayerNetSpawner.GetPlayerTypePrefab(prefabIndex, playerIdInputs, ForceModeGetPlayerPrefab.None), transform.position, transform.rotation);
		childController = childObject.GetComponent<PlayerControllerCustom>();
		if (PlayerNetSpawner.isOnline)
		{
			MyPhotonView.RPC("TrapSmallerRPC", PhotonTargets.Others, childController.MyPhotonView.viewID);
		}
		SwitchToChildController();
		StartCoroutine(EndOfTrapSmaller(childController, duration));
	}

	/// <summary>
	/// Any type not listed, including Size, falls through to sizeBonusRemainingTime. Seeds the
	/// "Time" variable of rebuilt graphics.
	/// </summary>
	protected float GetRemainingTime(BonusType type)
	{
		float time = 0f;
		switch (type)
		{
			case BonusType.Invincibility:
				time = invincibleBonusRemainingTime;
				break;
			case BonusType.Speed:
				time = speedBonusRemainingTime;
				break;
			case BonusType.Gravity:
				time = gravityBonusRemainingTime;
				break;
			case BonusType.DamageReceiveMultiplier:
				time = damageReceiveBonusRemainingTime;
				break;
			case BonusType.Damage:
				time = damageBonusRemainingTime;
				break;
			default:
				time = sizeBonusRemainingTime;
				break;
		}
		return time;
	}

	/// <summary>
	/// A null target is a no-op; any exception is logged with its message only and swallowed, so
	/// the transfer can stop partway.
	/// </summary>
	public void TransferBonusToOtherController(Custom2DController otherController, bool removeCurrentBonuses = true)
	{
		try
		{
			if (otherController != null)
			{
				EffectiveTransferBonus(otherController, removeCurrentBonuses);
			}
		}
		catch (System.Exception e)
		{
			MagicDebug.DebugLogError("Error TransferBonusToOtherController "+e.Message, null);
		}
	}

	/// <summary>
	/// For each of six timed bonuses, a positive remaining time is replayed on the other controller
	/// with its ratio, remaining time and matching graphic; otherwise graphics of that type are
	/// dropped. Remaining graphics are then rebuilt from their prefabs for the other controller,
	/// and with removeCurrentBonuses the originals are bypassed and all timers zeroed.
	/// </summary>
	private void EffectiveTransferBonus(Custom2DController otherController, bool removeCurrentBonuses)
	{
		if (currentBonusGraphics == null)
		{
			currentBonusGraphics = new List<BonusGraphic>();
		}
		// Null entries are purged first so the .type reads in the loops below cannot hit a null.
		for (int i = 0; i < currentBonusGraphics.Count; i++)
		{
			if (currentBonusGraphics[i] == null)
			{
				currentBonusGraphics.RemoveAt(i);
				i--;
			}
		}

		if (damageBonusRemainingTime > 0f)
		{
			BonusGraphic bonusGraphic = null;
			for (int i = 0; i < currentBonusGraphics.Count; i++)
			{
				if (currentBonusGraphics[i].type == BonusType.Damage)
				{
					bonusGraphic = currentBonusGraphics[i];
					break;
				}
			}
			// The receiving ReceiveBonus still requires GetIsPlayerOrControlled and discards a
			// graphic without prefab or live instance.
			otherController.ReceiveBonus(BonusType.Damage, damageBonusRatio, damageBonusRemainingTime, bonusGraphic);
		}
		else
		{
			for (int i = 0; i < currentBonusGraphics.Count; i++)
			{
				if (currentBonusGraphics[i].type == BonusType.Damage)
				{
					currentBonusGraphics.RemoveAt(i);
					i--;
				}
			}
		}

		if (damageReceiveBonusRemainingTime > 0f)
		{
			BonusGraphic bonusGraphic = null;
			for (int i = 0; i < currentBonusGraphics.Count; i++)
			{
				if (currentBonusGraphics[i].type == BonusType.DamageReceiveMultiplier)
				{
					bonusGraphic = currentBonusGraphics[i];
					break;
				}
			}
			otherController.ReceiveBonus(BonusType.DamageReceiveMultiplier, damageReceiveBonusRatio, damageReceiveBonusRemainingTime, bonusGraphic);
		}
		else
		{
			for (int i = 0; i < currentBonusGraphics.Count; i++)
			{
				if (currentBonusGraphics[i].type == BonusType.DamageReceiveMultiplier)
				{
					currentBonusGraphics.RemoveAt(i);
					i--;
				}
			}
		}

		if (invincibleBonusRemainingTime > 0f)
		{
			BonusGraphic bonusGraphic = null;
			for (int i = 0; i < currentBonusGraphics.Count; i++)
			{
				if (currentBonusGraphics[i].type == BonusType.Invincibility)
				{
					bonusGraphic = currentBonusGraphics[i];
					break;
				}
			}
			// Passes 1 as the value because the invincibility handler takes only the duration.
			otherController.ReceiveBonus(BonusType.Invincibility, 1f, invincibleBonusRemainingTime, bonusGraphic);
		}
		else
		{
			for (int i = 0; i < currentBonusGraphics.Count; i++)
			{
				if (currentBonusGraphics[i].type == BonusType.Invincibility)
				{
					currentBonusGraphics.RemoveAt(i);
					i--;
				}
			}
		}

		if (gravityBonusRemainingTime > 0f)
		{
			BonusGraphic bonusGraphic = null;
			for (int i = 0; i < currentBonusGraphics.Count; i++)
			{
				if (currentBonusGraphics[i].type == BonusType.Gravity)
				{
					bonusGraphic = currentBonusGraphics[i];
					break;
				}
			}
			otherController.ReceiveBonus(BonusType.Gravity, gravityBonusRatio, gravityBonusRemainingTime, bonusGraphic);
		}
		else
		{
			for (int i = 0; i < currentBonusGraphics.Count; i++)
			{
				if (currentBonusGraphics[i].type == BonusType.Gravity)
				{
					currentBonusGraphics.RemoveAt(i);
					i--;
				}
			}
		}

		if (speedBonusRemainingTime > 0f)
		{
			BonusGraphic bonusGraphic = null;
			for (int i = 0; i < currentBonusGraphics.Count; i++)
			{
				if (currentBonusGraphics[i].type == BonusType.Speed)
				{
					bonusGraphic = currentBonusGraphics[i];
					break;
				}
			}
			otherController.ReceiveBonus(BonusType.Speed, speedBonusRatio, speedBonusRemainingTime, bonusGraphic);
		}
		else
		{
			for (int i = 0; i < currentBonusGraphics.Count; i++)
			{
				if (currentBonusGraphics[i].type == BonusType.Speed)
				{
					currentBonusGraphics.RemoveAt(i);
					i--;
				}
			}
		}

		if (sizeBonusRemainingTime > 0f)
		{
			BonusGraphic sizeGraphic = null;
			for (int i = 0; i < currentBonusGraphics.Count; i++)
			{
				if (currentBonusGraphics[i].type == BonusType.Size)
				{
					sizeGraphic = currentBonusGraphics[i];
					break;
				}
			}
			// Size carries sizeBonusRatio.value and instant true; on the target it is routed to
			// ReceiveTrapSmaller.
			otherController.ReceiveBonus(BonusType.Size, sizeBonusRatio.value, sizeBonusRemainingTime, sizeGraphic, true);
		}
		else
		{
			for (int i = 0; i < currentBonusGraphics.Count; i++)
			{
				if (currentBonusGraphics[i].type == BonusType.Size)
				{
					currentBonusGraphics.RemoveAt(i);
					i--;
				}
			}
		}

		for (int i = 0; i < currentBonusGraphics.Count; i++)
		{
			if (currentBonusGraphics[i] != null)
			{
				// Copy keeping type and prefab; its currentGraphic is set once the new instance
				// exists.
				BonusGraphic bonus = new BonusGraphic(currentBonusGraphics[i].type, null, currentBonusGraphics[i].graphicPrefab);
				if (removeCurrentBonuses)
				{
					EndOfGraphicBonus(currentBonusGraphics[i]);
				}
				if (currentBonusGraphics[i].graphicPrefab)
				{
					GameObject bonusGraphicGameObject = Instantiate(currentBonusGraphics[i].graphicPrefab);
					if (bonusGraphicGameObject)
					{
						PlayMakerFSM _playmaker = bonusGraphicGameObject.GetComponent<PlayMakerFSM>();
						if (_playmaker)
						{
							// FSM variables are read by name; IsNone is true when the FSM lacks
							// them, and they are then left alone.
							FsmFloat remainingTime = _playmaker.FsmVariables.GetFsmFloat("Time");
							if (!remainingTime.IsNone)
							{
								remainingTime.Value = GetRemainingTime(currentBonusGraphics[i].type);
							}
					 		FsmGameObject player = _playmaker.FsmVariables.GetFsmGameObject("Player");
							if (!player.IsNone)
							{
								player.Value = otherController.gameObject;
							}
						}
						bonus.currentGraphic = _playmaker;
						otherController.SecureAddGraphicBonus(bonus);
					}
				}
			}
		}

		if (removeCurrentBonuses)
		{
			currentBonusGraphics.Clear();
			speedBonusRemainingTime = 0f;
			sizeBonusRemainingTime = 0f;
			gravityBonusRemainingTime = 0f;
			invincibleBonusRemainingTime = 0f;
			damageBonusRemainingTime = 0f;
			damageReceiveBonusRemainingTime = 0f;
		}
	}
	
	/// <summary>
	/// Sends "Bypass" to the graphic's PlayMaker FSM; nothing happens for a null entry or a
	/// destroyed graphic.
	/// </summary>
	protected void EndOfGraphicBonus(BonusGraphic bonusGraphic)
	{
		if (bonusGraphic != null)
		{
			if (bonusGraphic.currentGraphic)
				bonusGraphic.currentGraphic.SendEvent("Bypass");
		}
	}

	/// <summary>
	/// Ends and removes earlier graphics of the same type before appending the new one; a null
	/// argument is ignored.
	/// </summary>
	protected void SecureAddGraphicBonus(BonusGraphic bonusGraphic)
	{
		if (bonusGraphic != null)
		{
			for (int i = 0; i < currentBonusGraphics.Count; i++)
			{
				if (currentBonusGraphics[i] != null && currentBonusGraphics[i].type == bonusGraphic.type)
				{
					EndOfGraphicBonus(currentBonusGraphics[i]);
					currentBonusGraphics.Remove(currentBonusGraphics[i]);
				}
			}
			currentBonusGraphics.Add(bonusGraphic);
		}
	}

	/// <summary>
	/// Polls once per frame until the control bonus ends, then waits 0.1 s more before the caller
	/// continues.
	/// </summary>
	private IEnumerator WaitEndOfControlled()
	{
		while (isInControlledBonus)
		{
			yield return null;
		}
		yield return new WaitForSeconds(0.1f);
	}
	
	/// <summary>
	/// Counts duration down by Time.deltaTime each frame, stopping early if the child dies; 5 s at
	/// 60 fps lasts about 300 frames.
	/// </summary>
	public IEnumerator EndOfTrapSmaller(PlayerControllerCustom childController, float duration)
	{
		while (duration > 0f && !childController.IsDead)
		{
			duration -= Time.deltaTime;
			yield return null;
		}
		EffectiveEndOfTrapSmaller(childController);
	}

	/// <summary>
	/// Online, the RPC goes to all clients, the sender included, carrying this controller's IsDead;
	/// offline the child's IsDead is passed. SwitchToNormalController also checks the child's death
	/// itself.
	/// </summary>
	public void EffectiveEndOfTrapSmaller(PlayerControllerCustom childController)
	{
		if (PlayerNetSpawner.isOnline)
		{
			MyPhotonView.RPC("EndOfTrapSmallerRPC", PhotonTargets.All, IsDead);
		}
		else
		{
			SwitchToNormalController(childController.IsDead);
		}
	}

	[PunRPC]
	public void EndOfTrapSmallerRPC(bool isControllerDead)
	{
		SwitchToNormalController(isControllerDead);
	}

	/// <summary>
	/// Remote side of the shrink: marks the slot Child, resolves the child by view ID, and if the
	/// player is still transformed here untransforms it and switches from the returned controller.
	/// </summary>
	[PunRPC]
	public void TrapSmallerRPC(int childControllerViewID)
	{
		PlayerNetSpawner.hardwareController[playerIdInputs].playerSubTypeIndex = PlayerSubType.Child;

		childController = PhotonView.Find(childControllerViewID).gameObject.GetComponent<PlayerControllerCustom>();
		if (PlayerController && PlayerController.transformationManager.IsTransformed)
		{
			Custom2DController controller = GoOutOfTransformationInstant();
			controller.childController = childController;
			controller.SwitchToChildController();
		}
		else
		{
			SwitchToChildController();
		}
	}

	/// <summary>
	/// A transformed player first leaves its transformation; once it ends, plus 0.1 s, the bonus is
	/// applied by the transformation manager's first controller instead of this one.
	/// </summary>
	public void ReceiveBonusControlled(GameObject controlledPrefab, float duration)
	{
		if (PlayerController && PlayerController.transformationManager.IsTransformed)
		{
			GoOutOfTransformation();
			Coroutine waitCoroutine = PlayerController.transformationManager.StartCoroutine(WaitEndOfTransformation(PlayerController.transformationManager));
			MagicUtility.RunAfterCoroutine(PlayerController.transformationManager.Controllers[0], () =>
			{
				PlayerController.transformationManager.Controllers[0].EffectiveBonusControlled(controlledPrefab, duration);
			}, waitCoroutine);
		}
		else
		{
			EffectiveBonusControlled(controlledPrefab, duration);
		}
	}

	private IEnumerator WaitEndOfTransformation(TransformationManager trans)
	{
		while (trans.IsTransformed)
		{
			yield return null;
		}
		yield return new WaitForSeconds(0.1f);
	}

	/// <summary>
	/// Skips a missing prefab or a player already in the "Control" state, and requires the prefab's
	/// Custom2DController to report GetIsControlled. Online only the owner spawns it and broadcasts
	/// ControlBonusRPC with its view ID; offline it is bound and the camera retargeted here. Both
	/// paths start EndOfControlBonus.
	/// </summary>
	private void EffectiveBonusControlled(GameObject controlledPrefab, float duration)
	{
		if (controlledPrefab && PlayerController && !PlayerController.stateMachine.IsStateActive("Control"))
		{
			Custom2DController controlledController = controlledPrefab.GetComponentInChildren<Custom2DController>();
			if (controlledController && controlledController.GetIsControlled())
			{
				if (PlayerNetSpawner.isOnline)
				{
					if (MyPhotonView.isMine)
					{
						controlledController = PrefabPool.Instantiate(controlledPrefab, Transform.position, Transform.rotation).GetComponent<Custom2DController>();
						controlledController.controllingPlayer = PlayerController;
						MyPhotonView.RPC("ControlBonusRPC", PhotonTargets.All, controlledController.MyPhotonView.viewID);
						StartCoroutine(EndOfControlBonus(controlledController, duration));
					}
				}
				else
				{
					controlledController = PrefabPool.Instantiate(controlledPrefab, Transform.position, Transform.rotation).GetComponent<Custom2DController>();
					ForceControlThisControlled(controlledController, true);
					SingletonNoEdit<PlayerCamera>.singleton.UpdatePlayerTarget(this, controlledController);

					StartCoroutine(EndOfControlBonus(controlledController, duration));
				}
			}
		}
	}

	/// <summary>
	/// Binds an NPC to the player: controllingPlayer, input id, and this controller's state machine
	/// moved to "Control" with the NPC, after marking the next control as fake. With instantControl
	/// the NPC's Awake and Start are run by hand and its machine forced into "WaitForControl";
	/// otherwise it transitions normally.
	/// </summary>
	protected void ForceControlThisControlled(Custom2DController controlledController, bool instantControl)
	{
		controlledController.controllingPlayer = PlayerController;
		controlledController.UpdatePlayerInput(playerIdInputs);
		// The cast throws if the "Control" state is not a PlayerState_ControlNPC.
		PlayerState_ControlNPC playerStateControlNPC = (PlayerState_ControlNPC)PlayerController.stateMachine.GetState("Control");
		playerStateControlNPC.NextControlIsFake();
		stateMachine.TransitionTo("Control", controlledController);
		if (instantControl)
		{
			controlledController.Awake();
			controlledController.Start();
			controlledController.stateMachine.ForceStart("WaitForControl");
			controlledController.stateMachine.ResetStateMachine();
		}
		else
		{
			controlledController.stateMachine.TransitionTo("WaitForControl");
		}

		playerStateControlNPC.ControlNPCStarted();

		if (instantControl)
			controlledController.stateMachine.SendMessageToStateMachine(EnemyStateMachineMessage.ForceStartBeingControlled);
		else
			controlledController.stateMachine.SendMessageToStateMachine(EnemyStateMachineMessage.StartBeingControlled, PlayerController);

		// The NPC takes the player's max life and life ratio; a player at 50% gives an NPC at half
		// of the player's max.
		if (controlledController.HealthManager && HealthManager)
		{
			controlledController.HealthManager.maxLife = HealthManager.maxLife;
			controlledController.HealthManager.SetLifeRatioTo(HealthManager.CurrentLifeRatio);
		}

		// Faces the NPC the same way as the player, except BigBugControlledStateMachine NPCs.
		if (controlledController.GetSpriteDirection() != GetSpriteDirection() && !(controlledController.stateMachine is BigBugControlledStateMachine))
			controlledController.FlipCharacter(true);
		
		// Wall detectors are cleared and rechecked one frame later, scheduled on this controller;
		// the Idle play below is scheduled on the GlobalGameplayManager singleton.
		MagicUtility.RunAfterOneFrame(this, () =>
		{
			if (controlledController.WallFrontComp)
			{
				controlledController.WallFrontComp.Clear();
				controlledController.WallFrontComp.ForceCheck();
				controlledController.WallFrontComp.Refresh();
			}
			if (controlledController.WallBackComp)
			{
				controlledController.WallBackComp.Clear();
				controlledController.WallBackComp.ForceCheck();
				controlledController.WallBackComp.Refresh();
			}
		});
		
		MagicUtility.RunAfterOneFrame(SingletonMagic<GlobalGameplayManager>.singleton, () =>
		{
			controlledController.AnimatorPlay("Idle");
		});
	}

	/// <summary>
	/// Sets isInControlledBonus and loops each frame until time runs out with the NPC not stunned,
	/// the player dies, or an exit is chosen, then starts EffectiveEndOfControlBonus. timeLeft
	/// mirrors the countdown and goes negative while a stun extends it.
	/// </summary>
	public IEnumerator EndOfControlBonus(Custom2DController controlled, float duration)
	{
		isInControlledBonus = true;
		bool playerDecidedToGoOut = false;
		bool instant = false;
		Magic.StateMachine.State baseState = controlled.stateMachine.GetState("Base");
		// A stun outlasts the duration: if 3 s expire while the NPC is in "Stun", the loop
		// continues until the stun ends.
		while (((duration > 0f) || controlled.stateMachine.IsStateActive("Stun")) && !IsDead && !playerDecidedToGoOut)
		{
			duration -= Time.deltaTime;
			timeLeft = duration;
			yield return null;

			// A voluntary exit needs the NPC on a safe place, in "Base" for over 0.5 s, not
			// frozen, a change-player short press, and no pause.
			bool chooseLeaveState = controlled.IsOnSafePlace(false, true) && baseState != null && baseState.isActive && baseState.timeSinceInState > 0.5f && !controlled.Frozen && 
				(controlled.inputHandler.GetInputValue(InputType.changePlayerShortPress) || controlled.inputHandler.GetInputValue(InputType.changePlayerLeftShortPress))
				&& !PauseManager.IsTimePaused && !PlayerUI.IsPauseMenuShown;

			bool badState = IsDead || IsAnimatorStateWithNameActive("Death") || HealthManager.CurrentLifeRatio <= 0f || controlled.IsDead;

			// Read every frame, so instant is true only when the exit was forced through
			// getOutOfControlled.
			instant = getOutOfControlled;
			
			if (chooseLeaveState || badState || getOutOfControlled)
			{
				getOutOfControlled = false;
				playerDecidedToGoOut = true;
			}
		}

		StartCoroutine(EffectiveEndOfControlBonus(controlled, instant));
	}
}

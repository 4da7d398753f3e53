/*
 * Parent state for a flying enemy while a player controls it, wrapping the movement and action
 * states. Init caches the typed state machine and controller. Enter moves the player's UI slot
 * over to the enemy and forces grounded animation. UpdateState watches for the god-mode button
 * chord and refreshes the life bar. CanExitState records whether the next state is Stun/Grabbed or
 * GodMode; Exit reads those flags and, for any other destination, calls PlayerGetOut to hand UI,
 * icons and bonuses back to the player.
 */
using System.Reflection;
using Magic.Helpers;
using Magic.StateMachine;
using UnityEngine;
using UnityEngine.EventSystems;
using Action = System.Action;
using Array = System.Array;
using Debug = UnityEngine.Debug;
using Member = System.Reflection.MemberInfo;
using Random = UnityEngine.Random;
using Object = UnityEngine.Object;
using System;

/// <summary>
/// Basic state for players.
/// </summary>
[Serializable]
public class EnemyFlyControlledBaseState : State
{
	/// <summary>
	/// Speed of the animator. <see cref="Animator"/>
	/// </summary>
	public float animatorSpeed = 1;
	/// <summary>
	/// Playback speed of all walking related animations.
	/// </summary>
	public float walkAnimationSpeed = 1f;
	/// <summary>
	/// If the character can perform a U-Turn
	/// </summary>
	public bool canPerformUturn = true;

	bool startedAnimEndOfControl;
	float elapsedTime;
	EnemyFlyControlledStateMachine enemyStatemachine;
	AI2DController controller;
	/// <summary>
	/// Set by CanExitState just before a transition and read by Exit. When either is true the
	/// player stays attached, so PlayerGetOut is skipped.
	/// </summary>
	bool nextStateIsStun = false;
	bool nextStateIsGodMode = false;
	/// <summary>
	/// Latched true on Enter so a chord already held when entering does not fire at once. It clears
	/// only once buttons 20 and 14 are no longer both held.
	/// </summary>
	bool wasPushingGodModeButtons;

	public override void Init ()
	{
		// The cast requires this state to live in an EnemyFlyControlledStateMachine; any other
		// machine throws InvalidCastException.
		enemyStatemachine = (EnemyFlyControlledStateMachine) StateMachine;
		controller = StateMachine.controllerAI;
		// Copies the inspector U-turn flag to the controller once, at init only.
		controller.CanPerformUturn = canPerformUturn;

		base.Init ();
	}

	public override void Enter ()
	{		
		PlayerUI playerUI = PlayerUI.GetPlayerUI ();
		PlayerControllerCustom playerController = enemyStatemachine.playerController;
		// Without a controlling player the UI swap and base Enter are skipped, but the
		// always-grounded setup below still runs.
		if (playerController)
		{
			int id = playerController.GetIdPlayerUI_ID ();
			// Puts the enemy's portrait in the player's slot and hides and empties the power-up
			// bar; PlayerGetOut restores the portrait, bar and mana effect.
			playerUI.NotFullManaFx (id);
			playerUI.UpdatePortraitSprite (controller.UIspritePortrait, id, false);
			playerUI.EnablePowerUpBar (false, id);
			playerUI.UpdatePowerUpBar (0, id);
			elapsedTime = 0;
			controller.SetAnimatorSpeed (animatorSpeed);
			controller.Animator.SetFloat ("WalkAnimationSpeed", walkAnimationSpeed);
			controller.IsGrounded = true;
			controller.GroundCheckComp.CheckOnceGrounded();

			wasPushingGodModeButtons = true;

			base.Enter ();
		}

		// Kept outside the player check so the animator's alwaysGrounded parameter matches the
		// controller in every case.
		controller.AlwaysGrounded = true;
		controller.Animator.SetBool (AnimToHashCode.alwaysGrounded, controller.AlwaysGrounded);
	}

	public override void UpdateState ()
	{
		base.UpdateState ();

		// God mode is allowed unless the game mode implies PvP and the global parameter forbids it
		// during PvP.
		if(GlobalGameParam.singleton.canGodModeDuringPVP || !SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyPvp())
		{
			if (!PauseManager.IsTimePaused && GlobalSettingsInfo.singleton.godModeEnabled && controller.PlayerInput != null)
			{
				if(wasPushingGodModeButtons)
				{
					wasPushingGodModeButtons = controller.PlayerInput.GetButton(20) && controller.PlayerInput.GetButton(14);
				}
				// Example: both buttons held on Enter keep the latch true; releasing either clears
				// it, and pressing both again later transitions to GodMode. The return skips this
				// frame's life-bar refresh.
				if(!wasPushingGodModeButtons && controller.PlayerInput.GetButton(20) && controller.PlayerInput.GetButton(14))
				{
					enemyStatemachine.TransitionTo ("GodMode", null, false);
					return;
				}
			}
		}


		if (controller.HealthManager && enemyStatemachine.playerController)
		{
			// Pushes the current life ratio to the player's UI slot every frame.
			PlayerUI.GetPlayerUI().UpdateLifeBar(controller.HealthManager.CurrentLife / controller.HealthManager.maxLife, enemyStatemachine.playerController.GetIdPlayerUI_ID (), enemyStatemachine.playerController);
		}
	}		

	public override void FixedUpdateState ()
	{
		// Outside the special jump, rotation eases toward zero by fixedDeltaTime*5 per step. At a
		// 0.02 s step that is 0.1 of the remaining angle, so tilt built up during FlySpecialJump
		// decays smoothly.
		if (!StateMachine.IsStateActive ("FlySpecialJump"))
		{
			Quaternion newRot = Quaternion.Euler (0, 0, 0);
			controller.SetRotation (Quaternion.Lerp (controller.GetTransformRotation (), newRot, Time.fixedDeltaTime * 5));
		}

		base.FixedUpdateState ();
	}

	public override void Exit ()
	{
		// Stun, Grabbed and GodMode keep the player inside the enemy; every other exit releases
		// them.
		if(!nextStateIsStun && !nextStateIsGodMode)
		{
			if (enemyStatemachine.playerController)
				PlayerGetOut ();
		}		
		else
		{
			// Cleared so a later exit to another state does release the player.
			nextStateIsStun = false;
			nextStateIsGodMode = false;
		}
		base.Exit ();
	}

	public void PlayerGetOut()
	{
		// Inputs are cut first so the enemy stops responding before the hand-back.
		controller.EnableInputs = false;

		//Restore player UI and bar
		PlayerUI playerUI = PlayerUI.GetPlayerUI ();
		int id = enemyStatemachine.playerController.GetIdPlayerUI_ID ();		
		playerUI.UpdateLastPortraitSprite (id);
		playerUI.EnablePowerUpBar (true, id);
		// The full-mana effect returns only if the player's power-up resource is already at or
		// above full.
		if (enemyStatemachine.playerController.FightP.CurrentPowerUpRessourceRatio >= 1f)
		{
			playerUI.FullManaFx (id);
		}

		//Transfer UI and special skill
		EventManager.SendMessage (controller, CustomMessage.EndOfControlNPC);
		EventManager.SendMessage (enemyStatemachine.playerController, CustomMessage.PlayerUnspawned);

		if (controller.ArrowIcon)
		{
			enemyStatemachine.playerController.ArrowIcon = controller.ArrowIcon;
			controller.ArrowIcon.transform.SetParent (enemyStatemachine.playerController.transform, false);
			// With SetParent(worldPositionStays false), each offset axis is divided by the
			// parent's lossyScale so the icon sits at TeamIconOffset in world units. For example,
			// offset y 2 under a parent scaled 0.5 gives local y 4.
			enemyStatemachine.playerController.ArrowIcon.transform.localPosition = new Vector3 (enemyStatemachine.playerController.TeamIconOffset.x / enemyStatemachine.playerController.transform.lossyScale.x, enemyStatemachine.playerController.TeamIconOffset.y / enemyStatemachine.playerController.transform.lossyScale.y, enemyStatemachine.playerController.TeamIconOffset.z / enemyStatemachine.playerController.transform.lossyScale.z);
			enemyStatemachine.playerController.CheckArrowIcon ();
		}

		if (controller.LifeBar)
		{
			enemyStatemachine.playerController.LifeBar = controller.LifeBar;
			controller.LifeBar.transform.SetParent (enemyStatemachine.playerController.graphics.transform, false);
			enemyStatemachine.playerController.LifeBar.transform.localPosition = new Vector3 (enemyStatemachine.playerController.lifeBarIconOffset.x / enemyStatemachine.playerController.graphics.transform.lossyScale.x, enemyStatemachine.playerController.lifeBarIconOffset.y / enemyStatemachine.playerController.graphics.transform.lossyScale.y, enemyStatemachine.playerController.lifeBarIconOffset.z / enemyStatemachine.playerController.graphics.transform.lossyScale.z);
		}

		// Bonuses held by the enemy move to the player last, after UI and icons are restored.
		controller.TransferBonusToOtherController (enemyStatemachine.playerController, true);
	}

	public override void ReceiveMessage (Enum enumValue, object value = null)
	{
	}

	public override bool CanExitState (string tag)
	{
		// Grabbed counts as stun here, so being grabbed also keeps the player attached.
		if (tag == "Stun" || tag == "Grabbed") 
		{
			nextStateIsStun = true;
			nextStateIsGodMode = false;
		}
		else if (tag == "GodMode")
		{
			nextStateIsStun = false;
			nextStateIsGodMode = true;
		}
		else
		{
			nextStateIsStun = false;
			nextStateIsGodMode = false;
		}
		return base.CanExitState (tag);
	}
}

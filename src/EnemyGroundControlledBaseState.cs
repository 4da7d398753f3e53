/*
 * Runs a player-controlled enemy body for a limited time, then kills it. Init caches the state
 * machine, the AI controller and the LoopAttack state. Enter sets up the player's UI and
 * grounding. UpdateState watches for the god-mode button chord and refreshes the life bar.
 * FixedUpdateState applies gravity, ground alignment and platform sticking, and counts toward
 * controlDuration; once that has passed it plays EndOfControl and calls Death when that animation
 * finishes. CanExitState records whether the next state is Stun/Grabbed or GodMode, so that Exit
 * can decide whether to hand the player back through PlayerGetOut.
 */
using System;
using UnityEngine;
using Magic.StateMachine;
using Magic.Helpers;
/// <summary>
/// EnemyGroundControlledBaseState is the root state of the player when player control an enemebase
/// </summary>
[System.Serializable]
public class EnemyGroundControlledBaseState : State {

    /// <summary>
    /// Button IDs passed to PlayerInput.GetButton; god mode needs both held together.
    /// </summary>
    const int godModeButtonL1 = 20;
    const int godModeButtonCircle = 14;

    /// <summary>
    /// how long the control state is active. The player then get back to the "normal movement" control when this duration have elasped
    /// </summary>
    public float controlDuration = 10;
    /// <summary>
    /// Speed of the character according to the player input
    /// </summary>
    public float animatorSpeed = 1f;
    public float walkAnimationSpeed = 1f;

    /// <summary>
    /// Applied to controller.CanPerformUturn in Init, and pushed again from UpdateState whenever
    /// this is false and the controller has turned it back on.
    /// </summary>
    public bool canPerformUturn = true;
    public bool resetLoopAtk;

    /// <summary>
    /// Set once the EndOfControl animation has been started, so FixedUpdateState does not restart
    /// it on every later step.
    /// </summary>
    bool startedAnimEndOfControl = false;
    /// <summary>
    /// Fixed-step seconds since Enter; it stops growing once it reaches controlDuration.
    /// </summary>
    float elapsedTime;
    EnemyGroundControlledStateMachine enemyStatemachine;
    AI2DController controller;
    /// <summary>
    /// Written by CanExitState just before a transition and read by Exit to choose between handing
    /// the player back and keeping them inside.
    /// </summary>
    bool nextStateIsStun;
    bool nextStateIsGodMode;
    EnemyGroundLoopAttackState loopState;
    /// <summary>
    /// Set to true in Enter, so a chord already held when control begins cannot trigger god mode;
    /// it turns false once either button is up, and only then does a fresh press of both buttons
    /// count.
    /// </summary>
    bool wasPushingGodModeButtons;

    public override void Init()
    {
        // Null if the machine is another type; Enter, UpdateState, Exit and PlayerGetOut all
        // dereference it.
        enemyStatemachine = StateMachine as EnemyGroundControlledStateMachine;
        controller = StateMachine.controllerAI;
        controller.CanPerformUturn = canPerformUturn;
        // Null when there is no LoopAttack state of this type; PlayerGetOut checks before using
        // it.
        loopState = StateMachine.GetState("LoopAttack") as EnemyGroundLoopAttackState;
        base.Init();
    }

    public override void Enter()
    {
        PlayerUI playerUI = PlayerUI.GetPlayerUI();
        PlayerControllerCustom player = enemyStatemachine.playerController;
        // With no player controller, none of the setup runs, including elapsedTime reset and
        // base.Enter.
        if (player)
        {
            int playerIDUI = player.GetIdPlayerUI_ID();
            playerUI.NotFullManaFx(playerIDUI);
            playerUI.UpdatePortraitSprite(controller.UIspritePortrait, playerIDUI);
            playerUI.EnablePowerUpBar(false, playerIDUI);
            playerUI.UpdatePowerUpBar(0f, playerIDUI);
            elapsedTime = 0f;
            controller.SetAnimatorSpeed(animatorSpeed);
            controller.Animator.SetFloat("WalkAnimationSpeed", walkAnimationSpeed);
            // The grounded flag is forced true before the ground component's one-off check, so the
            // first physics steps start grounded.
            controller.IsGrounded = true;
            controller.GroundCheckComp.CheckOnceGrounded();
            wasPushingGodModeButtons = true;
            base.Enter();
        }
    }

    public override void UpdateState()
    {
        base.UpdateState();
        // God mode is allowed only when it is enabled in settings, time is not paused and input
        // exists, and either PvP god mode is allowed or the current mode does not imply PvP.
        if((GlobalGameParam.singleton.canGodModeDuringPVP || !SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyPvp())
            && !PauseManager.IsTimePaused && GlobalSettingsInfo.singleton.godModeEnabled && controller.PlayerInput != null)
        {
            if(wasPushingGodModeButtons)
            {
                // This latch can only go from true to false here; once cleared it stays cleared
                // until the next Enter.
                wasPushingGodModeButtons = controller.PlayerInput.GetButton(godModeButtonL1) && controller.PlayerInput.GetButton(godModeButtonCircle);
            }
            // Returning skips the life bar and u-turn updates for this frame.
            if (!wasPushingGodModeButtons && controller.PlayerInput.GetButton(godModeButtonL1) && controller.PlayerInput.GetButton(godModeButtonCircle))
            {
                enemyStatemachine.TransitionTo("GodMode");
                return;
            }
        }
        if (controller.HealthManager && enemyStatemachine.playerController)
            PlayerUI.GetPlayerUI().UpdateLifeBar(controller.HealthManager.CurrentLife / controller.HealthManager.maxLife, enemyStatemachine.playerController.GetIdPlayerUI_ID(), enemyStatemachine.playerController);
        // Only enforces the false setting; it never restores true.
        if (!canPerformUturn && controller.CanPerformUturn)
        {
            controller.CanPerformUturn = canPerformUturn;
        }
    }

    public override void FixedUpdateState()
    {
        base.FixedUpdateState();
        bool isInGrabbedState = StateMachine.IsStateActive("Grabbed");
        // Converts a layer index into a bitmask, e.g. layer 8 becomes 256.
        int groundLayer = 1 << controller.groundLayer;
        // While grabbed, gravity, alignment and platform sticking are skipped, but the control
        // timer below still runs.
        if (!isInGrabbedState)
        {
            if (controller.handleSlopes)
                controller.HandleGravity(groundLayer);
            if (controller.alignToGround)
            {
                // Aligns when airborne, within 0.5 s of landing, moving with DesiredSpeedX above
                // 0.1, or on a platform mover; standing still on static ground for longer skips
                // it. The strength passed is 5 when the animation handler overrides forces with
                // movement, else 1.
                if 
                    (!controller.GetIsGrounded()
                    || controller.TimeSinceGrounded() < 0.5f
                    || controller.DesiredSpeedX > 0.1f
                    || controller.GroundCheckComp.isOnPlatformMover
                    )
                    Custom2DController.AlignToGround(controller, controller && controller.AnimationEventHandler && controller.AnimationEventHandler.OverrideForcesWithMovement() ? 5 : 1);
            }
            controller.StickOnMovingPlatform();
        }
        // With controlDuration 10 and a 0.02 s fixed step, this branch holds for about 500 steps;
        // an EndOfControl animation that finishes (normalized time at least 1) within that window
        // still kills the body early.
        if (elapsedTime < controlDuration)
        {
            elapsedTime += Time.fixedDeltaTime;

            if (controller.IsAnimatorStateWithTagActive("EndOfControl") && controller.GetAnimatorStateTime() >= 1f)
            {
                controller.Death();
            }
        }
        else if (!startedAnimEndOfControl && !controller.IsAnimatorStateWithTagActive("EndOfControl"))
        {
            startedAnimEndOfControl = true;
            controller.EnableInputs = false;
            controller.DesactivateDamageReceiver(true);
            controller.AnimatorPlay("EndOfControl");
        }
        else if (controller.IsAnimatorStateWithTagActive("EndOfControl") && controller.GetAnimatorStateTime() >= 1f)
        {
            controller.Death();
        }
        
        
    }

    public override void Exit()
    {
        // Moving to Stun, Grabbed or GodMode keeps the player inside; any other exit hands control
        // back, if a player controls the body.
        if (!nextStateIsStun && !nextStateIsGodMode && enemyStatemachine.playerController)
            PlayerGetOut();
        else
        {
            // Both flags end false after every Exit, whichever branch runs.
            nextStateIsStun = false;
            nextStateIsGodMode = false;
        }
        base.Exit();
    }

    /// <summary>
    /// Code that transfer the player in NPC to the Prefab of the NPC
    /// </summary>
    public void PlayerGetOut()
    {
        // Inputs are cut first so the body takes no commands during the handover.
        controller.EnableInputs = false;
        PlayerUI pUI = PlayerUI.GetPlayerUI();
        int playerUIID = enemyStatemachine.playerController.GetIdPlayerUI_ID();
        pUI.UpdateLastPortraitSprite(playerUIID);
        pUI.EnablePowerUpBar(true, playerUIID);
        // The full-mana effect is shown again if the player's power-up resource was already full.
        if (enemyStatemachine.playerController.FightP.CurrentPowerUpRessourceRatio >= 1f)
            pUI.FullManaFx(playerUIID);

        // EndOfControlNPC is sent on the body before PlayerUnspawned is sent on the player.
        EventManager.SendMessage(controller, CustomMessage.EndOfControlNPC);
        EventManager.SendMessage(enemyStatemachine.playerController, CustomMessage.PlayerUnspawned);

        //handle transfert of icon
        if (controller.ArrowIcon)
        {
            enemyStatemachine.playerController.ArrowIcon = controller.ArrowIcon;
            controller.ArrowIcon.transform.SetParent(enemyStatemachine.playerController.transform, false);
            // The offset is divided by the player's lossy scale because the icon is parented with
            // worldPositionStays false; e.g. a y offset of 2 under scale 0.5 becomes a local y of
            // 4.
            enemyStatemachine.playerController.ArrowIcon.transform.localPosition = new Vector3(enemyStatemachine.playerController.TeamIconOffset.x / enemyStatemachine.playerController.transform.lossyScale.x, enemyStatemachine.playerController.TeamIconOffset.y / enemyStatemachine.playerController.transform.lossyScale.y, enemyStatemachine.playerController.TeamIconOffset.z / enemyStatemachine.playerController.transform.lossyScale.z);
            enemyStatemachine.playerController.CheckArrowIcon();
        }
        if (controller.LifeBar)
        {
            enemyStatemachine.playerController.LifeBar = controller.LifeBar;
            // The life bar goes under the player's graphics transform, so the graphics' lossy
            // scale is used, not the root's.
            controller.LifeBar.transform.SetParent(enemyStatemachine.playerController.graphics.transform, false);
            enemyStatemachine.playerController.LifeBar.transform.localPosition = new Vector3(enemyStatemachine.playerController.lifeBarIconOffset.x / enemyStatemachine.playerController.graphics.transform.lossyScale.x, enemyStatemachine.playerController.lifeBarIconOffset.y / enemyStatemachine.playerController.graphics.transform.lossyScale.y, enemyStatemachine.playerController.lifeBarIconOffset.z / enemyStatemachine.playerController.graphics.transform.lossyScale.z);
        }

        //transfer bonus
        controller.TransferBonusToOtherController(enemyStatemachine.playerController, true);

        if(loopState != null)
        {
            // Resets the loop attack's angle as the player leaves the body.
            loopState.ResetAngle();
        }
    }

    /// <summary>
    /// No specific behaviours for receiving messages
    /// </summary>
    /// <param name="enumValue"></param>
    /// <param name="value"></param>
    public override void ReceiveMessage(Enum enumValue, object value = null)
    {
    }

    /// <summary>
    /// Called with the target tag before a transition; Grabbed is treated like Stun. The flags are
    /// written even if base refuses the exit.
    /// </summary>
    public override bool CanExitState(string tag)
    {
        if(tag == "Stun" || tag == "Grabbed")
        {
            nextStateIsStun = true;
            nextStateIsGodMode = false;
        }
        else if(tag == "GodMode")
        {
            nextStateIsStun = false;
            nextStateIsGodMode = true;
        }
        else
        {
            nextStateIsStun = false;
            nextStateIsGodMode = false;
        }
        return base.CanExitState(tag);
    }
}

/*
 * Drives a player character through a tree of named states. PlayerStateMachine_Generic builds the
 * shared tree under rootState on the first setup, and PlayerStateMachine adds dash, grab, fly,
 * control and power-up states on top of it. PlayerState_WalkRun is the "NormalMovement" state.
 * Each frame it reads input and either switches state or sets a jump flag, and the next physics
 * step uses that flag, moves the body and may switch to "StickOnWall". State_Hide removes the
 * character from play on Enter and restores it on Exit. PlayerState_BigPig_Base applies gravity
 * and ground alignment each physics step and may switch to "Transform". All of these states act on
 * the one PlayerControllerCustom held by the machine.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Magic;
using Magic.StateMachine;
using Magic.Helpers;
using Rewired;

#region Generic
#region BaseState
/// <summary>
/// Ground movement state. UpdateState runs GetInputs, and a false result means an action or
/// transition was taken, so base.UpdateState is skipped for that frame. Jumps requested in
/// UpdateState are carried out in FixedUpdateState through jumpNextFixedUpdate.
/// </summary>
[Serializable]
public class PlayerState_WalkRun : State
{
    #region Parameters
    /// <summary>
    /// Seconds given to dashTimer. A dash may start only when the timer has elapsed or has never
    /// started.
    /// </summary>
    public float dashCooldown = 0.5f;
    /// <summary>
    /// Compared squared against the 2D offset to each enemy, so 10 gives a limit of 100 on
    /// sqrMagnitude.
    /// </summary>
    public float maxControlEnemyDistance = 10;

    /// <summary>
    /// Bounds of the random idle delay. It is drawn in Init and drawn again on the
    /// StopIdleWaitingAnim message.
    /// </summary>
    public float minTimeBeforeWaitingAnim = 5;
    public float maxTimeBeforeWaitingAnim = 10;
    /// <summary>
    /// Seconds of standing still, counted in fixed steps, before the waiting idle animation starts.
    /// </summary>
    float effectiveWaitBeforeWaitIdleAnim;

    /// <summary>
    /// Threshold on GetAnimatorStateTime while a "Jump"-tagged animator state plays. Below it,
    /// sticking to a wall is refused.
    /// </summary>
    public float minJumpAnimTimeToStickOnWall = .9f;

    /// <summary>
    /// When true, a jump is requested on the jumpRelease input instead of the jump press.
    /// </summary>
    public bool jumpOnReleaseButton;
    /// <summary>
    /// When true, the first Enter after Init turns controller inputs off while the birth animation
    /// plays.
    /// </summary>
    public bool disableInputWaitForEndOfBirthAnim;
    
    /// <summary>
    /// Set by GetInputs during Update and cleared by FixedUpdateState after it is handled. Exit
    /// also clears it, so a request left pending does not fire on a later entry.
    /// </summary>
    public bool jumpNextFixedUpdate { get; set; }

    PlayerStateMachine_Generic playerStatemachine;
    Magic.Helpers.MagicTimer dashTimer;
    /// <summary>
    /// Seconds since the player stopped moving. UpdateWaiting resets it on movement, and so does
    /// the StopIdleWaitingAnim message.
    /// </summary>
    float timeSinceNotMoving;
    /// <summary>
    /// Blocks a dash until the dash stick and the dash button have been released. A stick held from
    /// a previous dash therefore cannot chain into a new one.
    /// </summary>
    bool needToResetStickForNewDash = true;
    /// <summary>
    /// Bitmask of the controller's ground layer plus "OnlyPlayerGround", passed to NormalMovement.
    /// </summary>
    int layerGround;
    #endregion

    public override void Init()
    {
        // The cast throws if the owning machine is not a PlayerStateMachine_Generic.
        playerStatemachine = (PlayerStateMachine_Generic)StateMachine;
        dashTimer = MagicTimer.Init(playerStatemachine, dashCooldown, true, dashTimer);
        // The float overload of Random.Range can return any value between the two bounds, for
        // example 7.3 for bounds 5 and 10.
        effectiveWaitBeforeWaitIdleAnim = UnityEngine.Random.Range(minTimeBeforeWaitingAnim, maxTimeBeforeWaitingAnim);
        // One bit per layer. For example, ground layer 8 and an "OnlyPlayerGround" layer of 9 give
        // 256 | 512 = 768.
        layerGround = ((1 << playerStatemachine.controller.groundLayer) | (1 << LayerMask.NameToLayer("OnlyPlayerGround")));
        // Arms the birth animation, so only the first Enter after each Init plays it.
        playBirthAnim = true;

        base.Init();
    }

    #region Enter
    public override void Enter()
    {
        // Each entry requires the dash input to be released first, so a dash held during the
        // previous state does not fire at once.
        needToResetStickForNewDash = true;

        playerStatemachine.controller.CanPerformUturn = true;
        playerStatemachine.controller.CanFlipCharacter = true;
        timeSinceNotMoving = 0;

        if (playBirthAnim)
        {
            // Cleared before playing, so later entries skip the birth animation until Init runs
            // again.
            playBirthAnim = false;

            if (disableInputWaitForEndOfBirthAnim)
            {
                playerStatemachine.controller.EnableInputs = false;
            }

            // Plays only when an Animator exists and its GameObject is active in the hierarchy.
            if (playerStatemachine.controller.Animator && playerStatemachine.controller.Animator.gameObject.activeInHierarchy)
            {
                playerStatemachine.controller.AnimatorPlay("Birth");
            }
        }

        // Accepts the first jump press in this state without waiting for a release.
        jumpReleasedSinceLastOne = true;

        base.Enter();
    }
    #endregion

    #region UpdateState
    public override void UpdateState()
    {
        // These calls run every frame before input handling, even when inputs are refused.
        playerStatemachine.controller.UpdateChargedJump();
        playerStatemachine.controller.Fight.AttackColliderOff();
        playerStatemachine.controller.UpdateJump();

        playerStatemachine.controller.UnderWorldSoulSpecificBehavior(timeSinceInState);

        // A false result means GetInputs acted or requested a jump this frame.
        if (!GetInputs()) return;

        base.UpdateState();
    }

    /// <summary>
    /// Prunes LastNearlyDeadEnemy in place. Null entries and entries that can no longer be
    /// controlled are dropped silently. While the player is grounded, in-range entries get
    /// ControllerNear and stay. Out-of-range entries, and every entry while airborne, get
    /// ControllerFar and are dropped. The result is the index of the last kept entry in list order,
    /// since enemies are not compared with each other. It is -1 when the list is empty, null,
    /// control is off or nothing stays in range.
    /// </summary>
    public int NearlyDeadEnemyCheck()
    {
        if (playerStatemachine.controller.CanControlEnemy && playerStatemachine.controller.LastNearlyDeadEnemy != null && playerStatemachine.controller.LastNearlyDeadEnemy.Count > 0)
        {
            int nearestEnemyIndex = -1;

            for (int i = 0; i < playerStatemachine.controller.LastNearlyDeadEnemy.Count; i++)
            {
                if (playerStatemachine.controller.LastNearlyDeadEnemy[i] == null || !playerStatemachine.controller.LastNearlyDeadEnemy[i].CanBeCurrentlyControlledByPlayer)
                {
                    playerStatemachine.controller.LastNearlyDeadEnemy.RemoveAt(i);
                    // Stepping back after RemoveAt makes the element that shifted into slot i be
                    // examined. For example, removing index 2 from [a,b,c,d] moves d to index 2.
                    i--;
                }
                else if (playerStatemachine.controller.GetIsGrounded() 
                        && ((Vector2)(playerStatemachine.controller.LastNearlyDeadEnemy[i].transform.position - playerStatemachine.controller.transform.position)).sqrMagnitude < (maxControlEnemyDistance * maxControlEnemyDistance))
                {
                    // Sent on every call, so it repeats each frame while the enemy stays in range.
                    playerStatemachine.controller.LastNearlyDeadEnemy[i].stateMachine.SendMessageToStateMachine(EnemyStateMachineMessage.ControllerNear, playerStatemachine.controller);
                    nearestEnemyIndex = i;
                }
                else
                {
                    playerStatemachine.controller.LastNearlyDeadEnemy[i].stateMachine.SendMessageToStateMachine(EnemyStateMachineMessage.ControllerFar, playerStatemachine.controller);
                    playerStatemachine.controller.LastNearlyDeadEnemy.RemoveAt(i);
                    i--;
                }
            }

            // Later kept entries overwrite earlier ones, so this is the last in-range index.
            return nearestEnemyIndex;
        }

        return -1;
    }
    #endregion

    #region FixedUpdateState
    /// <summary>
    /// Order per physics step: the pending jump (wall jump or normal jump), then input filtering,
    /// movement and idle animation, then the wall refresh countdown and a possible switch to
    /// "StickOnWall".
    /// </summary>
    public override void FixedUpdateState()
    {
        #region Parameters
        //jump
        if (jumpNextFixedUpdate)
        {
            // Wall contacts are refreshed before the wall-jump decision reads WallFront and
            // WallBack.
            playerStatemachine.controller.RefreshWalls();

            bool dirOtherSideOfWall = DirOtherSideOfWall();
            bool wallJumpPerformed = false;

            if (isActive) //prevent a bug where the player can perform a wall jump with no wall 
            {
                // Second argument to the wall jump's PerformJump: 0 while the underworld soul
                // glides, otherwise 2.
                int notGliding = playerStatemachine.controller.underworldSoul && playerStatemachine.controller.underworldSoul.gliding ? 0 : 2;

                // A wall jump needs the player airborne and touching a front or back wall whose
                // component lacks the "NoEasyWallJump" tag.
                if (!playerStatemachine.controller.GetIsGrounded()
                    && ((playerStatemachine.controller.WallFront && playerStatemachine.controller.WallFrontComp 
                            && !playerStatemachine.controller.WallFrontComp.ContainsTag("NoEasyWallJump")) 
                        || (playerStatemachine.controller.WallBack && playerStatemachine.controller.WallBackComp 
                            && !playerStatemachine.controller.WallBackComp.ContainsTag("NoEasyWallJump"))))
                {
                    // Each wall jump below sets NoCanFlipTime to .25. Larger values block both the
                    // wall jump and the normal jump further down.
                    if (playerStatemachine.controller.NoCanFlipTime <= .25f)
                    {
                        // The wall jump is skipped while already in jump index 1, unless the stick
                        // points away from the wall.
                        if ((!playerStatemachine.controller.IsJumping || playerStatemachine.controller.jumpIndex != 1) || dirOtherSideOfWall)
                        {
                            // A wall jump replaces the normal jump when no air jumps remain, when
                            // already in "StickOnWall", or when the stick points away from the
                            // wall.
                            if (playerStatemachine.controller.AvailableJumps <= 0 || playerStatemachine.IsStateActive("StickOnWall") || dirOtherSideOfWall)
                            {
                                // With the wall behind, the jump follows the facing direction.
                                // With the wall in front, the jump goes the opposite way and the
                                // character is flipped to face away from the wall.
                                if (playerStatemachine.controller.WallBack)
                                {
                                    playerStatemachine.controller.JumpWallDirection = playerStatemachine.controller.GetSpriteDirection();
                                }
                                else
                                {
                                    playerStatemachine.controller.JumpWallDirection = -playerStatemachine.controller.GetSpriteDirection();
                                    playerStatemachine.controller.FlipCharacter(true);
                                }
                                
                                SaveManager.GetSavedData().savedGameValues.IncreaseWallJumpCount(playerStatemachine.controller);
                                playerStatemachine.controller.NoCanFlipTime = .25f;
                                playerStatemachine.controller.NoUturnTime = 0.5f;

                                playerStatemachine.controller.PerformJump(2, notGliding);

                                playerStatemachine.controller.wallJumpDoneSinceLastGrounded = true;
                                wallJumpPerformed = true;
                            }
                        }
                    }
                }
                // Normal jump when the wall-jump path was not taken. It is still blocked while
                // NoCanFlipTime is above .25.
                if (!wallJumpPerformed && playerStatemachine.controller.NoCanFlipTime <= .25f)
                {
                    playerStatemachine.controller.PerformJump();
                }
            }

            // Cleared even when the state is inactive, so the request never survives into a later
            // step. It also forces a jumpHold release before the next jump.
            jumpReleasedSinceLastOne = false;
            jumpNextFixedUpdate = false;
        }

        bool ejectedCannotMove = GetIsEjectedCannotMove();

        // Inputs count as 0 while time is paused or the pause menu is open.
        float dirX = ((!PauseManager.IsTimePaused && !PlayerUI.IsPauseMenuShown)) ? playerStatemachine.controller.inputHandler.data.horizontal : 0f;
        float dirVertInput = ((!PauseManager.IsTimePaused && !PlayerUI.IsPauseMenuShown)) ? playerStatemachine.controller.inputHandler.data.vertical : 0f;

        // Under the reverse-gravity rule, and without the inverted-input option, horizontal input
        // is mirrored while walking on the roof. For example, 0.8 becomes -0.8.
        if (SingletonNoEdit<SpecialRules>.singleton.IsRuleActive(SpecialRules.RuleType.ReverseGravitySpecialRule) && !GlobalGameParam.singleton.inversedInputInInvGrav)
            if (playerStatemachine.controller.WalkOnRoof())
                dirX *= -1f;

        // With inputs disabled there is no horizontal movement. While ejected and unable to move,
        // the mesh keeps its facing.
        if (!playerStatemachine.controller.EnableInputs)
        {
            dirX = 0f;
        }
        else if (!ejectedCannotMove)
        {
            playerStatemachine.controller.MeshDirectionChoose(dirX); //flip the sprite/mesh
        }
        
        // For example, vertical -0.9 with horizontal 0.3 gives dirX 0, while horizontal 0.6 is
        // kept.
        if (dirVertInput < -0.5f || dirVertInput > 0.5f) //if user wants to go full down or up (stairs and ladder)
        {
            if (Mathf.Abs(dirX) < 0.5f) //and he hasn't chosen a direction on horizontal axis
            {
                dirX = 0; //don't move horizontally
            }
        }

        // Rebuilt every physics step, so a change to groundLayer applies from the next step.
        layerGround = ((1 << playerStatemachine.controller.groundLayer) | (1 << LayerMask.NameToLayer("OnlyPlayerGround")));

        #endregion

        //movement management
        playerStatemachine.controller.NormalMovement(dirX, layerGround, ejectedCannotMove); //move on horizontal and vertical axis

        UpdateWaiting();

        // NextNeedRefreshWall counts fixed steps down. For example, 3 goes to 2 and then 1, and at
        // 1 the walls are refreshed and the counter becomes 0. The wall-stick check runs only when
        // the counter is already 0.
        if (playerStatemachine.controller.NextNeedRefreshWall >= 2) //if next need refresh is not 1 or 0
        {
            playerStatemachine.controller.NextNeedRefreshWall--;
        }
        else if (playerStatemachine.controller.NextNeedRefreshWall == 1) //if he need to refresh
        {
            playerStatemachine.controller.NextNeedRefreshWall = 0;
            playerStatemachine.controller.RefreshWalls();
        }
        else //if next need refresh is already 0
        {
            // Sticking to a wall needs no stick cooldown, no push, an airborne player and a firm
            // horizontal input above 0.5.
            if (playerStatemachine.controller.NoStickOnWall <= 0 && !playerStatemachine.controller.Pushed
                && !playerStatemachine.controller.GetIsGrounded() && Mathf.Abs(dirX) > 0.5f) //peut attacher un mur
            {
                // The stick must point into the wall: along the facing direction for a front wall,
                // against it for a back wall.
                if ((playerStatemachine.controller.WallFront && Mathf.Sign(dirX) == playerStatemachine.controller.GetSpriteDirection())
                    || (playerStatemachine.controller.WallBack && Mathf.Sign(dirX) != playerStatemachine.controller.GetSpriteDirection()))
                {
                    // The player must be falling, which means a negative y velocity, or a positive
                    // one under reverse gravity. The player must also not be jumping, not be in
                    // "WallFront_Grounded", be past minJumpAnimTimeToStickOnWall of any jump
                    // animation, and not be in a hit animation.
                    if ((SingletonNoEdit<SpecialRules>.singleton.IsRuleActive(SpecialRules.RuleType.ReverseGravitySpecialRule) ? playerStatemachine.controller.RigidB2D.velocity.y > 0f : playerStatemachine.controller.RigidB2D.velocity.y < 0f) && !playerStatemachine.controller.IsJumping && !playerStatemachine.controller.IsAnimatorStateWithNameActive("WallFront_Grounded")
                        && (!playerStatemachine.controller.IsAnimatorStateWithTagActive("Jump") || playerStatemachine.controller.GetAnimatorStateTime() > minJumpAnimTimeToStickOnWall)
                        && !playerStatemachine.controller.IsAnimatorStateWithTagActive("Hit"))
                    {
                        playerStatemachine.TransitionTo("StickOnWall");
                        // Returning skips base.FixedUpdateState on the step that changes state.
                        return;
                    }
                }
            }
        }

        base.FixedUpdateState();
    }
    #endregion

    #region Tools
    /// <summary>
    /// True when the stick points away from the touched wall; within a 0.3 dead zone it is false.
    /// For example, facing +1 against WallFront with a stick of -0.8 gives a sign of -1, which
    /// differs from +1, so the result is true. Under reverse gravity the two comparisons are
    /// swapped.
    /// </summary>
    bool DirOtherSideOfWall()
    {
        float curDirX = playerStatemachine.controller.inputHandler.GetAxisInputValue(InputType.horizontal);

        float signCurDirX = Mathf.Sign(curDirX);

        if (Mathf.Abs(curDirX) < 0.3f)
        {
            return false;
        }

        if (SingletonNoEdit<SpecialRules>.singleton.IsRuleActive(SpecialRules.RuleType.ReverseGravitySpecialRule))
        {
            return (playerStatemachine.controller.WallFront && signCurDirX == playerStatemachine.controller.GetSpriteDirection())
                    || (playerStatemachine.controller.WallBack && signCurDirX != playerStatemachine.controller.GetSpriteDirection());
        }

        return (playerStatemachine.controller.WallFront && signCurDirX != playerStatemachine.controller.GetSpriteDirection())
            || (playerStatemachine.controller.WallBack && signCurDirX == playerStatemachine.controller.GetSpriteDirection());
    }

    /// <summary>
    /// Active only when ejectedPlayersCannotMoveRatio is below 1. It is true while ejected, during
    /// "FallingHit", or during "LandingHit" before animRatioCanMoveAgainEjected, except when
    /// "Thrown" is active.
    /// </summary>
    bool GetIsEjectedCannotMove()
    {
        return GlobalGameParam.singleton.ejectedPlayersCannotMoveRatio < 1 
            && ((playerStatemachine.controller.Ejected 
                || (playerStatemachine.controller.IsAnimatorStateWithNameActive("LandingHit") && playerStatemachine.controller.GetAnimatorStateTime() < GlobalGameParam.singleton.animRatioCanMoveAgainEjected)
                || playerStatemachine.controller.IsAnimatorStateWithNameActive("FallingHit"))
            && !playerStatemachine.controller.stateMachine.IsStateActive("Thrown"));
    }

    /// <summary>
    /// Set while a power-up input is held. The frame on which every power-up input is released is
    /// consumed without any other action.
    /// </summary>
    bool holdPowerUpButton = false;
    /// <summary>
    /// Latch that makes the special attack fire once per press. The release frame is consumed.
    /// </summary>
    bool holdSpecialAttackButtons = false;
    /// <summary>
    /// Requires jumpHold to be released between jumps. FixedUpdateState clears it after each jump
    /// request and GetInputs sets it again on release.
    /// </summary>
    bool jumpReleasedSinceLastOne = true;
    bool playBirthAnim = true;

    /// <summary>
    /// Checks inputs in priority order, and the first one that acts returns false. The order is
    /// one-way platform drop, attack, heavy attack, power-up release, special attack, jump, dash,
    /// fly mode and grab or control. It returns true when nothing acted, and also when the gate
    /// fails: no player component, dead, paused, inputs off, stunned by the last hit, or grabbed.
    /// </summary>
    bool GetInputs()
    {
        if (playerStatemachine.controllerPlayer && !playerStatemachine.controllerPlayer.IsDead && !PauseManager.IsTimePaused && !PlayerUI.IsPauseMenuShown
            && playerStatemachine.controller.EnableInputs && !playerStatemachine.controllerPlayer.LastHitWasStun && !playerStatemachine.controller.stateMachine.IsStateActive("Grabbed"))
        {
            bool ejectedCannotMove = GetIsEjectedCannotMove();

            if (!ejectedCannotMove)
            {
                //Pass through platform
                if (playerStatemachine.controller.inputHandler.GetInputValue(InputType.jumpHold) 
                    && ((playerStatemachine.controller.inputHandler.data.vertical < -0.7f && !SingletonNoEdit<SpecialRules>.singleton.IsRuleActive(SpecialRules.RuleType.ReverseGravitySpecialRule))|| (SingletonNoEdit<SpecialRules>.singleton.IsRuleActive(SpecialRules.RuleType.ReverseGravitySpecialRule) && playerStatemachine.controller.inputHandler.data.vertical > 0.7f))
                    && playerStatemachine.controller.IsAbilityAvailable(AbilityType.FallFromOneWay)
                    && playerStatemachine.controller.IsGrounded 
                    && playerStatemachine.controller.GroundCheckComp.isOnOneWay)
                {
                    playerStatemachine.controllerPlayer.FallFromOnWayPlatform();

                    // Online, the drop is replayed on the other clients through an RPC.
                    if (PlayerNetSpawner.isOnline)
                    {
                        playerStatemachine.controllerPlayer.MyPhotonView.RPC("FallFromOneWayPlatformRPC", PhotonTargets.Others);
                    }

                    return false;
                }
            
                //Attack melée
                if (playerStatemachine.controller.inputHandler.GetInputValue(InputType.attack) && !PauseManager.IsTimePaused && playerStatemachine.controller.PVPCanMoveHit)
                {
                    playerStatemachine.controller.FightP.PerformAttack();

                    return false;
                }
                else if (playerStatemachine.controller.FightP.CanPerformHeavyAttack())
                {
                    playerStatemachine.controller.FightP.PerformAttack(false, true);

                    return false;
                }
                
                //Powerup
                if (playerStatemachine.controller.inputHandler.GetInputPowerUpHold())
                {
                    holdPowerUpButton = true;
                }
                else
                {
                    // Consumes only the frame on which no power-up input remains.
                    if (holdPowerUpButton && !playerStatemachine.controller.inputHandler.GetAtLeastOneInputPowerUp())
                    {
                        holdPowerUpButton = false;
                        return false;
                    }
                }

                if (GlobalGameParam.singleton.chargedAttackAvailable)
                {
                    //SpecialAttack
                    if (!holdSpecialAttackButtons && playerStatemachine.controller.inputHandler.GetInputChargedAttackHold()
                        && !playerStatemachine.controller.IsJumping && playerStatemachine.controller.IsGrounded && !playerStatemachine.controller.IsAnimatorStateWithNameActive("ReleaseSpecialAttack"))
                    {
                        holdSpecialAttackButtons = true;
                        playerStatemachine.controller.FightP.PerformSpecialAttack();
                        return false;
                    }
                    else if (holdSpecialAttackButtons && !playerStatemachine.controller.inputHandler.GetInputChargedAttackHold())
                    {
                        holdSpecialAttackButtons = false;
                        return false;
                    }
                }
            }

            // Lets an airborne player beside a wall request a jump with no jumps left, so that
            // FixedUpdateState can choose a wall jump.
            bool wallBackFront = !playerStatemachine.controller.GetIsGrounded() && (playerStatemachine.controller.WallFront || playerStatemachine.controller.WallBack);
            
            if ((playerStatemachine.controller.inputHandler.GetInputValue(InputType.jump) && !jumpOnReleaseButton)
                || (playerStatemachine.controller.inputHandler.GetInputValue(InputType.jumpRelease) && jumpOnReleaseButton))
            {
                // AI-driven players skip the release requirement.
                if ((jumpReleasedSinceLastOne || playerStatemachine.controller.GetIsPlayerIA())
                    && (playerStatemachine.controller.IsGrounded || playerStatemachine.controller.AvailableJumps > 0 || wallBackFront))
                {
                    jumpNextFixedUpdate = true;
                    return false;
                }
            }

            if (!jumpReleasedSinceLastOne && !playerStatemachine.controller.inputHandler.GetInputValue(InputType.jumpHold))
            {
                jumpReleasedSinceLastOne = true;
            }
            
            //dash
            float dirDash = playerStatemachine.controller.inputHandler.data.dash;
            float dirVertDash = playerStatemachine.controller.inputHandler.data.verticalDash;

            // The dash re-arms below 0.65 of |x|+|y| and triggers above 0.8, so small stick wobble
            // cannot chain dashes. For example, 0.5+0.1 re-arms and 0.6+0.3 triggers.
            if (needToResetStickForNewDash 
                && Mathf.Abs(dirDash) + Mathf.Abs(dirVertDash) < 0.65f
                && !playerStatemachine.controller.inputHandler.GetInputValue(InputType.dashButton))
            {
                needToResetStickForNewDash = false;
            }

            // Dashes are blocked while a power-up input is held.
            if (!holdPowerUpButton
                && (Mathf.Abs(dirDash) + Mathf.Abs(dirVertDash) > 0.8f || playerStatemachine.controller.inputHandler.GetInputValue(InputType.dashButton))) //try to perform dash
            {
                if (playerStatemachine.controller.CanDash() //dash cond
                    && !needToResetStickForNewDash) // dash is released since last one
                {
                    // The dashResetTimer message resets this cooldown through ReceiveMessage.
                    if (dashTimer.IsElapsed() || !dashTimer.IsTimerStarted()) // cooldown time
                    {
                        playerStatemachine.TransitionTo("Dash");
                        return false;
                    }
                }
            }

            //useControl
            if (playerStatemachine.controller.inputHandler.GetInputValue(InputType.controlledAction))
            {
                // Without the AlwaysFlyMode rule, CanEnterFlyMode is cleared, so the check below
                // fails. With the rule, MaxFlyModeTime 0 makes the time condition pass, so
                // "FlyMode" is always entered.
                if (!SingletonNoEdit<SpecialRules>.singleton.IsRuleActive(SpecialRules.RuleType.AlwaysFlyMode))
                {
                    playerStatemachine.controller.CanEnterFlyMode = false;
                }
                else
                {
                    playerStatemachine.controller.MaxFlyModeTime = 0;
                    playerStatemachine.controller.CanEnterFlyMode = true;
                }
                
                if (playerStatemachine.controller.CanEnterFlyMode && (playerStatemachine.controller.FlyModeRemainingTime > 0 || playerStatemachine.controller.MaxFlyModeTime <= 0))
                {
                    playerStatemachine.TransitionTo("FlyMode");
                    return false;
                }
            }

            //Control NPC

            int nearestEnemyIndex = playerStatemachine.controller.isTransformation ? -1 : NearlyDeadEnemyCheck();

            //grab
            if (playerStatemachine.controller.inputHandler.GetInputValue(InputType.grab) && !SingletonNoEdit<SpecialRules>.singleton.IsRuleActive(SpecialRules.RuleType.PlayerSubtype) && !ejectedCannotMove && !playerStatemachine.controller.isTransformation
                && playerStatemachine.controller.IsGrounded && !GlobalParam.GlobalGameParam.demoCut)
            {
                // Control of an enemy comes before a plain grab and needs the player inside the
                // camera view. The enemy's control flag is cleared first so it cannot be taken
                // again, and the enemy is passed as the parameter for the "Control" transition.
                if (SingletonNoEdit<PlayerCamera>.singleton.IsInCamera(playerStatemachine.controller.GetTransformPosition()) && nearestEnemyIndex != -1 && playerStatemachine.controller.gameObject.activeInHierarchy
                    && playerStatemachine.controller.LastNearlyDeadEnemy[nearestEnemyIndex].CanBeCurrentlyControlledByPlayer)
                {
                    playerStatemachine.controller.LastNearlyDeadEnemy[nearestEnemyIndex].CanBeCurrentlyControlledByPlayer = false;
                    playerStatemachine.TransitionTo("Control", playerStatemachine.controller.LastNearlyDeadEnemy[nearestEnemyIndex]);
                    return false;
                }

                HardwareControllerAndInfo curPlayerComponent = PlayerNetSpawner.GetHardWareFromPlayer(playerStatemachine.controller);

                // Otherwise "GrabIdle" is entered when the Grab ability is available and the
                // player's subtype is not Child.
                if (playerStatemachine.controller.IsAbilityAvailable(AbilityType.Grab) && curPlayerComponent.playerSubTypeIndex != PlayerSubType.Child)
                {
                    playerStatemachine.TransitionTo("GrabIdle");
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Applies only to the normal, waiting and sliding idle types. Movement, being airborne, or
    /// sliding on ground that is not slippy resets the idle timer. It then selects sliding
    /// (parameter 4) when slippy ground and |vx| of at least 5 allow it, and normal (0) otherwise.
    /// When standing still, a slide ends below |vx| 5, and otherwise the timer grows outside
    /// cinematics until waiting (3) is selected.
    /// </summary>
    void UpdateWaiting()
    {
        if (playerStatemachine.controller.IdleType == IdleType.normal
            || playerStatemachine.controller.IdleType == IdleType.waiting
            || playerStatemachine.controller.IdleType == IdleType.sliding
            )
        {
            if (playerStatemachine.controller.DesiredSpeedX > 0.1f
                || !playerStatemachine.controller.IsGrounded
                || (playerStatemachine.controller.IsGrounded 
                && playerStatemachine.controller.IdleType == IdleType.sliding 
                && !playerStatemachine.controller.LastGroundWasSlippy))
            {
                timeSinceNotMoving = 0;

                if (playerStatemachine.controller.LastGroundWasSlippy)
                {
                    if (Mathf.Abs(playerStatemachine.controller.RigidB2D.velocity.x) >= 5)
                    {
                        playerStatemachine.controller.IdleType = IdleType.sliding;
                        playerStatemachine.controller.IdleTypeAnimParam = 4;
                    }
                    else
                    {
                        playerStatemachine.controller.IdleType = IdleType.normal;
                        playerStatemachine.controller.IdleTypeAnimParam = 0;
                    }
                }
                else
                {
                    playerStatemachine.controller.IdleType = IdleType.normal;
                    playerStatemachine.controller.IdleTypeAnimParam = 0;
                }
            }
            else
            {
                if (playerStatemachine.controller.IdleType == IdleType.sliding)
                {
                    if (Mathf.Abs(playerStatemachine.controller.RigidB2D.velocity.x) < 5)
                    {
                        playerStatemachine.controller.IdleType = IdleType.normal;
                        playerStatemachine.controller.IdleTypeAnimParam = 0;
                        return;
                    }
                }
                
                if (!CinematicManager.isInCinematic)
                {
                    timeSinceNotMoving += Time.fixedDeltaTime;
                    if (timeSinceNotMoving > effectiveWaitBeforeWaitIdleAnim)
                    {
                        if (playerStatemachine.controller.IdleType != IdleType.waiting)
                        {
                            // The integer overload excludes the upper bound, so an IdleAnimCount
                            // of 3 picks 0, 1 or 2. The index is drawn only when waiting starts.
                            playerStatemachine.controller.Animator.SetFloat("IdleWaitingIndex", UnityEngine.Random.Range(0, playerStatemachine.controller.IdleAnimCount));
                        }

                        playerStatemachine.controller.IdleType = IdleType.waiting;
                        playerStatemachine.controller.IdleTypeAnimParam = 3;
                    }
                }
            }
        }
    }
    #endregion

    #region Exit
    public override void Exit()
    {
        jumpNextFixedUpdate = false;
        base.Exit();
    }
    #endregion

    #region Message
    /// <summary>
    /// dashResetTimer clears the dash cooldown. StopIdleWaitingAnim restarts the idle count with a
    /// newly drawn delay. Other values only reach the base, which always receives null as the
    /// value.
    /// </summary>
    public override void ReceiveMessage(Enum enumValue, object value = null)
    {
        switch ((PlayerStateMachineMessage)enumValue)
        {
            case PlayerStateMachineMessage.dashResetTimer:
                dashTimer.ResetTimer();
                break;
            case PlayerStateMachineMessage.StopIdleWaitingAnim:
                timeSinceNotMoving = 0;
                effectiveWaitBeforeWaitIdleAnim = UnityEngine.Random.Range(minTimeBeforeWaitingAnim, maxTimeBeforeWaitingAnim);
                break;
        }

        base.ReceiveMessage(enumValue, null);
    }

    public override bool TransitionOverride(string tag)
    {
        // The requested tag is ignored and an empty tag is passed on.
        return base.TransitionOverride("");
    }
    #endregion

    public override void GetTransitionParam(object param)
    {
        base.GetTransitionParam(param);
    }

    #region AI

    public override void FixedUpdatePlayerIAState()
    {
        // The AI movement behavior runs before the base AI step.
        playerStatemachine.controller.playerAI.NormalAIBehavior(true);

        base.FixedUpdatePlayerIAState();
    }

    #endregion
}
#endregion
#endregion

#region Player Statemachine
/// <summary>
/// Full player machine. It adds to the shared tree and syncs grab aiming over Photon.
/// </summary>
public class PlayerStateMachine : PlayerStateMachine_Generic, IFxReferences, IPunObservable
{
    #region Parameters
    /// <summary>
    /// Its FxReferences are exposed as the machine's FxReferences.
    /// </summary>
    public PlayerState_Attack attack = new PlayerState_Attack();
    PlayerState_GrabKill grabKill = new PlayerState_GrabKill();

    /// <summary>
    /// Not created here and must be set before DoItOnlyOnce, which reads its dash settings.
    /// </summary>
    public PlayerState_Dash dash;
    /// <summary>
    /// Separate instance whose dash settings are copied from dash in DoItOnlyOnce.
    /// </summary>
    public PlayerState_Dash slideDash = new PlayerState_Dash();
    public PlayerState_StickOnWall stickOnWall;
    public PlayerState_GrabCorner grabCorner;
    public PlayerState_GrabIdle grabIdle;
    public PlayerState_Grab grab;
    public PlayerState_GrabRun grabRun;
    public PlayerState_PowerUp powerUp;
    public PlayerState_ControlNPC controlNPC;
    public PlayerState_Grabbed_NeedInput grabedInputNeeded;
    public PlayerState_ChoosePlayer choosePlayer;
    public PlayerState_FlyMode flyMode;
    #endregion

    public override List<string> FxReferences { get { return attack.FxReferences; } }

    #region Init

    public override void DoItOnlyOnce()
    {
        // The base call runs first because it creates the baseState, normalBehavior and slide
        // nodes used below.
        base.DoItOnlyOnce();
        if (controller == null)
        {
            controller = GetComponent<PlayerControllerCustom>();
        }

        rootState.AddChild(flyMode, "FlyMode");
        rootState.AddChild(controlNPC, "Control");

        baseState.AddChild(powerUp, "PowerUp");

        normalBehavior.AddChild(grab, "Grab");
        normalBehavior.AddChild(dash, "Dash");
        normalBehavior.AddChild(attack, "Attack");
        normalBehavior.AddChild(stickOnWall, "StickOnWall");
        normalBehavior.AddChild(grabCorner, "GrabCorner");
        normalBehavior.AddChild(grabedInputNeeded, "GrabbedInputNeeded");
        normalBehavior.AddChild(choosePlayer, "ChangePlayer");

        // GrabIdle is nested under Grab.
        grab.AddChild(grabIdle, "GrabIdle");

        slideDash.dashDuration = dash.dashDuration;
        // Built from dash's keyframes, so the slide dash gets a curve of its own rather than
        // sharing dash's curve object.
        slideDash.dashForceXDuringTime = new AnimationCurve(dash.dashForceXDuringTime.keys);
        slideDash.airDashDuration = dash.airDashDuration;
        slideDash.airDashForceXDuringTime = new AnimationCurve(dash.airDashForceXDuringTime.keys);
        slideDash.animDriven = dash.animDriven;
        slide.AddChild(slideDash, "SlideDash");
    }

    public override void ResetStateMachine()
    {
        base.ResetStateMachine();
        // After a reset the machine starts in "NormalMovement", the walkRun state.
        InitStateMachine("NormalMovement");
    }
    #endregion

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        //syncing grabIdle with other players
        if (grabIdle.isActive)
        {
            if (grabIdle.aimingBehavior)
            {
                grabIdle.OnlineSyncAimingUI(stream);
            }
        }
    }

    /// <summary>
    /// The PunRPC attribute lets Photon invoke this transition remotely. It only forwards to the
    /// base.
    /// </summary>
    [PunRPC]
    public override void EffectiveTransitionToPunRPC(string tagParam, object param = null, bool force = false)
    {
        base.EffectiveTransitionToPunRPC(tagParam, param, force);
    }
}
#endregion

#region Generic
#region NoState
/// <summary>
/// Shared state tree for player characters. States created with new are built here, and the public
/// ones must be assigned before DoItOnlyOnce adds them.
/// </summary>
public class PlayerStateMachine_Generic : StateMachine
{
    [HideInInspector]
    public PlayerControllerCustom controller;

    #region Parameters
    protected State_Hide hide = new State_Hide();
    protected PlayerState_BaseState baseState = new PlayerState_BaseState();
    protected PlayerState_FastRunTransition fastRunTransition = new PlayerState_FastRunTransition();
    protected PlayerState_NormalBehaviorState normalBehavior = new PlayerState_NormalBehaviorState();
    protected PlayerState_DisableTemporarily disableTemporarily = new PlayerState_DisableTemporarily();
    protected PlayerState_Stun stun = new PlayerState_Stun();
    protected PlayerState_Trapped trapped = new PlayerState_Trapped();
    protected PlayerState_LD_Specific ld_Spec = new PlayerState_LD_Specific();
    protected PlayerState_GodMode godMode = new PlayerState_GodMode();
    protected PlayerState_Puppet puppetMode = new PlayerState_Puppet();
    protected PlayerState_SlowMoHit slowMoHit = new PlayerState_SlowMoHit();

    public PlayerState_Thrown thrown;
    public PlayerState_WalkRun walkRun;
    public PlayerState_Slide slide;
    public PlayerState_Transformation transformation;
    public PlayerState_GhostMode ghost;
    public PlayerState_Dead dead;
    public PlayerState_Grabbed grabbed;
    #endregion

    /// <summary>
    /// The feet: the body's position, which the visual center offset lies above.
    /// </summary>
    public Vector2 FootPos { get { return controller.GetPosition(); } }

    /// <summary>
    /// Length of the ground raycasts, the same as the player's movement uses (raycastDist 10).
    /// </summary>
    public float GetRaycastDist()
    {
        return 10f;
    }

    /// <summary>
    /// Takes the controller from the same GameObject when it is unset. It then builds the tree:
    /// Base, Dead, GhostMode, DisableTemporarily (Stun, Trapped), GodMode, Grabbed and Hide under
    /// the root; NormalBehavior, Transform, Thrown, Puppet and SlowMoHit under Base; and
    /// FastRunTransition, NormalMovement and Slide under NormalBehavior. These tags are the strings
    /// used by TransitionTo and IsStateActive.
    /// </summary>
    public override void DoItOnlyOnce()
    {
        #region init states hierarchy
        base.DoItOnlyOnce();
        if(controller == null)
        {
            controller = GetComponent<PlayerControllerCustom>();
        }
        
        rootState.AddChild(baseState, "Base");
        rootState.AddChild(dead, "Dead");
        rootState.AddChild(ghost, "GhostMode");
        rootState.AddChild(disableTemporarily, "DisableTemporarily");
        rootState.AddChild(godMode, "GodMode");
        rootState.AddChild(grabbed, "Grabbed");
        rootState.AddChild(hide, "Hide");

        disableTemporarily.AddChild(stun, "Stun");
        disableTemporarily.AddChild(trapped, "Trapped");

        baseState.AddChild(normalBehavior, "NormalBehavior");
        baseState.AddChild(transformation, "Transform");
        baseState.AddChild(thrown, "Thrown");
        baseState.AddChild(puppetMode, "Puppet");
        baseState.AddChild(slowMoHit, "SlowMoHit");

        normalBehavior.AddChild(fastRunTransition, "FastRunTransition");
        normalBehavior.AddChild(walkRun, "NormalMovement");
        normalBehavior.AddChild(slide, "Slide");
        #endregion
    }
}
#endregion

#region HideState
/// <summary>
/// Removes the character from play on Enter and brings it back on Exit.
/// </summary>
public class State_Hide : State
{
    StateMachine SM;

    public override void Init()
    {
        SM = StateMachine;
        base.Init();
    }

    #region Enter
    public override void Enter()
    {
        // Drops any push, turns inputs off, hides the visuals and removes its effects.
        SM.controller.SetPushed(false);
        SM.controller.EnableInputs = false;
        SM.controller.HideAll();

        FxSpawner.RemoveAllFXsOfController(SM.controller);

        // Gravity is turned off and ground contacts are cleared so the hidden body stays in place.
        SM.controller.DisabledGravity = true;
        SM.controller.GroundCheckComp.Clear();
        SM.controller.DisableAllPhysCol(false);

        // Damage reception, shadow and character collider are disabled until Exit.
        SM.controller.DesactivateDamageReceiver(true);
        SM.controller.DisableShadowInstant();

        SM.controller.EnableCharacterCollider(false);

        base.Enter();
    }
    #endregion

    #region Exit
    public override void Exit()
    {
        // Inputs are turned back on whatever their value was before Enter.
        SM.controller.EnableInputs = true;
        SM.controller.DisabledGravity = false;
        SM.controller.ShowAll();
        SM.controller.EnableAllPhysCol(true);
        SM.controller.ActivateDamageReceiver();
        SM.controller.EnableShadow();
        SM.controller.EnableCharacterColliderWhenPossible();
        base.Exit();
    }
    #endregion

    public override void FixedUpdateState()
    {
        base.FixedUpdateState();
    }

    #region Message
    public override void GetTransitionParam(object param)
    {
        base.GetTransitionParam(param);
    }
    #endregion
}
#endregion
#region BaseState
/// <summary>
/// Sets the attack value and turns damage reception off on Enter, then handles gravity,
/// transformation exit and ground alignment each physics step.
/// </summary>
[Serializable]
public class PlayerState_BigPig_Base : State
{
    private PlayerStateMachine_Generic playerStatemachine;

    public float attackValue = 3;

    #region Init

    public override void Init()
    {
        playerStatemachine = (PlayerStateMachine_Generic)StateMachine;
        base.Init();
    }
    #endregion

    #region Enter
    public override void Enter()
    {
        playerStatemachine.controller.Fight.SetCurrentAttackValue(attackValue);
        playerStatemachine.controller.Fight.CanReceiveDamages = false;

        base.Enter();
    }
    #endregion

    #region UpdateState
    public override void UpdateState()
    {
        base.UpdateState();
    }
    #endregion

    #region FixedUpdateState
    public override void FixedUpdateState()
    {
        // Same two-layer ground mask as PlayerState_WalkRun, rebuilt every step.
        int layerGround = (1 << playerStatemachine.controller.groundLayer) | (1 << LayerMask.NameToLayer("OnlyPlayerGround"));
        playerStatemachine.controller.HandleGravity(layerGround);

        // While the transformation manager is transitioning out, switch to "Transform" unless
        // already in "Transform", "FastRunTransition" or "Slide". Returning skips the rest of the
        // step.
        if (!playerStatemachine.IsStateActive("Transform")
            && playerStatemachine.controller.transformationManager
            && playerStatemachine.controller.transformationManager.IsInTransitionTransform_Out)
        {
            if (!playerStatemachine.IsStateActive("FastRunTransition") && !playerStatemachine.IsStateActive("Slide"))
            {
                playerStatemachine.TransitionTo("Transform");
                return;
            }
        }

        if (playerStatemachine.controller.alignToGround)
        {
            Custom2DController.AlignToGround(playerStatemachine.controller, 1f);
        }

        // An extra HandleGravity call with true runs when classicStickToGround is set.
        if (playerStatemachine.controller.classicStickToGround)
            playerStatemachine.controller.HandleGravity(layerGround, true);

        playerStatemachine.controller.StickOnMovingPlatform();

        base.FixedUpdateState();
    }


    #endregion

    #region Exit
    public override void Exit()
    {
        base.Exit();
    }
    #endregion

    #region Message
    public override void ReceiveMessage(Enum enumValue, object value)
    {
        // The message value is dropped and null is passed to the base.
        base.ReceiveMessage(enumValue, null);
    }
    #endregion

    #region AI

    public override void FixedUpdatePlayerIAState()
    {
        base.FixedUpdatePlayerIAState();

        // After the base AI step, the AI keeps power-up held while the manager's holdButton is set
        // and the time in state is below maxTimeInPowerup.
        if (playerStatemachine.controller.transformationManager.holdButton && timeSinceInState < playerStatemachine.controller.playerAI.maxTimeInPowerup)
        {
            playerStatemachine.controller.inputHandler.SetInputValue(InputType.powerUpHold, true);
        }
    }

    #endregion
}
#endregion
#endregion

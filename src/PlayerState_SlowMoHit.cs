/*
 * Holds the player almost still while a SlowMotionHittableObject, received as the transition
 * param, waits for a directed hit. Enter saves and replaces gravity and drag, then freezes the
 * player. UpdateState turns stick input into an aim angle, rotates the object's arrow, and on
 * attack or heavy attack sends that direction to the object before attacking or entering FlyMode.
 * A jump or a dash leaves the state instead. Exit restores the saved values and removes the player
 * from the object; transitions to Stun are refused.
 */
using Magic.Helpers;
using Magic.StateMachine;
using System;
using UnityEngine;

public class PlayerState_SlowMoHit : Magic.StateMachine.State
{
    //************************************************************
    // A reference to the StateMachine to cast it automatically
    //************************************************************
    private PlayerStateMachine_Generic playerStatemachine;
    private SlowMotionHittableObject slowMoObject;
    /// <summary>
    /// Zero gravity and drag 30 keep the body almost stationary while aiming.
    /// </summary>
    private const float newGrav = 0;
    private const float newDrag = 30;
    /// <summary>
    /// Saved on Enter and restored in Exit.
    /// </summary>
    private float lastGrav;
    private float lastDrag;
    /// <summary>
    /// Aim angle in degrees: 0 when facing right and 180 when facing left on Enter.
    /// </summary>
    private float angle = 0;

    public override void Init()
    {
        this.playerStatemachine = (PlayerStateMachine_Generic)this.StateMachine;

        // Call base
        base.Init();
    }

    public override void Enter()
    {


        // Saved only when nonzero, so entering with gravity already 0 keeps the previously saved
        // value.
        if (playerStatemachine.controller.CustomGravity != 0)
            lastGrav = playerStatemachine.controller.CustomGravity;
        playerStatemachine.controller.CustomGravity = 0;

        // Likewise, the saved drag is left alone if drag already equals 30.
        if (playerStatemachine.controller.RigidB2D.drag != newDrag)
            lastDrag = playerStatemachine.controller.RigidB2D.drag;
        playerStatemachine.controller.Fight.AttackColliderOff();
        playerStatemachine.controller.RigidB2D.drag = newDrag;
        playerStatemachine.controller.alignToGround = false;

        angle = playerStatemachine.controller.GetSpriteDirection() > 0 ? 0 : 180;
        playerStatemachine.controller.FreezeAnimation(false);

        playerStatemachine.controller.Frozen = true;

        base.Enter();
    }

    public override void UpdateState()
    {
        // First to ensure input backup
        float vertical = playerStatemachine.controller.inputHandler.data.vertical;
        float horizontal = playerStatemachine.controller.inputHandler.data.horizontal;

        Vector2 movement = new Vector2(horizontal, vertical);
        // Aiming runs before the guard below, so the arrow follows the stick even when paused or
        // dead.
        angle = MovementUtility.Aiming(vertical, horizontal, angle, playerStatemachine.controller, false);
        // The arrow rotation is the aim angle offset by -90, so aim 0 gives -90.
        if (this.slowMoObject.arrow)
            this.slowMoObject.arrow.transform.rotation = Quaternion.Euler(0, 0, angle - 90);

        // Check if we need to exit
        if (!playerStatemachine.controllerPlayer.IsDead && !PauseManager.IsTimePaused && this.playerStatemachine.controller.EnableInputs && !playerStatemachine.controllerPlayer.LastHitWasStun)
        {
            if (playerStatemachine.controller.inputHandler.GetInputValue(InputType.attack) && !PauseManager.IsTimePaused && this.playerStatemachine.controller.PVPCanMoveHit)
            {

                // The object is hit along the aimed direction. Then, under the AlwaysFlyMode rule
                // with the player previously in fly mode, the state returns to FlyMode; otherwise
                // the attack is performed.
                this.slowMoObject.HitDirection(MagicGeometry.Vector2FromAngle(angle));
                if (SingletonMagic<GlobalGameplayManager>.singleton.specialRules.IsRuleActive(SpecialRules.RuleType.AlwaysFlyMode) && this.slowMoObject.GetPlayersToSlow(playerStatemachine.controller).wasInFlyMode)
                {
                    this.playerStatemachine.TransitionTo("FlyMode");
                }
                else
                {
                    this.playerStatemachine.controller.FightP.PerformAttack(false, false, true);
                }
                return;
            }
            else if (this.playerStatemachine.controller.FightP.CanPerformHeavyAttack())
            {
                // The heavy path uses CanPerformHeavyAttack instead of reading an input, and is
                // checked only when no light attack is pressed.
                this.slowMoObject.HitDirection(MagicGeometry.Vector2FromAngle(angle));
                if (SingletonMagic<GlobalGameplayManager>.singleton.specialRules.IsRuleActive(SpecialRules.RuleType.AlwaysFlyMode) && this.slowMoObject.GetPlayersToSlow(playerStatemachine.controller).wasInFlyMode)
                {
                    this.playerStatemachine.TransitionTo("FlyMode");
                }
                else
                {
                    this.playerStatemachine.controller.FightP.PerformAttack(false, true, true);
                }
                return;
            }




            // Jumping is allowed only if the player was not in fly mode, and only from ground,
            // with a spare jump or against a wall while airborne.
            if (!this.slowMoObject.GetPlayersToSlow(playerStatemachine.controller).wasInFlyMode && playerStatemachine.controller.inputHandler.GetInputValue(InputType.jump))
            {
                bool isOnWall = !this.playerStatemachine.controller.GetIsGrounded() &&
                    (this.playerStatemachine.controller.WallFront || this.playerStatemachine.controller.WallBack);
                if (this.playerStatemachine.controller.IsGrounded || this.playerStatemachine.controller.AvailableJumps > 0 || isOnWall)
                {

                    this.playerStatemachine.controller.PerformJump(default(Quaternion));
                    this.playerStatemachine.TransitionTo("NormalMovement");
                    return;
                }
            }

            // Get input value
            float dash = this.playerStatemachine.controller.inputHandler.data.dash;
            float verticalDash = this.playerStatemachine.controller.inputHandler.data.verticalDash;

            //Destion cooldown
            if (
                (Mathf.Abs(dash) + Mathf.Abs(verticalDash) > .8f || this.playerStatemachine.controller.inputHandler.GetInputValue(InputType.dashButton))
                && this.playerStatemachine.controller.CanDash()
            )
            {
                // A dash needs the stick above a combined 0.8 or the dash button, plus CanDash.
                this.playerStatemachine.TransitionTo("Dash");
                return;
            }
        }
        base.UpdateState();
    }

    public override void FixedUpdateState()
    {
        base.FixedUpdateState();
    }

    //************************************************************
    // On exit
    //************************************************************
    public override void Exit()
    {
        // Removal is guarded because the object may never have been set.
        if (this.slowMoObject)
            this.slowMoObject.Remove(playerStatemachine.controller, true);

        // Restores the saved values; ground alignment is turned back on whatever it was before
        // Enter.
        playerStatemachine.controller.CustomGravity = lastGrav;
        playerStatemachine.controller.RigidB2D.drag = lastDrag;

        playerStatemachine.controller.alignToGround = true;
        playerStatemachine.controller.SetAnimatorSpeed(1);
        playerStatemachine.controller.Frozen = false;
        base.Exit();

    }

    //************************************************************
    // On GetTransitionParam
    //************************************************************
    public override void GetTransitionParam(object param)
    {
        if (param is SlowMotionHittableObject)
        {
            this.slowMoObject = (SlowMotionHittableObject)param;
        }
        // Call base function
        base.GetTransitionParam(param);

    }

    public override void ReceiveMessage(Enum enumValue, object value)
    {
        base.ReceiveMessage(enumValue, null);
    }

    public override bool TransitionOverride(string tag)
    {
        return base.TransitionOverride(tag);
    }

    /// <summary>
    /// Refusing Stun keeps the player in this state while the hit is pending.
    /// </summary>
    public override bool CanExitState(string nextStateTag)
    {
        // Do you allow to transit to stun ?
        if (nextStateTag == "Stun")
            return false;

        return base.CanExitState(nextStateTag);
    }
}

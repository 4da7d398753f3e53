/*
 * Plays one attack for a player or AI character and ends in "AfterAttack" when the attack
 * animation finishes or another exit condition is met. Enter reads the attack index and set that
 * GetTransitionParam stored. It then turns the character toward input, arms the attack, spawns an
 * immediate projectile and locks further attacks for the attack's duration. UpdateState handles
 * landing, walls, falling and movement curves, FixedUpdateState watches the animator to decide
 * when the attack is over, and Exit ends the attack on FightE.
 */
using Magic.Helpers;
using Magic.StateMachine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class SimpleAttackState : State
{
    #region Parameters (public)
    public bool resetForces = true;
    public bool triggerLanding;
    #endregion Parameters (public)

    #region Parameters (private)
    /// <summary>
    /// -1 is set when no parameters arrive; -2 makes Enter keep the attack already chosen.
    /// </summary>
    int attackIndex = -1;
    Custom2DController controller;
    AttackStateParam parameters;
    bool startedAttackAnim;
    float normalXMovementRatio;
    float normalYMovementRatio;
    /// <summary>
    /// 120 fixed updates: how long FixedUpdateState waits for an attack animation before treating
    /// the attack as started anyway.
    /// </summary>
    const int MAX_FRAME_WAIT_ANIM = 30 * 4;
    int framesSinceStart;
    Coroutine resetCanAttackCoroutine;
    bool wasOffGround;
    bool comeFromAttackAnim;
    #endregion Parameters (private)

    public override void Init()
    {
        controller = StateMachine.controller;

        base.Init();
    }

    public override void Enter()
    {
        // An online copy that does not own the character picks special attack 0 when set index 2
        // is requested.
        if(PlayerNetSpawner.isOnline && !controller.MyPhotonView.isMine && parameters.attackSetIndex == 2)
        {
            controller.FightE.ChooseSpecialAttack(0);
        }

        if (controller.GetIsControlled())
        {
            if (!controller.FightE || (!controller.FightE.noFlipAttackType))
            {
                // Turns only when the input points the other way, its size exceeds
                // minHorizontalChangeSide and no U-turn is in progress.
                if (controller.inputHandler != null && controller.inputHandler.data.horizontal != 0 && controller.GetSpriteDirection() != Mathf.Sign(controller.inputHandler.data.horizontal) && Mathf.Abs(controller.inputHandler.data.horizontal) > controller.minHorizontalChangeSide && controller.PerformUturn <= 0)
                {
                    controller.FlipCharacter(true);
                }
            }          
        }

        framesSinceStart = 0;
        startedAttackAnim = false;
        // Remembers whether an attack animation was already playing, so FixedUpdateState does not
        // mistake the old animation for the new one.
        comeFromAttackAnim = controller.IsAnimatorStateWithTagActive("Attack");
        wasOffGround = false;
        // The ratios are saved so the per-attack curves in UpdateState scale from these values,
        // not from values they already scaled.
        normalXMovementRatio = controller.CurrentXAnimMovementRatio;
        normalYMovementRatio = controller.CurrentYAnimMovementRatio;


        if (attackIndex != -2) // -2 Mean that we are already playing an attack don't choose another one
        {
            controller.FightE.ChooseAttack(attackIndex, parameters.attackSetIndex, parameters.randomChoose);
        }

        controller.FightE.InitAttack();
        if (controller.FightE.CurrentAttack is EnemyAttack eAttack)
        {
            if (!eAttack.waitEventForSpawnProjectile)
            {
                // Spawns only offline or on the owning peer, so a networked projectile is created
                // once.
                if((!PlayerNetSpawner.isOnline) || controller.MyPhotonView.isMine)
                {
                    controller.FightE.SpawnProjectile(0, Vector2.zero);
                }               
            }
        }

        controller.FightE.CanAttack = false;
        // A reset left from an earlier attack is stopped first, so it cannot re-enable attacking
        // before this attack's duration ends. The coroutine runs on FightE, so it still fires
        // after this state exits.
        if (resetCanAttackCoroutine != null)
        {
            controller.FightE.StopCoroutine(resetCanAttackCoroutine);
        }
        resetCanAttackCoroutine = controller.FightE.StartCoroutine(ResetCanAttack(controller.FightE.CurrentAttack.duration));
        
        if (controller.GetIsControlled())
        {
            EventManager.SendMessage(controller.transform.position, CustomMessage.PlayerAttack);
        }

        if (resetForces)
        {
            controller.RigidB2D.velocity = Vector2.zero;
        }

        base.Enter();
    }

    IEnumerator ResetCanAttack(float duration)
    {
        yield return new WaitForSeconds(duration);
        controller.FightE.CanAttack = true;
    }

    public override void UpdateState()
    {
            // For attacks stopped by ground or wall, landing again after leaving the ground ends
            // the attack with "Landing" when triggerLanding is set. An uncontrolled AI that may
            // not attack through walls stops when a wall is in front.
            if (controller.FightE.CurrentEnemyAttack.stoppedByGroundOrWall)
            {
                if (!wasOffGround && !controller.IsGrounded)
                {
                    wasOffGround = true;
                }
                if (triggerLanding && wasOffGround && controller.IsGrounded)
                {
                    controller.AnimatorCrossFade("Landing");
                    StateMachine.TransitionTo("AfterAttack");
                    return;
                }
                if (StateMachine.controllerAI != null && !StateMachine.controllerAI.tryToAttackThroughWall && controller.WallFront && !controller.isControlled)
                {
                    StateMachine.TransitionTo("AfterAttack");
                    return;
                }
            }
            if (startedAttackAnim && controller.FightE != null && controller.FightE.CurrentAttack != null)
            {
                controller.AnimationEventHandler.SetCanMoveMagicBox();

                // The curves are evaluated at the animator state time and scale the saved ratios;
                // an empty curve leaves a ratio unchanged. A saved ratio of 1 with a curve value
                // of 0.5 gives 0.5.
                if (controller.FightE.CurrentAttack.xMovement.length > 0)
                {
                    controller.CurrentXAnimMovementRatio = normalXMovementRatio * controller.FightE.CurrentAttack.xMovement.Evaluate(controller.GetAnimatorStateTime());
                }
                if (controller.FightE.CurrentAttack.yMovement.length > 0)
                {
                    controller.CurrentYAnimMovementRatio = normalYMovementRatio * controller.FightE.CurrentAttack.yMovement.Evaluate(controller.GetAnimatorStateTime());
                }
                // If the character is airborne past the attack's time threshold, the falling
                // animation takes over and the attack ends.
                if (!controller.GetIsGrounded() && controller.GetAnimatorStateTime() > controller.FightE.CurrentEnemyAttack.goToFallingAnimIfNotGroundedAtRatio)
                {
                    controller.AnimatorCrossFade("Falling", 0.1f);
                    StateMachine.TransitionTo("AfterAttack");
                    return;
                }
            }
            if (controller.IsAnimatorStateWithNameActive("LoopAttackLoop") || controller.IsAnimatorStateWithNameActive("EnterLoopAttack"))
            {
                controller.AnimatorCrossFade("Idle", 0.05f);
                StateMachine.TransitionTo("AfterAttack");
                return;
            }

            // When the check returns true, the base update is skipped for this frame.
            if (controller.GetIsControlled())
            {
                if (controller.FightE.ControlledAttacksCheck())
                    return;

            }

            base.UpdateState();
    }

    public override void FixedUpdateState()
    {
        framesSinceStart++;

        var isInAttackState = (controller.IsAnimatorStateWithTagActive("Attack") || controller.IsAnimatorStateWithNameActive("Attack"));
        float currentStateTime = controller.GetAnimatorStateTime();

        // When coming from an earlier attack animation, tracking waits until the state time drops
        // below 0.5, meaning a new animation has restarted.
        if (comeFromAttackAnim)
        {
            if (currentStateTime < 0.5f)
            {
                comeFromAttackAnim = false;
            }
        }
        else
        {
            if (!startedAttackAnim)
            {
                // After 120 fixed updates without an attack animation the attack counts as
                // started; if the animator is still not in an attack state, the check below ends
                // it on the same step.
                if (isInAttackState || framesSinceStart > MAX_FRAME_WAIT_ANIM)
                {
                    startedAttackAnim = true;
                }
            }
            if (startedAttackAnim)
            {
                // Ends once the attack animation is left or passes 90% of its time.
                if (!isInAttackState || (isInAttackState && currentStateTime > 0.9f))
                {
                    StateMachine.TransitionTo("AfterAttack");
                    return;
                }
            }
        }

        if (controller.GetIsControlled())
        {
            if (controller.FightE.ControlledAttacksCheck())
                return;

        }

        // When animation events override forces, a 10-unit downward ray on the ground layer
        // refreshes both distance-to-ground values.
        if (controller.AnimationEventHandler.OverrideForces())
        {
            var hit = Physics2D.Raycast(controller.RigidB2D.position, -Vector2.up, 10, 1 << controller.groundLayer);
            if (hit)
            {
                controller.LastDistanceToGround = hit.distance;
                controller.LastAvrgDistanceToGround = hit.distance;
            }
        }

        base.FixedUpdateState();
    }

    public override void Exit()
    {
        startedAttackAnim = false;
        controller.FightE.EndOfAttack();

        base.Exit();
    }

    public override void GetTransitionParam(object param)
    {
        base.GetTransitionParam(param);
        // Anything other than an AttackStateParam resets both indices to -1.
        if(param is AttackStateParam)
        {
            parameters = (AttackStateParam)param;
            attackIndex = parameters.attackIndex;
        }
        else
        {
            parameters.attackSetIndex = -1;
            parameters.attackIndex = -1;
            attackIndex = -1;
        }

    }

    public override void ReceiveMessage(System.Enum enumValue, object value)
    {
        switch((EnemyStateMachineMessage)enumValue)
        {
            case EnemyStateMachineMessage.SpawnProjectile:
                {
                    if(controller.FightE.CurrentAttack is EnemyAttack eAttack)
                    {
                        if (eAttack.waitEventForSpawnProjectile)
                        {

                            if ((!PlayerNetSpawner.isOnline) || controller.MyPhotonView.isMine)
                            {
                                // The message value is unboxed as an int; -1 spawns every
                                // projectile of the attack, and any other value spawns that single
                                // projectile.
                                int projectileIndex = (int)value;
                                if (projectileIndex != -1)
                                {
                                    controller.FightE.SpawnProjectile((int)value, Vector2.zero);
                                }
                                else
                                {
                                    controller.FightE.SpawnProjectiles();
                                }
                            }
                        }

                    }
                    break;
                }
        }
    }

    // Used to override a transition for one frame (For example to go to "AfterHit" intead Stun once)
    public override bool TransitionOverride(string tag)
    {
        // Accepts every one-frame transition override.
        return true;
    }

    public override bool CanExitState(string tag)
    {
        // A stun interrupts the attack only when isInterruptibleDuringAttacks is set.
        if (tag == "Stun")
        {
            if (!controller.Fight2D.isInterruptibleDuringAttacks) 
                return false;
        }

        return base.CanExitState(tag);
    }
}

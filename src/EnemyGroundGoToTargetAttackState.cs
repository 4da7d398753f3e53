/*
 * Moves an enemy along one axis toward a Custom2DController target during a looping attack, then
 * plays an exit animation and hands off to AfterAttack. Enter chooses the attack, starts the loop
 * animation and records the sign and starting distance along the chosen axis. Physics steps push
 * the body with a force scaled by the remaining fraction of that distance while gravity is
 * suppressed. UpdateState calls StartExit once the target's offset point is passed, the target
 * drifts past the perpendicular range, or it becomes unusable. The state then waits for the
 * animator to leave the Attack tag, and for grounding if configured, before transitioning.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using VelveTec;


[Serializable]
public class EnemyGroundGoToTargetAttackState : Magic.StateMachine.State
{
    public enum MovementType
    {
        OnlyY,
        OnlyX
    }

    [Header("Movement")]
    public MovementType movementType = MovementType.OnlyY;

    /// <summary>
    /// When true, gravity suppression ends once exiting has begun and the animator has left Attack,
    /// and the AfterAttack transition waits for GetIsGrounded.
    /// </summary>
    public bool waitGroundedBeforeLeavingState;

    /// <summary>
    /// Only used in the pass-through test in UpdateState, not when computing the force.
    /// </summary>
    public Vector2 offsetTargetPosition;

    [Header("Attack")]
    public EnemyAttackSetType attackSet;
    public int attackIndex = 0;

    private AI2DController controller;
    private Custom2DController target;
    private bool startedOut;
    /// <summary>
    /// Sign of the initial difference along the movement axis; Mathf.Sign returns 1 for zero.
    /// </summary>
    private float direction;
    /// <summary>
    /// Absolute initial difference, used as the divisor that scales force by how much distance
    /// remains.
    /// </summary>
    private float startDist;
    public float speedRatio = 1.0f;

    [Header("Exit conditions")]
    public float maxRangeX = -1f;

    /// <summary>
    /// Checked only in OnlyX mode; a value of zero or less disables the vertical range check.
    /// </summary>
    public float maxRangeY = -1f;

    public override void Init()
    {
        controller = StateMachine.controllerAI;
        
        base.Init();
    }

    public override void Enter()
    {
        // The target persists from earlier transitions, because GetTransitionParam only overwrites
        // it when given a Custom2DController.
        if (target == null)
        {
            StateMachine.TransitionTo("AfterAttack");
            return;
        }

        controller.CanChooseToMove = false;
        controller.IsJumping = false;
        controller.SetAlwaysFace(false);
        controller.ResetTarget();

        controller.DesiredSpeedX = 0f;

        startedOut = false;

        controller.FightE.ChooseAttack(attackIndex, (int) attackSet, true);

        // Attacks flagged removeCharacterCollider move the physics collider to the Enemy layer;
        // Exit asks for the character collider back.
        if (controller.FightE.CurrentEnemyAttack.removeCharacterCollider)
        {
            controller.physicCol.gameObject.layer = LayerMask.NameToLayer("Enemy");
        }

        controller.AnimatorCrossFade("EnterLoopAttack", 0.15f);
        controller.Animator.SetBool("LoopAttack", true);
        
        // For a target at y 10 and an enemy at y 4, OnlyY gives a direction of +1 and a startDist
        // of 6.
        switch(movementType)
        {
            case MovementType.OnlyY:
            default:
                float diffY = target.GetPosition().y - controller.GetPosition().y;
                direction = Mathf.Sign(diffY);
                startDist = Mathf.Abs(diffY);
                break;

            case MovementType.OnlyX:
                float diffX = target.GetPosition().x - controller.GetPosition().x;
                direction = Mathf.Sign(diffX);
                startDist = Mathf.Abs(diffX);
                break;
        }

        base.Enter();
    }

    public override void FixedUpdateState()
    {
        // After exiting starts, velocity stays at zero while the Attack tag is active; otherwise
        // the state transitions once the landing condition holds.
        if (startedOut)
        {
            bool checkLandingCondition = !waitGroundedBeforeLeavingState || controller.GetIsGrounded();
            if (!controller.CurrentStateInfo.IsTag("Attack"))
            {
                if (checkLandingCondition)
                {
                    StateMachine.TransitionTo("AfterAttack");
                    return;
                }
            }
            else
            {
                controller.RigidB2D.velocity = Vector2.zero;
            }

            return;
        }
        
        if (target && target.enabled &&
            !target.IsDead && target.gameObject.activeInHierarchy)
        {
            switch(movementType)
            {   
                case MovementType.OnlyY:
                default:
                controller.NoGravityNextFrame = true;
            
                float diffY = target.GetPosition().y - controller.GetPosition().y;

                // Remaining distance divided by the initial distance, clamped to 0..1. With
                // startDist 6 and 3 units left, the factor is 0.5; once the enemy overshoots, the
                // product turns negative and clamps to 0, so no further push is applied.
                float speedY = Mathf.Clamp(diffY*direction/startDist,0, 1);

                controller.AddForceToRigidBody(speedY * direction*Vector2.up*controller.RunSpeed*speedRatio);
                break;

                case MovementType.OnlyX:
                
                float diffX = target.GetPosition().x - controller.GetPosition().x;

                float speedX = Mathf.Clamp(diffX*direction/startDist,0,1);
                controller.NoGravityNextFrame = true;
                controller.AddForceToRigidBody(speedX * direction*Vector2.right*controller.RunSpeed*speedRatio);
                break;
            }
            
        }
        else
        {
            // A dead, disabled or inactive target ends the approach through the exit animation
            // rather than with an immediate transition.
            StartExit();
        }

        base.UpdateState();
    }

    /// <summary>
    /// The startedOut guard makes the velocity reset and the exit animation happen only once.
    /// </summary>
    private void StartExit()
    {
        if (!startedOut)
        {
            controller.RigidB2D.velocity = Vector2.zero;
            controller.AnimatorPlay("ExitLoopAttack");
            startedOut = true;
        }
    }

    public override void UpdateState()
    {
        // Gravity stays off except when grounding is awaited, exiting has started and the animator
        // has left Attack, which lets the enemy fall to the ground.
        if(!waitGroundedBeforeLeavingState || 
            !startedOut || 
            controller.CurrentStateInfo.IsTag("Attack"))
        {
            controller.NoGravityNextFrame = true;
        }

        if (startedOut)
        {
            return;
        }

        if (target && target.enabled &&
            !target.IsDead && target.gameObject.activeInHierarchy)
        {
            switch(movementType)
            {
                case MovementType.OnlyY:
                default:
                bool mustLeaveX = maxRangeX > 0 && Mathf.Abs(target.GetPosition().x - controller.GetPosition().x) > maxRangeX;
                
                // Exits once the enemy has passed the offset target point. For a target at y 10
                // with offset -2 and an enemy at 8.5, the sign of (10 - 2 - 8.5) is -1, which
                // differs from +1.
                if (mustLeaveX || Mathf.Sign(target.GetPosition().y + offsetTargetPosition.y - controller.GetPosition().y) !=
                    direction)
                {
                   
                    StartExit();
                }
                break;

                case MovementType.OnlyX:
                bool mustLeaveY = maxRangeY > 0 && Mathf.Abs(target.GetPosition().y - controller.GetPosition().y) > maxRangeY;
                
                if (mustLeaveY || Mathf.Sign(target.GetPosition().x + offsetTargetPosition.x - controller.GetPosition().x) !=
                    direction)
                {
                    StartExit();
                }
                break;
            }
        }
        else
        {
            StartExit();
        }

        base.UpdateState();
    }

    public override void Exit()
    {
        controller.CanChooseToMove = true;

        // Undoes the layer change made in Enter for attacks that remove the character collider.
        if (controller.FightE.CurrentEnemyAttack.removeCharacterCollider)
        {
            controller.EnableCharacterColliderWhenPossible();
        }

        if (controller.IsAnimatorStateWithTagActive("Attack"))
        {
            controller.AnimatorPlay("Idle");
        }

        controller.Animator.SetBool("LoopAttack", false);
        controller.Fight.AttackColliderOff();
        List<Custom2DController> lstPlayerC = null;
        // GetplayersList fills the list by reference; facing the closest player only happens when
        // it holds at least one entry.
        controller.GetplayersList(ref lstPlayerC);
        if(lstPlayerC.Count >0)
            controller.SetFaceTarget(TordeLinGeometry.GetClosestController(lstPlayerC, controller.GetPosition()).transform.position);


        base.Exit();
    }

    public override void GetTransitionParam(object param)
    {
        base.GetTransitionParam(param);

        if (param is Custom2DController)
        {
            this.target = (Custom2DController) param;
        }
    }

    public override void ReceiveMessage(Enum enumValue, object value)
    {
    }

    /// <summary>
    /// A stun cannot interrupt this attack unless Fight2D allows interruption during attacks.
    /// </summary>
    public override bool CanExitState(string tag)
    {
        if (tag == "Stun")
        {
            if (!controller.Fight2D.isInterruptibleDuringAttacks)
            {
                return false;
            }
        }

        return base.CanExitState(tag);
    }
}

/*
 * Airborne lunge attack of a ground-and-air enemy. Enter chooses an attack, aims at the first
 * player plus yPlayerOffset, flips the sprite to face it and registers a ground-contact callback.
 * Update drives the attack's animation movement curves and keeps re-aiming for the first half
 * second. FixedUpdate rotates toward the aim and ends the state when the Attack-tagged animation
 * finishes. Touching ground, timing out or being invisible goes through TouchGround. That either
 * goes to "FightGoNearPlayer" or waits noMoveAfterHitGround while rotating upright, then returns
 * to "GroundAir_AirToTarget". Online, projectiles are spawned only on the instance whose
 * PhotonView is owned locally.
 */
using System;
using System.Collections.Generic;
using Magic.Helpers;
using Magic.StateMachine;
using VelveTec;
using UnityEngine;

[Serializable]
public class Enemy_GroundAndAir_FlyAttack : State
{
    public float yPlayerOffset = 2;
    public float rotationSpeed = 2;
    public bool goToGroundAtEnd;
    public float noMoveAfterHitGround = 0f;
    [FxName]
    public string fxOnTouchGround;
    private AI2DController controller;
    private Vector3 playerTarget;
    private Quaternion neededRot;
    private float normalXMovementRatio;
    private float normalYMovementRatio;
    private EnemyGroundAndAirStatemachine enemyStatemachine;
    private AttackStateParam attackParams;
    private bool startedAttackAnim;
    private bool stoppedFollowRot;
    private bool doNothing;
    private float timeSinceTouchedGround;
    private CollisionAction fxOnCol;
    /// <summary>
    /// After this many seconds in the state, the attack is ended through TouchGround without
    /// spawning the fx.
    /// </summary>
    const float MAX_ATTACK_TIME = 3.5f;
    
    public override List<string> FxReferences => new List<string> {fxOnTouchGround};

    public override void Init()
    {
        this.controller = StateMachine.controllerAI;
        this.enemyStatemachine = (EnemyGroundAndAirStatemachine) StateMachine;
        base.Init();
    }

    public override void Enter()
    {
        this.timeSinceTouchedGround = 0;
        this.doNothing = false;
        this.stoppedFollowRot = false;
        this.startedAttackAnim = false;
        controller.Fight.HitSomethingThisAttack = false;
        this.controller.FightE.ChooseAttack(-1, 5,true);
        controller.ResetTarget();
        this.controller.Animator.SetTrigger("PerformAttack");
        this.controller.CanFlipCharacter = false;
        List<Custom2DController> playerCustoms = null;
        this.controller.GetplayersList(ref playerCustoms);
        if (playerCustoms != null && playerCustoms.Count > 0)
        {
            this.playerTarget = (Vector2)playerCustoms[0].transform.position + Vector2.up * yPlayerOffset;
            this.controller.SetFaceTarget(playerTarget);
            var dirToTarget = playerTarget - StateMachine.transform.position;
            // Flips the sprite when it faces away from the target's x side. Mathf.Sign returns 1
            // for zero, so a target straight above or below counts as to the right.
            if (this.controller.GetSpriteDirection() != Mathf.Sign(dirToTarget.x))
            {
                this.controller.FlipCharacter(true);
            }
            // The direction is mirrored by the sprite direction so the sprite's forward points at
            // the target. Facing -1 with the target at (-3,3) relative gives (3,-3), a rotation of
            // -45 degrees.
            neededRot = Quaternion.FromToRotation(Vector3.right, dirToTarget * this.controller.GetSpriteDirection());
        }
        else
        {
            StateMachine.TransitionTo("NormalMovement");
            return;
        }

        // Attacks that don't wait for an animation event spawn their projectile at once. The
        // others wait for the SpawnProjectile message in ReceiveMessage.
        if (!(this.controller.FightE.CurrentAttack as EnemyAttack).waitEventForSpawnProjectile)
        {
            
            if(!PlayerNetSpawner.isOnline || controller.MyPhotonView.isMine)
            {
                this.controller.FightE.SpawnProjectile(0, Vector2.zero);
            }
        }

        // The base animation movement ratios are saved so UpdateState can scale them by the attack
        // curves. Exit sets both back to 1.
        this.normalXMovementRatio = this.controller.CurrentXAnimMovementRatio;
        this.normalYMovementRatio = this.controller.CurrentYAnimMovementRatio;
        this.controller.AnimationEventHandler.SetCanMoveMagicBox();
        this.controller.alignToGround = false;

        this.fxOnCol = this.controller.physicCol.gameObject.GetOrAddComponent<CollisionAction>();
        // Ground-layer contact on the physics collider calls TouchGround with fx.
        fxOnCol.Init((object obj) => { TouchGround(true); },
            null, 0.5f, true, 1 << controller.groundLayer);
        base.Enter();
    }

    public void TouchGround(bool spawnFX)
    {
        // Once doNothing is set, or the enemy is dead, further ground contacts and timeouts are
        // ignored, so the landing is handled at most once.
        if (doNothing || controller.IsDead || controller.stateMachine.IsStateActive("Dead")) return;
        if (this.fxOnCol)
        {
            this.fxOnCol.done = true;
        }

        if (spawnFX && isActive && !controller.IsDead)
        {
            FxSpawner.SpawnFx(fxOnTouchGround, controller);
        }
        
        // Without goToGroundAtEnd the enemy plays "Falling" and enters the doNothing phase.
        // UpdateState then counts toward GoToAir, and FixedUpdateState rotates the enemy upright.
        if (goToGroundAtEnd) GoToGround();
        else
        {
            doNothing = true;
            controller.Animator.SetFloat(AnimToHashCode.fly, 1f);
            controller.AnimatorPlay("Falling");
        }
    }

    public override void UpdateState()
    {
        if (doNothing)
        {
            timeSinceTouchedGround += Time.deltaTime;
            controller.NoUturnTime = 1f;
            controller.NoGravityNextFrame = true;
            // With noMoveAfterHitGround 0 the enemy leaves for the air state on the first Update
            // after touching ground.
            if (timeSinceTouchedGround > noMoveAfterHitGround) GoToAir();
            return;
        }

        // An invisible animator also ends the attack, the same way as the time limit.
        if (timeSinceInState > MAX_ATTACK_TIME || !controller.customAnimator.visible)
        {
            TouchGround(false);
        }
        
        controller.NoUturnTime = 1f;
        controller.NoGravityNextFrame = true;
        if (this.controller.FightE.CurrentAttack.xMovement.length > 0)
        {

            // The curve is sampled at the animator state time. A saved ratio of 1.2 and a curve
            // value of 0.5 give 0.6 for this frame.
            this.controller.CurrentXAnimMovementRatio =
                this.normalXMovementRatio *
                this.controller.FightE.CurrentAttack.xMovement.Evaluate(
                    this.controller.GetAnimatorStateTime());
        }

        if (this.controller.FightE.CurrentAttack.yMovement.length > 0)
        {
            this.controller.CurrentYAnimMovementRatio =
                this.normalYMovementRatio *
                this.controller.FightE.CurrentAttack.yMovement.Evaluate(
                    this.controller.GetAnimatorStateTime());
        }

        Vector3 dirToTarget = playerTarget - StateMachine.transform.position;
        if (!this.stoppedFollowRot)
        {
            // The aim tracks the target only during the first 0.5 seconds and while it is more
            // than 1 unit away. After either condition fails, stoppedFollowRot freezes the aim for
            // the rest of the attack.
            if (this.timeSinceInState < 0.5f && dirToTarget.magnitude > 1f)
            {
                neededRot = Quaternion.FromToRotation(Vector3.right, dirToTarget * this.controller.GetSpriteDirection());
            }
            else
            {
                this.stoppedFollowRot = true;
            }
        }

        base.UpdateState();
    }

    public override void FixedUpdateState()
    {
        if (doNothing)
        {
            // Each tick covers fixedDeltaTime × rotationSpeed of the remaining rotation. With 0.02
            // and 2, that is 4 percent per tick.
            controller.SetRotation(Quaternion.Lerp(controller.GetRotation(), Quaternion.identity,
                Time.fixedDeltaTime * rotationSpeed));
            return;
        }
        else
        {
            controller.NoGravityNextFrame = true;
            controller.SetRotation(Quaternion.Lerp(controller.GetRotation(), neededRot,
                Time.fixedDeltaTime * rotationSpeed));
            // Latches once the Attack-tagged animation has started. The attack then ends when that
            // state is left or passes 95 percent of its normalized time.
            if (!startedAttackAnim && controller.IsAnimatorStateWithTagActive("Attack"))
            {
                startedAttackAnim = true;
            }
            else if (startedAttackAnim)
            {
                if (!controller.IsAnimatorStateWithTagActive("Attack") ||
                    this.controller.GetAnimatorStateTime() > .95f)
                {
                    if (goToGroundAtEnd) GoToGround();
                    else GoToAir();
                    return;
                }
            }
        }

        base.FixedUpdateState();
    }

    public override void LateUpdateState()
    {
        this.controller.NoGravityNextFrame = true;
        base.LateUpdateState();
    }

    private void GoToGround()
    {
        controller.NoUturnTime = 1f;
        controller.AnimatorPlay("FlyToFalling");
        StateMachine.TransitionTo("FightGoNearPlayer");
    }

    private void GoToAir()
    {
        if (controller.IsDead || controller.stateMachine.IsStateActive("Dead")) return;
        controller.NoUturnTime = 1f;
        this.controller.stateMachine.TransitionTo("GroundAir_AirToTarget");
    }

    public override void Exit()
    {
        this.controller.CanFlipCharacter = true;
        this.controller.CurrentXAnimMovementRatio = 1f;
        this.controller.CurrentYAnimMovementRatio = 1f;
        this.controller.Fight.AttackColliderOff();
        this.controller.AnimationEventHandler.SetCannotMoveMagicBox();
        controller.alignToGround = true;
        // The fly parameter is cleared only when the enemy returns to the air state. After a
        // ground finish it is left as is.
        if (!goToGroundAtEnd) this.controller.Animator.SetFloat(AnimToHashCode.fly, 0f);
        base.Exit();
    }

    public override void ReceiveMessage(Enum enumValue, object value)
    {
        EnemyStateMachineMessage message = (EnemyStateMachineMessage) enumValue;
        switch (message)
        {
            case EnemyStateMachineMessage.SpawnProjectile:
                if ((this.controller.FightE.CurrentAttack as EnemyAttack).waitEventForSpawnProjectile)
                {
                    if (!PlayerNetSpawner.isOnline || controller.MyPhotonView.isMine)
                    {
                        // An index of -1 spawns all of the attack's projectiles; any other index
                        // spawns only that one.
                        int projectileIndex = (int) value;
                        if (projectileIndex != -1)
                        {
                            this.controller.FightE.SpawnProjectile((int) value, Vector2.zero);
                        }
                        else
                        {
                            this.controller.FightE.SpawnProjectiles();
                        }
                    }
                }

                break;
        }
    }
    
    public override bool TransitionOverride(string tag)
    {
        return true;
    }

    public override void GetTransitionParam(object param)
    {
        // Only AttackStateParam values are kept; every param, kept or not, is still passed on to
        // the base.
        if (param != null && param is AttackStateParam)
        {
            this.attackParams = (AttackStateParam) param;
        }

        base.GetTransitionParam(param);
    }
}

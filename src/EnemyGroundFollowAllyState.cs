/*
 * Makes an allied enemy run after a followed transform or a fixed point, and sends it into attack
 * states when projectile commands arrive. The FastRunTransitionParam stored by GetTransitionParam
 * supplies the target, follow offset, tolerance and speed ratio. Enter dereferences it, so it has
 * to be delivered before Enter runs. Each physics step spawns a bone-attached follow effect once,
 * then steers NormalMovement toward the follow point or holds position within tolerance. When no
 * spawned player is controlled, ally-capable enemies are reset, a surprise effect plays, and a
 * coroutine moves the machine to NormalMovement half a second later; needToExit freezes both
 * update methods in the meantime.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Magic.Helpers;
using Magic.StateMachine;
using UnityEngine;

[Serializable]
public class EnemyGroundFollowAllyState : Magic.StateMachine.State
{
    /// <summary>
    /// Effect spawned on the attachment bone while following; reported by FxReferences.
    /// </summary>
    [Magic.Helpers.FxName]
    public string fxFollowName = "Tamed";

    [Magic.Helpers.FxName]
    public string fxSurpriseName = "Surprise";

    /// <summary>
    /// Bone used to place the follow effect from custom animator bone data, to drive its
    /// BoneFollower, and to locate the surprise effect on the Spine skeleton.
    /// </summary>
    public string bonetoAttachFXName = "neck";

    /// <summary>
    /// Attack index and set used for commanded projectile attacks, both when choosing the attack
    /// inside LoopAttack and when building the AttackStateParam for Attack.
    /// </summary>
    public int attackIndexFollowProjectile = 0;

    public EnemyAttackSetType attackSetFollowProjectile = EnemyAttackSetType.Distance;

    /// <summary>
    /// Pooled follow-effect instance; while non-null, SpawnFollowFX does not spawn another one. It
    /// is released back to PrefabPool on Exit or when returning to normal.
    /// </summary>
    private GameObject fxFollowSpawned;

    private GameObject fxSurpriseSpawned;

    /// <summary>
    /// Set once the ally has lost its controlled players so the update methods return early until
    /// the delayed transition fires; Enter clears it.
    /// </summary>
    private bool needToExit;

    /// <summary>
    /// Kept from the last transition; SetTargetToFollow and AttackProjectileThisDir mutate it, and
    /// clearing followTarget switches FixedUpdateState to point-following.
    /// </summary>
    private FastRunTransitionParam fastRunTransitionParam;

    private AI2DController controller;

    public override List<string> FxReferences
    {
        get { return new List<string>() {fxFollowName, fxSurpriseName}; }
    }

    public override void Init()
    {
        controller = StateMachine.controllerAI;
        base.Init();
    }

    public override void Enter()
    {
        // Player-like inputs stay off for the whole follow; desired X speed is updated every frame
        // until Exit turns it back off.
        controller.EnableInputs = false;

        controller.AlwaysUpdateDesiredSpeedX = true;
        controller.IsJumping = false;

        controller.ResetTarget();
        controller.SetAlwaysFace(true);
        controller.SetTarget(fastRunTransitionParam.target);
        needToExit = false;
        base.Enter();
     }

    public override void UpdateState()
    {
        if (needToExit)
        {
            return;
        }

        // Exits when there are no spawned players, or when none of them reports GetIsControlled;
        // for example, two spawned players that are both uncontrolled count as zero and trigger
        // the exit.
        if (PlayerNetSpawner.SpawnedPlayers.Count == 0 ||
            PlayerNetSpawner.SpawnedPlayers
                .Where(spw => spw.GetIsControlled())
                .Count() == 0)
        {
            BackToNormalState();
            return;
        }

        base.UpdateState();
    }

    void BackToNormalState()
    {
        List<GameObject> enemies = EnemiesManager.MyInstance.GetAllEnemies(false);
        if (enemies != null)
        {
            // Resets every enemy whose AI2DController has canBecomeAlly, not only this one;
            // objects without the component are filtered out.
            List<AI2DController> enemiesController = enemies.Select((obj) => obj.GetComponent<AI2DController>()).Where((obj) => obj != null && obj.canBecomeAlly).ToList();
            foreach (var enemy in enemiesController)
            {
                enemy.ResetAlly();
            }
        }

        if (fxFollowSpawned)
        {
            PrefabPool.Release(fxFollowSpawned);
            fxFollowSpawned = null;
        }

        // Surprise animation and effect play while needToExit holds the state still; the coroutine
        // finishes the exit after 0.5 seconds.
        controller.Animator.Play("Surprise");
        SpawnSurpriseFX();
        needToExit = true;
        controller.StartCoroutine(DelayedEndOfState(0.5f));
    }

    /// <summary>
    /// Transitions first, then returns the surprise effect to the pool and clears the reference.
    /// </summary>
    public IEnumerator DelayedEndOfState(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
        StateMachine.TransitionTo("NormalMovement");
        PrefabPool.Release(fxSurpriseSpawned);
        fxSurpriseSpawned = null;
    }

    public override void FixedUpdateState()
    {
        if (needToExit)
        {
            return;
        }

        // Ground bit of the controller combined with the OnlyPlayerGround layer bit; for example,
        // layers 8 and 9 give 0x100 | 0x200 = 0x300.
        int layerMask = (1 << controller.groundLayer) |
                        (1 << UnityEngine.LayerMask.NameToLayer("OnlyPlayerGround"));

        // While the Call_Allies animation plays, no effect is spawned, no movement is applied and
        // base.FixedUpdateState is skipped.
        if (controller.IsAnimatorStateWithNameActive("Call_Allies"))
        {
            return;
        }

        SpawnFollowFX();

        if (fastRunTransitionParam != null &&
            fastRunTransitionParam.followTarget != null)
        {
            // Only the magnitude reaches NormalMovement, so the result is effectively speedRatio
            // whatever side the target is on; a speedRatio of 2 gives a speed factor of 2 in both
            // directions.
            float direction =
                Mathf.Sign(fastRunTransitionParam.followTarget.position.x + fastRunTransitionParam.followOffset.x -
                           controller.transform.position.x);
            direction *= fastRunTransitionParam.speedRatio;

            controller.ResetTarget();
            controller.SetAlwaysFace(true);

            // Compares the raw horizontal gap against tolerance plus the offset size. With an
            // offset of -25 and a tolerance of 3, the ally moves while the target is more than 28
            // units away and stands still otherwise.
            if (Mathf.Abs(fastRunTransitionParam.followTarget.position.x - controller.transform.position.x) >
                fastRunTransitionParam.tolerance +
                Mathf.Abs(fastRunTransitionParam.followOffset.x))
            {
                Vector3 sessionTarget =
                    fastRunTransitionParam.followTarget.position + (Vector3)fastRunTransitionParam.followOffset;
                controller.SetTarget(sessionTarget);
                controller.SetFaceTarget(sessionTarget);
                controller.NormalMovement(layerMask, Mathf.Abs(direction));
            }
            else
            {
                // In range: face the followed target but aim at its own position so NormalMovement
                // holds it in place.
                Vector3 sessionTarget = fastRunTransitionParam.followTarget.position;
                controller.SetFaceTarget(sessionTarget);
                controller.SetTarget(controller.transform.position);
                controller.NormalMovement(layerMask, Mathf.Abs(direction));
            }
        }
        else if (fastRunTransitionParam.followTarget == null)
        {
            // Point-following mode: it moves toward fastRunTransitionParam.target, while the
            // controller's target was set in Enter or by SetTargetToFollow(Vector2).
            float direction = Mathf.Sign(fastRunTransitionParam.target.x - controller.transform.position.x);
            direction *= fastRunTransitionParam.speedRatio;
            controller.NormalMovement(layerMask, Mathf.Abs(direction));
        }
        else
        {
            controller.SetTarget(controller.transform.position);
        }

        base.FixedUpdateState();
    }

    /// <summary>
    /// Switches to point-following; nulling followTarget routes FixedUpdateState to the fixed-point
    /// branch.
    /// </summary>
    public void SetTargetToFollow(Vector2 target)
    {
        controller.SetTarget(target);
        fastRunTransitionParam.followTarget = null;
    }

    /// <summary>
    /// Enters LoopAttack only when neither LoopAttack nor Attack is already running.
    /// </summary>
    public void GoToInfiniteLoop()
    {
        if (!controller.stateMachine.IsStateActive("LoopAttack") &&
            !controller.stateMachine.IsStateActive("Attack"))
        {
            controller.stateMachine.TransitionTo("LoopAttack");
        }
    }

    /// <summary>
    /// Leaves LoopAttack for AfterAttack only when no other spawned player is still in LoopAttack;
    /// the parameter shadows the field, hence this.controller.
    /// </summary>
    public void GoOutOfLoopAttack(Custom2DController controller)
    {
        if (this.controller.stateMachine.IsStateActive("LoopAttack") &&
            !this.controller.stateMachine.IsStateActive("Attack"))
        {
            for (int i = 0; i < PlayerNetSpawner.SpawnedPlayers.Count; i++)
            {
                if (PlayerNetSpawner.SpawnedPlayers[i] != controller &&
                    PlayerNetSpawner.SpawnedPlayers[i].stateMachine.IsStateActive("LoopAttack"))
                {
                    return;
                }
            }

            this.controller.stateMachine.TransitionTo("AfterAttack");
        }
    }

    public void AttackProjectileThisDir(TrajectoryParam nextDir, float dir)
    {
        // Inside LoopAttack the projectile is launched by the loop state at the trajectory angle,
        // once CanStartOut allows it.
        if (controller.stateMachine.IsStateActive("LoopAttack"))
        {
            EnemyGroundLoopAttackState attackState =
                controller.stateMachine.GetState("LoopAttack") as EnemyGroundLoopAttackState;
            if (attackState != null && attackState.CanStartOut())
            {
                controller.FightE.ChooseAttack(attackIndexFollowProjectile, (int) attackSetFollowProjectile);

                attackState.StartOut(nextDir.baseTrajectory.AngleFromVector2(true));
            }
        }
        else if (!controller.stateMachine.IsStateActive("Attack"))
        {
            // Outside any attack, following stops and the projectile direction override is set
            // before the Attack transition reads it.
            controller.ResetTarget();
            if (fastRunTransitionParam != null)
                fastRunTransitionParam.followTarget = null;
            controller.FightE.OverrideNextProjectileDir = nextDir;

            // dir is compared with the sprite direction, and the character flips when they differ
            // so it faces the shot.
            if (controller.GetSpriteDirection() != dir)
            {
                controller.FlipCharacter(true);
            }

            // U-turns and flipping are locked only around TransitionTo so the Attack entry keeps
            // this facing; both are re-enabled right after it returns.
            controller.CanPerformUturn = false;
            controller.SetCanFlipCharacter(false);

            AttackStateParam param = new AttackStateParam
            {
                randomChoose = false,
                attackIndex = attackIndexFollowProjectile,
                attackSetIndex = (int) attackSetFollowProjectile,
            };

            controller.stateMachine.TransitionTo("Attack", param);
            controller.CanPerformUturn = true;
            controller.SetCanFlipCharacter(true);
        }
    }

    public void SetTargetToFollow(Transform followTarget)
    {
        fastRunTransitionParam.followTarget = followTarget;
    }

    public override void Exit()
    {
        // A nonzero directionAtEnd sets the mesh direction from its sign; FollowAlly in the idle
        // state uses 1.
        if (fastRunTransitionParam.directionAtEnd != 0)
        {
            controller.MeshDirectionChoose(Mathf.Sign(fastRunTransitionParam.directionAtEnd), false);
        }


        controller.ResetTarget();
        controller.AlwaysUpdateDesiredSpeedX = false;

        if (fxFollowSpawned)
        {
            PrefabPool.Release(fxFollowSpawned);
            fxFollowSpawned = null;
        }

        base.Exit();
    }

    public override void ReceiveMessage(Enum enumValue, object value)
    {
        base.ReceiveMessage(enumValue, null);
    }

    public override void GetTransitionParam(object param)
    {
        base.GetTransitionParam(param);
        // Only a FastRunTransitionParam is kept; any other parameter type leaves the previous one
        // in place.
        if (param is FastRunTransitionParam)
        {
            fastRunTransitionParam = (FastRunTransitionParam) param;
        }
    }

    public override bool TransitionOverride(string tag)
    {
        return base.TransitionOverride(string.Empty);
    }

    /// <summary>
    /// Spawns the effect at the bone's world position, then attaches a BoneFollower (adding one if
    /// the prefab lacks it) that tracks the bone position without rotation.
    /// </summary>
    private void SpawnFollowFX()
    {
        if (controller == null || fxFollowSpawned != null)
        {
            return;
        }

        CustomAnimator.CustomBoneFloat customBoneFloat = controller.customAnimator.GetBoneData(bonetoAttachFXName);
        Vector3 vec = controller.graphics.transform.TransformPoint(customBoneFloat.x, customBoneFloat.y, 0f);
        this.fxFollowSpawned = FxSpawner.SpawnFx(fxFollowName, vec, Quaternion.identity, true);

        if (fxFollowSpawned != null)
        {
            Spine.Unity.BoneFollower boneFollower = fxFollowSpawned.GetComponent<Spine.Unity.BoneFollower>();

            if (boneFollower == null)
            {
                boneFollower = fxFollowSpawned.AddComponent<Spine.Unity.BoneFollower>();
            }

            boneFollower.CustomAnimator = controller.customAnimator;
            boneFollower.boneName = bonetoAttachFXName;
            boneFollower.followBoneRotation = false;
            boneFollower.Initialize();
        }
    }

    private void SpawnSurpriseFX()
    {
        if (controller == null || controller.Skeleton == null)
        {
            return;
        }

        // Uses the Spine bone's world coordinates through the graphics transform; nothing is
        // spawned when the bone is missing.
        var bone = controller.Skeleton.skeleton.FindBone(bonetoAttachFXName);

        if (bone != null)
        {
            Vector3 vec = controller.graphics.transform.TransformPoint(bone.WorldX, bone.WorldY, 0f);
            this.fxSurpriseSpawned = FxSpawner.SpawnFx("Angry", vec, Quaternion.identity, true);
        }
    }
}

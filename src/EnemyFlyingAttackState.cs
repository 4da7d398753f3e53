/*
 * Runs a flying enemy's attack as a state, and only for attack set 5: any other set is handed on
 * to the NormalAttack state with the same AttackStateParam, so GetTransitionParam must run before
 * Enter. The bug behavior picks the first listed player and aims at a point near it, then turns
 * toward that point each physics step until an Attack-tagged animation has started and ended. The
 * humanoid behavior loops an attack animation while pushing the body with forces shaped by xCurve
 * and yCurve over maxTimePerTarget seconds. Both ways out go through AfterAttack, and Exit puts
 * back the drag, layer weight, movement ratios and rotation that Enter and the updates changed.
 */
using System.Collections.Generic;
using UnityEngine;
using Magic.StateMachine;
using Magic.Helpers;
using VelveTec;
using System;

/* Attack state for flying monsters. Used by the EnemyFlyingStateMachine. They are two behaviors :
-The bug behavior makes the monster dash on a selected target.
-The humanoid behavor makes the ennemy move along a curve path while looping its attack animation.
*/
[System.Serializable]
public class EnemyFlyingAttackState : State
{
    #region Generic Methods
    /// <summary>
    /// maxTimePerTarget is the length of one humanoid pass in seconds; FixedUpdateState samples
    /// xCurve and yCurve at timeSinceTarget / maxTimePerTarget, so the curves' 0 to 1 range spans
    /// this time.
    /// </summary>
    [Header("Humanoid Behavior")]
    public float maxTimePerTarget = 3;
    /// <summary>
    /// Drag used during the humanoid loop; the previous drag is kept in lastDrag and put back in
    /// Exit.
    /// </summary>
    public float dragDuringAttack = 2;
    /// <summary>
    /// Height added above the first player's position when the bug works out its aim point.
    /// </summary>
    public float yPlayerOffset = 2;
    /// <summary>
    /// Vertical gap that gives a yRatio of 1: Enter divides the humanoid's height difference to the
    /// player by this, so a gap of 5 with normalY 10 halves the vertical force.
    /// </summary>
    public float normalY = 10;
    public AnimationCurve xCurve;
    public AnimationCurve yCurve;

    /// <summary>
    /// Speed factor for the bug's Lerp toward neededRot; Exit also uses 1 / rotationSpeed as the
    /// time to turn back, which is 0.5 s at the default of 2.
    /// </summary>
    public float rotationSpeed = 2f;

    /// <summary>
    /// Animator layer faded to weight 0 over 0.5 s when the attack starts and back to 1 in Exit; -1
    /// turns this off.
    /// </summary>
    public int removeLayerDuringAttack = -1;
    /// <summary>
    /// Written to the AttackIndex animator float before the crossfade into EnterLoopAttack.
    /// </summary>
    public int loopAttackIndex = 1;

    private AI2DController controller;
    /// <summary>
    /// Set once an Attack-tagged animator state has been seen, so the end checks in
    /// FixedUpdateState only fire after the attack animation has begun.
    /// </summary>
    private bool startedAttackAnim;

    private const float MIN_DIST_ATK = 3.0f;


    #region private
    /// <summary>
    /// Bug aim point: the first player's position, raised by yPlayerOffset and moved back by a
    /// tenth of the enemy's current velocity.
    /// </summary>
    private Vector3 playerTarget;
    /// <summary>
    /// Rotation toward playerTarget, worked out once in Enter and approached each physics step.
    /// </summary>
    private Quaternion neededRot;


    /// <summary>
    /// Movement ratios read at the end of Enter; UpdateState scales them by the current attack's
    /// movement curves, and Exit sets both back to 1.
    /// </summary>
    private float normalXMovementRatio;
    private float normalYMovementRatio;
    private float lastDrag;

    private EnemyFlyingStateMachine enemyStatemachine;
    private AttackStateParam attackParams;
    /// <summary>
    /// Seconds since the humanoid pass began; reset to 0 in Enter.
    /// </summary>
    private float timeSinceTarget;
    /// <summary>
    /// Vertical force scale for the humanoid; it stays 1 unless a player is found.
    /// </summary>
    private float yRatio;
    #endregion

    public override void Init()
    {
        controller = StateMachine.controllerAI;
        // The cast requires the owning machine to be an EnemyFlyingStateMachine; its behaviorType
        // is read in every callback.
        enemyStatemachine = (EnemyFlyingStateMachine)StateMachine;
        base.Init();
    }

    public override void Enter()
    {
        // Only attack set 5 is handled here; every other set is passed on to NormalAttack.
        if (attackParams.attackSetIndex == 5)
        {
            switch (enemyStatemachine.behaviorType)
            {
                case FlyingBehaviorType.bug://Old behavior : dash toward the target
                    startedAttackAnim = false;
                    controller.Fight.HitSomethingThisAttack = false;
                    // The bug passes -1 as the attack index with set 5, while the humanoid passes
                    // the index from attackParams.
                    controller.FightE.ChooseAttack(-1, 5, true);
                    controller.ResetTarget();
                    controller.Animator.SetTrigger("PerformAttack");
                    // The drag is saved so Exit can restore it after any attack of set 5.
                    lastDrag = controller.RigidB2D.drag;

                    // The bug uses a fixed drag of 10, not dragDuringAttack.
                    controller.RigidB2D.drag = 10;

                    List<Custom2DController> targetsList = null;
                    controller.GetplayersList(ref targetsList);

                    if (targetsList != null && targetsList.Count > 0)
                    {
                        // Example: player at (4, 0), yPlayerOffset 2 and enemy velocity (10, 0)
                        // give (4, 0) + (0, 2) - (1, 0) = (3, 2).
                        playerTarget = (Vector2)targetsList[0].transform.position + Vector2.up * yPlayerOffset - controller.RigidB2D.velocity * 0.1f;

                        controller.SetFaceTarget((Vector2)playerTarget);
                        Vector3 dir = playerTarget - StateMachine.transform.position;
                        // Flips the character so the sprite's facing sign matches the x sign of
                        // the direction to the aim point.
                        if (controller.GetSpriteDirection() != Mathf.Sign(dir.x))
                        {
                            controller.FlipCharacter();
                        }

                        float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
                        // The cross product's z equals dir.x, so 180 is subtracted when the target
                        // is to the left: dir (-1, 1) gives 135 - 180 = -45 degrees.
                        if (Vector3.Cross(dir, Vector3.up).z < 0) angle -= 180;
                        neededRot = Quaternion.AngleAxis(angle, Vector3.forward);

                        if (removeLayerDuringAttack != -1)
                        {
                            StateMachine.StartCoroutine(MagicAnimation.ChangeLayerWeight(controller.Animator, removeLayerDuringAttack, 0, 0.5f));
                        }
                    }
                    else
                    {
                        // With no player the state is left at once, and the rest of Enter,
                        // including base.Enter, is skipped.
                        StateMachine.TransitionTo("NormalMovement");
                        return;
                    }
                    break;
                case FlyingBehaviorType.humanoid:
                    timeSinceTarget = 0;
                    startedAttackAnim = false;
                    controller.Fight.HitSomethingThisAttack = false;
                    controller.FightE.ChooseAttack(attackParams.attackIndex, attackParams.attackSetIndex, true);
                    controller.ResetTarget();
                    lastDrag = controller.RigidB2D.drag;
                    controller.RigidB2D.drag = dragDuringAttack;
                    // Automatic facing is off for the loop; Exit turns it back on, along with
                    // flipping and U-turns.
                    controller.SetAlwaysFace(false);
                    controller.Animator.SetFloat("AttackIndex", loopAttackIndex);
                    controller.AnimatorCrossFade("EnterLoopAttack", 0.1f);

                    if (removeLayerDuringAttack != -1)
                    {
                        StateMachine.StartCoroutine(MagicAnimation.ChangeLayerWeight(controller.Animator, removeLayerDuringAttack, 0, 0.5f));
                    }

                    yRatio = 1;
                    List<Custom2DController> aalist = null;
                    controller.GetplayersList(ref aalist);

                    if (aalist != null&&aalist.Count>0)
                    {
                        // The x gap's sign sets the facing, and FixedUpdateState uses
                        // GetSpriteDirection as the sign of the horizontal force, so flipping and
                        // U-turns are locked below for the whole pass.
                        float dir2 = Mathf.Sign(aalist[0].transform.position.x - enemyStatemachine.transform.position.x);

                        // Example: a player 5 units above or below with normalY 10 gives yRatio
                        // 0.5; the absolute value leaves the up or down choice to yCurve alone.
                        yRatio =   Mathf.Abs(aalist[0].transform.position.y - enemyStatemachine.transform.position.y)/ normalY;

                        if (controller.GetSpriteDirection() != dir2)
                        {
                            controller.FlipCharacter();
                        }
                        controller.SetCanFlipCharacter(false);

                        controller.CanPerformUturn = false;
                    }
                    else
                    {
                        StateMachine.TransitionTo("NormalMovement");
                        return;
                    }

                    break;
            }
        }
        else
        {
            StateMachine.TransitionTo("NormalAttack", attackParams);
            return;
        }

        // Recorded only on the paths that stay in the state, after the attack has been chosen.
        normalXMovementRatio = controller.CurrentXAnimMovementRatio;
        normalYMovementRatio = controller.CurrentYAnimMovementRatio;

        base.Enter();
    }
    public override void UpdateState()
    {
        // A curve with no keys leaves the ratio as it is; otherwise the ratio recorded in Enter is
        // scaled by the curve sampled at the animator state time.
        if (controller.FightE.CurrentAttack.xMovement.length>0)
        {
            controller.CurrentXAnimMovementRatio = normalXMovementRatio * controller.FightE.CurrentAttack.xMovement.Evaluate(controller.GetAnimatorStateTime(false));
        }

        if (controller.FightE.CurrentAttack.yMovement.length > 0)
        {
            controller.CurrentYAnimMovementRatio = normalYMovementRatio * controller.FightE.CurrentAttack.yMovement.Evaluate(controller.GetAnimatorStateTime(false));
        }

        base.UpdateState();
    }

    public override void FixedUpdateState()
    {
        switch (enemyStatemachine.behaviorType)
        {
            case FlyingBehaviorType.bug://Old behavior
                // The Lerp fraction per step is Time.fixedDeltaTime * rotationSpeed, for example
                // 0.02 * 2 = 0.04 of the remaining turn.
                controller.SetRotation(Quaternion.Lerp(controller.GetRotation(), neededRot, Time.fixedDeltaTime * rotationSpeed));
                // The end check has two phases: first wait for an Attack-tagged state, then leave
                // once none is active.
                if (!startedAttackAnim && controller.IsAnimatorStateWithTagActive("Attack"))
                {
                    startedAttackAnim = true;
                }
                else if (startedAttackAnim && !controller.IsAnimatorStateWithTagActive("Attack"))
                {
                    StateMachine.TransitionTo("AfterAttack");
                    return;
                }

                // Vertical velocity loses 5% each physics step, while horizontal velocity is left
                // to the drag.
                controller.RigidB2D.velocity = new Vector2(controller.RigidB2D.velocity.x, controller.RigidB2D.velocity.y*0.95f);
                break;
            case FlyingBehaviorType.humanoid:

                timeSinceTarget += Time.fixedDeltaTime;

                // t runs from 0 to 1 over maxTimePerTarget; with 3 s and a fixedDeltaTime of 0.02,
                // t grows by about 0.0067 per step.
                float t = timeSinceTarget / maxTimePerTarget;

                // The horizontal force is facing times xCurve and the vertical force is yRatio
                // times yCurve, both scaled by RunSpeed.
                controller.AddForceToRigidBody(new Vector2(controller.GetSpriteDirection() * xCurve.Evaluate(t) * controller.RunSpeed, yRatio * yCurve.Evaluate(t) * controller.RunSpeed));

                if (!startedAttackAnim && controller.IsAnimatorStateWithTagActive("Attack"))
                {
                    startedAttackAnim = true;
                }
                else if (startedAttackAnim && 
                    timeSinceTarget>maxTimePerTarget)
                {
                    // The state is left only once the attack animation has started and the full
                    // pass time has passed, so t can go beyond 1 while it waits.
                    StateMachine.TransitionTo("AfterAttack");
                    return;
                }
                break;
        }

        base.FixedUpdateState();
    }

    public override void Exit()
    {
        switch (enemyStatemachine.behaviorType)
        {
            case FlyingBehaviorType.bug://Old behavior
                break;
            case FlyingBehaviorType.humanoid:
                // The locks set by the humanoid Enter are undone only for set 5, the only set that
                // sets them.
                if (attackParams.attackSetIndex==5)
                {
                    // Clears a pending Uturn trigger before U-turns are allowed again.
                    controller.Animator.ResetTrigger("Uturn");
                    controller.SetCanFlipCharacter(true);
                    controller.CanPerformUturn = true;
                    controller.SetAlwaysFace(true);
                    controller.AnimatorCrossFade("ExitLoopAttack", 0.1f);
                }

                break;
        }

        if (removeLayerDuringAttack!=-1)
        {
            // Fades the layer that was removed in Enter back to full weight over 0.5 s.
            StateMachine.StartCoroutine(MagicAnimation.ChangeLayerWeight(controller.Animator, removeLayerDuringAttack, 1, 0.5f));
        }


        if (attackParams.attackSetIndex == 5)
        {
            // lastDrag is written only on the set 5 paths, so only those restore it.
            controller.RigidB2D.drag = lastDrag;
        }

        controller.CurrentXAnimMovementRatio = 1;
        controller.CurrentYAnimMovementRatio = 1;

        controller.Fight.AttackColliderOff();

        // Turns back to identity over 1 / rotationSpeed seconds through a fixed-update routine, so
        // the turn goes on after the state has been left.
        FixedUpdateRoutine.AddRoutine(new FixedUpdateRoutine.FixedRoutine(TordeLinAnimation.ChangeRotationRoutine,
            new TordeLinAnimation.ChangeRotationRoutineParameters
            {
                timeToRot = 1f/ rotationSpeed ,
                toRot = controller,
                endRot = Quaternion.identity,
            }));

        base.Exit();
    }

    public override void ReceiveMessage(System.Enum enumValue, object value)
    {
    }

    public override bool TransitionOverride(string tag)
    {
        return true;
    }

    public override void GetTransitionParam(object param)
    {
        // Null or a parameter of another type leaves the previous attackParams in place, and Enter
        // uses whatever is stored.
        if (param != null)
        {
            if (param is AttackStateParam)
            {
                attackParams = (AttackStateParam)param;
            }
        }

        base.GetTransitionParam(param);
    }
    #endregion


}

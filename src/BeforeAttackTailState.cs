/*
 * Positions the centipede tail on one side of the arena before it strikes, then keeps it aimed at
 * a randomly chosen player until a random wait ends. Enter reads the speed of the current boss
 * step from the "AfterAttack" state, picks the wait and a target, and places the tail by the
 * attack set. LateUpdateState records whether that player stands inside the hole collider.
 * FixedUpdateState uses that flag to steer the tail, and moves to "Attack" once the wait has
 * elapsed while the "BeforeAttack" animation tag is active.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using Spine.Unity;
using Magic.Helpers;

[Serializable]
public class BeforeAttackTailState : Magic.StateMachine.State
{
    EnemyGroundStateMachine_Boss_Centipede_Tail tailStatemachine;
    AI2DController controller;
    AttackStateParam parameters;

    public Transform upPosition, leftPosition, rightPosition, downPosition;

    /// <summary>
    /// Starts at -1 and is set back to -1 whenever a transition passes a parameter that is not an
    /// AttackStateParam.
    /// </summary>
    int attackIndex=-1;
    float attackWaitTime;
    /// <summary>
    /// Seconds spent in this state, counted in fixed steps and compared against attackWaitTime.
    /// </summary>
    float inStateSince;

    /// <summary>
    /// Multiplies tailSize to get how far from the target the tail holds itself in the side attack
    /// sets; with tailSize 4 and ratio 1.25 it stays 5 units away.
    /// </summary>
    public float distanceRatio = 1.25f;
    public float minimumTImeToAttack = 1, maxTImeToAttack = 3;

    Custom2DController playerTarget;
    float tailSize;

    FightTail fightTail;

    public Collider2D hole;
    bool playerInHole;
    public override void Init()
    {
        controller = StateMachine.controllerAI;
        tailStatemachine = (EnemyGroundStateMachine_Boss_Centipede_Tail)StateMachine;
        base.Init();
    }
    public override void Enter()
    {
        fightTail = (FightTail)StateMachine.GetState("AfterAttack");
        tailSize = tailStatemachine.tailSize;
        // A faster boss step gives a shorter wait: a roll of 2 seconds at generalSpeed 2 waits 1
        // second.
        attackWaitTime = UnityEngine.Random.Range(minimumTImeToAttack, maxTImeToAttack)/fightTail.currentStep.generalSpeed;
        inStateSince = 0;

        List<Custom2DController> allPlayers = null;
        controller.GetplayersList(ref allPlayers);
        // Leaves at once when there is no player to aim at.
        if (allPlayers == null || allPlayers.Count <= 0)
        {
            StateMachine.TransitionTo("AfterAttack");
            return;
        }
        if (attackIndex != -2)
            controller.FightE.ChooseAttack(parameters.attackIndex, parameters.attackSetIndex, true);

        playerTarget = allPlayers[UnityEngine.Random.Range(0, allPlayers.Count)];
        if (playerTarget == null)
        {
            StateMachine.TransitionTo("AfterAttack");
            return;
        }

        Vector3 targetPosition = playerTarget.transform.position;

        controller.CurrentXAnimMovementRatio = 1;
        controller.CurrentYAnimMovementRatio = 1;

        controller.AnimatorCrossFade("BeforeAttack", 1);

        switch (parameters.attackSetIndex)
        {
            case 0:
                StateMachine.transform.rotation = Quaternion.Euler(0, 0, 0);
                StateMachine.transform.position = new Vector3(leftPosition.position.x, leftPosition.position.y, 0);
                break;

            case 1:
                // height is the target's offset from a point tailSize below the top anchor, so the
                // tail ends up at target y + tailSize: target y 2 and tailSize 5 give y 7,
                // pointing down.
                float height = targetPosition.y - (upPosition.position.y - tailSize);

                StateMachine.transform.rotation = Quaternion.Euler(0, 0, -90);
                StateMachine.transform.position = new Vector3(targetPosition.x, upPosition.position.y + height, 0);
                break;

            case 2:
                // Mirror of the top case: the tail is placed at target y - tailSize, pointing up.
                height = targetPosition.y - (downPosition.position.y + tailSize);


                StateMachine.transform.rotation = Quaternion.Euler(0, 0, 90);
                StateMachine.transform.position = new Vector3(targetPosition.x, downPosition.position.y + height, 0);
                break;

            case 3:
                StateMachine.transform.rotation = Quaternion.Euler(0, 0, 180);
                StateMachine.transform.position = new Vector3(rightPosition.position.x, rightPosition.position.y, 0);
                break;

            default:
                break;
        }

       

        base.Enter();
    }

    public override void UpdateState()
    {
        base.UpdateState();
    }

    public override void LateUpdateState()
    {
        if (playerTarget && hole)
        {
            // Only sampled here, so FixedUpdateState uses the flag from the latest late update.
            playerInHole = hole.OverlapPoint(playerTarget.transform.position);
        }
        base.UpdateState();
    }

    public override void FixedUpdateState()
    {
        // Both conditions are needed: the timer alone does not cut short a blend that has not yet
        // reached the tagged "BeforeAttack" animation.
        if (inStateSince > attackWaitTime && controller.IsAnimatorStateWithTagActive("BeforeAttack"))
        {
            StateMachine.TransitionTo("Attack");
            return;
        }

        inStateSince += Time.fixedDeltaTime;

        foreach (Spine.IkConstraint ikConstraint in controller.Skeleton.skeleton.IkConstraints.Items)
        {
            // Blends every IK constraint toward full effect by half the step time per step, so the
            // IK takes hold gradually instead of snapping.
            ikConstraint.Mix = Mathf.Lerp(ikConstraint.Mix, 1, Time.fixedDeltaTime * .5f);
        }

        if (playerTarget == null)
        {
            tailStatemachine.TransitionTo("Attack");
            return;
        }

        Vector3 targetPosition = playerTarget.transform.position;

        // Rate for both the turn and the slide: at generalSpeed 1 and a 0.02 s step, each step
        // covers 4% of the remaining gap.
        float speed = 2 * fightTail.currentStep.generalSpeed;


        Quaternion lookRotation = Quaternion.identity;

        if (playerInHole)
        {
            // A player in the hole is out of line of sight, so the tail points straight down at
            // the hole instead of at the player.
            lookRotation = Quaternion.AngleAxis(-90, Vector3.forward);
        }
        else
        {
            Vector3 direction = targetPosition - StateMachine.transform.position;
            float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
            lookRotation = Quaternion.AngleAxis(angle, Vector3.forward);
        }

        StateMachine.transform.rotation = Quaternion.Lerp(StateMachine.transform.rotation, lookRotation, Time.fixedDeltaTime * speed);


        switch (parameters.attackSetIndex)
        {
            case 0:
                Vector3 oppositeDirection = StateMachine.transform.position - targetPosition;
                // Keeps the tail on its current side of the target, at tailSize × distanceRatio
                // along the line from the target to the tail.
                Vector3 eyeSocketwantedPosition = targetPosition + oppositeDirection.normalized * tailSize * distanceRatio;

                if (playerInHole)
                {
                    // When the player is in the hole, the tail hovers the same distance above the
                    // hole's centre instead.
                    eyeSocketwantedPosition = hole.transform.position + Vector3.up * tailSize * distanceRatio;
                }

                StateMachine.transform.position = Vector3.Lerp(StateMachine.transform.position, eyeSocketwantedPosition, Time.fixedDeltaTime * speed);
                break;

            case 3:
                oppositeDirection = StateMachine.transform.position - targetPosition;
                eyeSocketwantedPosition = targetPosition + oppositeDirection.normalized * tailSize * distanceRatio;

                if (playerInHole)
                {
                    eyeSocketwantedPosition = hole.transform.position + Vector3.up * tailSize * distanceRatio;
                }

                StateMachine.transform.position = Vector3.Lerp(StateMachine.transform.position, eyeSocketwantedPosition, Time.fixedDeltaTime * speed);
                break;

            default:
                break;
        }

        base.FixedUpdateState();
    }

    public override void Exit()
    {
        

        base.Exit();
    }

    public override void GetTransitionParam(object param)
    {
        if (param is AttackStateParam)
        {
            // Any other parameter leaves the earlier parameters in place.
            parameters = (AttackStateParam)param;
        }
        else
        {
            attackIndex = -1;
        }
    }

    public override void ReceiveMessage(Enum enumValue, object value)
    {
    }
    public override bool TransitionOverride(string tag)
    {
        // Always allows transitions out of this state.
        return true;
    }
}

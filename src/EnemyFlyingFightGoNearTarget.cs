/*
 * Drives a flying enemy in combat. Each fixed step it tries an attack first and otherwise circles
 * the player at a random offset above and to one side. Init fixes the special attack cooldown.
 * Enter resets the normal attack cooldown, switches to running and clears the destination.
 * FixedUpdateState then runs the bug or humanoid routine chosen by the state machine's
 * behaviorType. Both routines share AttackCheck, the destination in lastTarget, the side flag
 * lastXSign and the timer. When no players remain, either routine resets the target and goes to
 * the state tagged "NormalMovement".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Magic.Helpers;
using Magic.StateMachine;
using VelveTec;
using UnityEngine;
using UnityEngine.Serialization;

[Serializable]
public class EnemyFlyingFightGoNearTarget : State
{
    private EnemyFlyingStateMachine enemyStatemachine;
    
    private EnemyFight fight;
    private EnemySizeCategory sizeCategory;

    /// <summary>
    /// Rolled again on every Enter and passed by reference into each normal attack check.
    /// </summary>
    private float attackWaitTime = 0;
    
    [Header("SpecialAttack")]
    public bool haveSpecialAttack = false;
    /// <summary>
    /// Rolled once in Init and again only when a special attack is chosen, so its value carries
    /// over when the state is left and re-entered.
    /// </summary>
    private float specialAttackWaitTime = 0;
    public float minSpecialAttackCD;
    public float maxSpecialAttackCD;

    private AI2DController controller;

    /// <summary>
    /// Vector2.zero means no destination has been chosen yet. Humanoid mode stores an offset from
    /// the player here; bug mode stores a world position.
    /// </summary>
    private Vector2 lastTarget = Vector2.zero;
    
    //Time elapsed since the enemy chose its target position
    float timeElapsedSinceLastTarget = 0;
    
    //We consider the enemy arrived to its destination when its distance is below this value
    const float MIN_DIST_TO_TARGET = 2f;

    public float yPlayerMinOffset = 5f;
    public float yPlayerMaxOffset = 10f;
    public float xPlayerMinOffset = 5f;
    public float xPlayerMaxOffset = 10f;
    /// <summary>
    /// Seconds, summed from fixed steps, spent heading for one destination before it is dropped.
    /// </summary>
    public float maxTimeGoToTarget = 5f;
    public float minXDistToAttack = 10f;
    
    //1 its right of player, -1 its left of player
    private int lastXSign = 1;

    public override void Init()
    {
        enemyStatemachine = (EnemyFlyingStateMachine)StateMachine;
        controller = StateMachine.controllerAI;
        // Random.Range with floats can return either bound, so equal min and max give a fixed
        // cooldown.
        specialAttackWaitTime = UnityEngine.Random.Range(minSpecialAttackCD, maxSpecialAttackCD);

        base.Init();
    }
    
    public override void Enter()
    {
        fight = controller.enemyFight;
        sizeCategory = fight.GetEnemySizeCategory();
        
        // Drawn from the fight component's own cooldown range, so each entry waits a different
        // time before the first normal attack.
        attackWaitTime = UnityEngine.Random.Range(fight.minAttackCooldown, fight.maxAttackCooldown);
        
        controller.SetRun(true);
        fight.SetFightZoneTarget(null);
        timeElapsedSinceLastTarget = 0;
        // Clearing the destination makes the first fixed step pick a new point instead of reusing
        // one from an earlier fight.
        lastTarget = Vector2.zero;
        
        base.Enter();
    }

    public override void UpdateState()
    {
        base.UpdateState();
    }

    public override void FixedUpdateState()
    {
        // Both player collections must be empty to leave; if one still holds players, the
        // behaviour routines run.
        if (PlayerNetSpawner.SpawnedPlayers.Count <= 0
            && EnemiesManager.MyInstance.playersList.Count <= 0)
        {
            StateMachine.TransitionTo("NormalMovement");
            return;
        }
            
        switch (enemyStatemachine.behaviorType)
        {
            case FlyingBehaviorType.bug:
                BugBehavior();
                break;
            case FlyingBehaviorType.humanoid:
                HumanoidBehavior();
                break;
        }

        base.FixedUpdateState();
    }

    /// <summary>
    /// Returns true once an attack or special behaviour has been started, so the caller skips
    /// movement for that step. The order matters. When the attack may interrupt the hit animation,
    /// the checks run before the "Hit" tag test and are blocked only by a U-turn. Otherwise "Hit"
    /// blocks everything, including the special attack.
    /// </summary>
    bool AttackCheck()
    {
        if (controller.IsJumping) return false;
        
        if (controller.FightE.canAttackWhileInHitAnim)
        {
            if (!controller.IsAnimatorStateWithTagActive("Uturn")
                && VisibilityUtility.AttackPlayerCheck(controller, sizeCategory, ref attackWaitTime,
                    "Attack", true))
            {
                return true;
            }
            
            // This route is reached only when the attack may interrupt the hit animation.
            if (controller.FightE.specialBehaviors.CheckGoToSpecialBehavior(controller, sizeCategory, Time.fixedDeltaTime))
            {
                return true;
            }
        }
        
        if (controller.IsAnimatorStateWithTagActive("Hit")) return false;
        
        if (!controller.FightE.canAttackWhileInHitAnim
            && VisibilityUtility.AttackPlayerCheck(controller, sizeCategory, ref attackWaitTime,
                "Attack",
                true))
        {
            return true;
        }

        if (haveSpecialAttack)
        {
            // The special attack picks at random from attack set 2; an index of -1 names no fixed
            // attack.
            AttackStateParam attackStateParam = new AttackStateParam();
            attackStateParam.randomChoose = true;
            attackStateParam.attackIndex = -1;
            attackStateParam.attackSetIndex = 2;
            if (VisibilityUtility.CustomAttackPlayerCheck(controller, sizeCategory, ref specialAttackWaitTime, attackStateParam, "SpecialAttack"))
            {
                // The cooldown is rolled again only on success, so an unsuccessful check leaves it
                // as the helper left it.
                specialAttackWaitTime = UnityEngine.Random.Range(minSpecialAttackCD, maxSpecialAttackCD);
                return true;
            }
        }

        return false;
    }

    private void HumanoidBehavior()
    {
        if (AttackCheck()) return;

        //Get closest player
        List<Custom2DController> playerList = null;
        controller.GetplayersList(ref playerList);
        
        if (playerList != null && playerList.Count > 0 && playerList[0] != null)
        {
            // Example: player at (0,0), xOffset 7, yOffset 6, lastXSign 1 gives the point (7,6).
            // The stored offset is (7,6), and the next pick goes to the left. No target is sent in
            // this step; the else branch sends it from the next step on.
            if (lastTarget == Vector2.zero)
            {
                //Choose a random position near player
                float xOffset = UnityEngine.Random.Range(xPlayerMinOffset, xPlayerMaxOffset);
                float yOffset = UnityEngine.Random.Range(yPlayerMinOffset, yPlayerMaxOffset);

                Vector2 targetPosition =
                    (Vector2)playerList[0].transform.position + (Vector2.up * yOffset + Vector2.right * xOffset * lastXSign);

                lastXSign *= -1;
                
                controller.CanChooseToMove = true;
                timeElapsedSinceLastTarget = 0;
                // Storing the offset, not the world point, keeps the destination moving with the
                // player.
                lastTarget = targetPosition - (Vector2)playerList[0].transform.position;
            }
            else
            {
                //if taking too long to reach destination, we go back to player
                if (timeElapsedSinceLastTarget > maxTimeGoToTarget)
                {
                    // In this same step the target becomes the player's own position, because the
                    // offset is zero. The next step then picks a new offset.
                    lastTarget = Vector2.zero;
                }
                
                // U-turns are allowed again as soon as no attack animation is playing.
                if (!controller.CanPerformUturn && !controller.IsAnimatorStateWithTagActive("Attack")) controller.CanPerformUturn = true; 
                controller.SetTarget(lastTarget + (Vector2)playerList[0].transform.position);
                controller.SetFaceTarget(playerList[0].transform.position);
                timeElapsedSinceLastTarget += Time.fixedDeltaTime;
            }
        }
        else
        {
            controller.ResetTarget();
            StateMachine.TransitionTo("NormalMovement");
            return;
        }
    }
    
    private void BugBehavior()
    {
        if (AttackCheck()) return;

        //Get closest player
        List<Custom2DController> playerList = null;
        controller.GetplayersList(ref playerList);

        if (playerList != null && playerList.Count > 0 && playerList[0] != null)
        {
            // A new point is also picked when the enemy is within 2 units of the last one,
            // compared in squares: 1.5 units gives 2.25, which is below 4.
            if (lastTarget == Vector2.zero || (((Vector2) StateMachine.transform.position) - lastTarget).sqrMagnitude < MIN_DIST_TO_TARGET*MIN_DIST_TO_TARGET)
            {
                //Choose a random position near player
                float xOffset = UnityEngine.Random.Range(xPlayerMinOffset, xPlayerMaxOffset);
                float yOffset = UnityEngine.Random.Range(yPlayerMinOffset, yPlayerMaxOffset);

                Vector2 targetPosition =
                    (Vector2)playerList[0].transform.position + (Vector2.up * yOffset + Vector2.right * xOffset * lastXSign);
                
                // Example: player at x 0, enemy at x 20 and target at x 5. The target lies left of
                // the enemy (-1) but right of the player (+1). The signs differ, so the next pick
                // goes to the player's left.
                int playerXSign = (int)Mathf.Sign(targetPosition.x - controller.transform.position.x);
                int targetXSing = (int)Mathf.Sign(targetPosition.x - playerList[0].transform.position.x);
                if (playerXSign != targetXSing)
                {
                    lastXSign *= -1;
                }
                
                controller.CanChooseToMove = true;
                timeElapsedSinceLastTarget = 0;
                // Bug mode keeps a fixed world point, so the target is sent once here and is not
                // updated as the player moves.
                lastTarget = targetPosition;
                controller.SetTarget(lastTarget);
                controller.SetFaceTarget(playerList[0].transform.position);
            }
            else
            {
                //if taking too long to reach destination, we go back to player
                if (timeElapsedSinceLastTarget > maxTimeGoToTarget)
                {
                    // Clearing the point makes the next step pick a fresh one near the player's
                    // current position.
                    lastTarget = Vector2.zero;
                }

                timeElapsedSinceLastTarget += Time.fixedDeltaTime;
            }
        }
        else
        {
            controller.ResetTarget();
            StateMachine.TransitionTo("NormalMovement");
            return;
        }
    }

    public override void Exit()
    {
        // Undoes the SetRun(true) from Enter.
        controller.SetRun(false);
        base.Exit();
    }

    public override void ReceiveMessage(Enum enumValue, object value)
    {
        
    }
}

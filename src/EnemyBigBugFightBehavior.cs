/*
 * Runs the big bug's fight behavior on each physics step. It goes back to normal movement when no
 * players exist. Otherwise, the direction-aware melee check goes first, then special behaviors,
 * then a special attack from attack set 5 gated by its own cooldown. Failing all of those, after a
 * random pause it picks a fight zone and steers toward a point offset from it. Enter reads the
 * controller cached by Init, so Init must run first. The run flag is set on entry and cleared on
 * exit.
 */
using Magic.StateMachine;
using UnityEngine;
[System.Serializable]
public class EnemyBigBugFightBehavior : State
{
    public float minDistToFightZoneToGo = 10f;
    public float specialAttackCD = 2.5f;
    
    AI2DController controller;
    EnemyFight fight;
    EnemySizeCategory sizeCategory;
    float randomXValue;

    /// <summary>
    /// Upper bound of the random pause between fight-zone decisions; each decision draws a new
    /// pause between 0 and 0.5 seconds.
    /// </summary>
    private const float DECISION_TIME = 0.5f;
    float waitTime;
    float attackWaitTime = 0;
    float specialAttackWaitTime = 0;
    float handToHandDirection;
    
    
    public override void Init()
    {
        controller = this.StateMachine.controllerAI;
        base.Init();
    }
    
    public override void Enter()
    {
        fight = controller.enemyFight;
        sizeCategory = fight.GetEnemySizeCategory();
        // The first melee cooldown is drawn between the fight's min and max cooldowns; the melee
        // check then updates it through its ref parameter.
        attackWaitTime = Random.Range(fight.minAttackCooldown, fight.maxAttackCooldown);
        controller.SetRun(true);
        
        randomXValue = fight.GetRandomXValue();
        
        sizeCategory.directionBonus = 0;
        
        base.Enter();
    }
    
    public override void UpdateState()
    {
        base.UpdateState();
    }
    
    public override void FixedUpdateState()
    {
        if (PlayerNetSpawner.SpawnedPlayers.Count <= 0 && EnemiesManager.MyInstance.playersList.Count <= 0) // no players so no reason to fight
        {
            this.StateMachine.TransitionTo(StateNames.NormalMovement);
            return;
        }
        
        // Skipped entirely on secondary ground. When the check returns true it has handled this
        // step, so special behaviors, special attacks and zone steering all wait.
        if (!controller.UseSecondaryGround && VisibilityUtility.AttackPlayerCheckNeedDirection(controller, sizeCategory, ref attackWaitTime, ref handToHandDirection))
        {
            return;
        }

        if (controller.FightE.specialBehaviors.CheckGoToSpecialBehavior(controller, sizeCategory, Time.fixedDeltaTime))
        {
            return;
        }
        
        //Special attacks
        AttackStateParam param;
        param.attackIndex = 0;
        param.attackSetIndex = 5;
        param.randomChoose = true;
        // Only tried when the manager lists players. The cooldown is passed by ref to the check,
        // and after a successful special attack it is reset to specialAttackCD, 2.5 by default.
        if (EnemiesManager.MyInstance.playersList.Count > 0 && VisibilityUtility.OmnipotentAttackPlayerCheck(controller, ref specialAttackWaitTime, param, StateNames.SpecialAttack))
        {
            specialAttackWaitTime = specialAttackCD;
            return;
        }

        // While the pause lasts it is counted down by the fixed step. Returning here also skips
        // the base fixed update for that step.
        if (waitTime > 0)
        {
            waitTime -= Time.fixedDeltaTime;
            return;
        }
        
        waitTime = UnityEngine.Random.Range(0, DECISION_TIME);
        
        FightZone fightZone = VisibilityUtility.GetBestFightZone(controller, fight, sizeCategory, randomXValue);
        
        if (fightZone != null && fightZone.enabled)
        {
            // Squared distances avoid a square root. With the default 10, the enemy only retargets
            // when it is more than 10 units away, meaning sqrMagnitude above 100.
            var dist = (fightZone.position - (Vector2)controller.transform.position).sqrMagnitude;
            
            if (dist > minDistToFightZoneToGo * minDistToFightZoneToGo)
            {
                Vector2 target;
                // Tests whether the offset point lies on the side the zone faces, seen from the
                // enemy. Example: zone x 0, direction 1, randomXValue 2, enemy x -5 gives
                // sign(7)=+1, which matches, so the target x is 2. With the enemy at x 5 the sign
                // is -1, so the target becomes 2 minus offsetRecalibration.
                if (Mathf.Sign(fightZone.position.x + fightZone.targetDirection * randomXValue - controller.transform.position.x) == Mathf.Sign(fightZone.targetDirection))
                {
                    target = fightZone.position + Vector2.right * (fightZone.targetDirection * randomXValue);
                }
                else
                {
                    target = fightZone.position + Vector2.right * (fightZone.targetDirection * randomXValue) + Vector2.right * -fightZone.targetDirection * sizeCategory.offsetRecalibration;
                }
                
                controller.SetTarget(target);
                fight.SetFightZoneTarget(fightZone);
                // Faces the zone's associated player rather than the movement target.
                controller.SetFaceTarget(fightZone.associedPlayer.transform.position);
            }
        }
        // Reached only on steps that made a new zone decision.
        base.FixedUpdateState();
    }
    
    public override void Exit()
    {
        controller.SetRun(false);
        base.Exit();
    }
    
    /// <summary>
    /// All messages are ignored in this state.
    /// </summary>
    public override void ReceiveMessage(System.Enum enumValue, object value)
    {
    }
}

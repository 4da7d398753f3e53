/*
 * Defines the boss's attack table for each phase and the state that picks the next attack from it.
 * FightTailV2 is entered through its AfterAttack and FightGoNearPlayer tags and reads the current
 * phase from the general state's step index. It then either moves to Tired, when that state has
 * asked for it, or draws a weighted random attack. Each fixed step it passes the pending attack
 * and its wait time to the visibility helper, and a pending type of none makes it draw again.
 * Normal attacks need a player inside an attack zone, and lava monster spawns are capped by the
 * number of live monsters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Magic.StateMachine;
using UnityEngine;

public enum CentipedeBossAttackTypeV2
{
    NormalAttack,
    SpawnLittleEnemies,
    SpitPoison,
    none,
    SpawnLavaMonsters,
}

[Serializable]
public class CentipedeAttackAndRatioV2
{
    public CentipedeBossAttackTypeV2 type;
    [Range(0, 1)]
    public float ratio;
    /// <summary>
    /// When this attack is picked, the next draw leaves it out and rescales the other weights, so a
    /// different attack follows.
    /// </summary>
    public bool forceOtherAttackAfterThisOne;
    /// <summary>
    /// Seconds to wait after this attack, divided by the step's generalSpeed when the attack is
    /// chosen: 1 s at speed 2 gives 0.5 s.
    /// </summary>
    public float waitTimeAfterAttack = 1;
}

[Serializable]
public class CentipedeStepV2
{
    public CentipedeAttackAndRatioV2[] attacksAndRatio;
    [Range(0, 10)] public float generalSpeed = 1;
    public float TotalRatio => attacksAndRatio.Sum((centipedeAttackAndRatio =>
        centipedeAttackAndRatio.ratio));
}

[Serializable]
public class FightTailV2 : State
{
    public CentipedeStepV2[] allBossSteps;
    public Transform megaAttackPosition;
    public TailAttackStateV2.AttackTypeAndZone[] attackZones;
    [NonSerialized, HideInInspector] public CentipedeStepV2 currentStep;

    #region Private Variables
    private AI2DController controller;
    private EnemyFight fight;
    private float attackWaitTime;
    /// <summary>
    /// Holds the wait chosen with the last draw. It is copied into attackWaitTime at the start of
    /// the next draw, so each wait follows the attack it was set with.
    /// </summary>
    private float nextAttackWaitTime = 1f;
    private CentipedeBossAttackTypeV2 nextAttakType ;
    /// <summary>
    /// The last attack picked with forceOtherAttackAfterThisOne set; null when the next draw uses
    /// the plain weights.
    /// </summary>
    private CentipedeAttackAndRatioV2 excludeAttack;
    private int nextNormalAttackIndex;
    [NonSerialized] private SpawnLavaMonstersTailV2 spawnLavaState;
    [NonSerialized] private CentipedeGeneralStateV2 generalState;
    #endregion

    /// <summary>
    /// Set by the general state when life runs out. It is read only on Enter, so the switch to
    /// Tired waits for the next return to this state.
    /// </summary>
    private bool nextStateIsTired;
    
    #region Basic states method

    public override void Init()
    {
        controller = StateMachine.controllerAI;
        spawnLavaState = (SpawnLavaMonstersTailV2)StateMachine.GetState("SpawnLavaMonsters");
        generalState = (CentipedeGeneralStateV2)StateMachine.GetState("FightGeneral");
        base.Init();
    }

    internal void ForceNextStateTired()
    {
        nextStateIsTired = true;
    }

    public override void Enter()
    {
        // The phase is read again on every entry, so a step advanced by the tired state applies
        // from the next draw.
        currentStep = allBossSteps[generalState.currentStepIndex];
        fight = controller.enemyFight;
        fight.SetFightZoneTarget(null);
        controller.ResetTarget();
        fight.SetFightZoneTarget(null);
        controller.transform.rotation = Quaternion.identity;
        // GoTired clears the flag before it transitions, so the request is used once.
        if (nextStateIsTired)
        {
            GoTired();
        }
        else
        {
            CheckNextAttack();
        }

        base.Enter();
    }

    public override void FixedUpdateState()
    {
        // With no spawned player, nothing is attacked and no new draw happens.
        if (PlayerNetSpawner.SpawnedPlayers.Count() <= 0)
        {
            return;
        }

       

        switch (nextAttakType)
        {
            case CentipedeBossAttackTypeV2.NormalAttack:
            {
                controller.transform.rotation = Quaternion.identity;
                AttackStateParam param = new AttackStateParam();
                param.attackSetIndex = 0;
                // The zone found by CheckNormalAttackZones picks the attack: the attack index is
                // that zone's type.
                param.attackIndex = (int)attackZones[nextNormalAttackIndex].type;
                param.randomChoose = true;
                controller.FightE.ChooseAttack(param.attackIndex, param.attackSetIndex);

                // attackWaitTime is passed by ref, so the helper's changes to it carry over
                // between fixed steps.
                VisibilityUtility.OmnipotentAttackPlayerCheck(controller, ref attackWaitTime, param, "Attack");
                break;
            }
            case CentipedeBossAttackTypeV2.SpawnLittleEnemies:
                VisibilityUtility.OmnipotentAttackPlayerCheck(controller, ref attackWaitTime, "SpawnEnemies");
                break;
            case CentipedeBossAttackTypeV2.SpitPoison:
                VisibilityUtility.OmnipotentAttackPlayerCheck(controller, ref attackWaitTime, "SpitPoison");
                break;
            // No attack passed its checks in the last draw, so a new draw runs every fixed step
            // until one does.
            case CentipedeBossAttackTypeV2.none:
                CheckNextAttack();
                break;
            case CentipedeBossAttackTypeV2.SpawnLavaMonsters:
                VisibilityUtility.OmnipotentAttackPlayerCheck(controller, ref attackWaitTime, "SpawnLavaMonsters");
                break;
        }

        base.FixedUpdateState();
    }

    /// <summary>
    /// Draws r in [0,1] and walks the step's attacks, adding each weight to a running total; the
    /// first attack whose total exceeds r is chosen. Example: with weights NormalAttack 0.5,
    /// SpitPoison 0.3 and SpawnLavaMonsters 0.2, and r = 0.6, the totals are 0.5 and then 0.8, so
    /// SpitPoison wins. An attack that fails its check still adds its weight, so its share falls to
    /// the next attack that passes. If r is never beaten, nextAttakType keeps the last attack that
    /// passed.
    /// </summary>
    private void CheckNextAttack()
    {
        nextNormalAttackIndex = -1;
        nextAttakType = CentipedeBossAttackTypeV2.none;
        attackWaitTime = nextAttackWaitTime;
        float r = UnityEngine.Random.value;

        float ratioToUse = 0;
        bool forcingOtherAttack = false;

        foreach (CentipedeAttackAndRatioV2 attackAndRatio in currentStep.attacksAndRatio)
        {
            float ratio = attackAndRatio.ratio;
            
            if (excludeAttack != null)
            {
                // When an attack is excluded, the other weights are scaled by 1/(1 - its weight).
                // Excluding SpitPoison at 0.3 turns 0.5 and 0.2 into about 0.714 and 0.286, which
                // again sum to 1.
                ratio = attackAndRatio.ratio / (1f - excludeAttack.ratio);
                if (attackAndRatio.type == excludeAttack.type) continue;
            }
            
            ratioToUse += ratio;

            switch (attackAndRatio.type)
            {
                case CentipedeBossAttackTypeV2.NormalAttack:
                {
                    // A normal attack is only eligible while a player stands in an attack zone.
                    nextNormalAttackIndex = CheckNormalAttackZones();
                    if (nextNormalAttackIndex == -1)
                    {
                        continue;
                    }
                    break;
                }
                    
                case CentipedeBossAttackTypeV2.SpawnLavaMonsters:
                    // Destroyed monsters are dropped from the list first, so the cap compares
                    // against live ones. The attack is skipped only when that count exceeds
                    // maxLavaMonsterCountInMap.
                    spawnLavaState.lavaMonsters = spawnLavaState.lavaMonsters.Where((gameObject => gameObject != null)).ToList();
                    if (spawnLavaState.maxLavaMonsterCountInMap < spawnLavaState.lavaMonsters.Count)
                    {
                        continue;
                    }

                    break;
            }

            nextAttakType = attackAndRatio.type;
            nextAttackWaitTime = attackAndRatio.waitTimeAfterAttack / currentStep.generalSpeed;
            if (r < ratioToUse)
            {
                if (attackAndRatio.forceOtherAttackAfterThisOne)
                {
                    forcingOtherAttack = true;
                    excludeAttack = attackAndRatio;
                }

                break;
            }
        }

        // The exclusion lasts one draw: it is cleared unless the attack just picked sets a new
        // one.
        if (!forcingOtherAttack)
            excludeAttack = null;
    }

    /// <summary>
    /// Returns the index of the first zone that contains a player's position, or -1 when there are
    /// no zones or no player is inside one. Players are tried in list order and zones in array
    /// order.
    /// </summary>
    public int CheckNormalAttackZones()
    {
        int zoneIndex = -1;

        if (attackZones.Count() > 0)
        {
            List<Custom2DController> players = PlayerNetSpawner.SpawnedPlayers;
            try
            {
                // List.Sort with the default comparer throws when the element type cannot be
                // compared. The empty catch keeps the current order in that case.
                players.Sort();
            }catch{}
            
            foreach (Custom2DController c in players)
            {
                for (int i = 0; i < attackZones.Length; i++)
                {
                    if (attackZones[i].zone.OverlapPoint(c.transform.position))
                    {
                        return i;
                    }
                }
                
            }
        }
        
        return zoneIndex;
    }

    private void GoTired()
    {
        nextStateIsTired = false;
        StateMachine.TransitionTo("Tired");
    }

    #endregion
}

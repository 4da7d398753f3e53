/*
 * Turns attacks into stuns. ApplyStun checks the attack and the global game settings, works out
 * the freeze durations and hands them to Stun. Stun moves each eligible controller's state machine
 * into its Stun state with a StunParameters payload. The coroutine wrappers delay ApplyStun by one
 * frame or by a number of scaled seconds, and they must be run with StartCoroutine. EnemiesManager
 * is found by tag on first use and then cached.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class Stunner
{
    public class StunParameters
    {
        public class CapeChanges
        {
            public bool changeCapeColor;
            public Color newColor;
        }

        public float animFreezeDuration;
        public float physicFreezeDuration;

        public string shaderPresetToApply;
        public CapeChanges capeChanges;
        public bool cannotDefend;
        public bool leaveStateIfNotInHitAnim = true;
        public bool delayCanApplyDamage = true;

        public StunParameters(float animFreezeDuration, float physicFreezeDuration, bool leaveStateIfNotInHitAnim = true, string shaderPresetToApply = "", bool delayCanApplyDamage = true, CapeChanges capeChanges = null, bool cannotDefend = false)
        {
            this.animFreezeDuration = animFreezeDuration;
            this.physicFreezeDuration = physicFreezeDuration;
            this.leaveStateIfNotInHitAnim = leaveStateIfNotInHitAnim;
            this.shaderPresetToApply = shaderPresetToApply;
            this.delayCanApplyDamage = delayCanApplyDamage;
            this.capeChanges = capeChanges;
            this.cannotDefend = cannotDefend;
        }
    }

    static private EnemiesManager enemiesManager;
    static public EnemiesManager EnemiesManager
    {
        get
        {
            // Unity's overloaded bool test is also false for a destroyed object, so a destroyed
            // manager is looked up again by its tag.
            if (!enemiesManager)
            {
                enemiesManager = GameObject.FindGameObjectWithTag("EnemiesManager").GetComponent<EnemiesManager>();
            }
            return enemiesManager;
        }
    }

    public static void Stun(Custom2DController controller, float duration, float durationPhysic)
    {
        Stun(Enumerable.Repeat(controller, 1), new StunParameters(duration, durationPhysic));
    }

    public static void Stun(IEnumerable<Custom2DController> controllers, StunParameters param)
    {
        // Controllers that cannot be stunned, or that are still in their Spawning state, are
        // skipped.
        foreach (Custom2DController controller in controllers.Where(controller => controller.canBeStunned && !controller.stateMachine.IsStateActive("Spawning")))
        {
            controller.stateMachine.TransitionTo("Stun", param, false);
        }
    }

    public static IEnumerator ApplyStunNextFrame(Custom2DController target, PlayerAttack attack, Transform attackerFightComp = null)
    {
        yield return null;
        ApplyStun(target, attack, attackerFightComp);
    }

    public static IEnumerator ApplyStunAfter(float after, Custom2DController target, Attack attack, Transform attackerFightComp = null)
    {
        yield return new WaitForSeconds(after);
        ApplyStun(target, attack, attackerFightComp);
    }

    public static void ApplyStun(Custom2DController target, Attack attack, Transform attackerFightComp = null)
    {
        // An attack with neither a positive anim duration nor a positive physics duration stuns
        // nothing, so the method exits before any lookup.
        if (!target || attack == null || (attack.stunDuration <= 0 && attack.stunPhysicDuration <= 0))
        {
            return;
        }

        if (target.isPlayer && !GlobalParam.GlobalGameParam.stunWhenPlayersAreHit)
        {
            return;
        }

        if (GlobalParam.GlobalGameParam.stunAll && attack.stunEveryBody)
        {
            // Global stun: every stunnable enemy from every category, plus all spawned players,
            // get the attack's base durations, without the distance bonus or the PvP scaling
            // below.
            IEnumerable<Custom2DController> enemies = EnemiesManager.GetAllEnemiesPerCategory().SelectMany(category => category.enemyList).Select(enemy => enemy.GetComponent<Custom2DController>()).Where(contr => contr.canBeStunned);
            IEnumerable<Custom2DController> controllers = PlayerNetSpawner.SpawnedPlayers.Concat(enemies);
            Stun(controllers, new StunParameters(attack.stunDuration, attack.stunPhysicDuration));
        }
        else
        {
            float durationBonus = 0f;
            if (attackerFightComp && attackerFightComp.gameObject.activeInHierarchy)
            {
                float distance = Vector2.Distance(target.transform.position, attackerFightComp.position);
                // The bonus grows linearly with the distance to the attacker; e.g. 0.1 per unit at
                // a distance of 5 adds 0.5.
                durationBonus = GlobalGameParam.singleton.stunDurationBonusPerUnitySize * distance;
            }

            // The bonus is added only to a duration that is already positive. With stunDuration 1,
            // stunPhysicDuration 0 and a 0.5 bonus, the result is 1.5 and 0.
            float animDuration = attack.stunDuration > 0 ? attack.stunDuration + durationBonus : 0;
            float physicDuration = attack.stunPhysicDuration > 0 ? attack.stunPhysicDuration + durationBonus : 0;

            // In PvP modes, hits on players or player-controlled characters are scaled by their
            // own ratios, e.g. 1.5 × 0.5 = 0.75. The physics freeze is dropped entirely when
            // physicFreezeInPVP is off.
            if (SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyPvp() && target.GetIsPlayerOrControlled())
            {
                animDuration *= GlobalGameParam.singleton.freezeAnimFromPVPHitsRatio;
                physicDuration *= GlobalGameParam.singleton.freezePhysicFromPVPHitsRatio;

                if (!GlobalGameParam.singleton.physicFreezeInPVP)
                {
                    physicDuration = 0;
                }
            }

            Stun(target, animDuration, physicDuration);
        }
    }
}

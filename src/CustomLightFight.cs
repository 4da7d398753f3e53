/*
 * Handles damage for a light object driven by a CustomLightController. ReceivedDamage rejects the
 * hit unless damage is enabled and the object is alive, hittable and not its own attacker. It then
 * applies health damage, freezes the attacker, notifies listeners, and plays fx, color flashing,
 * an animator state, sound and vibration. The result goes into hitDoneInfoBuffer, whose hitDone
 * flag tells CheapFightCollider whether to record the hit. CanOnlyHitOneTimeThisObject returns
 * true, so a player attack flagged OnlyHitOneTime that has already hit something skips this
 * object.
 */
using UnityEngine;
using Magic.Helpers;
using DarkTonic.MasterAudio;
using VelveTec;

public class CustomLightFight : FightComponent
{
    public bool hitFxSpawnOnSelf;
    CustomLightController customLightController;
    public void OnEnable()
    {
        // Damage is allowed again on every enable.
        CanReceiveDamages = true;
    }
    protected override void Start()
    {
        base.Start();
        // An explicit cast, so CustomBehavior must be a CustomLightController or Start throws.
        customLightController = (CustomLightController)CustomBehavior;
    }
    public override HitDoneInfo ReceivedDamage(FightCollider.FightColliderInfo fightColliderInfo, FightCollider.AttackValues attackValues, bool showFx = true, bool vibration = true)
    {
        if (!CanReceiveDamages || !CustomBehavior.canBeHit)
        {
            hitDoneInfoBuffer.hitDone = false;
            return hitDoneInfoBuffer;
        }
        // Each accepted hit clears CanApplyDamage below and hands it to WaitAndSetCanApplyDamage.
        // While it stays false, further hits are rejected here.
        if (!CanApplyDamage || !CustomBehavior || CustomBehavior.IsDead || attackValues.attackerFightComponent == this)
        {
            hitDoneInfoBuffer.hitDone = false;
            return hitDoneInfoBuffer;
        }


        // Hits from colliders limited to players, or on an object without a HealthManager, fall
        // through to hitDone false at the end.
        if (CustomBehavior && CustomBehavior.HealthManager && !fightColliderInfo.attackOnlyPlayers)
        {
            CanApplyDamage = false;
            WaitAndSetCanApplyDamage();

            bool died = true;
            // Power-up hits are scaled by powerupDamageReceiveRatio, so 20 damage with a ratio of
            // 0.5 removes 10 health. The message and fx below use the unscaled damage, while
            // vibration uses this value.
            float healthValue = (attackValues.powerUpDamage ? powerupDamageReceiveRatio : 1) * attackValues.damage;
            // With blockEveryThing no health is removed and died stays true.
            if (!blockEveryThing)
            {
                died = customLightController.HealthManager.ApplyDamage(healthValue, attackValues.attackerFightComponent ? attackValues.attackerFightComponent.gameObject : null);
            }
            // The statistic is recorded only when ApplyDamage ran and returned false.
            if (takeIntoSpawnedEnemiesStats && !died && attackValues != null && attackValues.attackerFightComponent)
            {
                StatisticsManager.EnemyKilled(attackValues.attackerFightComponent.Controller2D);
            }

            if (attackValues.attackerFightComponent)
            {
                // After the hit the attacker is frozen, when it is a player or when
                // stunWhenPlayersAreHit is set.
                if (attackValues.attackerFightComponent.Controller2D.isPlayer || GlobalParam.GlobalGameParam.stunWhenPlayersAreHit)
                {
                    if (!attackValues.attackerFightComponent.Controller2D.isControlled && attackValues.attackerFightComponent.Controller2D.FightP != null)
                    {
                        // Freeze times come from the current player attack. With stunDuration 0.2,
                        // stunPhysicDuration 0.1 and stunDurationBonusPerUnitySize 0.02, the
                        // second value is 0.1 + 0.02 * 5 = 0.2. The third is the attack duration
                        // plus the larger of 0.2 and 0.2.
                        attackValues.attackerFightComponent.Controller2D.StartFreezeCoroutines(attackValues.attackerFightComponent.Controller2D.FightP.CurrentPlayerAttack.stunDuration,
                            attackValues.attackerFightComponent.Controller2D.FightP.CurrentPlayerAttack.stunPhysicDuration + GlobalGameParam.singleton.stunDurationBonusPerUnitySize * 5
                            , attackValues.attackerFightComponent.CurrentAttack.duration
                            + Mathf.Max(attackValues.attackerFightComponent.Controller2D.FightP.CurrentPlayerAttack.stunDuration,
                            attackValues.attackerFightComponent.Controller2D.FightP.CurrentPlayerAttack.stunPhysicDuration + GlobalGameParam.singleton.stunDurationBonusPerUnitySize * 5), true);
                    }
                    else if (attackValues.attackerFightComponent.Controller2D.FightE != null)
                    {
                        // Controlled attackers, and those without FightP, use the enemy attack's
                        // values in the same way.
                        attackValues.attackerFightComponent.Controller2D.StartFreezeCoroutines(attackValues.attackerFightComponent.Controller2D.FightE.CurrentEnemyAttack.stunDuration,
                            attackValues.attackerFightComponent.Controller2D.FightE.CurrentEnemyAttack.stunPhysicDuration + GlobalGameParam.singleton.stunDurationBonusPerUnitySize * 5
                            , attackValues.attackerFightComponent.CurrentAttack.duration
                            + Mathf.Max(attackValues.attackerFightComponent.Controller2D.FightE.CurrentEnemyAttack.stunDuration,
                            attackValues.attackerFightComponent.Controller2D.FightE.CurrentEnemyAttack.stunPhysicDuration + GlobalGameParam.singleton.stunDurationBonusPerUnitySize * 5), true);
                    }
                }
            }

            if (attackValues.attackerFightComponent)
            {
                // Only player and controlled attackers broadcast PlayerHitEnemy.
                if (attackValues.attackerFightComponent.Controller2D.isPlayer || attackValues.attackerFightComponent.Controller2D.isControlled)
                {
                    hitInfoBuffer.attacker = attackValues.attackerFightComponent.gameObject;
                    hitInfoBuffer.victim = gameObject;
                    hitInfoBuffer.damageValue = attackValues.damage;
                    Magic.Helpers.EventManager.SendMessage(hitInfoBuffer, CustomMessage.PlayerHitEnemy);
                }
            }
            if (attackValues.attackerFightComponent)
            {
                attackValues.attackerFightComponent.HitSomethingThisAttack = true;
            }

            if (!hitFxSpawnOnSelf)
            {
                // overrideReceiveHitFx replaces the default HitByPlayer fx unless it is empty or
                // None.
                Controller2DFightComponent.SpawnDamageFx(overrideReceiveHitFx != "None" && overrideReceiveHitFx != string.Empty ? overrideReceiveHitFx : "HitByPlayer",
                    fightColliderInfo.colliderTransform, attackValues.damage, attackValues.receiverCollider, transform);
            }
            else
            {
                FxSpawner.SpawnFx(overrideReceiveHitFx != "None" && overrideReceiveHitFx != string.Empty ? overrideReceiveHitFx : "HitByPlayer",
                  transform.position, new Quaternion(), true);
            }
            if (customLightController && customLightController.pixelShaderPresetsComponent)
            {
                StartCoroutine(TordeLinAnimation.IntermitentColors(customLightController.pixelShaderPresetsComponent,
                    customLightController.pixelShaderPresetsComponent.SpecialPresetToName(PixelShaderPresets.SpecialPreset.Hit), GlobalGameParam.singleton.enemyTimeInNormalColor,
                    GlobalGameParam.singleton.enemyTimeInHitColor, GlobalGameParam.singleton.enemyTotalTimeChangeColor, false));
            }
            if(customLightController.Animator && customLightController.animatorStateToPlayOnHit != string.Empty)
            {
                customLightController.AnimatorPlay(customLightController.animatorStateToPlayOnHit);
            }

            if (attackValues.attackerFightComponent)
            {
                if (attackValues.attackerFightComponent.Controller2D && attackValues.attackerFightComponent.Controller2D.GetIsPlayer())
                {
                    MasterAudio.FireCustomEvent(GlobalGameParam.GetHitSoundEventDependingOnPlayerType(attackValues.attackerFightComponent.Controller2D.GetPlayerPrefabType() , attackValues.attackerFightComponent.CurrentAttack.heavySound)
                        , CustomBehavior.RelatedGameObject, "Event from FightComponent ");
                    // AI-driven players get no controller vibration.
                    if (vibration && !attackValues.attackerFightComponent.Controller2D.GetIsPlayerIA())
                    {
                        // The health value is clamped and divided by the clamp maximum. With
                        // bounds 5 and 50, a value of 20 gives 0.4 and a value of 80 gives 1.
                        float durationPercentage = Mathf.Clamp(healthValue, GlobalGameParam.singleton.minClampDmgValueToPlayerVibration, GlobalGameParam.singleton.maxClampDmgValueToPlayerVibration) / GlobalGameParam.singleton.maxClampDmgValueToPlayerVibration;
                        Vibration.StartVibration(durationPercentage, GlobalGameParam.singleton.VibrationDurationDmgToPlayer, attackValues.attackerFightComponent.Controller2D.PlayerInput, true);
                    }
                }
                else if (attackValues.attackerFightComponent.Controller2D && attackValues.attackerFightComponent.Controller2D.GetIsControlled())
                {
                    MasterAudio.FireCustomEvent(GlobalGameParam.singleton.enemy_Hit_Controlled_Sound, attackValues.attackerFightComponent.Controller2D.RelatedGameObject, "Event from FightComponent ");
                }
            }

            customLightController.FireOnReceiveHitEvent();

            // Every call returns the same buffer object. Only hitDone is set here, and hitBlocked
            // keeps whatever value it already had.
            hitDoneInfoBuffer.hitDone = true;
            return hitDoneInfoBuffer;
        }

        hitDoneInfoBuffer.hitDone = false;
        return hitDoneInfoBuffer;
    }

    public override void ReceivedDamageFromTrigger(FightCollider.FightColliderInfo colliderInfo,
        FightCollider.AttackValues attackValues, GameObject triggerGo, bool showFx = true, bool vibration = true)
    {
        // The same gate as the first check in ReceivedDamage, then the full damage path runs and
        // triggerGo is not used.
        if (!CanReceiveDamages || !CustomBehavior.canBeHit)
        {
            return;
        }
        ReceivedDamage(colliderInfo, attackValues, showFx, vibration);
    }

    public override bool CanOnlyHitOneTimeThisObject()
    {
        return true;
    }
}

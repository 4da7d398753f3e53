/*
 * Handles how a 2D fighter reacts to being hit: whether damage applies, which hit animation
 * interrupts it, which effects, sounds, vibrations and events fire, and how knockback, stun and
 * death follow. Hits come in through ReceivedDamage, ReceivedDamageFromTrigger and
 * ReceiveForceByAlly, which drop null or excluded colliders and pass unpacked values to private
 * overloads. The main path runs effects first in HandleFxSoundAndVibrationOnHit, which decides
 * blocking and may rescale the force. HandleDamageStunForceOnHit then applies damage, stun,
 * interruption and a knockback delayed by two physics steps. Player and enemy victims take
 * different branches almost everywhere, and PvP and online play change several rules.
 */
using UnityEngine;
using System;
using Magic.Helpers;

public class Controller2DFightComponent : FightComponent
{
    /// <summary>
    /// Checked against AttackValues.receiverCollider by all three public hit entry points, which
    /// return at once on a match, so these colliders never take damage, stun or ally force.
    /// </summary>
    [Tooltip("Do not receive damage/hit when those colliders are triggered")]
    public Collider2D[] excludeColliderReceiver;

    [Header("Controller2DFightComponent values")]
    public bool canBeGrabbed = true;

    /// <summary>
    /// Master switch read in InteruptSelfAnim: when false no hit animation is ever played, though
    /// damage and knockback still apply.
    /// </summary>
    public bool isInterruptible = true;
    /// <summary>
    /// When true, an attack state never stops a hit animation; when false, hits during Attack,
    /// LoopAttack, SpecialAttack or an Attack-tagged animator state only allow eject and jump hits,
    /// not normal Hit animations.
    /// </summary>
    public bool isInterruptibleDuringAttacks = true;
    /// <summary>
    /// Second gate in InteruptSelfAnim next to isInterruptible; both must be true before any hit
    /// animation is chosen.
    /// </summary>
    public bool canAnimationBeInterruptedByHit = true;
    /// <summary>
    /// Read by IsAttackBreakingDefend; when false a defending enemy is never broken, even by heavy
    /// or special attacks.
    /// </summary>
    public bool defendCanBeBokenByHeavyAttacks = true;
    /// <summary>
    /// Copied to the animator only once in Start, and only if the animator has a parameter of the
    /// same name, so later changes to this field do not reach the animator.
    /// </summary>
    public bool airFallingAnimAfterAirHit = true;

    /// <summary>
    /// Read from the attacker's component in FarFromPlayerCheck: victims closer than this get their
    /// knockback multiplied; at or beyond it the force is unchanged.
    /// </summary>
    [Tooltip("This value will be used to add more movement on close enemies")]
    public float minDistanceFromMeWhenAttacking = 5;

    /// <summary>
    /// Read from the victim's own component in FarFromPlayerCheck, as the bonus added at distance
    /// zero; the bonus falls linearly to nothing at the attacker's minDistanceFromMeWhenAttacking.
    /// </summary>
    [Tooltip("This value will be used to add more movement on close enemies")]
    public float maxRatioMultiplierOnCloseHitEnemies = 5;

    /// <summary>
    /// Scales both the duration and the speed of the graphics shake started by ObjectCurveMover on
    /// each hit that doesn't kill.
    /// </summary>
    public float graphicMoveOnHitRatio = 1f;

    /// <summary>
    /// Handle of the latest knockback coroutine. ApplyHitForce starts it on this component, while
    /// the defend push-back in HandleFxSoundAndVibrationOnHit starts it on the
    /// GlobalGameplayManager singleton, so the two handles belong to different host objects.
    /// </summary>
    public Coroutine lastHitMoveRun { get; set; }


    private bool canAttack = true;
    public bool CanAttack
    {
        get { return canAttack; }
        set { canAttack = value; }
    }

    /// <summary>
    /// base.Start runs first so that the base class can set up the animator, Controller2D and
    /// attackColliders before they are read here.
    /// </summary>
    protected override void Start()
    {
        base.Start();

        if (Controller2D)
        {
            // Checks that the parameter exists before setting it, so animators without it don't
            // raise missing-parameter warnings.
            if (Magic.Helpers.MagicAnimation.HasParameter(animator, Controller2D.animatorParams, "AirFallingAnimAfterAirHit"))
            {
                animator.SetBool("AirFallingAnimAfterAirHit", airFallingAnimAfterAirHit);
            }

            //auto finds colliders
            if (attackColliders.attackCol == null)
            {
                // When no collider was assigned, both the normal and the special attack collider
                // fall back to the first Collider2D found under the graphics object, so they can
                // end up being the same collider.
                attackColliders.attackCol = Controller2D.graphics.GetComponentInChildren<Collider2D>();
            }

            if (attackColliders.specialAttackCol == null)
            {
                attackColliders.specialAttackCol = Controller2D.graphics.GetComponentInChildren<Collider2D>();
            }


            // Caches each collider's FightCollider component next to it; the lookup may return
            // null if the collider carries none.
            if (attackColliders.attackCol != null)
            {
                attackColliders.attackColFightCollider = attackColliders.attackCol.transform.GetComponent<FightCollider>();
            }
            if (attackColliders.specialAttackCol != null)
            {
                attackColliders.specialAttackColFightCollider = attackColliders.specialAttackCol.transform.GetComponent<FightCollider>();
            }


            // Starts with the attack colliders disabled so that nothing is hit before an attack
            // turns them on.
            AttackColliderOff();
        }
        CanAttack = true;
    }


    /// <summary>
    /// Decides whether a hit interrupts this fighter and plays the hit animation through
    /// InteruptSelfAnim; it returns true only when an animation was actually started.
    /// HandleDamageStunForceOnHit calls it only for stunnable hits.
    /// </summary>
    protected override bool InteruptSelf(Vector2 toVictim, FightComponent attackerFightCompParam = null, Transform attackTransform = null)
    {
        // An attacker whose canInterruptAnimsOfVictims is false never interrupts anyone; a null
        // attacker passes this check.
        if (attackerFightCompParam && !attackerFightCompParam.canInterruptAnimsOfVictims)
        {
            return false;
        }

        // Combo reset is allowed only when an enemy hits and the victim's CurrentAttackIndex has
        // reached that enemy's size-category threshold. For example, with a threshold of 3, a
        // victim on attack index 1 keeps its combo, while one on index 3 has it reset.
        bool canInterruptCombo = true;

        if (attackerFightCompParam && attackerFightCompParam.Controller2D && attackerFightCompParam.Controller2D.GetIsEnemy())
        {
            EnemyFight enemyFight = attackerFightCompParam.Controller2D.FightE;
            if (enemyFight)
            {
                if (CurrentAttackIndex < enemyFight.GetEnemySizeCategory().canIterruptPlayerAtCombo)
                {
                    canInterruptCombo = false;
                }
            }
        }
        else
        {
            // Hits from players, controlled characters or a null attacker never reset the combo.
            canInterruptCombo = false;
        }

        if (Controller2D.GetIsPlayer())
        {
            bool result = true;

            // For a player caught mid-attack, the combo may be reset, but a non-interruptible
            // current attack still blocks the hit animation; the method then falls through and
            // returns false.
            bool isAttackState = Controller2D.stateMachine.IsStateActive("Attack");
            if (isAttackState)
            {
                if (canInterruptCombo)
                {
                    Controller2D.FightP.EffectiveResetAttacks();
                    Controller2D.FightP.EffectiveReadyForNextAttack(true);
                }

                if (!Controller2D.FightP.CurrentAttack.interuptible)
                {
                    result = false;
                }
            }


            if (result)
            {
                // The combo counter shown on the UI is cleared only when the player is actually
                // going to be interrupted.
                int id = Controller2D.GetIdPlayerUI_ID();
                GlobalGameplayManager.singleton.ResetCombo(id);

                // Players always pass canTakeNormalHits as true here; InteruptSelfAnim may still
                // switch it off from its own attack-state check.
                return InteruptSelfAnim(toVictim, attackerFightCompParam, true, attackTransform);
            }
        }
        else
        {
            bool isAttackState = false;
            bool result = false;

            // For non-players the flag is inverted: result marks a non-interruptible attack in
            // progress, and passing !result then allows only eject and jump hit animations.
            isAttackState = Controller2D.stateMachine.IsStateActive("Attack");
            if (isAttackState && !Controller2D.Fight.CurrentAttack.interuptible)
            {
                result = true;
            }

            if (InteruptSelfAnim(toVictim, attackerFightCompParam, !result))
            {
                //need because Interupting enemy attack to go to afterattack anim -> don't spawn if hit at last frame of attack
                if (isAttackState)
                {
                    // Forces the enemy state machine out of Attack after a successful interrupt,
                    // so that an attack cut short doesn't carry on to its spawn.
                    Controller2D.stateMachine.TransitionTo("AfterAttack");
                }
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Picks and plays one hit animation from the hit direction, the vertical and horizontal force
    /// and the grounded state, and returns whether one was started. canTakeNormalHits only gates
    /// the plain Hit, AirHit or JumpHit fallbacks; eject animations ignore it.
    /// </summary>
    protected override bool InteruptSelfAnim(Vector2 toVictim, FightComponent attackerFightCompParam = null, bool canTakeNormalHits = true, Transform attackTransform = null)
    {
        // True when both fighters are players or controlled and the mode is PvP or this controller
        // reports GetIsPlayerIA; in that case attack states don't protect against hit animations.
        bool playerOnline = ((GlobalGameplayManager.singleton.CurrentGameModeImplyPvp() || Controller2D.GetIsPlayerIA()) && attackerFightCompParam && attackerFightCompParam.Controller2D.GetIsPlayerOrControlled()
            && (Controller2D.GetIsPlayerOrControlled()));
        
        bool result = isInterruptibleDuringAttacks ||
            
            playerOnline||

            (!Controller2D.stateMachine.IsStateActive("Attack") &&
           !Controller2D.stateMachine.IsStateActive("LoopAttack") &&
           !Controller2D.stateMachine.IsStateActive("SpecialAttack") &&
           !Controller2D.IsAnimatorStateWithTagActive("Attack"));

        // When the victim is protected by its attack state, only the forceful eject and jump
        // reactions may still play.
        if (!result)
        {
            canTakeNormalHits = false;
        }

        bool isDone = false;

        // Characters that are spawning or invisible, and the Chifu prefab while its PowerUp state
        // is active, never play a hit animation.
        bool canBeInterupt = !Controller2D.stateMachine.IsStateActive("Spawning") && !Controller2D.Invisible && !
            (Controller2D.IsPlayerPrefabType(PlayerPrefabType.Chifu) && Controller2D.stateMachine.IsStateActive("PowerUp"));

        if (isInterruptible && canBeInterupt && canAnimationBeInterruptedByHit)
        {
            // Movement is locked only when the hit is allowed through the attack-state test, even
            // if no animation ends up playing.
            if (result)
            {
                SetCannotMoveAnymore();
            }

            // Every animation branch sits inside this check, so an animator without a HitDirection
            // parameter never gets a hit animation and the method returns false.
            if (Magic.Helpers.MagicAnimation.HasParameter(animator, Controller2D.animatorParams, "HitDirection"))
            {
                // Mathf.Sign returns 1 for zero, so a force with x = 0 takes the first branch.
                // With a sprite direction of 1 and a force pushing right, HitDirection becomes -1;
                // with a force pushing left it becomes 1.
                animator.SetFloat("HitDirection", Mathf.Sign(toVictim.x) > 0 ? -Controller2D.GetSpriteDirection() : Controller2D.GetSpriteDirection());

                // Picks a random HitType starting at 0 to vary the hit animation.
                animator.SetFloat("HitType", UnityEngine.Random.Range(0, Controller2D.animHitCount)); // number of different hit animations


                if (!Controller2D.IsDead)
                {
                    // The state machine hears about the hit even when no animation follows, for
                    // example when the player is already in a Hit-tagged state.
                    Controller2D.SendMessageToStateMachine(PlayerStateMachineMessage.ReceivedHit, attackTransform != null ? attackTransform.gameObject : null);

                    if (Controller2D.isPlayer)
                    {
                        // A player already playing a Hit-tagged state is not restarted, so
                        // repeated hits don't keep resetting the hit animation.
                        if (!Controller2D.IsAnimatorStateWithTagActive("Hit"))
                        {
                            if (!Controller2D.IsGrounded)
                            {
                                // Airborne eject needs positive yHitForceRatio and
                                // minimumYForceForJumpHitAnim and an upward force above that
                                // minimum. For example, with a minimum of 8, a force y of 10
                                // ejects while 6 falls through; being pushed or in FlyMode
                                // prevents it.
                                if (!Controller2D.Pushed && Controller2D.yHitForceRatio > 0 && Controller2D.minimumYForceForJumpHitAnim > 0 && toVictim.y > Controller2D.minimumYForceForJumpHitAnim
                                    && !Controller2D.stateMachine.IsStateActive("FlyMode")
                                    )
                                {
                                    Controller2D.Ejected = true;
                                    Controller2D.AnimatorPlay("EjectHit");
                                    isDone = true;
                                }
                                else if (Controller2D.Ejected)
                                {
                                    Controller2D.AnimatorPlay("EjectedHit");
                                    isDone = true;
                                }
                                else
                                {
                                    Controller2D.AnimatorPlay("JumpHit");
                                    isDone = true;
                                }
                            }
                            else if (!Controller2D.Pushed && Controller2D.yHitForceRatio > 0 && Controller2D.minimumYForceForJumpHitAnim > 0 && toVictim.y > Controller2D.minimumYForceForJumpHitAnim
                                && !Controller2D.stateMachine.IsStateActive("FlyMode")
                                )
                            {
                                Controller2D.Ejected = true;
                                Controller2D.AnimatorPlay("EjectHit");
                                isDone = true;
                            }
                            else if (Controller2D.minimumXForceForHitAnim > 0 && Mathf.Abs(toVictim.x) > Controller2D.minimumXForceForHitAnim)
                            {
                                Controller2D.AnimatorPlay("EjectHitX");
                                isDone = true;
                            }
                            else if (canTakeNormalHits)
                            {
                                Controller2D.AnimatorPlay("Hit");
                                isDone = true;
                            }
                        }
                    }
                    else
                    {
                        // Enemies whose defence is being broken keep that animation; none of the
                        // hit animations below replace it.
                        if (!Controller2D.IsAnimatorStateWithNameActive("BreakDefend") && !Controller2D.IsAnimatorStateWithNameActive("BreakDefendPermanent"))
                        {
                            // Clears a pending attack trigger so that the enemy doesn't launch the
                            // queued attack right after the hit animation.
                            Controller2D.Animator.ResetTrigger("PerformAttack");

                            if (Controller2D.IsGrounded)
                            {
                                // During a ChargeStun-tagged state the hit counts as handled. The
                                // stun-hit animation plays only when no Charge-tagged state is
                                // active, so isDone can be true with nothing new played.
                                if (Controller2D.IsAnimatorStateWithTagActive("ChargeStun"))
                                {
                                    if (!Controller2D.IsAnimatorStateWithTagActive("Charge"))
                                    {
                                        Controller2D.AnimatorPlay("ChargeAttackStunHit");
                                    }
                                    isDone = true;
                                }
                                else if (Controller2D.yHitForceRatio > 0 && Controller2D.minimumYForceForJumpHitAnim > 0 && toVictim.y > Controller2D.minimumYForceForJumpHitAnim)
                                {
                                    Controller2D.AnimatorPlay("JumpHit");
                                    isDone = true;
                                }
                                else if (canTakeNormalHits)
                                {
                                    // Non-player hits cross-fade over 0.05 s, while player hits
                                    // use AnimatorPlay.
                                    Controller2D.AnimatorCrossFade("Hit", 0.05f);
                                    isDone = true;
                                }
                            }
                            else
                            {
                                if (Controller2D.yHitForceRatio > 0 && Controller2D.minimumYForceForJumpHitAnim > 0 && toVictim.y > Controller2D.minimumYForceForJumpHitAnim)
                                {
                                    Controller2D.AnimatorPlay("JumpHit");
                                    isDone = true;
                                }
                                else if (canTakeNormalHits)
                                {
                                    Controller2D.AnimatorCrossFade("AirHit", 0.05f);
                                    isDone = true;
                                }
                            }
                            // Runs for every enemy hit that gets past the break-defend check,
                            // whichever animation was chosen or none.
                            Controller2D.Animator.SetBool("IsJumping", false);
                        }
                    }
                }

            }
        }


        return isDone;
    }

    /// <summary>
    /// Stops AI movement choices (players and controlled characters keep them) and resets the
    /// animation event handler's magic box before marking it as cannot-move. The reset has to come
    /// first so the cannot-move flag is set on a cleared box.
    /// </summary>
    private void SetCannotMoveAnymore()
    {
        if (!Controller2D.GetIsPlayerOrControlled())
        {
            Controller2D.CanChooseToMove = false;
        }
        Controller2D.AnimationEventHandler.ResetMagicBox();
        Controller2D.AnimationEventHandler.SetCannotMoveMagicBox();
    }

    /// <summary>
    /// Public entry for hits from trigger colliders. It applies the same guard order as
    /// ReceivedDamage and then delegates, but returns nothing to the caller.
    /// </summary>
    public override void ReceivedDamageFromTrigger(FightCollider.FightColliderInfo colliderInfo, FightCollider.AttackValues attackValues, GameObject triggerGo, bool showFx = true, bool vibration = true)
    {
        //attacker can be null if attacked with Barrel
        if (CustomBehavior == null)
        {
            return;
        }


        if (!CanReceiveDamages || !CustomBehavior.canBeHit)
        {
            return;
        }


        if (colliderInfo == null || attackValues == null)
        {
            return;
        }

        // ContainsCustom is an extension from Magic.Helpers; a match means the hit landed on an
        // excluded collider of this fighter.
        if (excludeColliderReceiver.ContainsCustom(attackValues.receiverCollider))
        {
            return;
        }

        ReceivedDamageFromTrigger(attackValues.damage, attackValues.force, attackValues.xDiffAttackerToVictim, triggerGo, colliderInfo.colliderTransform, attackValues.receiverCollider,
            showFx, vibration, attackValues.attackerFightComponent, attackValues.powerUpDamage, attackValues.overrideHitFx);
    }

    /// <summary>
    /// Trigger variant of damage handling. It does its own effects, damage and knockback without
    /// stun, combo interruption through InteruptSelf or attacker freeze, and it scales knockback
    /// only by receiveForceFromHitsRatio, not by yHitForceRatio or the PvP ratio.
    /// </summary>
    private void ReceivedDamageFromTrigger(float attackValue, Vector2 force, float toVictim, GameObject triggerGo, Transform attackerColliderTransform, Collider2D receiverCollider, bool showFx = true, bool vibration = true,
        FightComponent attackerFightCompParam = null, bool powerUpDamage = false, string overrideHitFxParam = "")
    {
        if (!CanApplyDamage || !Controller2D || Controller2D.IsDead)
        {
            return;
        }

        // Team filtering is only checked when an attacker is known; a hit with no attacker
        // component always gets through.
        if (attackerFightCompParam && !EnemyAllyDamage(attackerFightCompParam))
        {
            return;
        }

        bool blockedDamage = false;

        // Clearing CanApplyDamage makes the guard above reject further hits until
        // WaitAndSetCanApplyDamage sets it again; every hit that passes the guards does this,
        // blocked ones included.
        CanApplyDamage = false;
        WaitAndSetCanApplyDamage();
        if (!Controller2D.isPlayer)
        {
            Controller2D.stateMachine.SendMessageToStateMachine(EnemyStateMachineMessage.HitReceived, triggerGo.transform);
            
            // A defending enemy, or one with blockEveryThing, takes no damage; it only shows the
            // defend effect and plays the defend sound.
            if (Controller2D.stateMachine.IsStateActive("Defend") || Controller2D.FightE.blockEveryThing)
            {
                blockedDamage = true;

                if (showFx)
                {
                    SpawnDamageFx(GlobalParam.FxList.fxReferences.hitByPlayerDefendFx, attackerColliderTransform, attackValue, receiverCollider, CustomBehavior.transform);
                }
                DarkTonic.MasterAudio.MasterAudio.FireCustomEvent(GlobalGameParam.singleton.enemy_Hit_Defend_IA_Sound, Controller2D.RelatedGameObject, "Event from FightComponent");

                //ForceReceivedOnDefend
                if (attackerFightCompParam && attackerFightCompParam.Controller2D && attackerFightCompParam.Controller2D.GetIsPlayerOrControlled() && attackerFightCompParam.attackColliders.FightColliderInAttackColliders(attackerColliderTransform))
                {
                    // The impulse points from the trigger object back toward the attacker, scaled
                    // by forceOnHitDefendingEnemy.
                    attackerFightCompParam.Controller2D.AddForceToRigidBodyImpulse(-(triggerGo.transform.position - attackerFightCompParam.Controller2D.GetPosition()).normalized * GlobalGameParam.singleton.forceOnHitDefendingEnemy);
                    
                    if (attackerFightCompParam.Controller2D.GetIsPlayer())//Online, enemies control activated
                    {
                        attackerFightCompParam.Controller2D.AnimatorPlay("BreakAttack");

                        attackerFightCompParam.Controller2D.FightP.ClearLastAttackFXs();
                    }
                }
            }
            else
            {
                InteruptSelfAnim(force, attackTransform: attackerColliderTransform);

                if (showFx)
                {
                    // Effect priority: a non-empty per-attack override, then this fighter's
                    // overrideReceiveHitFx unless it is empty or "None", then the global default.
                    string hitFx = overrideHitFxParam != string.Empty ? overrideHitFxParam : overrideReceiveHitFx != string.Empty && overrideReceiveHitFx != "None" ? overrideReceiveHitFx : GlobalParam.FxList.fxReferences.hitByPlayerFx;
                    SpawnDamageFx(hitFx, attackerColliderTransform, attackValue, receiverCollider, CustomBehavior.transform);
                    StartCoroutine(VelveTec.TordeLinAnimation.IntermitentColors(Controller2D.pixelShaderPresetsComponent, Controller2D.pixelShaderPresetsComponent.SpecialPresetToName(PixelShaderPresets.SpecialPreset.Hit),
                        GlobalGameParam.singleton.enemyTimeInNormalColor, GlobalGameParam.singleton.enemyTimeInHitColor, GlobalGameParam.singleton.enemyTotalTimeChangeColor, false));
                }


                // The camera doesn't shake while a shake is already running or when the victim is
                // a controlled character.
                if (!ShakeCam.ShakeCamInstance.IsShaking && !Controller2D.isControlled)
                {
                    ShakeCam.ShakeCamInstance.StartCamShake(ShakeCam.ShakeCamPreset.normal);
                }


                //to force online hitreactions
                if (Controller2D.GetIsControlled())
                {
                    PortraitVibration();
                }

                if (vibration)
                {
                    // Intensity is the damage above a minimum, clamped and divided by the clamp
                    // limit, giving 0 to 1. For example, with a minimum of 2 and a maximum of 20,
                    // damage 12 gives 10/20 = 0.5 and damage 1 gives 0.
                    float vibrationIntensity = Mathf.Clamp(attackValue - GlobalGameParam.singleton.minimumDmgValueToEnemiesToVibrate, 0, GlobalGameParam.singleton.maxClampDmgValueToEnemiesVibration) /
                        GlobalGameParam.singleton.maxClampDmgValueToEnemiesVibration;

                    if (attackerFightCompParam && attackerFightCompParam.CustomBehavior.GetIsPlayerOrControlled())
                    {
                        Vibration.StartVibration(vibrationIntensity, GlobalGameParam.singleton.VibrationDurationDmgToEnemies, attackerFightCompParam.Controller2D.PlayerInput);
                    }

              
                    if (Controller2D.GetIsControlled())
                    {
                        Vibration.StartVibration(vibrationIntensity, GlobalGameParam.singleton.VibrationDurationDmgToEnemies, Controller2D.PlayerInput);
                    }
                }
            }
        }
        else
        {
            // Player victims only block when blockEveryThing is set; a Defend state plays no part
            // on this branch.
            if (Controller2D.Fight.blockEveryThing)
            {
                blockedDamage = true;

                if (showFx)
                {
                    SpawnDamageFx(GlobalParam.FxList.fxReferences.hitByPlayerDefendFx, attackerColliderTransform, attackValue, receiverCollider, CustomBehavior.transform);
                }
                DarkTonic.MasterAudio.MasterAudio.FireCustomEvent(GlobalGameParam.singleton.enemy_Hit_Defend_IA_Sound, Controller2D.RelatedGameObject, "Event from FightComponent");
            }
            else
            {
                DarkTonic.MasterAudio.MasterAudio.FireCustomEvent(GlobalGameParam.singleton.enemy_Hit_Player_Sound, triggerGo, "Event from FightComponent ");

                if (showFx)
                {
                    string hitFx = overrideHitFxParam != string.Empty ? overrideHitFxParam : overrideReceiveHitFx != string.Empty && overrideReceiveHitFx != "None" ? overrideReceiveHitFx : GlobalParam.FxList.fxReferences.heroHitByEnemyFx;
                    SpawnDamageFx(hitFx, attackerColliderTransform, attackValue, receiverCollider, CustomBehavior.transform);
                    StartCoroutine(VelveTec.TordeLinAnimation.IntermitentColors(Controller2D.pixelShaderPresetsComponent, Controller2D.pixelShaderPresetsComponent.SpecialPresetToName(PixelShaderPresets.SpecialPreset.Hit),
                        GlobalGameParam.singleton.enemyTimeInNormalColor, GlobalGameParam.singleton.enemyTimeInHitColor, GlobalGameParam.singleton.enemyTotalTimeChangeColor, false));
                }

                InteruptSelfAnim(force, attackTransform: attackerColliderTransform);

                if (vibration && !Controller2D.GetIsPlayerIA())
                {
     

                    // For players the damage is clamped between two bounds before dividing, so
                    // even a weak hit vibrates. For example, with bounds 5 and 20, damage 3 gives
                    // 5/20 = 0.25 and damage 30 gives 1.
                    float vibrationIntensity = Mathf.Clamp(attackValue, GlobalGameParam.singleton.minClampDmgValueToPlayerVibration, GlobalGameParam.singleton.maxClampDmgValueToPlayerVibration) / 
                        GlobalGameParam.singleton.maxClampDmgValueToPlayerVibration;
                    Vibration.StartVibration(vibrationIntensity, GlobalGameParam.singleton.VibrationDurationDmgToPlayer, Controller2D.PlayerInput);
                }

                // hitInfoBuffer is a reused object, so its values are overwritten on every hit and
                // listeners must read them while the message is being handled.
                hitInfoBuffer.attacker = triggerGo;
                hitInfoBuffer.victim = Controller2D.gameObject;
                hitInfoBuffer.damageValue = attackValue;
                Magic.Helpers.EventManager.SendMessage(hitInfoBuffer, CustomMessage.PlayerHit);

                PortraitVibration();
            }
        }

        bool isDead = false;

        if (!blockedDamage)
        {
            // ApplyDamage returning false is taken as death; powerup hits are multiplied by
            // powerupDamageReceiveRatio, other hits by 1.
            isDead = !Controller2D.HealthManager.ApplyDamage((powerUpDamage ? powerupDamageReceiveRatio : 1) * attackValue, triggerGo);

            if (attackerFightCompParam)
            {
                bool attackerFightCompType = attackerFightCompParam.Controller2D && attackerFightCompParam.Controller2D.GetIsPlayerOrControlled();
                if (attackerFightCompType)
                {
                    StatisticsManager.DamageDone(attackerFightCompParam.Controller2D, attackValue);

                    // A kill counts toward spawned-enemy statistics only when
                    // takeIntoSpawnedEnemiesStats is set on this victim.
                    if (isDead && takeIntoSpawnedEnemiesStats)
                    {
                        StatisticsManager.EnemyKilled(attackerFightCompParam.Controller2D);
                    }
                }
            }

            //vibration process to touch hands of players
            if (attackerFightCompParam && attackerFightCompParam.CustomBehavior.GetIsPlayerOrControlled())
            {
                float vibrationIntensity = Mathf.Clamp(attackValue - GlobalGameParam.singleton.minimumDmgValueToEnemiesToVibrate, 0, GlobalGameParam.singleton.maxClampDmgValueToEnemiesVibration) /
                        GlobalGameParam.singleton.maxClampDmgValueToEnemiesVibration;

                Vibration.StartVibration(vibrationIntensity, GlobalGameParam.singleton.VibrationDurationDmgToEnemies, attackerFightCompParam.Controller2D.PlayerInput);
            }

            SendPlayerHitEvent();

            if (!isDead)
            {
                // The knockback is delayed by two fixed timesteps, so it starts after the hit
                // animation and state changes of this frame have been processed.
                Magic.Helpers.MagicUtility.RunAfter(this, delegate
                {
                    ApplyHitForce(force* Controller2D.receiveForceFromHitsRatio, Controller2D.RigidB2D);
                }, Time.fixedDeltaTime * 2);

                // The graphics child is shaken from a forced start at local zero, so the sprite
                // jitters around its rest position without moving the body.
                ObjectCurveMover.MoveObject(Controller2D.graphics.transform, graphicMoveOnHitRatio * GlobalGameParam.singleton.graphicsVibrationDuration, graphicMoveOnHitRatio * GlobalGameParam.singleton.graphicsVibrationSpeed, false, null, new ObjectCurveMover.ForceInitialPos() { force = true, pos = Vector3.zero });
            }
        }
    }

    /// <summary>
    /// Main public entry for direct hits. It returns the shared hitDoneInfoBuffer with hitDone set
    /// to false on every early exit, so callers must read the result right away, before another hit
    /// overwrites it.
    /// </summary>
    public override FightComponent.HitDoneInfo ReceivedDamage(FightCollider.FightColliderInfo colliderInfo, FightCollider.AttackValues attackValues,
        bool showFx = true, bool vibration = true)
    {
        //attacker can be null if attacked with Barrel
        if (CustomBehavior == null)
        {
            hitDoneInfoBuffer.hitDone = false;
            return hitDoneInfoBuffer;
        }


        if (!CanReceiveDamages || !CustomBehavior.canBeHit)
        {
            hitDoneInfoBuffer.hitDone = false;
            return hitDoneInfoBuffer;
        }


        if (colliderInfo == null || attackValues == null)
        {
            hitDoneInfoBuffer.hitDone = false;
            return hitDoneInfoBuffer;
        }

        if (excludeColliderReceiver.ContainsCustom(attackValues.receiverCollider))
        {
            hitDoneInfoBuffer.hitDone = false;
            return hitDoneInfoBuffer;
        }

        return ReceivedDamage(attackValues.damage, attackValues.stun, attackValues.force, attackValues.xDiffAttackerToVictim, attackValues.attackerFightComponent, colliderInfo.colliderTransform, attackValues.receiverCollider,
            showFx, vibration, colliderInfo.generatePowerup, attackValues.overrideSoundEvt, attackValues.powerUpDamage);
    }

    /// <summary>
    /// Runs effects first, then damage. blockedDamage and force are passed by reference so the
    /// effects step can mark the hit as blocked and rescale the force before the damage step reads
    /// them.
    /// </summary>
    private HitDoneInfo ReceivedDamage(float attackValue, float attackStunValue, Vector2 force, float toVictim, FightComponent attackerFightCompParam, Transform attackerColliderTransform, Collider2D receiverCollider, 
        bool showFx = true, bool vibration = true, bool generatePowerup = true, string overrideSoundEvt = "", bool powerUpDamage = false)
    {
        // A fighter never damages itself; this guard compares the attacker component with this
        // one.
        if (!CanApplyDamage || !Controller2D || Controller2D.IsDead || attackerFightCompParam == this)
        {
            hitDoneInfoBuffer.hitDone = false;
            return hitDoneInfoBuffer;
        }


        if (!EnemyAllyDamage(attackerFightCompParam))
        {
            hitDoneInfoBuffer.hitDone = false;
            return hitDoneInfoBuffer;
        }

        // hitBlocked is reset here, because the buffer is shared, and written again by
        // HandleDamageStunForceOnHit.
        hitDoneInfoBuffer.hitBlocked = false;
        bool blockedDamage = false;

        CanApplyDamage = false;
        WaitAndSetCanApplyDamage();

        // Each step has its own try block, so an exception in the effects step still lets damage
        // apply. hitDone becomes true even if either step threw, and the exception is only logged.
        try
        {
            HandleFxSoundAndVibrationOnHit(attackValue, ref force, attackerFightCompParam, attackerColliderTransform, receiverCollider, showFx, vibration, ref blockedDamage, overrideSoundEvt);
        }
        catch (Exception e)  { Magic.Helpers.MagicDebug.DebugLogError(e.Message + e.StackTrace); }

        try
        {
            HandleDamageStunForceOnHit(attackValue, attackStunValue, force, attackerFightCompParam, attackerColliderTransform, generatePowerup, hitDoneInfoBuffer, blockedDamage, powerUpDamage);
        }
        catch (Exception e) { Magic.Helpers.MagicDebug.DebugLogError(e.Message + e.StackTrace); }

        hitDoneInfoBuffer.hitDone = true;

        return hitDoneInfoBuffer;
    }

    /// <summary>
    /// Returns false only to skip damage between passive AI and players: a player or controlled
    /// attacker against an AI2DController enemy with canBePassive, or a passive AI attacker against
    /// a player or controlled victim. A null attacker, or the global EnemiesCanBeHit switch, always
    /// allows damage.
    /// </summary>
    private bool EnemyAllyDamage(FightComponent attackerFightCompParam)
    {
        if (EnemiesManager.MyInstance.EnemiesCanBeHit)
        {
            return true;
        }

        //if friend's attack ennemy or if enemy attack friend -> no damages
        if (attackerFightCompParam != null && attackerFightCompParam.CustomBehavior.GetIsPlayerOrControlled())
        {
            if (Controller2D && Controller2D.GetIsEnemy() && Controller2D is AI2DController)
            {
                AI2DController attackedEnemy = (Controller2D as AI2DController);
                if (attackedEnemy.canBePassive)
                {
                    return false;
                }
            }
        }
        else if (attackerFightCompParam != null && !attackerFightCompParam.CustomBehavior.GetIsPlayerOrControlled() && attackerFightCompParam.CustomBehavior is AI2DController)
        {
            AI2DController attackerEnemy = (attackerFightCompParam.CustomBehavior as AI2DController);
            if (attackerEnemy.canBePassive && Controller2D && Controller2D.GetIsPlayerOrControlled())
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Applies damage, stun build-up, counter-attack, statistics, attacker freeze, victim stun,
    /// interruption and delayed knockback. force arrives by value, so clamping it here doesn't
    /// reach the caller, but it does carry into GetForceToApply further down. Any missing reference
    /// among the checks below logs an error and returns before HitSomethingThisAttack is set.
    /// </summary>
    private void HandleDamageStunForceOnHit(float attackValue, float attackStunValue, Vector2 force, FightComponent attackerFightCompParam, 
        Transform attackerColliderTransform, bool generatePowerup, HitDoneInfo hitDoneInfo, bool blockedDamage, bool powerUpDamage)
    {
        if (attackerFightCompParam == null)
        {
            Magic.Helpers.MagicDebug.DebugLogError("atteckerFightComp null");
            return;
        }

        if (!attackerFightCompParam.CustomBehavior)
        {
            Magic.Helpers.MagicDebug.DebugLogError("atteckerFightComp controller2D null");
            return;
        }

        if (attackerColliderTransform == null)
        {
            Magic.Helpers.MagicDebug.DebugLogError("attackerColliderTransform null");
            return;
        }

        if (hitDoneInfo == null)
        {
            Magic.Helpers.MagicDebug.DebugLogError("hitDoneInfo null");
            return;
        }

        if (Controller2D.HealthManager == null)
        {
            Magic.Helpers.MagicDebug.DebugLogError("HealthManager null");
            return;
        }

        bool isDead;

        // Written before the branch, so blocked hits also report hitBlocked to the attacker
        // through the shared buffer.
        hitDoneInfo.hitBlocked = blockedDamage;

        if (!blockedDamage)
        {
            ApplyStunDamage(attackStunValue);

            timeSinceLastHit = 0;
            // Stunnable when airborne without jumping and not attacking, or when stun is enabled
            // and the fighter is always stunnable, has no limit, or has built up more stun than
            // its limit. For example, with stunLimit 10, stunDamageReceived 12 is stunnable and 10
            // is not.
            isStunnable = ((!Controller2D.IsGrounded && !Controller2D.IsJumping && !Controller2D.stateMachine.IsStateActive("Attack")) || (canBeStunnable && (isAlwaysStunnable || stunLimit == 0 || stunDamageReceived > stunLimit)));


            // A non-stunnable hit keeps half the horizontal push and none of the vertical one; for
            // example, a force of (8, 6) becomes (4, 0).
            if (!isStunnable)
            {
                force.x /= 2;
                force.y = 0;
            }




            isDead = !Controller2D.HealthManager.ApplyDamage((powerUpDamage ? powerupDamageReceiveRatio : 1) * attackValue, attackerFightCompParam.gameObject);

            bool attackerFightCompType = attackerFightCompParam.Controller2D && attackerFightCompParam.Controller2D.GetIsPlayerOrControlled();
            if (attackerFightCompType)
            {
                bool counterAttack = false;

                // Only enemies that survive and resist the stun get a chance to react with a dash,
                // jump or counter-attack; a true result later suppresses the delayed stun.
                if (!isDead && !isStunnable && Controller2D.GetIsEnemy())
                {
                    counterAttack = OnPlayerAttack(Controller2D, attackerColliderTransform.position);
                }

                StatisticsManager.DamageDone(attackerFightCompParam.Controller2D, attackValue);

                // In PvP a kill is added to the attacker's hardware pvpData and skips the
                // spawned-enemy kill statistic; outside PvP the statistic applies only if
                // takeIntoSpawnedEnemiesStats is set.
                if (GlobalGameplayManager.singleton.CurrentGameModeImplyPvp() && isDead)
                {
                    HardwareControllerAndInfo hardWareInfo = PlayerNetSpawner.GetHardWareFromPlayer(attackerFightCompParam.Controller2D);
                    if (hardWareInfo != null)
                    {
                        hardWareInfo.pvpData.kills++;
                    }

                }
                else if (isDead && takeIntoSpawnedEnemiesStats)
                {
                    StatisticsManager.EnemyKilled(attackerFightCompParam.Controller2D);
                }



                if (attackerFightCompParam.Controller2D.GetIsPlayer() || attackerFightCompParam.Controller2D.GetIsControlled())
                {
                    // When the victim is online but owned by another client, the attacker only
                    // gets the online hit slowdown here; freeze and stun are left out on this
                    // client.
                    if (Controller2D.MyPhotonView && PlayerNetSpawner.isOnline && !Controller2D.MyPhotonView.isMine)
                    {
                        attackerFightCompParam.Controller2D.OnlineSlowAttackOnHit();
                    }
                    else
                    {
                        Attack attack = null;
                        if (attackerFightCompParam.Controller2D.GetIsPlayer() && attackerFightCompParam.Controller2D.FightP)
                        {
                            attack = attackerFightCompParam.Controller2D.FightP.CurrentPlayerAttack;
                        }
                        else if (attackerFightCompParam.Controller2D.GetIsControlled() && attackerFightCompParam.Controller2D.FightE)
                        {
                            attack = attackerFightCompParam.Controller2D.FightE.CurrentEnemyAttack;
                        }

                        if (attack != null)
                        {
                            if (attack.stunDuration > 0 || attack.stunPhysicDuration > 0)
                            {
                                if (isStunnable)
                                {
                                    // The attacker freeze applies offline only. The physics freeze
                                    // adds stunDurationBonusPerUnitySize times 5 to the attack's
                                    // stunPhysicDuration, and the coroutine runs for the longer of
                                    // the two durations.
                                    if (GlobalGameParam.singleton.freezeAlsoAppliedToAttacker && !PlayerNetSpawner.isOnline)
                                    {
                                        float animFreezeDuration = isStunnable ? attack.stunDuration : 0;
                                        float physicFreezeDuration = attack.stunPhysicDuration + GlobalGameParam.singleton.stunDurationBonusPerUnitySize * 5;

                                        // For a player hit in PvP, both freezes are scaled by
                                        // their PvP ratios, and the physics freeze is dropped
                                        // entirely when physicFreezeInPVP is off.
                                        if (GlobalGameplayManager.singleton.CurrentGameModeImplyPvp() && Controller2D.GetIsPlayer())
                                        {
                                            animFreezeDuration *= GlobalGameParam.singleton.freezeAnimFromPVPHitsRatio;
                                            physicFreezeDuration *= GlobalGameParam.singleton.freezePhysicFromPVPHitsRatio;

                                            if (!GlobalGameParam.singleton.physicFreezeInPVP)
                                            {
                                                physicFreezeDuration = 0;
                                            }
                                        }
                                        attackerFightCompParam.Controller2D.StartFreezeCoroutines(animFreezeDuration, physicFreezeDuration, Mathf.Max(animFreezeDuration, physicFreezeDuration));
                                    }
                                    // The stun lasts at least minStunDuration; for example, with a
                                    // minimum of 0.3, an attack stun of 0.1 becomes 0.3 and 0.5
                                    // stays 0.5.
                                    timeBeforeLeavingStunState = attack.stunDuration < GlobalGameParam.singleton.minStunDuration ? GlobalGameParam.singleton.minStunDuration : attack.stunDuration;
                                    float forceDuration = Controller2D.hitForceDuration;
                                    // A clamped force stretches forceDuration, so the stun starts
                                    // once the knockback has played out; this call also clamps the
                                    // local force used for the knockback below.
                                    GetRealForceDuration(ref force, ref forceDuration);

                                    if (!counterAttack)
                                    {
                                        Controller2D.StartCoroutine(Stunner.ApplyStunAfter(forceDuration, Controller2D, attack, attackerColliderTransform));
                                    }
                                }
                            }
                        }
                    }
                }
            }



            // Sent whether or not the hit killed; it goes out only for player victims.
            SendPlayerHitEvent();

            // Read before InteruptSelf is attempted, so it reflects whether the owned character
            // was in CrushIdle when the hit landed.
            bool isMineOnline = PlayerNetSpawner.isOnline && Controller2D.MyPhotonView.isMine && Controller2D.IsAnimatorStateWithNameActive("CrushIdle");
            // The && short-circuits, so non-stunnable hits never call InteruptSelf and never play
            // a hit animation from this path.
            bool isInterupting = isStunnable && InteruptSelf(force, attackerFightCompParam, attackerColliderTransform);

            StunPlayer(attackerFightCompParam);


            if (isMineOnline && isInterupting)
            {
                // Tells the other clients to end the crush attack too, only when the local owner's
                // crush attack was interrupted.
                Controller2D.MyPhotonView.RPC("InterruptCrushAttackRPC", PhotonTargets.Others, new object[] { });
            }


            if (!isDead)
            {
                Vector2 forceToApply = GetForceToApply(ref force, attackerFightCompParam);

                // Without an interrupting animation a grounded fighter isn't lifted, so only the
                // horizontal knockback remains.
                if (!isInterupting && Controller2D.GetIsGrounded())
                {
                    forceToApply.y = 0; //in case of anim doesn't interupt
                }




                Magic.Helpers.MagicUtility.RunAfter(this, delegate
                {
                    ApplyHitForce(forceToApply, Controller2D.RigidB2D);
                }, Time.fixedDeltaTime * 2);

                ObjectCurveMover.MoveObject(Controller2D.graphics.transform, graphicMoveOnHitRatio * GlobalGameParam.singleton.graphicsVibrationDuration, graphicMoveOnHitRatio * GlobalGameParam.singleton.graphicsVibrationSpeed, false, null, new ObjectCurveMover.ForceInitialPos() { force = true, pos = Vector3.zero });
            }

            if (attackerFightCompParam && attackerFightCompParam.Controller2D)
            {
                attackerFightCompParam.Controller2D.OnFightColliderHit(attackValue, generatePowerup);
            }

            if (Controller2D)
            {
                Controller2D.OnReceiveDamage(attackValue);
            }
        }

        // Set even for blocked hits, so the attacker knows its current attack connected with
        // something.
        attackerFightCompParam.HitSomethingThisAttack = true;
    }

    /// <summary>
    /// Chooses blocking, hit effects, sounds, camera shake, vibration and hit events for one hit,
    /// and may enlarge force for close player hits. It sets blockedDamage but never clears it; a
    /// null attacker returns at once and leaves it false.
    /// </summary>
    private void HandleFxSoundAndVibrationOnHit(float attackValue, ref Vector2 force, FightComponent attackerFightCompParam, 
        Transform attackerColliderTransform, Collider2D receiverCollider, bool showFx, bool vibration, ref bool blockedDamage, string overrideSoundEvt = "")
    {
        if (!attackerFightCompParam)
        {
            return;
        }

        if (!Controller2D.isPlayer)
        {
            Controller2D.stateMachine.SendMessageToStateMachine(EnemyStateMachineMessage.HitReceived, attackerFightCompParam.transform);
            // A defending enemy blocks the damage in both cases; a breaking attack additionally
            // locks movement and sends BreakDefend instead of the defend sound and event.
            if (Controller2D.stateMachine.IsStateActive("Defend") || Controller2D.FightE.blockEveryThing)
            {
                bool breakingDefend = IsAttackBreakingDefend(attackerFightCompParam);

                if (!breakingDefend)
                {
                    blockedDamage = true;
                    if (showFx)
                    {
                        SpawnDamageFx(GlobalParam.FxList.fxReferences.hitByPlayerDefendFx, attackerColliderTransform, attackValue, receiverCollider, CustomBehavior.transform);
                    }

                    DarkTonic.MasterAudio.MasterAudio.FireCustomEvent(GlobalGameParam.singleton.enemy_Hit_Defend_IA_Sound, CustomBehavior.RelatedGameObject, "Event from FightComponent ");



                    hitInfoBuffer.attacker = attackerFightCompParam.Controller2D.gameObject;
                    hitInfoBuffer.victim = Controller2D.gameObject;
                    hitInfoBuffer.damageValue = attackValue;

                    Magic.Helpers.EventManager.SendMessage(hitInfoBuffer, CustomMessage.EnemyDefendFromPlayer);
                }
                else //break defend
                {
                    blockedDamage = true;
                    if (showFx)
                    {
                        SpawnDamageFx(GlobalParam.FxList.fxReferences.hitByPlayerDefendFx, attackerColliderTransform, attackValue, receiverCollider, CustomBehavior.transform);
                    }

                    SetCannotMoveAnymore();

                    Controller2D.SendMessageToStateMachine(EnemyStateMachineMessage.BreakDefend);
                }

                //ForceReceivedOnDefend
                if (attackerFightCompParam && attackerFightCompParam.Controller2D && attackerFightCompParam.Controller2D.GetIsPlayerOrControlled() && attackerFightCompParam.attackColliders.FightColliderInAttackColliders(attackerColliderTransform))
                {
                    // Pushes the attacker away from the receiver collider over 0.25 s; the
                    // coroutine is hosted by the GlobalGameplayManager singleton, not by this
                    // component.
                    lastHitMoveRun = SingletonMagic<GlobalGameplayManager>.singleton.StartCoroutine(VelveTec.TordeLinAnimation.ApplyForce(attackerFightCompParam.Controller2D, -(receiverCollider.transform.position - attackerFightCompParam.Controller2D.GetPosition()).normalized * GlobalGameParam.singleton.forceOnHitDefendingEnemy, 0.25f));
                    
                    if (attackerFightCompParam.Controller2D.GetIsPlayer())//Online, enemies control activated
                    {
                        attackerFightCompParam.Controller2D.AnimatorPlay("BreakAttack");

                        attackerFightCompParam.Controller2D.FightP.ClearLastAttackFXs();
                    }
                }
            }
            else //not defending
            {
                if (showFx)
                {
                    // The attacker's give-override is used unless it is empty or "None"; otherwise
                    // the effect follows the attacker's current attack type.
                    string attFx = attackerFightCompParam.overrideGiveHitFx != string.Empty && attackerFightCompParam.overrideGiveHitFx != "None" ?
                            attackerFightCompParam.overrideGiveHitFx : PlayerAttack.GetFxDependingOnAttackType(attackerFightCompParam.CurrentAttack);

                    string receiveFx = overrideReceiveHitFx != string.Empty && overrideReceiveHitFx != "None" ? overrideReceiveHitFx : string.Empty;

                    #region TEMP set air attacks hit fx

                    string finalHitFxStr = attFx;

                    // A receive-override on the victim either spawns as an extra effect on top of
                    // the attacker's one or replaces it, depending on
                    // OverrideHitFxOnEnemiesAddedInsteadOfReplaced.
                    if (receiveFx != string.Empty)
                    {
                        if (GlobalGameParam.singleton.OverrideHitFxOnEnemiesAddedInsteadOfReplaced)
                        {
                            SpawnDamageFx(receiveFx, attackerColliderTransform, attackValue, receiverCollider, CustomBehavior.transform);
                        }
                        else
                        {
                            finalHitFxStr = receiveFx;
                        }
                    }

                    SpawnDamageFx(finalHitFxStr, attackerColliderTransform, attackValue, receiverCollider, CustomBehavior.transform);

                    #endregion


                    // The flash only runs when the victim has a pixel shader presets component.
                    if (Controller2D.pixelShaderPresetsComponent) //because portal enemy
                    {
                        StartCoroutine(VelveTec.TordeLinAnimation.IntermitentColors(Controller2D.pixelShaderPresetsComponent, Controller2D.pixelShaderPresetsComponent.SpecialPresetToName(PixelShaderPresets.SpecialPreset.Hit),
                            GlobalGameParam.singleton.enemyTimeInNormalColor, GlobalGameParam.singleton.enemyTimeInHitColor, GlobalGameParam.singleton.enemyTotalTimeChangeColor, false));
                    }
                }



                // Sound choice order: projectiles by tag first, then player attackers by prefab
                // type and heavy flag, then controlled attackers, then everyone else. A non-empty
                // overrideSoundEvt replaces the sound in every case.
                if (attackerColliderTransform.CompareTag("Projectile"))
                {
                    DarkTonic.MasterAudio.MasterAudio.FireCustomEvent(overrideSoundEvt != string.Empty ? overrideSoundEvt : GlobalGameParam.singleton.projectile_Hit_Player, attackerColliderTransform.gameObject, "Event from FightComponent ");
                }
                else if (attackerFightCompParam.Controller2D && attackerFightCompParam.Controller2D.GetIsPlayer())
                {
                    DarkTonic.MasterAudio.MasterAudio.FireCustomEvent(overrideSoundEvt != string.Empty ? overrideSoundEvt : GlobalGameParam.GetHitSoundEventDependingOnPlayerType(attackerFightCompParam.Controller2D.GetPlayerPrefabType(), attackerFightCompParam.CurrentAttack.heavySound), CustomBehavior.RelatedGameObject, "Event from FightComponent ");
                }
                else if (attackerFightCompParam.Controller2D && attackerFightCompParam.Controller2D.GetIsControlled())
                {
                    DarkTonic.MasterAudio.MasterAudio.FireCustomEvent(overrideSoundEvt != string.Empty ? overrideSoundEvt : GlobalGameParam.singleton.enemy_Hit_Controlled_Sound, attackerFightCompParam.Controller2D.RelatedGameObject, "Event from FightComponent ");
                }
                else
                {
                    // Falls back to the attacker's graphics object as the sound source when it has
                    // no RelatedGameObject.
                    DarkTonic.MasterAudio.MasterAudio.FireCustomEvent(overrideSoundEvt != string.Empty ? overrideSoundEvt : GlobalGameParam.singleton.enemy_Hit_Player_Sound, attackerFightCompParam.CustomBehavior.RelatedGameObject == null ? attackerFightCompParam.CustomBehavior.graphics :
                        attackerFightCompParam.CustomBehavior.RelatedGameObject, "Event from FightComponent ");
                }

                if (!ShakeCam.ShakeCamInstance.IsShaking && !Controller2D.isControlled)
                {
                    ShakeCam.ShakeCamInstance.StartCamShake(ShakeCam.ShakeCamPreset.normal);
                }

                if (vibration)
                {
                    float vibrationIntensity = Mathf.Clamp(attackValue - GlobalGameParam.singleton.minimumDmgValueToEnemiesToVibrate, 0, GlobalGameParam.singleton.maxClampDmgValueToEnemiesVibration) /
                       GlobalGameParam.singleton.maxClampDmgValueToEnemiesVibration;
                    // Both the attacking player and a controlled victim feel the same intensity,
                    // worked out from the damage above the minimum.
                    if (attackerFightCompParam.CustomBehavior.GetIsPlayerOrControlled())
                    {
                        Vibration.StartVibration(vibrationIntensity, GlobalGameParam.singleton.VibrationDurationDmgToEnemies, attackerFightCompParam.Controller2D.PlayerInput);
                    }

                    if (Controller2D.GetIsControlled())
                    {
                        Vibration.StartVibration(vibrationIntensity, GlobalGameParam.singleton.VibrationDurationDmgToEnemies, Controller2D.PlayerInput);
                    }
                }

                if (Controller2D.GetIsControlled())
                {
                    PortraitVibration();
                }

                if (attackerFightCompParam.Controller2D)
                {
                    if (attackerFightCompParam.Controller2D.isPlayer || attackerFightCompParam.Controller2D.isControlled) //just take place before calling ApplyDamage after because I'm dead maybe and lifebar won't be refreshed
                    {
                        // Rescales the caller's force through the ref parameter before damage is
                        // applied, so close hits from players and controlled attackers knock
                        // enemies further.
                        force = FarFromPlayerCheck(force, attackerFightCompParam);

                        hitInfoBuffer.attacker = attackerFightCompParam.Controller2D.gameObject;
                        hitInfoBuffer.victim = Controller2D.gameObject;
                        hitInfoBuffer.damageValue = attackValue;
                        Magic.Helpers.EventManager.SendMessage(hitInfoBuffer, CustomMessage.PlayerHitEnemy);
                    }
                }
            }
        }
        else
        {
            // Player victims only block with blockEveryThing; unlike enemies they don't send
            // HitReceived and have no defend-breaking check.
            if (Controller2D.Fight.blockEveryThing)
            {
                blockedDamage = true;

                if (showFx)
                {
                    SpawnDamageFx(GlobalParam.FxList.fxReferences.hitByPlayerDefendFx, attackerColliderTransform, attackValue, receiverCollider, CustomBehavior.transform);
                }
                DarkTonic.MasterAudio.MasterAudio.FireCustomEvent(GlobalGameParam.singleton.enemy_Hit_Defend_IA_Sound, Controller2D.RelatedGameObject, "Event from FightComponent ");
            }
            else
            {
                if (attackerColliderTransform.CompareTag("Projectile"))
                {
                    DarkTonic.MasterAudio.MasterAudio.FireCustomEvent(overrideSoundEvt != string.Empty ? overrideSoundEvt : GlobalGameParam.singleton.projectile_Hit_Player, attackerColliderTransform.gameObject, "Event from FightComponent ");
                }
                else if (attackerFightCompParam.Controller2D && attackerFightCompParam.Controller2D.GetIsPlayer())
                {
                    DarkTonic.MasterAudio.MasterAudio.FireCustomEvent(overrideSoundEvt != string.Empty ? overrideSoundEvt : GlobalGameParam.GetHitSoundEventDependingOnPlayerType(attackerFightCompParam.Controller2D.GetPlayerPrefabType(), attackerFightCompParam.CurrentAttack.heavySound), CustomBehavior.RelatedGameObject, "Event from FightComponent ");
                }
                else if (attackerFightCompParam.Controller2D && attackerFightCompParam.Controller2D.GetIsControlled())
                {
                    DarkTonic.MasterAudio.MasterAudio.FireCustomEvent(overrideSoundEvt != string.Empty ? overrideSoundEvt : GlobalGameParam.singleton.enemy_Hit_Controlled_Sound, attackerFightCompParam.Controller2D.RelatedGameObject, "Event from FightComponent ");
                }
                else
                {
                    DarkTonic.MasterAudio.MasterAudio.FireCustomEvent(overrideSoundEvt != string.Empty ? overrideSoundEvt : GlobalGameParam.singleton.enemy_Hit_Player_Sound, attackerFightCompParam.CustomBehavior.RelatedGameObject == null ? attackerFightCompParam.CustomBehavior.graphics :
                         attackerFightCompParam.CustomBehavior.RelatedGameObject, "Event from FightComponent ");
                }

                if (showFx)
                {
                    // In PvP with a player or controlled attacker the default effect is
                    // "HitByPlayer". On this branch the attacker's give-override wins over the
                    // victim's receive-override, the reverse of the enemy branch, where the
                    // receive-override can replace it.
                    if (GlobalGameplayManager.singleton.CurrentGameModeImplyPvp() && attackerFightCompParam.Controller2D && attackerFightCompParam.Controller2D.GetIsPlayerOrControlled())
                    {
                        bool giveOverride = attackerFightCompParam.overrideGiveHitFx != string.Empty && attackerFightCompParam.overrideGiveHitFx != "None";
                        bool receiveOverride = overrideReceiveHitFx != string.Empty && overrideReceiveHitFx != "None";

                        string hitFx = giveOverride ? attackerFightCompParam.overrideGiveHitFx : receiveOverride ? overrideReceiveHitFx : "HitByPlayer";

                        SpawnDamageFx(hitFx, attackerColliderTransform, attackValue, receiverCollider, CustomBehavior.transform);

                        hitInfoBuffer.attacker = attackerFightCompParam.Controller2D.gameObject;
                        hitInfoBuffer.victim = Controller2D.gameObject;
                        hitInfoBuffer.damageValue = attackValue;
                        Magic.Helpers.EventManager.SendMessage(hitInfoBuffer, CustomMessage.PlayerHitEnemy);

                        if (vibration)
                        {
                            float vibrationIntensity = Mathf.Clamp(attackValue - GlobalGameParam.singleton.minimumDmgValueToEnemiesToVibrate, 0, GlobalGameParam.singleton.maxClampDmgValueToEnemiesVibration) /
                                GlobalGameParam.singleton.maxClampDmgValueToEnemiesVibration;
                            Vibration.StartVibration(vibrationIntensity, GlobalGameParam.singleton.VibrationDurationDmgToEnemies, attackerFightCompParam.Controller2D.PlayerInput);
                        }
                    }
                    else
                    {
                        bool giveOverride = attackerFightCompParam.overrideGiveHitFx != string.Empty && attackerFightCompParam.overrideGiveHitFx != "None";
                        bool receiveOverride = overrideReceiveHitFx != string.Empty && overrideReceiveHitFx != "None";

                        string hitFx = giveOverride ? attackerFightCompParam.overrideGiveHitFx : receiveOverride ? overrideReceiveHitFx : GlobalParam.FxList.fxReferences.heroHitByEnemyFx;

                        SpawnDamageFx(hitFx, attackerColliderTransform, attackValue, receiverCollider, CustomBehavior.transform);
                    }

                    StartCoroutine(VelveTec.TordeLinAnimation.IntermitentColors(Controller2D.pixelShaderPresetsComponent, Controller2D.pixelShaderPresetsComponent.SpecialPresetToName(PixelShaderPresets.SpecialPreset.Hit),
                        GlobalGameParam.singleton.enemyTimeInNormalColor, GlobalGameParam.singleton.enemyTimeInHitColor, GlobalGameParam.singleton.enemyTotalTimeChangeColor, false));
                }

                // Skipped when GetIsPlayerIA is true, so only characters without that flag get the
                // player damage vibration.
                if (vibration && !Controller2D.GetIsPlayerIA())
                {
                    float vibrationIntensity = Mathf.Clamp(attackValue, GlobalGameParam.singleton.minClampDmgValueToPlayerVibration, GlobalGameParam.singleton.maxClampDmgValueToPlayerVibration) / GlobalGameParam.singleton.maxClampDmgValueToPlayerVibration;
                    Vibration.StartVibration(vibrationIntensity, GlobalGameParam.singleton.VibrationDurationDmgToPlayer, Controller2D.PlayerInput);
                }

                hitInfoBuffer.attacker = attackerFightCompParam.gameObject;
                hitInfoBuffer.victim = CustomBehavior.gameObject;
                hitInfoBuffer.damageValue = attackValue;
                Magic.Helpers.EventManager.SendMessage(hitInfoBuffer, CustomMessage.PlayerHit);

                PortraitVibration();
            }
        }
    }

    /// <summary>
    /// Flashes the hit player's UI portrait, shakes it, and briefly shows the life-bar damage. Ids
    /// below zero or past the UI data array are ignored, so characters without a UI slot don't fail
    /// here.
    /// </summary>
    private void PortraitVibration()
    {
        int id = Controller2D.GetIdPlayerUI_ID();

        if (id >= 0 && id < PlayerUI.GetPlayerUI().playerUIData.Length)
        {
            StartCoroutine(Magic.Helpers.MagicAnimation.SwitchBetweenColors(PlayerUI.GetPlayerUI().playerUIData[id].portrait, Color.white, GlobalGameParam.singleton.playerColorOnHit,
                GlobalGameParam.singleton.playerTimeInNormalColor, GlobalGameParam.singleton.playerTimeInHitColor, GlobalGameParam.singleton.playerTotalTimeChangeColor, true));

            // The completion callback puts the portrait back in place after the shake, so repeated
            // shakes don't shift it.
            ObjectCurveMover.MoveObject(PlayerUI.GetPlayerUI().playerUIData[id].gameObjectHandler.transform, GlobalGameParam.singleton.portraitVibrationOnHitDuration, GlobalGameParam.singleton.portraitVibrationOnHitSpeed, false, delegate
                {
                    PlayerUI.GetPlayerUI().playerUIData[id].ReinitPosition();
                }, default(ObjectCurveMover.ForceInitialPos));


            // The life-bar damage stays visible for half the portrait shake duration.
            PlayerUI.GetPlayerUI().playerUIData[id].SetActiveThenInativeLifeBarDamage(GlobalGameParam.singleton.portraitVibrationOnHitDuration * 0.5f);
        }
    }

    /// <summary>
    /// Multiplies the force in place by the victim's hit ratio (the PvP ratio when a player hits a
    /// player in PvP), then scales y by yHitForceRatio, and returns that same value. For example,
    /// with a ratio of 2 and yHitForceRatio 0.5, (4, 6) becomes (8, 6).
    /// </summary>
    private Vector2 GetForceToApply(ref Vector2 force, FightComponent attackerFightCompParam)
    {
        if (Controller2D)
        {
            if (GlobalGameplayManager.singleton.CurrentGameModeImplyPvp() && Controller2D.GetIsPlayer() && attackerFightCompParam.Controller2D && attackerFightCompParam.Controller2D.GetIsPlayer())
            {
                // The cast assumes a player victim in PvP is a PlayerControllerCustom, since that
                // type holds receiveForceFromPVPHitsRatio.
                force *= (Controller2D as PlayerControllerCustom).receiveForceFromPVPHitsRatio;
            }
            else
            {
                force *= Controller2D.receiveForceFromHitsRatio;
            }
            force.y *= Controller2D.yHitForceRatio;
        }

        return force;
    }

    /// <summary>
    /// Lets a hit enemy react at random, returning true when it started a dash, a jump or a
    /// counter-attack. It only reacts while attacking, approaching, keeping distance, in a
    /// Hit-tagged animation or unable to attack, and only when grounded.
    /// </summary>
    private bool OnPlayerAttack(Custom2DController controller, Vector2 attackerPos)
    {
        if (!controller ||
            !controller.RigidB2D ||
            !controller.FightE)
        {
            return false;
        }

        bool cantAttack = (controller.RigidB2D.constraints == RigidbodyConstraints2D.FreezeAll) ||
            (controller.stateMachine.IsStateActive("Stun")) || controller.Frozen;
        bool isAttackState = controller.stateMachine.IsStateActive("Attack");


        bool result = (isAttackState ||

            controller.stateMachine.IsStateActive("FightGoNearPlayer") ||
            cantAttack ||
            controller.IsAnimatorStateWithTagActive("Hit") ||
             controller.stateMachine.IsStateActive("FightKeepDistanceFromOthers"));

        if (result)
        {
            //attackRatio
            if (!isAttackState || UnityEngine.Random.value <= controller.FightE.ratioRandomSpecialMoveIfInAttack)
            {
                if (controller.GetIsGrounded())
                {
                    // The rolls are independent and tried in order, so the first success wins. For
                    // example, with a dash chance of 0.2 and a jump chance of 0.5, a jump happens
                    // 0.8 × 0.5 = 0.4 of the time.
                    if (!controller.stateMachine.IsStateActive("Dash") && UnityEngine.Random.value <= controller.FightE.randomlyDash)                        
                    {
                        float xDirection = Mathf.Sign(attackerPos.x - controller.transform.position.x);

                        //GOING OPPOSITE
                        int dashIndex = (int)(controller.FightE.dashGoOppositeOfPlayer ? -xDirection : xDirection);

                        controller.stateMachine.TransitionTo("Dash", dashIndex);

                        return true;
                    }


                    if (!controller.IsJumping && UnityEngine.Random.value <= controller.FightE.randomlyJumpOnHit)
                    {
                        int jumpIndex = (controller.GetSpriteDirection() < 0) ? controller.FightE.jumpIndexLeft : controller.FightE.jumpIndexRight;

                        controller.PerformJump(jumpIndex, jumpIndex);

                        return true;
                    }


                    if (UnityEngine.Random.value <= controller.FightE.randomlyCounterAttackOnHit) {

                        // With counterAttackOnlyFromBack, the counter happens only when the
                        // attacker's side differs from the sprite direction; this reads this
                        // component's transform and Controller2D rather than the controller
                        // argument.
                        if (!controller.FightE.counterAttackOnlyFromBack || Mathf.Sign((attackerPos - (Vector2)transform.position).x) != Controller2D.GetSpriteDirection())
                        {
                            AttackStateParam currentAttackState;
                            currentAttackState.attackSetIndex = (int)controller.FightE.counterAttackType;
                            currentAttackState.randomChoose = false;
                            currentAttackState.attackIndex = controller.FightE.counterAttackIndex;

                            controller.stateMachine.TransitionTo("Attack", currentAttackState);

                            return true;
                        }
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Only player or controlled victims are stunned this way, and only by attacks flagged
    /// stunPlayer; it records the flag and the duration for other code to use.
    /// </summary>
    private void StunPlayer(FightComponent attackerFightCompParam)
    {
        if (attackerFightCompParam && attackerFightCompParam.CurrentAttack != null && Controller2D && Controller2D.GetIsPlayerOrControlled() && attackerFightCompParam.CurrentAttack.stunPlayer)
        {
            Controller2D.LastHitWasStun = true;
            stunduration = attackerFightCompParam.CurrentAttack.stunPlayerDuration;
        }
    }




    /// <summary>
    /// Scales the force up when the attacker is close, using the attacker's distance threshold and
    /// this fighter's multiplier. For example, with a threshold of 5, a distance of 2 and a
    /// multiplier of 5, the ratio is 1 + (1 - 0.4) × 5 = 4. Attackers of another component type
    /// leave the force unchanged.
    /// </summary>
    private Vector2 FarFromPlayerCheck(Vector2 force, FightComponent attackerFightCompParam)
    {
        if (attackerFightCompParam is Controller2DFightComponent)
        {
            Controller2DFightComponent attackerFightComp = attackerFightCompParam as Controller2DFightComponent;
            float dist = (attackerFightCompParam.CustomBehavior.transform.position - CustomBehavior.transform.position).magnitude;

            float ratio = 1;
            if (dist < attackerFightComp.minDistanceFromMeWhenAttacking)
            {
                ratio += (1 - dist / attackerFightComp.minDistanceFromMeWhenAttacking) * maxRatioMultiplierOnCloseHitEnemies;
            }
            force *= ratio;
        }

        return force;
    }

    /// <summary>
    /// Returns true only for a PlayerAttack whose animation set index is the heavy, special, second
    /// special or fury fire-wave attack state. blockEveryThing or defendCanBeBokenByHeavyAttacks
    /// being false keeps the defence unbroken.
    /// </summary>
    private bool IsAttackBreakingDefend(FightComponent attackerFightCompParam)
    {
        bool breakingDefend = false;

        if (!Controller2D.FightE.blockEveryThing && defendCanBeBokenByHeavyAttacks)
        {
            bool hasAttack = attackerFightCompParam.CurrentAttack != null && attackerFightCompParam.CurrentAttack is PlayerAttack;


            if (hasAttack)
            {
                bool heavyAttack = attackerFightCompParam.CurrentAnimAttackSetIndex == ((int)Custom2DController.CharacterState.HeavyAttack) || attackerFightCompParam.CurrentAnimAttackSetIndex == ((int)Custom2DController.CharacterState.SpecialAttack) || attackerFightCompParam.CurrentAnimAttackSetIndex == ((int)Custom2DController.CharacterState.SpecialAttack2) || attackerFightCompParam.CurrentAnimAttackSetIndex == ((int)Custom2DController.CharacterState.FireWaveAttackFury);

                breakingDefend = heavyAttack;
            }
        }

        return breakingDefend;
    }

    /// <summary>
    /// Public entry for hits from allies: after the same collider checks it applies force and
    /// feedback only, with no damage, stun or block handling.
    /// </summary>
    public override void ReceiveForceByAlly(FightCollider.FightColliderInfo colliderInfo, FightCollider.AttackValues attackValues, bool showFx = true, bool vibration = true)
    {

        if (!CanReceiveDamages || !CustomBehavior.canBeHit)
        {
            return;
        }


        if (colliderInfo == null || attackValues == null)
        {
            return;
        }

        if (excludeColliderReceiver.ContainsCustom(attackValues.receiverCollider))
        {
            return;
        }

        ReceiveForceByAlly(attackValues.force, attackValues.xDiffAttackerToVictim, attackValues.attackerFightComponent, colliderInfo.colliderTransform, attackValues.receiverCollider);
    }

    private void ReceiveForceByAlly(Vector2 force, float toVictim, FightComponent attackerFightCompParam, Transform attackerColliderTransform, Collider2D receiverCollider)
    {
        ApplyAllyHitForce(force);
        // Passes -1 as the damage, which makes SpawnDamageFx skip the damage-based scaling and
        // flipping.
        SpawnDamageFx(GlobalParam.FxList.fxReferences.hitByPlayerFx, attackerColliderTransform, -1, receiverCollider, CustomBehavior.transform);

        if (!ShakeCam.ShakeCamInstance.IsShaking && !Controller2D.isControlled)
        {
            ShakeCam.ShakeCamInstance.StartCamShake(ShakeCam.ShakeCamPreset.normal);
        }

        hitInfoBuffer.attacker = attackerFightCompParam.Controller2D.gameObject;
        hitInfoBuffer.victim = Controller2D.gameObject;
        // The horizontal offset from attacker to victim is sent here in the damage field of the
        // event.
        hitInfoBuffer.damageValue = toVictim;
        Magic.Helpers.EventManager.SendMessage(hitInfoBuffer, CustomMessage.PlayerHit);

        // The intensity is computed from the constant 5 through the same clamp-and-divide used for
        // damage vibration, so every ally push feels the same.
        float vibrationIntensity = Mathf.Clamp(5 - GlobalGameParam.singleton.minimumDmgValueToEnemiesToVibrate, 0, GlobalGameParam.singleton.maxClampDmgValueToEnemiesVibration) / GlobalGameParam.singleton.maxClampDmgValueToEnemiesVibration;

        Vibration.StartVibration(vibrationIntensity, GlobalGameParam.singleton.VibrationDurationDmgToEnemies, attackerFightCompParam.Controller2D.PlayerInput);
    }

    /// <summary>
    /// Spawns a hit effect where the attack meets the receiving collider. It raycasts up to 10
    /// units from the attacker collider toward the receiver's collider center, hitting only
    /// colliders on the receiver's layer. A miss falls back to the receiver's position plus the
    /// collider offset, and effects with real damage are scaled by that damage.
    /// </summary>
    public static void SpawnDamageFx(string fxName, Transform attackerColliderTransform, float damages, Collider2D receivedDamageTransform, Transform receiver)
    {
        if (receivedDamageTransform == null)
        {
            return;
        }

        Vector2 xDiffAttackerToVictim = (Vector2)receivedDamageTransform.transform.position + receivedDamageTransform.offset - (Vector2)attackerColliderTransform.transform.position;

        RaycastHit2D hit = Physics2D.Raycast(attackerColliderTransform.transform.position,
            xDiffAttackerToVictim, 10, 1 << receivedDamageTransform.gameObject.layer);

        GameObject newFx;
        if (hit)
        {
            // On a hit, x lies halfway between the receiver's transform and the hit point, y is
            // the hit point's, and z is -0.1 so the effect sits in front of the sprites.
            Vector3 pos = new Vector3((receivedDamageTransform.transform.position + ((Vector3)hit.point - receivedDamageTransform.transform.position) / 2).x, hit.point.y, -0.1f);

            Quaternion rotation = Quaternion.Euler(0, 0, Magic.Helpers.MagicGeometry.AngleFromVector2((hit.point - (Vector2)receivedDamageTransform.transform.position).normalized, true));
            newFx = FxSpawner.SpawnFx(fxName, pos, GlobalGameParam.singleton.hitFxRotate ? rotation : Quaternion.identity);
        }
        else
        {
            // The forward offset is overwritten on the next step, which pins z to -0.1 as in the
            // hit case.
            Vector3 pos = receiver.position + (Vector3)receivedDamageTransform.offset - Vector3.forward;
            pos.z = -0.1f;

            Quaternion rotation = Quaternion.Euler(0, 0, Magic.Helpers.MagicGeometry.AngleFromVector2(((Vector2)pos - (Vector2)attackerColliderTransform.position).normalized, true));
            newFx = FxSpawner.SpawnFx(fxName, pos, GlobalGameParam.singleton.hitFxRotate ? rotation : Quaternion.identity);
        }

        //scale with damages, -1 for shield and reflect
        if (newFx && damages != -1)
        {
            // The particle helper receives damage/10, limited to 0 to 1. For example, damage 4
            // gives 0.4 and damage 25 gives 1.
            if (GlobalGameParam.singleton.hitFxFlip)
            {
                bool foundSome = false;

                ChangeParticleSystem tempPartSyst = newFx.GetComponentInChildren<ChangeParticleSystem>();
                if (tempPartSyst)
                {
                    foundSome = true;
                    tempPartSyst.ChangeValues(Mathf.Clamp(damages / 10, 0f, 1f));
                }

                if (!tempPartSyst)
                {
                    ParticleSystem partSyst = newFx.GetComponentInChildren<ParticleSystem>();
                    foundSome = partSyst != null;
                }

                if (foundSome)
                {
                    // A negative x offset means the receiver is left of the attacker, so every
                    // particle system's x scale is mirrored to face that way.
                    if (xDiffAttackerToVictim.x < 0)
                    {
                        foreach (ParticleSystem particleSystem in newFx.GetComponentsInChildren<ParticleSystem>())
                        {
                            particleSystem.transform.localScale = new Vector3(particleSystem.transform.localScale.x * -1, particleSystem.transform.localScale.y, particleSystem.transform.localScale.z);
                        }
                    }
                }
            }

            // The effect scale is damage divided by maxClampDmgValueToFxScale, limited to 0.5 to
            // 2. For example, with a limit of 20, damage 5 gives 0.5 and damage 60 gives 2.
            float defaultScale = Mathf.Clamp(damages / GlobalGameParam.singleton.maxClampDmgValueToFxScale, 0.5f, 2);
            newFx.transform.localScale *= defaultScale;
        }
    }

    /// <summary>
    /// The PlayerReceiveHit message is sent only for player victims; it is called after damage is
    /// applied, on both the direct and the trigger damage paths.
    /// </summary>
    protected void SendPlayerHitEvent()
    {
        if (Controller2D && Controller2D.isPlayer)
        {
            Magic.Helpers.EventManager.SendMessage(Controller2D, CustomMessage.PlayerReceiveHit);
        }
    }

    /// <summary>
    /// Ally pushes always lift: y becomes at least five times the absolute x before scaling. For
    /// example, (3, 2) becomes (3, 15) before receiveForceFromHitsRatio and yHitForceRatio are
    /// applied.
    /// </summary>
    protected void ApplyAllyHitForce(Vector2 force)
    {
        if (CustomBehavior.RigidB2D == null)
        {
            return;
        }

        force.y = Mathf.Max(force.y, Mathf.Abs(force.x * 5));

        force *= CustomBehavior.receiveForceFromHitsRatio;
        force.y *= (CustomBehavior).yHitForceRatio;
        StartCoroutine(Magic.Helpers.MagicAnimation.ApplyForce(CustomBehavior.RigidB2D, force, CustomBehavior.hitForceDuration, CustomBehavior.hitForceCurve));

        // Any running hit rotation is stopped first, so only one rotation coroutine acts on the
        // body at a time.
        if (lastHitRotationCoroutine != null)
        {
            StopCoroutine(lastHitRotationCoroutine);
        }
        // The torque turns against the push direction, and its size is the force magnitude;
        // Mathf.Sign gives 1 for x = 0.
        lastHitRotationCoroutine = StartCoroutine(Magic.Helpers.MagicAnimation.ApplyTorque(CustomBehavior.RigidB2D, -Mathf.Sign(force.x) * force.magnitude, CustomBehavior.hitForceDuration));
    }

    /// <summary>
    /// Applies knockback as a coroutine after clearing the current velocity, so the push replaces
    /// existing motion instead of adding to it. Several rules zero the vertical part before the
    /// force is clamped and the duration worked out.
    /// </summary>
    protected void ApplyHitForce(Vector2 force, Rigidbody2D rigidB2D)
    {
        if (rigidB2D == null)
        {
            return;
        }

        rigidB2D.velocity = Vector2.zero;

        float realForceDuration = CustomBehavior.hitForceDuration;

        // Grounded fighters are never pushed into the floor, unless they walk on the roof.
        if (Controller2D && Controller2D.IsGrounded && !Controller2D.WalkOnRoof() && force.y < 0)
        {
            force.y = 0;
        }

        // A player in the Attack state with a special attack keeps its height while being hit.
        if (Controller2D.FightP && Controller2D.FightP.CurrentPlayerAttack != null && Controller2D.FightP.CurrentPlayerAttack.isSpecialAttack && Controller2D.stateMachine.IsStateActive("Attack"))
        {
            force.y = 0;
        }

        // On the ground, any upward push below minimumYForceForJumpHitAnim is dropped, matching
        // the threshold InteruptSelfAnim uses to pick JumpHit over the ground hit animations.
        if (Controller2D.GetIsGrounded() && force.y < Controller2D.minimumYForceForJumpHitAnim)
        {
            force.y = 0;
        }


        // While the underworld soul pulls its elastic, the player gets no knockback at all.
        if (Controller2D.GetIsPlayer() && Controller2D.PlayerController && Controller2D.PlayerController.underworldSoul && Controller2D.PlayerController.underworldSoul.isPullingElastic)
        {
            force.x = 0;
            force.y = 0;
        }

        // An upward hit on a player or controlled character cancels the jump so the jump logic
        // doesn't fight the knockback.
        if (Controller2D.GetIsPlayerOrControlled() && force.y > 0)
        {
            Controller2D.RigidB2D.velocity = Vector2.zero;
            Controller2D.IsJumping = false;
        }

        // Clamps the force to the per-mass limit and may lengthen the duration before the
        // coroutine starts.
        GetRealForceDuration(ref force, ref realForceDuration);
        lastHitMoveRun = StartCoroutine(VelveTec.TordeLinAnimation.ApplyForce(CustomBehavior, force, realForceDuration, CustomBehavior.hitForceCurve, true));

        if (Controller2D && !Controller2D.isPlayer && Controller2D.FightE.rotationOnHit > 0)
        {
            if (lastHitRotationCoroutine != null)
            {
                StopCoroutine(lastHitRotationCoroutine);
            }
            // Enemy spin is against the push direction, with a size of (random bonus +
            // rotationOnHit) × force magnitude / 10. For example, a base of 20, a bonus roll of 5
            // and a magnitude of 30 give 25 × 3 = 75.
            lastHitRotationCoroutine = StartCoroutine(VelveTec.TordeLinAnimation.ApplyRotation(CustomBehavior, -Mathf.Sign(force.x) * (UnityEngine.Random.Range(0, Controller2D.FightE.rotationOnHitRandomBonus) + Controller2D.FightE.rotationOnHit) * (force.magnitude / 10), Controller2D.FightE.rotationOnHitDuration, true));
        }
    }

    /// <summary>
    /// Only acts on forces above the limit, and modifies both arguments in place. Callers pass the
    /// fighter's hitForceDuration and get back a duration that may be longer and the clamped force.
    /// </summary>
    private void GetRealForceDuration(ref Vector2 force, ref float hitForceDuration)
    {
        // The threshold and the clamp below both use maxHitForceMagnitude × mass, so a clamped
        // force is always reduced. With max 10 and mass 4, forces above a magnitude of 40 are cut
        // down to 40.
        if (force.sqrMagnitude > (GlobalGameParam.singleton.maxHitForceMagnitude * Controller2D.RigidB2D.mass) * (GlobalGameParam.singleton.maxHitForceMagnitude * Controller2D.RigidB2D.mass))
        {
            float tempForceMag = force.sqrMagnitude;
            force = force.normalized * GlobalGameParam.singleton.maxHitForceMagnitude * Controller2D.RigidB2D.mass;
            // The ratio compares squared magnitudes, so the duration grows with the square of the
            // reduction. For example, a force of 80 cut to 40 gives 6400/1600 = 4, so a 0.2 s
            // duration becomes 0.8 s, and is then capped by maxHitForceDuration.
            float ratio = (tempForceMag / force.sqrMagnitude);
            hitForceDuration *= ratio;

            hitForceDuration = Mathf.Min(GlobalGameParam.singleton.maxHitForceDuration, hitForceDuration);
        }
    }

}

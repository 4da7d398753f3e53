/*
 * Handles timed stat bonuses, handing control back from a controlled character, position swaps and
 * pickup rewards for a character controller. Each timed bonus (damage received, size, speed,
 * damage, gravity, invincibility) sets a ratio or state, adds its graphic through
 * SecureAddGraphicBonus and starts an end coroutine kept in a field. Starting the same bonus again
 * stops that coroutine first, so only the latest duration ends the bonus. The Apply methods
 * multiply by the stored ratios, and most fall back to 1 once the remaining-time counter has run
 * out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Magic.Helpers;
using Photon;
using UnityEngine;

public partial class Custom2DController
{
    /// <summary>
    /// Coroutine run on the controlling character to hand control back from the controlled one,
    /// exiting at once if either side has lost its components. While this character is alive it
    /// first locks the controlled body out of further control, matches its facing, parks it in
    /// WaitForControl and points the camera back here. After a 0.1 s delay, skipped when instant,
    /// it copies the life ratio, refreshes the portrait, clears isInControlledBonus and releases
    /// the controlled object to the pool.
    /// </summary>
    public IEnumerator EffectiveEndOfControlBonus(Custom2DController controlled,
                                                  bool instant = false)
    {
        if (!controlled || !controlled.transform || !controlled.stateMachine ||
            !controlled.gameObject || !transform)
        {
            yield break;
        }

        if (!IsDead)
        {
            var control = (EnemyGroundControlledWaitControl)controlled.stateMachine
                .GetState(
                    "WaitForControl");
            if (control != null)
            {
                control.CanBeControlled = false;
            }

            // Flips only when the two sprite directions differ, so this character comes back
            // facing the way the controlled body faced.
            if (controlled.GetSpriteDirection() != GetSpriteDirection())
            {
                FlipCharacter(true);
            }

            var playerState = (PlayerState_BaseState)stateMachine.GetState("Base");
            if (playerState != null)
            {
                playerState.cannotChangePlayerTime = 0.5f;
            }

            controlled.stateMachine.TransitionTo("WaitForControl");

            SingletonNoEdit<PlayerCamera>.singleton
                .UpdatePlayerTarget(controlled, this);
        }

        if (!instant)
        {
            yield return new WaitForSeconds(0.1f);
        }

        // Online, every client is told by RPC with the controlled view's ID; offline, a spawn
        // effect plays at the controlled body's position instead. Both paths then run the same
        // life, portrait, flag and pool steps.
        if (PlayerNetSpawner.isOnline)
        {
            MyPhotonView.RPC("EndControlledBonusRPC", PhotonTargets.All,
                controlled.MyPhotonView.viewID);

            if (!IsDead)
            {
                // A dead controller keeps its own life. A living one takes over the ratio, so a
                // body left at 0.4 of its max life puts this one at 0.4 of its own max.
                HealthManager.SetLifeRatioTo(controlled.HealthManager.CurrentLifeRatio);
            }

            SingletonNoEdit<PlayerCamera>.singleton
                .UpdatePlayerTarget(controlled, this);
            isInControlledBonus = false;
            PlayerUI playerUI = PlayerUI.GetPlayerUI();
            playerUI.UpdateLastPortraitSprite(GetIdPlayerUI_ID());
            PrefabPool.Release(controlled.gameObject);
        }
        else
        {
            PlayerNetSpawner.InstanciateSpawnFX(controlled.GetPosition(),
                controlled);
            PlayerUI playerUI = PlayerUI.GetPlayerUI();
            playerUI.UpdateLastPortraitSprite(GetIdPlayerUI_ID());
            if (!IsDead)
            {
                HealthManager.SetLifeRatioTo(controlled.HealthManager.CurrentLifeRatio);
            }

            PrefabPool.Release(controlled.gameObject);
            isInControlledBonus = false;
        }
    }

    /// <summary>
    /// Swaps this player's position with another spawned player and does nothing with fewer than
    /// two players. If the camera path ranks this player farthest (or farthest-and-closest, by
    /// mode), it trades with a random other player. Otherwise it trades with the ranked player.
    /// </summary>
    public void SwapPlayers()
    {
        if (PlayerNetSpawner.SpawnedPlayers.Count <= 1)
        {
            return;
        }

        // Stays false for any camera path mode other than the two handled, which sends the call to
        // the else branch.
        bool isThisFarthest = false;
        switch (CameraPath.CurrentCameraPathMode)
        {
            case CameraPath.CameraPathMode.Farthest:
                isThisFarthest =
                    CameraPath.CurrentCameraPath.WhoIsFarthest(
                        PlayerNetSpawner.SpawnedPlayers) == this;
                break;
            case CameraPath.CameraPathMode.ClosestToFarthestPoint:
                isThisFarthest =
                    CameraPath.CurrentCameraPath.WhoIsFarthestAndClosest(
                        PlayerNetSpawner.SpawnedPlayers) == this;
                break;
        }

        var otherPlayers = PlayerNetSpawner.SpawnedPlayers.Where(
            (player) => { return player != this; }).ToList();

        if (GlobalGameplayManager.singleton.CurrentGameModeImplyPvp())
        {
            // In PvP the random pick is narrowed to players this one can hit, but the full list is
            // kept when none qualify.
            var otherThatCanBeEchanged = otherPlayers.Where(
                (otherContr) => { return CanPVPHitThisController(otherContr); }).ToList();

            if (otherThatCanBeEchanged.Count > 0)
            {
                otherPlayers = otherThatCanBeEchanged;
            }
        }

        if (isThisFarthest)
        {
            var closestPlayer =
                otherPlayers[UnityEngine.Random.Range(0, otherPlayers.Count())];
            if (closestPlayer)
            {
                MovementUtility.ExchangeTwoControllersPosition(this,
                    closestPlayer);
            }
        }
        else
        {
            Custom2DController farthestPlayer = null;
            switch (CameraPath.CurrentCameraPathMode)
            {
                case CameraPath.CameraPathMode.Farthest:
                    farthestPlayer =
                        CameraPath.CurrentCameraPath.WhoIsFarthest(
                            PlayerNetSpawner.SpawnedPlayers);
                    break;
                case CameraPath.CameraPathMode.ClosestToFarthestPoint:
                    farthestPlayer =
                        CameraPath.CurrentCameraPath.WhoIsFarthestAndClosest(
                            PlayerNetSpawner.SpawnedPlayers);
                    break;
            }

            MovementUtility.ExchangeTwoControllersPosition(this, farthestPlayer);
        }
    }


    /// <summary>
    /// Resets only the damage, speed and damage-received ratios and their graphics. Size, gravity
    /// and invincibility are untouched, and their running end coroutines keep counting.
    /// </summary>
    public void ResetAllBonuses()
    {
        ResetBonusDamage();
        ResetBonusSpeed();
        ResetBonusDamageReceive();
    }

    /// <summary>
    /// Combined by product: a 0.5 bonus on a 2 fight ratio gives 1.
    /// </summary>
    public override float GetReceiveDamageMultiplier()
    {
        return damageReceiveBonusRatio * Fight.receiveDamageRatio;
    }

    #region DamageReceiveMultiplierBonus

    /// <summary>
    /// Sets the ratio at once and restarts the end timer. Stopping the previous coroutine keeps an
    /// older, shorter bonus from resetting the ratio to 1 in the middle of the new one.
    /// </summary>
    protected void DamageReceiveMultiplierBonus(float bonusValue, float duration,
                                                BonusGraphic bonusGraphic)
    {
        if (bonusGraphic != null)
        {
            SecureAddGraphicBonus(bonusGraphic);
        }

        damageReceiveBonusRatio = bonusValue;


        if (DamageReceiveBonus != null)
        {
            StopCoroutine(DamageReceiveBonus);
        }
        DamageReceiveBonus =
            StartCoroutine(EndOfDamageReceiveMultiplierBonus(bonusValue, duration,
                bonusGraphic));
    }

    protected IEnumerator EndOfDamageReceiveMultiplierBonus(float bonusValue,
                                                            float duration,
                                                            BonusGraphic
                                                                bonusGraphic)
    {
        // The remaining time lives in a field, counted down by scaled frame time, so the Apply
        // methods can check it.
        damageReceiveBonusRemainingTime = duration;
        while (damageReceiveBonusRemainingTime > 0)
        {
            damageReceiveBonusRemainingTime -= UnityEngine.Time.deltaTime;
            yield return null;
        }

        damageReceiveBonusRatio = 1;
        if (bonusGraphic != null)
        {
            currentBonusGraphics.Remove(bonusGraphic);
        }
    }

    /// <summary>
    /// Resets the ratio and removes every graphic of this type. The index steps back after each
    /// RemoveAt so the element shifted into slot i is also checked; adjacent matches at 3 and 4 are
    /// both removed.
    /// </summary>
    private void ResetBonusDamageReceive()
    {
        damageReceiveBonusRatio = 1;
        for (int i = 0; i < currentBonusGraphics.Count; i++)
        {
            if (currentBonusGraphics[i] != null &&
                currentBonusGraphics[i].type ==
                BonusType.DamageReceiveMultiplier)
            {
                currentBonusGraphics.RemoveAt(i);
                i--;
            }
        }
    }

    #endregion

    #region SizeBonus

    /// <summary>
    /// With instant, the size ratio is set at once; otherwise it is tweened to bonusValue over 0.5
    /// s, and the tween is stored so the end coroutine can stop it. The cape stays off for the
    /// bonus's length.
    /// </summary>
    protected void SizeBonus(float bonusValue, float duration,
                             BonusGraphic bonusGraphic, bool instant)
    {
        if (bonusGraphic != null)
        {
            SecureAddGraphicBonus(bonusGraphic);
        }

        if (instant)
        {
            sizeBonusRatio.value = bonusValue;
        }
        else
        {
            lastScaleUpCoroutine = StartCoroutine(MagicAnimation.ChangeValueTo(
                sizeBonusRatio, bonusValue, 0.5f));
        }

        if (sizeBonus != null)
        {
            StopCoroutine(sizeBonus);
        }

        if (PlayerController)
        {
            PlayerController.ActivateCape(false);
        }

        sizeBonus = StartCoroutine(EndOfSizeBonus(bonusValue, duration, bonusGraphic));
    }


    protected IEnumerator EndOfSizeBonus(float bonusValue, float duration,
                                         BonusGraphic bonusGraphic)
    {
        sizeBonusRemainingTime = duration;
        while (sizeBonusRemainingTime > 0)
        {
            sizeBonusRemainingTime -= UnityEngine.Time.deltaTime;
            yield return null;
        }

        // Stops the grow tween before starting a 0.5 s tween back to 1, so the grow tween no
        // longer writes the ratio while the character shrinks.
        if (lastScaleUpCoroutine != null)
        {
            StopCoroutine(lastScaleUpCoroutine);
        }

        lastScaleUpCoroutine = StartCoroutine(MagicAnimation.ChangeValueTo(
            sizeBonusRatio,
            1, 0.5f));
        if (PlayerController && PlayerController.IsDead == false)
        {
            // The cape returns after the same 0.5 s as the shrink tween, and only for a living
            // player controller.
            MagicUtility.RunAfter(this, () =>
            {
                PlayerController.ActivateCape(true);
            }, 0.5f);
        }

        if (bonusGraphic != null)
        {
            currentBonusGraphics.Remove(bonusGraphic);
        }
    }

    #endregion

    #region SpeedBonus

    /// <summary>
    /// Returns speed times the ratio. The ratio falls back to 1 when no bonus was started or its
    /// timer has run out, so a 1.5 bonus turns 6 into 9 while active and leaves 6 afterwards.
    /// </summary>
    public float ApplySpeedBonus(float speed)
    {
        if (speedBonus == null || speedBonusRemainingTime <= 0)
        {
            speedBonusRatio = 1;
        }

        return speedBonusRatio * speed;
    }

    protected void SpeedBonus(float bonusValue, float duration,
                              BonusGraphic bonusGraphic)
    {
        if (bonusGraphic != null)
        {
            SecureAddGraphicBonus(bonusGraphic);
        }

        speedBonusRatio = bonusValue;

        if (speedBonus != null)
        {
            StopCoroutine(speedBonus);
        }

        speedBonus = StartCoroutine(EndOfSpeedBonus(duration, bonusGraphic));
    }


    protected IEnumerator EndOfSpeedBonus(float duration, BonusGraphic bonusGraphic)
    {
        speedBonusRemainingTime = duration;
        while (speedBonusRemainingTime > 0)
        {
            speedBonusRemainingTime -= UnityEngine.Time.deltaTime;
            yield return null;
        }

        // Ending goes through ResetBonusSpeed, which removes every speed graphic and not only the
        // one passed in.
        ResetBonusSpeed();
    }

    private void ResetBonusSpeed()
    {
        speedBonusRatio = 1;
        for (int i = 0; i < currentBonusGraphics.Count; i++)
        {
            if (currentBonusGraphics[i] != null &&
                currentBonusGraphics[i].type ==
                BonusType.Speed)
            {
                currentBonusGraphics.RemoveAt(i);
                i--;
            }
        }
    }

    #endregion

    #region DamageBonus

    /// <summary>
    /// Uses the same fallback as ApplySpeedBonus, applied to the damage ratio.
    /// </summary>
    public float ApplyDamageBonus(float damage)
    {
        if (damageBonus == null || damageBonusRemainingTime <= 0)
        {
            damageBonusRatio = 1;
        }

        return damageBonusRatio * damage;
    }

    protected void DamageBonus(float bonusValue, float duration,
                               BonusGraphic bonusGraphic)
    {
        if (bonusGraphic != null)
        {
            SecureAddGraphicBonus(bonusGraphic);
        }

        damageBonusRatio = bonusValue;

        if (damageBonus != null)
        {
            StopCoroutine(damageBonus);
        }

        damageBonus = StartCoroutine(EndOfDamageBonus(duration, bonusGraphic));
    }


    protected IEnumerator EndOfDamageBonus(float duration, BonusGraphic bonusGraphic)
    {
        damageBonusRemainingTime = duration;
        while (damageBonusRemainingTime > 0)
        {
            damageBonusRemainingTime -= UnityEngine.Time.deltaTime;
            yield return null;
        }

        ResetBonusDamage();
    }

    private void ResetBonusDamage()
    {
        damageBonusRatio = 1;
        for (int i = 0; i < currentBonusGraphics.Count; i++)
        {
            if (currentBonusGraphics[i] != null &&
                currentBonusGraphics[i].type ==
                BonusType.Damage)
            {
                currentBonusGraphics.RemoveAt(i);
                i--;
            }
        }
    }

    #endregion

    #region GravityBonus

    /// <summary>
    /// Unlike speed and damage, the fallback to 1 runs only in PvP modes. Elsewhere the stored
    /// ratio is used as is until EndOfGravityBonus sets it back to 1.
    /// </summary>
    protected float ApplyGravityBonus(float gravityToApply)
    {
        if (SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyPvp())
        {
            if (gravityBonus == null || gravityBonusRemainingTime <= 0)
            {
                gravityBonusRatio = 1;
            }
        }
        return gravityBonusRatio * gravityToApply;
    }

    protected void GravityBonus(float bonusValue, float duration,
                                BonusGraphic bonusGraphic)
    {
        if (bonusGraphic != null)
        {
            SecureAddGraphicBonus(bonusGraphic);
        }

        gravityBonusRatio = bonusValue;

        if (gravityBonus != null)
        {
            StopCoroutine(gravityBonus);
        }

        gravityBonus = StartCoroutine(EndOfGravityBonus(duration, bonusGraphic));
    }


    protected IEnumerator EndOfGravityBonus(float duration, BonusGraphic bonusGraphic)
    {
        gravityBonusRemainingTime = duration;
        while (gravityBonusRemainingTime > 0)
        {
            gravityBonusRemainingTime -= UnityEngine.Time.deltaTime;
            yield return null;
        }

        gravityBonusRatio = 1;
        if (bonusGraphic != null)
        {
            currentBonusGraphics.Remove(bonusGraphic);
        }
    }

    #endregion

    #region Life Preserver

    /// <summary>
    /// Turns off damage receiving and blocks later changes to it for the given duration. The end
    /// coroutine unblocks before reactivating, the reverse of the order used here.
    /// </summary>
    protected void InvincibleBonus(float duration, BonusGraphic bonusGraphic)
    {
        if (bonusGraphic != null)
        {
            SecureAddGraphicBonus(bonusGraphic);
        }

        DesactivateDamageReceiver(true);
        BlockDamageReceiverChanges();

        if (invincibleBonus != null)
        {
            StopCoroutine(invincibleBonus);
        }

        invincibleBonus =
            StartCoroutine(EndOfInvincibleBonus(duration, bonusGraphic));
    }


    protected IEnumerator EndOfInvincibleBonus(float duration,
                                               BonusGraphic bonusGraphic)
    {
        invincibleBonusRemainingTime = duration;
        while (invincibleBonusRemainingTime > 0)
        {
            invincibleBonusRemainingTime -= UnityEngine.Time.deltaTime;
            yield return null;
        }

        UnBlockDamageReceiverChanges();
        ActivateDamageReceiver();
        if (bonusGraphic != null)
        {
            currentBonusGraphics.Remove(bonusGraphic);
        }
    }

    /// <summary>
    /// Untimed form with no graphic and no end coroutine, so the receiver stays off and blocked
    /// after this call.
    /// </summary>
    protected void InvincibleBonus()
    {
        DesactivateDamageReceiver(true);
        BlockDamageReceiverChanges();
    }

    #endregion

    /// <summary>
    /// Plays a following effect and adds points scaled by lumePowerUpGainMultiplier, so 10 with a
    /// 1.5 multiplier adds 15. A controlled non-player passes the points and UI gain to its
    /// controlling player, using that player's multiplier. An uncontrolled enemy gets only the
    /// effect.
    /// </summary>
    protected void PowerUpBonus(float bonusValue)
    {
        var fxObj = FxSpawner.SpawnFx(fxLumePowerUpOnPlayer,
            (Vector2)Transform.position + VisualCenterOffset, transform.rotation);
        if (fxObj)
        {
            var followPos = fxObj.GetOrAddComponent<FollowPosition>();
            followPos.followThis = Transform;
            followPos.globalOffset = VisualCenterOffset;
        }

        if (isPlayer)
        {
            FightP.AddPowerUpPoint(bonusValue * lumePowerUpGainMultiplier);
            PlayerUI.GetPlayerUI().PowerUpRessourceGain(UniquePlayerPrefabID);
        }
        else
        {
            if (GetIsControlled() && stateMachine is ControlledStateMachine)
            {
                var controlledSm = (ControlledStateMachine)stateMachine;
                var playerCon = controlledSm.playerController;
                if (playerCon)
                {
                    playerCon.FightP.AddPowerUpPoint(bonusValue *
                                                     playerCon.lumePowerUpGainMultiplier);
                    PlayerUI.GetPlayerUI().PowerUpRessourceGain(playerCon.UniquePlayerPrefabID);
                }
            }
        }
    }

    /// <summary>
    /// Heals by bonusValue times lumeHealthGainMultiplier and returns the spawned effect, which the
    /// check below allows to be null.
    /// </summary>
    protected GameObject ReceiveLifeBonus(float bonusValue)
    {
        HealthManager.ApplyHeal(bonusValue * lumeHealthGainMultiplier);
        var fxObj = FxSpawner.SpawnFx(fxLumeHealthOnPlayer,
            (Vector2)Transform.position + VisualCenterOffset, Transform.rotation);
        if (fxObj)
        {
            var followPos = fxObj.GetOrAddComponent<FollowPosition>();
            followPos.followThis = Transform;
            // Rotating the offset with the character keeps the effect on the visual center when
            // the character is turned.
            followPos.globalOffset = Transform.rotation * VisualCenterOffset;
        }
        PlayerUI.GetPlayerUI().LifeGain(this.UniquePlayerPrefabID);
        return fxObj;
    }

    /// <summary>
    /// The effect plays for any character, but only players add the bonus. The int cast truncates,
    /// so 2.7 adds 2.
    /// </summary>
    protected void ReceiveCheckpointActivationBonus(float bonusValue)
    {
        var fxObj = FxSpawner.SpawnFx(fxLumeCheckpointOnPlayer,
            (Vector2)Transform.position + VisualCenterOffset, Transform.rotation);
        if (fxObj)
        {
            var followPos = fxObj.GetOrAddComponent<FollowPosition>();
            followPos.followThis = Transform;
            followPos.globalOffset = Transform.rotation * VisualCenterOffset;
        }

        if (isPlayer)
        {
            SingletonMagic<GlobalGameplayManager>.singleton.adventureBehavior
                .AddCheckpointBonus((int)bonusValue);
            PlayerUI.GetPlayerUI().SetCheckpointInfoVisibility(true);
        }
    }
}

/*
 * Manages the animation, lifecycle, visibility and combat-state side of a pooled 2D character
 * controller. When the pool releases the object, OnRelease calls BeforeRelease: it freezes and
 * disables the animator, parks the animator under a shared holder and hides the character. When
 * the pool hands it out again, OnInstantiate calls ResetAll: it reruns Awake and Start, restarts
 * the state machine, shows everything and restores default speeds, bonuses, physics and any values
 * recorded through the Add…InitialModifiedPropertyValue methods. Several calls share state:
 * FreezeAnimation and UnFreezeAnimation share oldAnimatorSpeed, and the damage-receiver toggles
 * all obey damageReceiverBlockedChanges. DoublePlayerCheck and OnDisable keep the allRealPlayers
 * list of other controllers pruned.
 */
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using Magic;
using Magic.Helpers;
using Magic.Visual;
using Photon;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;


public partial class Custom2DController : CustomBehavior, PrefabPool.IPooled, IPunObservable
{

    #region Animator
    /// <summary>
    /// Raised by OnAnimEvent with the event's string; nothing happens when no handler is
    /// subscribed.
    /// </summary>
    public event AnimCustomEventHandler AnimEvent;
    public void OnAnimEvent(string e)
    {
        if (AnimEvent != null)
            AnimEvent(e);
    }
    /// <summary>
    /// BeforeRelease reads attachedFxAnimators from this handler to return those FX animators to
    /// the pool; it may be null.
    /// </summary>
    public AnimationEventsHandler AnimationEventHandler
    {
        get;
        set;
    }

    /// <summary>
    /// Searches under graphics for a bone named "FootL" and caches the result. A destroyed cached
    /// transform tests false under Unity's null check, so it is searched again; if nothing is
    /// found, the search repeats on every access.
    /// </summary>
    public Transform LeftFoot
    {
        get
        {
            if (!leftFootTransform)
            {
                leftFootTransform = FindBone(graphics.transform, "FootL");
            }

            return leftFootTransform;
        }
    }

    /// <summary>
    /// Same lazy lookup and caching as LeftFoot, for the bone named "FootR".
    /// </summary>
    public Transform RightFoot
    {
        get
        {
            if (!rightFootTransform)
            {
                rightFootTransform = FindBone(graphics.transform, "FootR");
            }

            return rightFootTransform;
        }
    }


    /// <summary>
    /// Picks the clip with the highest weight in CurrentClipInfo. Because the comparison is strict,
    /// the first clip wins a tie, and starting at -1 lets a clip with weight 0 still be chosen.
    /// Example: Run 0.3 and Idle 0.7 give "Idle". Returns an empty string without an Animator or
    /// when no clip is playing.
    /// </summary>
    public string GetCurrentAnimName()
    {
        if (!Animator)
            return string.Empty;

        float maxWeight = -1;
        string currentAnimationClip = string.Empty;

        for (int i = 0; i < CurrentClipInfo.Count; i++)
        {
            if (CurrentClipInfo[i].weight > maxWeight)
            {
                currentAnimationClip = CurrentClipInfo[i].clip.name;
                maxWeight = CurrentClipInfo[i].weight;
            }
        }

        return currentAnimationClip;
    }

    /// <summary>
    /// Uses the same highest-weight selection as GetCurrentAnimName, but reads clip.name only on a
    /// cache miss. Names are stored in the shared allAnimClipNames dictionary keyed by clip
    /// instance ID, so later calls for the same clip reuse the stored string.
    /// </summary>
    public string GetCurrentAnimNameNoAlloc()
    {
        if (!Animator)
            return string.Empty;

        float maxWeight = -1;
        string currentAnimationClip = string.Empty;

        for (int i = 0; i < CurrentClipInfo.Count; i++)
        {
            if (CurrentClipInfo[i].weight > maxWeight)
            {
                int instanceAnimClipID = CurrentClipInfo[i].clip.GetInstanceID();
                // Cleared for each new best candidate so a value from an earlier, lighter clip
                // never survives.
                currentAnimationClip = string.Empty;
                if (CustomAnimator.AllAnimators.allAnimClipNames.ContainsKey(instanceAnimClipID))
                {
                    currentAnimationClip = CustomAnimator.AllAnimators.allAnimClipNames[instanceAnimClipID];
                }
                else
                {
                    currentAnimationClip = CurrentClipInfo[i].clip.name;
                    CustomAnimator.AllAnimators.allAnimClipNames[instanceAnimClipID] = currentAnimationClip;
                }
                maxWeight = CurrentClipInfo[i].weight;
            }
        }

        return currentAnimationClip;
    }

    /// <summary>
    /// Returns the whole AnimatorClipInfo of the heaviest clip. With no clips it returns a default
    /// struct whose clip is null, so callers must check before reading clip members.
    /// </summary>
    public AnimatorClipInfo GetCurrentAnimClipInfo()
    {
        float maxWeight = -1;
        AnimatorClipInfo currentAnimationClip = new AnimatorClipInfo();

        foreach (var anim in CurrentClipInfo)
            if (anim.weight > maxWeight)
            {
                currentAnimationClip = anim;
                maxWeight = anim.weight;
            }

        return currentAnimationClip;
    }

    /// <summary>
    /// Clamps to the range 0 to 2: 3.5 becomes 2 and -1 becomes 0. Does nothing when there is no
    /// Animator.
    /// </summary>
    public void SetAnimatorSpeed(float speed)
    {
        if (Animator)
            Animator.speed = Mathf.Clamp(speed, 0F, 2F);
    }

    /// <summary>
    /// Saves the running speed only when update is false and the animator is not already at 0. A
    /// second freeze therefore cannot overwrite the saved speed with 0, and update true just
    /// re-applies the freeze.
    /// </summary>
    public void FreezeAnimation(bool update = false)
    {
        if (!update && Animator.speed != 0)
            oldAnimatorSpeed = Animator.speed;

        SetAnimatorSpeed(0F);
    }

    /// <summary>
    /// Overwrites the speed UnFreezeAnimation will restore, without touching the current animator
    /// speed.
    /// </summary>
    public void SetOldAnimatorSpeed(float newVal)
    {
        oldAnimatorSpeed = newVal;
    }

    /// <summary>
    /// Restores the saved speed but never below 1, and SetAnimatorSpeed still caps it at 2. Saved
    /// 0.5 gives 1, saved 1.5 gives 1.5, saved 3 gives 2.
    /// </summary>
    public void UnFreezeAnimation()
    {
        SetAnimatorSpeed(oldAnimatorSpeed > 1F ? oldAnimatorSpeed : 1F);
    }

    /// <summary>
    /// Snaps any speed other than 0 and 1 back to 1, and resets the saved speed so a later unfreeze
    /// also uses 1. A frozen animator at speed 0 stays frozen. States Attack, SlowMoHit and Puppet
    /// keep their custom speed, and so does Grab, but only when online.
    /// </summary>
    public void UpdateAnimatorSpeed()
    {
        if (Animator && Animator.speed > 0 && Animator.speed != 1 && !stateMachine.IsStateActive("Attack") && !stateMachine.IsStateActive("SlowMoHit") && !stateMachine.IsStateActive("Puppet"))
            if (!PlayerNetSpawner.isOnline || !stateMachine.IsStateActive("Grab"))
            {
                SetAnimatorSpeed(1.0F);
                SetOldAnimatorSpeed(1.0F);
            }
    }

    /// <summary>
    /// Returns the same CurrentStateInfo.length as GetAnimatorStateLength.
    /// </summary>
    public float GetAnimatorStateTotalTime()
    {
        return CurrentStateInfo.length;
    }

    public float GetAnimatorStateLength()
    {
        return CurrentStateInfo.length;
    }

    /// <summary>
    /// Restores each Int, Float and Bool parameter listed in animatorParams to its default, by
    /// name. Trigger parameters have no case in the switch and are left untouched. animatorParams
    /// must describe the controller of the animator passed in.
    /// </summary>
    public void ResetParameters(Animator animator)
    {
        if (!animator)
            return;

        for (int i = 0; i < animatorParams.Length; i++)
        {
            AnimatorControllerParameter param = animatorParams[i];

            switch (param.type)
            {
                case AnimatorControllerParameterType.Int:
                    animator.SetInteger(param.name, param.defaultInt);
                    break;
                case AnimatorControllerParameterType.Float:
                    animator.SetFloat(param.name, param.defaultFloat);
                    break;
                case AnimatorControllerParameterType.Bool:
                    animator.SetBool(param.name, param.defaultBool);
                    break;
            }
        }
    }
    #endregion

    #region Components

    /// <summary>
    /// Run by OnRelease when the pool takes the object back. It freezes and disables both animators
    /// before anything else, then records the Animator under this gameObject in
    /// PlayerNetSpawner.disabledAnimators. Next it notifies listeners, returns attached FX
    /// animators to the pool, moves the Animator under the shared holder, hides the character and
    /// deactivates the Animator's children.
    /// </summary>
    public virtual void BeforeRelease()
    {
        ResetScale();

        SetAnimatorSpeed(0);

        //Pour ne plus appeler les events
        Animator.enabled = false;
        customAnimator.enabled = false;

        PlayerNetSpawner.disabledAnimators[gameObject] = Animator;

        EventManager.SendMessage(this, CustomMessage.RemoveFromAllRegisterController);

        // FX animators that were already destroyed are skipped.
        if (AnimationEventHandler != null && AnimationEventHandler.attachedFxAnimators != null)
            foreach (Animator anim in AnimationEventHandler.attachedFxAnimators)
                if (anim)
                    PrefabPool.Release(anim.gameObject);

        if (RelatedGameObjectOnly)
            RelatedGameObjectOnly.SetActive(false);

        // Passing false keeps the local position, rotation and scale instead of preserving world
        // placement under the new parent.
        Animator.transform.SetParent(PlayerNetSpawner.disabledAnimatorsHandler.transform, false);

        // False keeps the graphics root active and only deactivates its direct children.
        HideAll(false);

        for (int i = 0; i < Animator.transform.childCount; i++)
            Animator.transform.GetChild(i).gameObject.SetActive(false);

        if (customAnimator != null)
            customAnimator.ClearMesh();
    }

    /// <summary>
    /// Run by OnInstantiate when the pool hands the object out again, reversing BeforeRelease.
    /// Awake and Start are called directly, so every initialization they perform runs again on each
    /// reuse. The state machine is reset before it is restarted.
    /// </summary>
    public virtual void ResetAll()
    {
        IsDead = false;

        Awake();

        Start();

        stateMachine.ResetStateMachine();

        stateMachine.StartStateMachine();

        ShowAll();

        // changeState is false because the state machine was just restarted, and the physics
        // colliders are left as they are.
        ResetBehavior(false, false, false);

        ResetGravityInertia();

        ResetSkeletonPose();
        ResetForceToRigidBody();
        ReinitOverrideAnim(null);
        Invisible = false;

        IsJumping = false;

        chargedJumpRatio = 1;

        // Parameters are reset before the Animator is re-enabled, since BeforeRelease left it
        // disabled.
        ResetParameters(Animator);
        if (Animator)
            Animator.enabled = true;

        if (customAnimator)
            customAnimator.enabled = true;

        // Undoes the speed 0 set in BeforeRelease.
        SetAnimatorSpeed(1);

        EnableGroundCheck();

        IsGrounded = false;

        DisabledGravity = false;

        SetToNormalGround();

        NoCanFlipTime = 0;
        NoUturnTime = 0;

        forceMultiplier = 1;

        AllJumpRatio = 1;

        Fight2D.CanAttack = true;

        Frozen = false;

        RigidB2D.isKinematic = false;
        RigidB2D.constraints = RigidbodyConstraints2D.FreezeRotation;

        ResetAllBonuses();

        ForceShadowHidden(false);

        speedBonusRatio = 1;
        speedBonusRemainingTime = 0;

        damageBonusRatio = 1;
        damageBonusRemainingTime = 0;

        // Each wall check is cleared, forced to check again and refreshed, so no contacts from the
        // previous use carry over.
        if (WallFrontComp)
        {
            WallFrontComp.Clear();
            WallFrontComp.ForceCheck();
            WallFrontComp.Refresh();
        }
        if (WallBackComp)
        {
            WallBackComp.Clear();
            WallBackComp.ForceCheck();
            WallBackComp.Refresh();
        }

        if (GroundCheckComp)
        {
            // The single ground check runs Time.deltaTime later through RunAfter, so it sees the
            // state after this reset.
            MagicUtility.RunAfter(this, () => { GroundCheckComp.CheckOnceGrounded(); }, Time.deltaTime);
        }

        ResetScale();

        if (pixelShaderPresetsComponent != null)
        {
            pixelShaderPresetsComponent.ResetToDefault();
        }

        if (nearCliffCheck)
        {
            nearCliffCheck.Clear();
        }
        if (inputHandler)
        {
            inputHandler.ResetAllDisabledInput();
        }

        // Writes back the recorded original values and empties both lists.
        ResetModifiedProperties();

        // NaN means no initial gravity was captured; in that case customGravity keeps its current
        // value.
        if(!float.IsNaN(initialCustomGravity))
            customGravity = initialCustomGravity;

        if (RelatedGameObjectOnly) {
            RelatedGameObjectOnly.SetActive(true);
        }

        // The ID colour is applied one frame later, after the reset above has finished.
        MagicUtility.RunAfterOneFrame(this, () => ApplyIDColor(false));
    }

    /// <summary>
    /// Guarded by canDie and IsDead, so OnDeathEvent and the transition to "Dead" happen at most
    /// once until ResetAll clears IsDead. IsDead is set before the event fires, so a handler that
    /// calls Death again returns at once. Handlers still see the previous LastKiller, because it is
    /// assigned after the event.
    /// </summary>
    public override void Death(GameObject killer = null)
    {
        if (canDie && !IsDead)
        {
            IsDead = true;

            if (OnDeathEvent != null)
            {
                OnDeathEvent();
            }

            LastKiller = killer;

            stateMachine.TransitionTo("Dead", killer);
        }
    }

    /// <summary>
    /// Plays "TransformIn" and sets every slot's alpha to 0 before the GameObject is deactivated.
    /// </summary>
    public void DesactivateGameObject()
    {
        AnimatorPlay("TransformIn");
        SetAlphaToAllSlots(0f);
        gameObject.SetActive(false);
    }

    [System.Obsolete]
    public virtual void Resurect()
    {
    }

    /// <summary>
    /// Fires OnUnspawn, destroys RelatedGameObject through MagicGameObject.Destroy, then removes
    /// every FX that FxSpawner holds for this controller.
    /// </summary>
    public virtual void UnspawnRelated()
    {
        if (OnUnspawn != null)
        {
            OnUnspawn();
        }

        if (RelatedGameObject)
        {
            MagicGameObject.Destroy(RelatedGameObject);
        }

        FxSpawner.RemoveAllFXsOfController(this);
    }

    ///<summary>
    ///To not use when changing between slow motions, pause, and you have already overridden the colliders actives like the collider being hit is a target you're locking and so.
    ///</summary>
    public void DesactivateAllForHidingTransformOrControl()
    {
        // Disables every component that GetComponents puts into behaviourBuffer and deactivates
        // each direct child. It also hides the mesh renderer and turns off the fluid effector and
        // FX emitters. ActivateAllForShowingTransformOrControl reverses this.
        Hidden = true;
        GetComponents(behaviourBuffer);
        for (int i = 0; i < behaviourBuffer.Count; i++)
        {
                behaviourBuffer[i].enabled = false;

        }

        for (var i = 0; i < Transform.childCount; i++)
        {
                Transform.GetChild(i).gameObject.SetActive(false);

        }

        customAnimator.MeshRenderer.enabled = false;

        if (fluidEffectorGameObject)
            fluidEffectorGameObject.SetActive(false);

        SetFXEmitterActive(false);

        Invisible = true;
    }

    public void ActivateAllForShowingTransformOrControl()
    {
        // Reverses DesactivateAllForHidingTransformOrControl, except that children tagged
        // GhostCollider are not re-activated and keep their current state.
        Hidden = false;
        GetComponents(behaviourBuffer);
        for (int i = 0; i < behaviourBuffer.Count; i++)
        {

                behaviourBuffer[i].enabled = true;

        }

        for (var i = 0; i < Transform.childCount; i++)
        {
                var child = Transform.GetChild(i);
                if (child.CompareTag("GhostCollider")) continue;
                child.gameObject.SetActive(true);

        }

        customAnimator.MeshRenderer.enabled = true;

        if (fluidEffectorGameObject)
            fluidEffectorGameObject.SetActive(true);

        SetFXEmitterActive(true);

        Invisible = false;
    }

    /// <summary>
    /// Broadcasts RefreshPlayerList after marking itself invisible, so player lists are rebuilt
    /// without it.
    /// </summary>
    public void SetIsInvisible()
    {
        Invisible = true;
        EventManager.SendMessage(CustomMessage.RefreshPlayerList);
    }

    /// <summary>
    /// Intentionally empty: spawn initialization does nothing for this controller.
    /// </summary>
    public override void InitSpawning(Vector3 spawnTarget, float speed, bool spawnWithoutCollider, EnemySpawnerActivable.EnemiesModifiers modifier, SpawnEnemies.EnemyModifiers modifiers = null, bool skipSpawning = false, EnemiesPropertiesPreset preset = null)
    {
    }

    #endregion 

    // list of all alive players up to date
    public void OnDisable()
    {
        // The list also holds other controllers; a disabled one removes only itself.
        allRealPlayers.Remove(this);
    }

    /// <summary>
    /// Runs only offline and only for player or controlled controllers. The first pass prunes the
    /// list: it removes this controller while it is in WaitForTrigger, and removes destroyed or
    /// inactive entries. The i-- keeps the loop on the element that shifted into the freed slot;
    /// for [A, null, B], removing index 1 then rechecks index 1, which is now B.
    /// </summary>
    public void DoublePlayerCheck()
    {
        if (PlayerNetSpawner.isOnline || !GetIsPlayerOrControlled())
            return;

        bool inWaitTrigger = stateMachine.IsStateActive("WaitForTrigger");

        for(int i =0; i < allRealPlayers.Count;i++)
        {
            if(inWaitTrigger && allRealPlayers[i] == this)
            {
                allRealPlayers.Remove(this);
                i--;
            }
            else if(!allRealPlayers[i] || !allRealPlayers[i].gameObject.activeInHierarchy)
            {
                allRealPlayers.RemoveAt(i);
                i--;
            }
        }

        // Outside WaitForTrigger, adds itself once, then looks for another alive, spawned
        // controller with the same playerIdInputs and the same controlled flag. If one exists,
        // this controller is the one dropped: it is made invisible, removed from both spawn lists,
        // and destroyed or returned to the pool depending on poolPlayers. The player list is then
        // updated.
        if (!inWaitTrigger)
        {
            allRealPlayers.AddUniqueList<List<Custom2DController>, Custom2DController>(this);

            Custom2DController dup = null;
            for (int i = 0; i < allRealPlayers.Count; i++)
            {
                if(allRealPlayers[i] && allRealPlayers[i] != this && allRealPlayers[i].playerIdInputs == playerIdInputs  && !allRealPlayers[i].IsDead && PlayerNetSpawner.SpawnedPlayers.ContainsCustom(allRealPlayers[i])
                    && GetIsControlled() == allRealPlayers[i].GetIsControlled())
                {
                    dup = allRealPlayers[i];
                    break;
                }
            }

            if (dup)
            {
                MagicDebug.DebugLogError("DoublePlayerCheck Trigger, should not happen");
                Invisible = true;
                PlayerNetSpawner.SpawnedPlayers.Remove(this);
                PlayerNetSpawner.SpawnedPlayersAndDeadPlayers.Remove(this);

                if (!GlobalGameParam.singleton.poolPlayers)
                {
                    PlayerNetSpawner.CompleteDestroy(this);
                    UnspawnRelated();
                }
                else
                    PrefabPool.Release(gameObject);

                PlayerNetSpawner.MyInstance.UpdatePlayerList();
            }


        }

    }

    /// <summary>
    /// Sets the can-receive flag at once but enables the collider one frame later.
    /// EffectiveActivateDamageReceiverCol rechecks the block flag, so a block set during that frame
    /// still wins.
    /// </summary>
    public void ActivateDamageReceiver()
    {
        if (!damageReceiverBlockedChanges && Fight)
        {
            Fight.SetCanReceiveDamages(true);
            MagicUtility.RunAfterOneFrame(this, EffectiveActivateDamageReceiverCol);
        }
    }

    private void EffectiveActivateDamageReceiverCol()
    {

        if (!damageReceiverBlockedChanges)
        {
            // A collider that is also in PhysicColComp is never toggled here, so the physics body
            // keeps its collider.
            if (damageReceiverCollider && !PhysicColComp.ContainsCustom(damageReceiverCollider))
                damageReceiverCollider.enabled = true;
        }
    }

    /// <summary>
    /// Schedules ActivateDamageReceiver by name with MonoBehaviour.Invoke after time seconds.
    /// </summary>
    public void ActivateDamageReceiver(float time)
    {
        Invoke("ActivateDamageReceiver", time);
    }

    /// <summary>
    /// Unlike activation, the collider and the flag both change immediately; nothing changes while
    /// changes are blocked.
    /// </summary>
    public void DesactivateDamageReceiver(bool changeCanReceiveDamage = true)
    {
        if (!damageReceiverBlockedChanges)
        {
            if (damageReceiverCollider && !PhysicColComp.ContainsCustom(damageReceiverCollider))
                damageReceiverCollider.enabled = false;
            Fight.SetCanReceiveDamages(false);
        }
    }

    /// <summary>
    /// True only when Fight allows damage and the receiver collider exists and is enabled.
    /// </summary>
    public bool GetDamageReceiverActivated()
    {
        return Fight.CanReceiveDamages && damageReceiverCollider && damageReceiverCollider.enabled;
    }

    /// <summary>
    /// While blocked, both Activate and Desactivate do nothing, including the delayed collider
    /// step.
    /// </summary>
    public void BlockDamageReceiverChanges()
    {
        damageReceiverBlockedChanges = true;
    }

    public void UnBlockDamageReceiverChanges()
    {
        damageReceiverBlockedChanges = false;
    }

    /// <summary>
    /// Null or anything other than a Custom2DController can always be hit; otherwise the typed
    /// overload decides.
    /// </summary>
    public bool CanPVPHitThisController(CustomBehavior otherController)
    {
        bool canHit = true;

        if (otherController != null && otherController is Custom2DController)
        {
            return CanPVPHitThisController(otherController as Custom2DController);
        }

        return canHit;
    }

    /// <summary>
    /// Restricts hits only in a PVP game mode where both sides are players or controlled and both
    /// have hardware entries. Then only different teams can hit, so team 1 against 1 gives false
    /// and 1 against 2 gives true. Every other case returns true.
    /// </summary>
    public bool CanPVPHitThisController(Custom2DController otherController)
    {
        bool canHit = true;
        if (otherController && SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyPvp() && GetIsPlayerOrControlled() && otherController.GetIsPlayerOrControlled())
        {
            var hardWare = PlayerNetSpawner.GetHardWareFromPlayer(this);

            var otherHardWare = PlayerNetSpawner.GetHardWareFromPlayer(otherController);

            if(hardWare != null && otherHardWare != null)
            {
                canHit = hardWare.pvpData.team != otherHardWare.pvpData.team;
            }
        }
        return canHit;
    }

    /// <summary>
    /// Takes the attacker's team index directly, so only the target's hardware is looked up; the
    /// attacker is not checked for being a player.
    /// </summary>
    public static bool CanPVPHitThisController(int teamIndex, CustomBehavior otherController)
    {
        bool canHit = true;

        if (otherController && otherController is Custom2DController)
        {
            var otherContr = otherController as Custom2DController;

            if (SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyPvp() && otherController.GetIsPlayerOrControlled())
            {
                var otherHardWare = PlayerNetSpawner.GetHardWareFromPlayer(otherContr);

                if (otherHardWare != null)
                {
                    canHit = teamIndex != otherHardWare.pvpData.team;
                }
            }
        }
        return canHit;
    }

    public virtual void OnFightColliderHit(float attackValue,bool generatePowerup)
    {

    }
    public virtual void OnReceiveDamage(float attackValue)
    {

    }

    /// <summary>
    /// The arrow icon's Image is shown only while maxSlopeAngle is below 180.
    /// </summary>
    public void CheckArrowIcon()
    {
        if (ArrowIcon)
        {
            var image = ArrowIcon.GetComponent<Image>();
            if (image)
                image.enabled = maxSlopeAngle < 180f;
            
        }
    }

    /// <summary>
    /// hideGraphics true deactivates the graphics root. False keeps the root active and deactivates
    /// each direct child, which BeforeRelease relies on. Related children, FX emitters, colliders
    /// and the mesh renderer are turned off, and the life bar is hidden instantly.
    /// </summary>
    public virtual void HideAll(bool hideGraphics = true)
    {
        Hidden = true;

        if (hideGraphics)
            graphics.SetActive(false);
        else
        {
            foreach (Transform i in graphics.transform)
                i.gameObject.SetActive(false);
        }

        if(RelatedGameObject)
        {
            foreach (Transform i in RelatedGameObject.transform)
            {
                i.gameObject.SetActive(false);
            }
        }

        SetFXEmitterActive(false);

        colliders.SetActive(false);

        if (customAnimator)
        {
            customAnimator.MeshRenderer.enabled = false;
        }

        if (HealthManager)
            HealthManager.HideLifeBarInstant();
    }

    /// <summary>
    /// Reactivates the colliders root, the graphics root and all its children, the FX emitters and
    /// the mesh renderer; it does not show the life bar again.
    /// </summary>
    public virtual void ShowAll()
    {
        Hidden = false;

        colliders.SetActive(true);

        graphics.SetActive(true);

        foreach (Transform i in graphics.transform)
        {
            if (i)
                i.gameObject.SetActive(true);
        }

        // Children tagged NoChangeOnShowAll keep their current active state. Nothing is done when
        // RelatedGameObject is unset.
        if (RelatedGameObject)
        {
            foreach (Transform i in RelatedGameObject.transform)
            {
                if (i && !i.gameObject.CompareTag("NoChangeOnShowAll"))
                    i.gameObject.SetActive(true);
            }
        }

        SetFXEmitterActive(true);

        if (customAnimator)
        {
            customAnimator.MeshRenderer.enabled=true;
        }
    }

    /// <summary>
    /// Uses the instant hide on each shadow, unlike DisableShadow; null entries are skipped.
    /// </summary>
    public void DisableShadowInstant()
    {
        if (shadows != null)
        {
            foreach (Magic.Visual.CastShadowModifier shadow in shadows)
            {
                if (shadow)
                    shadow.HideShadowInstant();
            }
        }
    }

    public void EnableShadow()
    {
        if (shadows != null)
            for (int i = 0; i < shadows.Length; i++)
            {
                Magic.Visual.CastShadowModifier shadow = shadows[i];
                if (shadow)
                    shadow.ShowShadow();
            }
    }

    /// <summary>
    /// Passes the flag to every non-null shadow; ResetAll calls this with false to release any
    /// forced hiding.
    /// </summary>
    public void ForceShadowHidden(bool force)
    {
        if (shadows != null)
            for (int i = 0; i < shadows.Length; i++)
            {
                Magic.Visual.CastShadowModifier shadow = shadows[i];
                if (shadow)
                    shadow.ForceHidden(force);
            }
    }

    //for normal controlled prefab
    public void ForceShadowHidden()
    {
        ForceShadowHidden(true);
    }

    /// <summary>
    /// Calls HideShadow rather than HideShadowInstant on each non-null shadow.
    /// </summary>
    public void DisableShadow()
    {
        if (shadows != null)
            foreach (Magic.Visual.CastShadowModifier shadow in shadows)
            {
                if (shadow)
                    shadow.HideShadow();
            }
    }

    public virtual void IKDisable()
    {
    }

    public virtual void IKEnable()
    {
    }

    public virtual void OnValidate()
    {
    }

    /// <summary>
    /// Pool hook for taking the object out: it runs the full ResetAll.
    /// </summary>
    public virtual void OnInstantiate()
    {
        ResetAll();
    }

    /// <summary>
    /// Pool hook for returning the object: it runs BeforeRelease.
    /// </summary>
    public virtual void OnRelease()
    {
        BeforeRelease();
    }

    /// <summary>
    /// Maps the ID to one bit as 2 to that power, so ID 3 gives 8. Mathf.Pow works in float, so ID
    /// -1 gives 0.5, which casts to 0.
    /// </summary>
    public PlayerPrefabType GetPlayerPrefabType()
    {
        int typeTmp = (int)Mathf.Pow(2, UniquePlayerPrefabID);

        return (PlayerPrefabType)typeTmp;
    }

    /// <summary>
    /// A negative ID matches every mask, and anything that is neither player nor controlled matches
    /// none. Otherwise it tests the ID's bit: ID 2 gives 4, which matches mask 6 but not mask 3.
    /// </summary>
    public bool IsPlayerPrefabType(PlayerPrefabType mask)
    {
        if (UniquePlayerPrefabID < 0)
            return true;

        if (!GetIsPlayerOrControlled())
            return false;

        int typeTmp = (int)Mathf.Pow(2, UniquePlayerPrefabID);

        return (typeTmp & (int)mask) != 0;
    }

    public override bool GetIsPlayer()
    {
        return isPlayer;
    }

    /// <summary>
    /// Anything that is neither a player nor controlled counts as an enemy.
    /// </summary>
    public bool GetIsEnemy()
    {
        return !GetIsPlayerOrControlled();
    }

    public override bool GetIsControlled()
    {
        return isControlled;
    }

    /// <summary>
    /// Without a state machine the message is dropped.
    /// </summary>
    public void SendMessageToStateMachine(Enum enumValue, object param = null)
    {
        if (stateMachine)
            stateMachine.SendMessageToStateMachine(enumValue, param);
    }

    public void ResetBehavior(bool goOutOfTransform = false, bool changeState = true, bool resetPhysicCols = false)
    {
        // this == null uses Unity's overloaded equality, so a destroyed component returns here
        // too.
        if (this == null || RigidB2D == null)
        {
            return;
        }

        EnableInputs = true;

        if (changeState)
            stateMachine.TransitionTo("NormalMovement");

        if (GroundCheckComp)
        {
            MagicUtility.RunAfter(this, () => { GroundCheckComp.CheckOnceGrounded(); }, Time.deltaTime);
        }

        RigidB2D.velocity = Vector2.zero;

        ResetGravityInertia();

        ResetSkeletonSlotToSetupPose();
        RemoveAllWind();

        // Disabling and re-enabling the first physics collider makes the physics engine treat it
        // as newly added.
        if (resetPhysicCols && PhysicColComp.Length > 0)
        {
            PhysicColComp[0].enabled = false;
            PhysicColComp[0].enabled = true;
        }

        if (goOutOfTransform)
            GoOutOfTransformation();
    }

    /// <summary>
    /// Starts the transition in only for a player with a transformationManager that is not
    /// transformed and not already transitioning in either direction.
    /// </summary>
    public void GoInTransformation()
    {
        if (GetIsPlayer() && PlayerController && PlayerController.transformationManager &&
            !PlayerController.transformationManager.IsTransformed
            && !PlayerController.transformationManager.IsInTransitionTransform_Out && !PlayerController.transformationManager.IsInTransitionTransform_In)
        {
            PlayerController.transformationManager.EffectiveStartTransitionIN();
        }
    }

    /// <summary>
    /// Mirror of GoInTransformation: starts the transition out only when transformed and not
    /// transitioning.
    /// </summary>
    public void GoOutOfTransformation()
    {
        if (GetIsPlayer() && PlayerController && PlayerController.transformationManager &&
            PlayerController.transformationManager.IsTransformed &&
            !PlayerController.transformationManager.IsInTransitionTransform_Out && !PlayerController.transformationManager.IsInTransitionTransform_In)
        {
            PlayerController.transformationManager.EffectiveStartTransitionOUT();
        }
    }

    /// <summary>
    /// Skips every guard. It starts the out transition with the instant flag, marks it as running,
    /// ends it at once, and returns the manager's first controller. PlayerController and its
    /// transformationManager must exist.
    /// </summary>
    public Custom2DController GoOutOfTransformationInstant()
    {
        PlayerController.transformationManager.EffectiveStartTransitionOUT(null, true);
        PlayerController.transformationManager.IsInTransitionTransform_Out = true;
        PlayerController.transformationManager.EffectiveEndTransitionOUT();

        return PlayerController.transformationManager.Controllers[0];
    }

    /// <summary>
    /// The UI slot follows UniquePlayerPrefabID when the game manager says the UI depends on the
    /// prefab, and playerIdInputs otherwise.
    /// </summary>
    public int GetIdPlayerUI_ID()
    {
        return SingletonMagic<GlobalGameplayManager>.singleton.IsPlayerUIDeterminedByPrefab() ? UniquePlayerPrefabID : playerIdInputs;
    }

    public override void OnScaleChange(Vector3 change)
    {
    }

    /// <summary>
    /// Team 0 is returned when no hardware is found or it is not activated.
    /// </summary>
    public int GetTeam()
    {
        int team = 0;
        HardwareControllerAndInfo hardWare = PlayerNetSpawner.GetHardWareFromPlayer(this);
        if (hardWare != null && hardWare.activated)
            team = hardWare.pvpData.team;

        return team;
    }

    public bool WillControlNpc()
    {
        return stateMachine.IsStateActive("Control") && !Invisible;
    }

    /// <summary>
    /// True in the PowerUp state, and also whenever isTransformation is set, unless the state
    /// machine is PlayerStateMachine_InflatablePig.
    /// </summary>
    public bool IsInPowerUp()
    {
        bool powerUping = stateMachine.IsStateActive("PowerUp");

        if (!powerUping && isTransformation)
        {
            if (!(stateMachine is PlayerStateMachine_InflatablePig))
                powerUping = true;
        }



        return powerUping;
    }

    public bool WallCheckContains(Collider2D col)
    {
        if (WallFrontComp && WallFrontComp.Contains(col))
        {
            return true;
        }

        if (WallBackComp && WallBackComp.Contains(col))
        {
            return true;
        }

        return false;
    }

    public override bool GetIsControllable()
    {
        return isControllable;
    }

    /// <summary>
    /// The 2D offset is cast to Vector3, so z is taken from GetPosition alone.
    /// </summary>
    public Vector3 GetCenterPosition()
    {
        return GetPosition() + (Vector3)VisualCenterOffset;
    }

    /// <summary>
    /// Only the first value recorded for a name is kept and later calls for that name are ignored.
    /// ResetModifiedProperties therefore restores the value from before the first change.
    /// </summary>
    public void AddControllerInitialModifiedPropertyValue(string propertyName, Type propertyType, object propertyValue)
    {
        if (!controllerModifiedProperties.AnyCustom(property => property.Key == propertyName))
        {
            MagicVar magicVar = new MagicVar(propertyType);
            magicVar.SetValue(propertyValue);
            controllerModifiedProperties.Add(new KeyValuePair<string, MagicVar>(propertyName, magicVar));
        }
    }

    /// <summary>
    /// Same first-value-wins recording as the controller list, for properties of Fight2D.
    /// </summary>
    public void AddFightInitialModifiedPropertyValue(string propertyName, Type propertyType, object propertyValue)
    {
        if (!fightModifiedProperties.AnyCustom(property => property.Key == propertyName))
        {
            MagicVar magicVar = new MagicVar(propertyType);
            magicVar.SetValue(propertyValue);
            fightModifiedProperties.Add(new KeyValuePair<string, MagicVar>(propertyName, magicVar));
        }
    }

    /// <summary>
    /// The target type is chosen by is-checks, with AI2DController tested before
    /// PlayerControllerCustom. For each entry not marked IsNone, a public property of that name is
    /// tried first, then a public field; unknown names are skipped. Both lists are cleared even
    /// when no type matched, so those entries are discarded.
    /// </summary>
    protected void ResetModifiedProperties()
    {
        Type classType = null;

        if (this is AI2DController)
        {
            classType = typeof(AI2DController);
        }
        else if (this is PlayerControllerCustom)
        {
            classType = typeof(PlayerControllerCustom);
        }

        if (classType != null)
        {
            for (int i = 0; i < controllerModifiedProperties.Count; i++)
            {
                if (controllerModifiedProperties[i].Value.IsNone)
                    continue;

                string propertyName = controllerModifiedProperties[i].Key;

                PropertyInfo info = classType.GetProperty(propertyName);
                if (info == null)
                {
                    FieldInfo fieldInfo = classType.GetField(propertyName);

                    if (fieldInfo != null)
                    {
                        object value = ProcessField(this, fieldInfo, controllerModifiedProperties[i].Value);
                    }
                }
                else
                {
                    object value = ProcessProperty(this, info, controllerModifiedProperties[i].Value);
                }
            }
        }

        controllerModifiedProperties.Clear();

        classType = null;

        if (Fight2D is PlayerFight)
        {
            classType = typeof(PlayerFight);
        }
        else if (Fight2D is EnemyFight)
        {
            classType = typeof(EnemyFight);
        }

        if (classType != null)
        {
            for (int i = 0; i < fightModifiedProperties.Count; i++)
            {
                if (fightModifiedProperties[i].Value.IsNone)
                    continue;

                string propertyName = fightModifiedProperties[i].Key;

                PropertyInfo info = classType.GetProperty(propertyName);
                if (info == null)
                {
                    FieldInfo fieldInfo = classType.GetField(propertyName);

                    if (fieldInfo != null)
                    {
                        object value = ProcessField(Fight2D, fieldInfo, fightModifiedProperties[i].Value);
                    }
                }
                else
                {
                    object value = ProcessProperty(Fight2D, info, fightModifiedProperties[i].Value);
                }
            }
        }

        fightModifiedProperties.Clear();
    }

    /// <summary>
    /// Writes the new value and returns the previous one. A LayerMask target is rebuilt from
    /// intValue, because GetValue yields a value that cannot be assigned to a LayerMask member.
    /// </summary>
    protected object ProcessProperty(object obj, PropertyInfo info, FsmVar propValue)
    {
        object currentVal = info.GetValue(obj, null);
        object newVal = propValue.GetValue();

        if (info.PropertyType == typeof(LayerMask))
            newVal = (LayerMask)propValue.intValue;

        info.SetValue(obj, newVal, null);

        return currentVal;
    }

    /// <summary>
    /// Field version of the same swap for PlayMaker FsmVar values, with the same LayerMask
    /// conversion.
    /// </summary>
    protected object ProcessField(object obj, FieldInfo info, FsmVar fieldValue)
    {
        object currentVal = info.GetValue(obj);
        object newVal = fieldValue.GetValue();

        if (info.FieldType == typeof(LayerMask))
            newVal = (LayerMask)fieldValue.intValue;

        info.SetValue(obj, newVal);

        return currentVal;
    }

    /// <summary>
    /// MagicVar version used by ResetModifiedProperties; the previous value it returns is not used
    /// there.
    /// </summary>
    protected object ProcessProperty(object obj, PropertyInfo info, MagicVar propValue)
    {
        object currentVal = info.GetValue(obj, null);
        object newVal = propValue.GetValue();

        if (info.PropertyType == typeof(LayerMask))
            newVal = (LayerMask)propValue.intValue;

        info.SetValue(obj, newVal, null);

        return currentVal;
    }

    /// <summary>
    /// Field counterpart for MagicVar values, with the same LayerMask handling.
    /// </summary>
    protected object ProcessField(object obj, FieldInfo info, MagicVar fieldValue)
    {
        object currentVal = info.GetValue(obj);
        object newVal = fieldValue.GetValue();

        if (info.FieldType == typeof(LayerMask))
            newVal = (LayerMask)fieldValue.intValue;

        info.SetValue(obj, newVal);

        return currentVal;
    }
}

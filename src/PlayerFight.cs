/*
 * Handles a player's melee combat and power-up gauge. An attack request first picks an attack set
 * from stick direction and movement state. It then takes the next attack in that set's combo,
 * feeds its values to the animator and controller, and starts timers that re-enable attacking and
 * later reset combo indices. FixedUpdate measures how long the stick is held fully sideways;
 * ChooseAttackSet reads the result as the shouldSlide flag. Online, the owning client sends an RPC
 * so other clients replay the same attack through PerformAttackRPC, optionally after a start
 * delay. Update regenerates the power-up resource, pushes it to the UI, fires full/not-full mana
 * effects on transitions and ends stun recovery.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using static GlobalParam;

/// <summary>
/// Relies on base-class state (CanAttack, CurrentAttack, CurrentAttackIndex,
/// CurrentAnimAttackSetIndex, animator, stunduration) shared with the attack logic below.
/// </summary>
public class PlayerFight : Controller2DFightComponent 
{
    [Header("Player specific")]
	public PlayerAttacksSet[] attackSets;
	/// <summary>
	/// Indexed by controller.CurrentPowerUpIndex in StartPowerUpFx; null slots are skipped by Start
	/// and TurnOffAllPowerUpFx.
	/// </summary>
	public GameObject[] powerUps;
    public bool canAnimationBeInterruptedByHitDuringChargeAttack;
	/// <summary>
	/// Non-null while a combo-reset timer is pending, so ChooseAttackSet reads it as still being
	/// inside a combo window; ResetAttacks sets it back to null when it finishes.
	/// </summary>
	Coroutine lastResetCoroutine;
	/// <summary>
	/// Only the most recent re-enable timer is kept; each new attack stops the old one so only the
	/// latest attack's duration counts.
	/// </summary>
	Coroutine lastReadyForNextAttackCoroutine;
	PlayerControllerCustom controller;
	/// <summary>
	/// Set when an aerial crush is chosen and cleared in Update once grounded or jumping, so one
	/// airborne period yields at most one crush.
	/// </summary>
	bool lastWasCrush = false;

	/// <summary>
	/// Filled through AddLastAttackFX; ClearLastAttackFXs returns the still-active ones to
	/// PrefabPool.
	/// </summary>
	List<GameObject> lastAttackFXs = new List<GameObject>();

	/// <summary>
	/// Upper bound for both regeneration and AddPowerUpPoint; at 1 point per second, an empty gauge
	/// of 100 fills in 100 seconds.
	/// </summary>
	public float maxPowerUpRessource = 100;
	public float powerUpRegenRessourcePerSecond = 1;
	public float powerUpUseRessource = 20;
	public float powerupPointPerDamageDone = 2;
	public float powerupPointPerDamageReceived = 2;

    /// <summary>
    /// Becomes true after the stick has been held fully sideways for movingAttackAfterTime; with a
    /// 0.02 s fixed step and 0.25 s, that takes 13 steps (0.26 s).
    /// </summary>
    bool shouldSlide = false;
    float maxRunSpeedSince = 0.0f;

	/// <summary>
	/// Edge-detection flag, so the full and not-full mana effects each fire once per transition
	/// instead of every frame.
	/// </summary>
	public bool wasFullMana { get; set; }
	public Animator[] powerUpAnimators { get; set; }
	public PlayerAttacksSet currentAttackSet { get; set; }
	/// <summary>
	/// Returns the base CurrentAttack cast to PlayerAttack, or null when there is none.
	/// </summary>
	public PlayerAttack CurrentPlayerAttack { 
		get{ return CurrentAttack == null ? null : (PlayerAttack) CurrentAttack; } 
	}
    /// <summary>
    /// Stays within 0 to 1 because the resource is clamped to the maximum; for example 20 / 100
    /// gives 0.2.
    /// </summary>
    public float CurrentPowerUpRessourceRatio
    {
        get
        {
            return CurrentPowerUpRessource / maxPowerUpRessource;
        }
    }

    public float movingAttackAfterTime = 0.25f;

    /// <summary>
    /// CurrentAttack is given a placeholder PlayerAttack so reads of its duration or bonuses work
    /// before the first real attack; powerUpAnimators runs parallel to powerUps, with null where
    /// the slot is empty.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        CurrentAttack = new PlayerAttack();
        controller = GetComponent<PlayerControllerCustom>();
		powerUpAnimators = new Animator[powerUps.Length];
		for(int i = 0 ; i < powerUps.Length; i++)
		{
			if(powerUps[i])
			{
				powerUpAnimators[i] = powerUps[i].GetComponent<Animator>();
			}
		}
		CurrentPowerUpRessource = 0;
	}
    protected override void Update()
    {
        base.Update();
		// Clamped every frame; for example 99.99 + 0.016 × 1 gives 100, not 100.006.
		CurrentPowerUpRessource = 
			Mathf.Min(maxPowerUpRessource,CurrentPowerUpRessource + (Time.deltaTime * powerUpRegenRessourcePerSecond));

		if(controller.ShouldUpdateUI()) {
            // The bar is left untouched while the player is transformed.
            if (controller.transformationManager == null || !controller.transformationManager.IsTransformed)
            {
                PlayerUI.GetPlayerUI().UpdatePowerUpBar(CurrentPowerUpRessource / maxPowerUpRessource, controller.GetIdPlayerUI_ID());
            }
        }

		if(lastWasCrush)
		{
            if (controller.GetIsGrounded() || controller.IsJumping)
            {
			    lastWasCrush = false;
            }
        }

		//FX Full and Empty Mana
		if (PlayerUI.GetPlayerUI().InfoAlpha > 0)
		{
			if (!wasFullMana)
			{
				if (CurrentPowerUpRessourceRatio >= 1)
				{
					PlayerUI.GetPlayerUI().FullManaFx(controller.GetIdPlayerUI_ID());
					wasFullMana = true;
				}
			}
			else
			{
				if (CurrentPowerUpRessourceRatio < 1)
				{
					PlayerUI.GetPlayerUI().NotFullManaFx(controller.GetIdPlayerUI_ID());
					wasFullMana = false;
				}
			}
		}

		// Counts time only while the last hit was a stun; once it exceeds stunduration the stun
		// flag and timer are cleared and the air-recovery animation is triggered.
		if (stunduration > 0 && controller.LastHitWasStun)
        {
            timeSinceLastHit += Time.deltaTime;
            if (timeSinceLastHit > stunduration)
            {
                controller.LastHitWasStun = false;
                timeSinceLastHit = 0;
                controller.Animator.SetTrigger("Perform_AirRecovery");
            }
		}

	}

	/// <summary>
	/// Forgets the tracked effects without releasing them; ClearLastAttackFXs releases the active
	/// ones first.
	/// </summary>
	public void ResetLastAttackFXs()
	{
		lastAttackFXs.Clear();
	}

	public void ClearLastAttackFXs()
	{
		for(int i = 0 ; i < lastAttackFXs.Count; i++)
		{
			if(lastAttackFXs[i] && lastAttackFXs[i].activeSelf)
				PrefabPool.Release(lastAttackFXs[i], false);
		}
		ResetLastAttackFXs();
	}

	public void AddLastAttackFX(GameObject fx)
	{
		lastAttackFXs.Add(fx);
	}

	public void AddPowerUpPoint(float value)
	{
        // Online, only the owning client changes its gauge, so remote replicas are not modified
        // locally.
        if (!PlayerNetSpawner.isOnline || controller.MyPhotonView.isMine)
        {
            // Clamped at both ends, so a negative value spends points; for example 10 − 20 gives
            // 0.
            CurrentPowerUpRessource = Mathf.Clamp(CurrentPowerUpRessource + value, 0, maxPowerUpRessource);
        }
    }

    public void StartPowerUpFx()
    {
        // Only the upper bound is checked; when in range, the object is shown and the first
        // PowerUpEffect found under it is applied.
        if (controller.CurrentPowerUpIndex < powerUps.Length)
        {
            powerUps[controller.CurrentPowerUpIndex].SetActive(true);

			Transform powerUpTrans = powerUps[controller.CurrentPowerUpIndex].transform;
            PowerUpEffect powerUpEffect = powerUpTrans.GetComponentInChildren<PowerUpEffect>();
            if (powerUpEffect)
                powerUpEffect.ApplyPowerUpEffect();
        }
    }

    public void TurnOffAllPowerUpFx()
    {
		foreach(GameObject powerUp in powerUps)
		{
			if(powerUp) powerUp.SetActive(false);
		}
    }

	/// <summary>
	/// Checks in priority order: fly mode gives set 11, slide gives 12, a grounded running combo
	/// gives 1, airborne gives crush 6 or aerial 4, sideways gives 0, up gives 3, and neutral gives
	/// 0.
	/// </summary>
	void ChooseAttackSet(float horizontal, float vertical)
	{
		bool horizontalMoving = Mathf.Abs(horizontal) >= .9f;
		bool verticalMoving = vertical >= .9f;

		Vector2 stickDirection = new Vector2(horizontal, vertical).normalized;

		// The stick must point mostly down: vertical ≤ −0.5 and a normalized y ≤ −0.85 (within
		// about 32° of straight down); for example (0.3, −0.6) normalizes to y ≈ −0.894 and
		// counts.
		bool crushCondition = vertical <= -.5f && stickDirection.y <= -.85f;

		if (controller.stateMachine.IsStateActive("FlyMode"))
		{
			CurrentAnimAttackSetIndex = 11;
		}
		else if (controller.Slide)
		{
			CurrentAnimAttackSetIndex = 12;
		}
		else 
		{
			// Must reproduce the condition needed to have a long delay with the next attack to activate the combo with pressin X
			if ((controller.IsGrounded && (horizontalMoving || GlobalGameParam.singleton.noNeedDirectionForMoving) ) &&
                ((lastResetCoroutine != null && CurrentAnimAttackSetIndex == 1) ||
				( shouldSlide && (currentAttackSet != null && currentAttackSet.currentAttackIndex == 0 || 
                (lastResetCoroutine == null || CurrentAnimAttackSetIndex != 0)) ) ))
			{
				// Reached when grounded and moving sideways (or the global flag removes that
				// need), and either a pending reset shows set 1 was just used, or shouldSlide
				// holds while the current set is at index 0, no reset is pending, or the last set
				// was not 0.
				CurrentAnimAttackSetIndex = 1;
			}
			else if (!controller.IsGrounded)
			{
				// The crush is taken only when it was not already used in this airborne period;
				// otherwise a second downward press falls back to the aerial set 4.
				if (!lastWasCrush && crushCondition)
				{
					lastWasCrush = true;
					CurrentAnimAttackSetIndex = 6;
				}
				else
				{
					CurrentAnimAttackSetIndex = 4;
				}
			}
			else if (horizontalMoving)
			{
				CurrentAnimAttackSetIndex = 0;
			}
			else if (verticalMoving)
			{
				CurrentAnimAttackSetIndex = 3;
			}
			else
			{
				CurrentAnimAttackSetIndex = 0;
			}
		}
		// If no set has this type, FindAttackSet returns attackSets[0].
		currentAttackSet = FindAttackSet(CurrentAnimAttackSetIndex);
	}

	/// <summary>
	/// Clears the run timer so a re-enabled player does not keep an old slide state.
	/// </summary>
	private void OnEnable()
	{
		maxRunSpeedSince = 0;
		shouldSlide = false;
	}

	protected void FixedUpdate()
	{
        // While paused the input counts as neutral, which resets the run timer.
        float horizontal = PauseManager.IsTimePaused ? 0.0f : controller.inputHandler.data.horizontal;
        bool horizontalMoving = Mathf.Abs(horizontal) >= 0.9f;
        if (horizontalMoving)
        {
            maxRunSpeedSince += Time.fixedDeltaTime;
            if (maxRunSpeedSince >= movingAttackAfterTime)
            {
                shouldSlide = true;
            }
        }
        else
        {
            shouldSlide = false;
            maxRunSpeedSince = 0;
        }
	}
    /// <summary>
    /// Heavy choice order: airborne 10, sideways 8, up 9, down 13 when heavy down attacks are
    /// enabled (else 8), neutral 8; sideways wins over down, so (1, −1) gives 8.
    /// </summary>
    void ChooseHeavyAttackSet(float horizontal, float vertical)
    {
        bool horizontalMoving = Mathf.Abs(horizontal) >= 0.9f;
        bool verticalMoving = vertical >= 0.9f;
        bool verticalMovingDown = vertical <= -.75f;

        if (!controller.IsGrounded)
        {
            CurrentAnimAttackSetIndex = 10;
        }
        else if (horizontalMoving)
        {
            CurrentAnimAttackSetIndex = 8;
        }
        else if (verticalMoving)
        {
            CurrentAnimAttackSetIndex = 9;
        }
        else if (verticalMovingDown)
        {
            if (GlobalGameParam.singleton.heavyDownAttacksAvailable)
                CurrentAnimAttackSetIndex = 13;
            else
                CurrentAnimAttackSetIndex = 8;
        }
        else
        {
            CurrentAnimAttackSetIndex = 8;
        }
        
		currentAttackSet = FindAttackSet(CurrentAnimAttackSetIndex);
	}

	/// <summary>
	/// Returns the first set whose type matches the index, falls back to the first set, and returns
	/// null only when the array is empty.
	/// </summary>
	PlayerAttacksSet FindAttackSet(int attackSetIndex)
	{
		foreach(PlayerAttacksSet attackSet in attackSets)
		{
            if ((int)attackSet.type == attackSetIndex)
            {
                return attackSet;
            }
        }
        return attackSets.Length > 0 ? attackSets[0] : null;
	}

	/// <summary>
	/// Returns true once an attack has been started or scheduled. noY zeroes vertical input, so the
	/// set choice ignores up and down. Players of the Child subtype never attack.
	/// </summary>
	public bool PerformAttack(bool skipAttackState = false, bool heavyAttack = false, bool noY = false)
	{ 
		if (attackSets.Length <= 0) return false;
        if (CanAttack && controller.IsAbilityAvailable(AbilityType.Attack))
        {
            if (!heavyAttack || controller.IsAbilityAvailable(AbilityType.HeavyAttack))
            {
                if (PlayerNetSpawner.GetHardWareFromPlayer(controller).playerSubTypeIndex != PlayerSubType.Child)
                {
                    float horizontal = PauseManager.IsTimePaused ? 0.0f : controller.inputHandler.data.horizontal;
                    float vertical = PauseManager.IsTimePaused || noY ? 0.0f : controller.inputHandler.data.vertical;

                    // Kept so a change of set can be detected after the choice below.
                    PlayerAttacksSet previousSet = currentAttackSet;
                    if (heavyAttack)
                    {
                        ChooseHeavyAttackSet(horizontal, vertical);
                    }
                    else
                    {
                        ChooseAttackSet(horizontal, vertical);
                    }

                    // On a set change, the combo resumes from the new set's stored index; staying
                    // in the same set keeps CurrentAttackIndex, which the previous attack already
                    // advanced.
                    if (previousSet != currentAttackSet)
                    {
                        CurrentAttackIndex = currentAttackSet.currentAttackIndex;
                    }

                    EffectivePerformAttack(horizontal, skipAttackState);
                    return true;
                }
            }
        }
        return false;
    }

    public bool CanPerformHeavyAttack()
    {
		// If charged attacks are enabled, a grounded neutral press returns false; sideways, up,
		// down or airborne presses return true.
		return controller.inputHandler.GetInputValue(InputType.heavyAttack, DisabledType.none) &&
            !PauseManager.IsTimePaused && controller.PVPCanMoveHit
				&& (!GlobalGameParam.singleton.chargedAttackAvailable ||  //No charged attack Condition
				Mathf.Abs(controller.inputHandler.data.horizontal) >= 0.9f || controller.inputHandler.data.vertical <= -0.75f || //Horizontal Move or Down Attack (no down attack for aerial)
				controller.inputHandler.data.vertical >= 0.9f || !controller.IsGrounded //Vertical Move or Aerial
				);
    }

    /// <summary>
    /// Always starts set 5 at its first attack, whatever combo state was pending.
    /// </summary>
    public void PerformSpecialAttack()
    {
        if (CanAttack && controller.IsAbilityAvailable(AbilityType.SpecialAttack))
        {
            float horizontal = PauseManager.IsTimePaused ? 0.0f : controller.inputHandler.data.horizontal;

            CurrentAttackIndex = 0;
            CurrentAnimAttackSetIndex = 5;
			currentAttackSet = FindAttackSet(CurrentAnimAttackSetIndex);

            EffectivePerformAttack(horizontal);
        }
    }
    /// <summary>
    /// Skips the CanAttack and ability checks and acts through controller.FightP instead of this
    /// instance directly.
    /// </summary>
    public void ForceAttack(int attackIndex, int attackSetIndex)
    {
        float horizontal = PauseManager.IsTimePaused ? 0.0f : controller.inputHandler.data.horizontal;

        controller.FightP.CurrentAttackIndex = attackIndex;
        controller.FightP.CurrentAnimAttackSetIndex = attackSetIndex;
        controller.FightP.currentAttackSet = controller.FightP.FindAttackSet(controller.FightP.CurrentAnimAttackSetIndex);

        controller.FightP.EffectivePerformAttack(horizontal);
    }
    
    /// <summary>
    /// Does the same work as the immediate path after waiting attackStartDelay; CanAttack was
    /// already cleared by the caller, so presses are blocked during the wait.
    /// </summary>
    IEnumerator DelayedEffectivePerformAttack(float horizontal, bool skipAttackState = false)
    {
        yield return new WaitForSeconds(GlobalNetworkParam.instance.attackStartDelay);

        CanAttack = false;

        rigidBod2D.velocity.Set(0.0f, 0.0f);
        Controller2D.Ejected = false;

        int attacksLenght = currentAttackSet.GetAttacks(Controller2D).Length;

        // Wraps an index carried over from another set; for example index 5 in a 3-attack set
        // becomes 2.
        CurrentAttackIndex = CurrentAttackIndex % attacksLenght;
        PlayerAttack chosenAttack = currentAttackSet.GetAttacks(Controller2D)[CurrentAttackIndex];
        CurrentAttack = chosenAttack;

        animator.SetFloat("AttackSet_Index", (float)CurrentAnimAttackSetIndex);
        animator.SetFloat("AttackDirectionIndex", -10.0f);
        animator.SetFloat("AttackIndex", CurrentAttackIndex);
        animator.SetFloat("DirectionChoosableAttackIndex", -1.0f);
        currentForceValue = chosenAttack.ForceApplied;
        currentStunValue = chosenAttack.stunValue;
        controller.Animator.SetTrigger("PerformAttack");
        CurrentAttackValue = chosenAttack.damageValue;
        controller.CurrentXAnimMovementRatio = chosenAttack.movementRatioX + UnityEngine.Random.Range(0.0f, CurrentAttack.movementRatioXRandomBonus);
        controller.CurrentYAnimMovementRatio = chosenAttack.movementRatioY + UnityEngine.Random.Range(0.0f, CurrentAttack.movementRatioYRandomBonus);
        controller.SetCanFlipCharacter(true);
        if ((horizontal < -controller.minHorizontalChangeSide && controller.GetSpriteDirection() > 0.0f)
            || (horizontal > controller.minHorizontalChangeSide && controller.GetSpriteDirection() < 0.0f))
        {
            controller.FlipCharacter(false);
        }
        controller.SetCanFlipCharacter(false);
        controller.CanPerformUturn = false;
        controller.Animator.ResetTrigger("Uturn");

        if (lastReadyForNextAttackCoroutine != null)
        {
            StopCoroutine(lastReadyForNextAttackCoroutine);
        }
        lastReadyForNextAttackCoroutine = StartCoroutine(ReadyForNextAttack(CurrentAttack.duration));

        if (lastResetCoroutine != null)
        {
            StopCoroutine(lastResetCoroutine);
        }
        lastResetCoroutine = StartCoroutine(ResetAttacks());
        // Advances the combo for the next press; for example 2 of 3 wraps to 0.
        CurrentAttackIndex = (CurrentAttackIndex + 1) % attacksLenght;
        if (currentAttackSet != null && currentAttackSet.lastResetCoroutine != null)
        {
            StopCoroutine(currentAttackSet.lastResetCoroutine);
        }
        currentAttackSet.lastResetCoroutine = StartCoroutine(ResetAttackSet(currentAttackSet));
        currentAttackSet.currentAttackIndex = CurrentAttackIndex;

        controller.UnFreezeAnimation();
        if (!skipAttackState)
        {
            controller.stateMachine.TransitionTo("Attack");
        }
        else // In this case, we have to disable a collider manually at then end, because Collider off is never called by anything
        {
            StartCoroutine(DisableColliderAtEndOfAttackAnim());
        }
    }
    /// <summary>
    /// Online, the owner first sends the RPC to other clients; with a positive start delay, the
    /// local play is deferred to a coroutine and this method returns. Offline the attack plays
    /// immediately.
    /// </summary>
    void EffectivePerformAttack(float horizontal, bool skipAttackState = false)
    {
        if (PlayerNetSpawner.isOnline && Controller2D.MyPhotonView.isMine)
        {
            // Sends the set type, the combo index before wrapping and the horizontal input, so
            // receivers pick the same attack and facing.
            Controller2D.MyPhotonView.RPC("PerformAttackRPC", PhotonTargets.Others, currentAttackSet.type, CurrentAttackIndex, horizontal);
            if (GlobalNetworkParam.instance.attackStartDelay > 0.0f)
            {
                CanAttack = false;
                StartCoroutine(DelayedEffectivePerformAttack(horizontal, skipAttackState));
                return;
            }
        }
        CanAttack = false;

        Controller2D.Ejected = false;

        int attacksLenght = currentAttackSet.GetAttacks(Controller2D).Length;

        // Wraps an index carried over from another set; for example index 5 in a 3-attack set
        // becomes 2.
        CurrentAttackIndex = CurrentAttackIndex % attacksLenght;
        PlayerAttack chosenAttack = currentAttackSet.GetAttacks(Controller2D)[CurrentAttackIndex];
        CurrentAttack = chosenAttack;


        // A direction index of −10 and a direction-choosable index of −1 are always written for
        // these attacks.
        animator.SetFloat("AttackSet_Index", (float)CurrentAnimAttackSetIndex);
		animator.SetFloat("AttackDirectionIndex", -10.0f);
		animator.SetFloat("AttackIndex", CurrentAttackIndex);
		animator.SetFloat("DirectionChoosableAttackIndex", -1.0f);
		currentForceValue = chosenAttack.ForceApplied;
        currentStunValue = chosenAttack.stunValue;
        controller.Animator.SetTrigger("PerformAttack");
		CurrentAttackValue = chosenAttack.damageValue;
        controller.CurrentXAnimMovementRatio = chosenAttack.movementRatioX + UnityEngine.Random.Range(0.0f, CurrentAttack.movementRatioXRandomBonus);
        controller.CurrentYAnimMovementRatio = chosenAttack.movementRatioY + UnityEngine.Random.Range(0.0f, CurrentAttack.movementRatioYRandomBonus);
        controller.SetCanFlipCharacter(true);
        // Flips only when the stick points past minHorizontalChangeSide against the current
        // facing; flipping is then locked for the rest of the attack.
        if( (horizontal < -controller.minHorizontalChangeSide && controller.GetSpriteDirection() > 0)
            || (horizontal > controller.minHorizontalChangeSide && controller.GetSpriteDirection() < 0))
        {
            controller.FlipCharacter(false);
        }
        controller.SetCanFlipCharacter(false);
        controller.CanPerformUturn = false;
        controller.Animator.ResetTrigger("Uturn");

        if( lastReadyForNextAttackCoroutine != null) 
		{
			StopCoroutine(lastReadyForNextAttackCoroutine);
		}
		// Attacking is re-enabled after the chosen attack's duration.
		lastReadyForNextAttackCoroutine = StartCoroutine(ReadyForNextAttack(CurrentAttack.duration));

		if( lastResetCoroutine != null) 
		{
			StopCoroutine(lastResetCoroutine);
		}
		// Restarted on every attack, so the combo survives as long as each press lands within
		// duration + timeBeforeResetCombo of the previous one.
		lastResetCoroutine = StartCoroutine(ResetAttacks());
		CurrentAttackIndex = (CurrentAttackIndex+1)%attacksLenght;
		if(currentAttackSet != null && currentAttackSet.lastResetCoroutine != null)
		{
			StopCoroutine(currentAttackSet.lastResetCoroutine);
		}
		// Each set also has its own reset timer, based on its own timeBeforeResetCombo.
		currentAttackSet.lastResetCoroutine = StartCoroutine(ResetAttackSet(currentAttackSet));
		currentAttackSet.currentAttackIndex = CurrentAttackIndex;

        controller.UnFreezeAnimation();

        // With skipAttackState no state transition happens, so the coroutine below ends the
        // collider and flip lock.
        if (!skipAttackState)
		{
			controller.stateMachine.TransitionTo("Attack");
		}
        else // In this case, we have to disable a collider manually at then end, because Collider off is never called by anything
        {
            StartCoroutine(DisableColliderAtEndOfAttackAnim());
        }
    }

    IEnumerator DisableColliderAtEndOfAttackAnim()
    {
        // Wait at least 1 frame, to ensure that test on TAG Attack is correct !
        yield return null;
        // Four frames are waited so the animator has entered the attack state before its tag is
        // polled; otherwise the loop could exit at once.
        yield return null;
        yield return null;
        yield return null;

        while (controller.CurrentStateInfo.IsTag("Attack"))
        {
            yield return null;
        }

        // Runs once the animator leaves Attack-tagged states, then unlocks U-turns and flipping.
        AttackColliderOff();
        controller.CanPerformUturn = true;
        controller.SetCanFlipCharacter(true);
    }
    [PunRPC]
	public void PerformAttackRPC(int attackSetType, int attackIndex, float horizontal)
	{
        rigidBod2D.velocity.Set(0.0f, 0.0f);
        Controller2D.Ejected = false;

        currentAttackSet = FindAttackSet(attackSetType);

        int attackLength = currentAttackSet.GetAttacks(Controller2D).Length;

        CurrentAttackIndex = attackIndex % attackLength;
        PlayerAttack chosenAttack = currentAttackSet.GetAttacks(Controller2D)[CurrentAttackIndex];
        CurrentAttack = chosenAttack;

        animator.SetFloat("AttackSet_Index", (float)attackSetType);
        animator.SetFloat("AttackDirectionIndex", -10.0f);
        animator.SetFloat("AttackIndex", CurrentAttackIndex);
        animator.SetFloat("DirectionChoosableAttackIndex", -1.0f);
        currentForceValue = chosenAttack.ForceApplied;
        currentStunValue = chosenAttack.stunValue;
        controller.Animator.SetTrigger("PerformAttack");
        CurrentAttackValue = chosenAttack.damageValue;
        controller.CurrentXAnimMovementRatio = chosenAttack.movementRatioX + UnityEngine.Random.Range(0.0f, CurrentAttack.movementRatioXRandomBonus);
        controller.CurrentYAnimMovementRatio = chosenAttack.movementRatioY + UnityEngine.Random.Range(0.0f, CurrentAttack.movementRatioYRandomBonus);
        controller.SetCanFlipCharacter(true);
        if ((horizontal < -controller.minHorizontalChangeSide && controller.GetSpriteDirection() > 0.0f)
            || (horizontal > controller.minHorizontalChangeSide && controller.GetSpriteDirection() < 0.0f))
        {
            controller.FlipCharacter(false);
        }
        controller.SetCanFlipCharacter(false);
		// Advances the replica's index the same way as the local path, e.g. 2 of 3 wraps to 0.
		CurrentAttackIndex = (CurrentAttackIndex+1)%attackLength;
        controller.UnFreezeAnimation();
        controller.stateMachine.TransitionTo("Attack");
    }

	IEnumerator ResetAttacks()
	{
        // The wait length is computed when the coroutine starts, from the attack current at that
        // time.
        yield return new WaitForSeconds(GlobalGameParam.singleton.timeBeforeResetCombo + CurrentAttack.duration);
        EffectiveResetAttacks();
        // Cleared so ChooseAttackSet sees that no combo window is open.
        lastResetCoroutine = null;
    }

	IEnumerator ResetAttackSet(PlayerAttacksSet attackset)
	{
		// Uses the set's own delay plus the current attack's duration, computed when the coroutine
		// starts.
		yield return new WaitForSeconds(attackset.timeBeforeResetCombo + CurrentAttack.duration);
        EffectiveResetAttackSet(attackset);
	}

    /// <summary>
    /// Zeroes every combo index and stops the per-set timers. Movement ratios go back to 1 unless
    /// animation events are overriding forces.
    /// </summary>
    public void EffectiveResetAttacks()
    {
        CurrentAttackIndex = 0;
        if (!controller.AnimationEventHandler.OverrideForces())
        {
            controller.CurrentXAnimMovementRatio = 1.0f;
            controller.CurrentYAnimMovementRatio = 1.0f;
        }
        foreach (PlayerAttacksSet attackset in attackSets)
        {
            attackset.currentAttackIndex = 0;
            if (attackset.lastResetCoroutine != null)
            {
                StopCoroutine(attackset.lastResetCoroutine);
            }
        }
        controller.SetCanFlipCharacter(true);

        if(lastResetCoroutine != null) StopCoroutine(lastResetCoroutine);
    }

    public void EffectiveResetAttackSet(PlayerAttacksSet attackset)
    {
        attackset.currentAttackIndex = 0;
        if (attackset.lastResetCoroutine != null)
        {
            StopCoroutine(attackset.lastResetCoroutine);
        }
    }

    IEnumerator ReadyForNextAttack(float time)
	{
		yield return new WaitForSeconds(time);
        EffectiveReadyForNextAttack();
    }

    /// <summary>
    /// Callable from outside to allow the next attack early; passing false leaves character
    /// flipping locked.
    /// </summary>
    public void EffectiveReadyForNextAttack(bool setCanFlipCharacter = true)
    {
        CanAttack = true;
        if (setCanFlipCharacter)
            controller.SetCanFlipCharacter(true);
        if (lastReadyForNextAttackCoroutine != null) StopCoroutine(lastReadyForNextAttackCoroutine);
    }

    /// <summary>
    /// Re-enables the damage receiver through the controller.
    /// </summary>
    public void ResetPlayerFightColliderReceiver()
    {
        controller.ActivateDamageReceiver();
    }
}

/// <summary>
/// Plain data for a trajectory: a base direction, a target that can be overridden, an option to
/// zero z and a starting force factor.
/// </summary>
public class TrajectoryParam
{
    public Vector2 baseTrajectory;
    public Vector3 target;
    public bool setZToZero;
    public bool overrideTarget;
    public float initialForceFactor;
}

[System.Serializable]
public class ZCondition
{
    public bool active = false;
    public float minZOther = -5;
    public float maxZOther = 5;

    public bool CheckZOfOther(Collider2D toTest)
    {
        if (!active)
            return true;
        return toTest.transform.position.z > minZOther && toTest.transform.position.z < maxZOther;
    }
}

/*
 * Holds an enemy's attack data, chooses which attack it performs, and pushes that attack's damage,
 * force, stun and movement ratios to the fight state and the animator. ChooseAttack finds the
 * attack set whose type matches a number. It then either picks an attack at random or steps a
 * combo index, and a coroutine puts that index back to 0 after the attack's duration plus a global
 * delay. When the character is driven by input, ControlledAttacksCheck turns stick and button
 * input into state-machine transitions. SpawnProjectile places, aims and assigns sides to the
 * current attack's projectile, and the ally helpers pass a controlled character's shots and loop
 * attacks on to allied enemies when special rules allow. Start caches the controller, the size
 * category and the per-category lists, and FixedUpdate refetches any list that is still null.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Magic.Helpers;
using VelveTec;

public class EnemyFight : Controller2DFightComponent
{
    #region data
    /// <summary>
    /// Read by ControlledAttacksCheck: the controlled defend transition happens only while this is
    /// true.
    /// </summary>
    public bool CanDefend { get; set; } = true;

    /// <summary>
    /// Rolled once in Start between minAttackCooldown and maxAttackCooldown, so with the defaults 1
    /// and 3 each instance gets its own value from 1 to 3; hidden and not serialized, so it is
    /// never saved with the prefab.
    /// </summary>
    [HideInInspector]
    [NonSerialized]
    public float attackWaitTime;

    /// <summary>
    /// Added to the "Bone_Projectile" bone position to get the point where SpawnProjectile creates
    /// projectiles.
    /// </summary>
    public Vector3 projectileSpawnOffset = Vector3.zero;

    /// <summary>
    /// Selects the EnemySizeCategory, fight zones and enemy lists that Start and FixedUpdate fetch
    /// from EnemiesManager.
    /// </summary>
    [Header("Enemy values")]
    public EnemySizeType enemySizeType = EnemySizeType.average;

    /// <summary>
    /// FormerlySerializedAs lets values saved under the old field name load into this field.
    /// </summary>
    [FormerlySerializedAs("visibilityDistanceX")]
    public float visibilityOtherEnemiesDistanceX = 10f;

    [Header("Range")]
    public float attackRangeFactor = 1f;

    /// <summary>
    /// Negative (the default -1) keeps the category's rangeX; zero or more is written into the
    /// fetched category's rangeX in Start, e.g. 4 makes rangeX 4.
    /// </summary>
    public float overrideRange = -1f;
    public float maxYRange = 5f;
    /// <summary>
    /// Added to the aim point's y when SpawnProjectile builds a trajectory, and subtracted again
    /// when an override trajectory supplies the target.
    /// </summary>
    public float upOffsetForProjectileTarget = 5f;

    /// <summary>
    /// Searched by GetAttackSetFromType, which compares each set's type as an int with the
    /// requested number; the first match wins.
    /// </summary>
    [Header("Attacks")]
    public EnemyAttacksSet[] attackSets;


    public bool canAttackInTheAir;
    public bool canAttackWhileInHitAnim;

    /// <summary>
    /// Bounds for the random attackWaitTime rolled in Start.
    /// </summary>
    [Header("Can Attack")]
    public float minAttackCooldown = 1f;
    public float maxAttackCooldown = 3f;
    public float loopAttackRange = 25f;
    public float chargeAttackRange = 25f;

    [Header("Specific Attacks")]
    [Range(0f, 1f)]
    public float loopAttackChance = 0f;
    [Range(0f, 1f)]
    public float chargeAttackChance = 0f;

    /// <summary>
    /// In ControlledAttacksCheck only the sign matters: any value above zero enables the controlled
    /// defend input.
    /// </summary>
    [Range(0, 1)]
    public float randomlyDefend = 0f;

    public bool canDefendInTheAir = false;


    [Range(0, 1)]
    public float randomlyDash = 0f;
    [Range(0, 1)]
    public float randomlyJumpOnHit = 0f;
    public int jumpIndexLeft = 0;
    public int jumpIndexRight = 0;

    [Range(0f, 1f)]
    public float randomlyCounterAttackOnHit = 0f;
    public bool counterAttackOnlyFromBack = false;
    public int counterAttackIndex = 0;
    public EnemyAttackSetType counterAttackType = 0;

    [Header("Defend/Dash/Jump/counterAttack")]
    [Range(0, 1)]
    public float ratioRandomSpecialMoveIfInAttack = 1f;
    public bool dashGoOppositeOfPlayer = true;
    /// <summary>
    /// Name of the state entered when the special attack input fires in ControlledAttacksCheck.
    /// </summary>
    public string specialAttackStateName = "Attack";
    /// <summary>
    /// Passed as randomChoose for the up, down, lateral and melee controlled attacks when
    /// noFlipAttackType is off.
    /// </summary>
    public bool attackIndexRandom = true;

    [Header("Special Behaviors")]
    public SpecialBehaviors specialBehaviors;



    [Header("On Hit")]
    public float rotationOnHit = 0f;
    public float rotationOnHitRandomBonus = 0f;
    public float rotationOnHitDuration = 0.25f;



    /// <summary>
    /// Set by GenerateRandomXValue, and passed to VisibilityUtility.GetBestFightZone when a
    /// grounded enemy standing on a platform mover picks who to aim a projectile at.
    /// </summary>
    private float randomXValue;

    private EnemiesManager enemiesManager;
    private EnemySizeCategory enemySizeCategory;
    /// <summary>
    /// Changed only by StartFight and StopFight.
    /// </summary>
    private bool isInFight;
    internal bool imAmInFightZone;

    private FightZone currentFightZoneTarget;
    private FightZone[] allFightZones;
    private List<UnityEngine.GameObject> allEnemies;

    private List<EnemyFight> allEnemiesFightComp;

    /// <summary>
    /// Length of the aim vector used when an explicit direction is given or no face target fits:
    /// direction (1,0) from a bone at (2,3) aims at (17,3).
    /// </summary>
    private const float DEFAULT_TARGET_DISTANCE = 15f;
    #endregion

    /// <summary>
    /// Assigned in Start from the same GameObject; it stays null before Start, and every attack
    /// method here depends on it.
    /// </summary>
    public AI2DController controller { get; set; }

    [Header("Controlled specific")]
    public bool canSpecialAttackInAir;
    /// <summary>
    /// When true, lateral and neutral controlled attacks pick between two sets (Right/Left,
    /// Melee/Melee2) by facing sign instead of using a single set.
    /// </summary>
    public bool noFlipAttackType;

    /// <summary>
    /// Lets controlled normal and heavy attacks fire while airborne.
    /// </summary>
    public bool canControlledAttackInAir;

    public bool nextAttackInstant { get; set; }

    /// <summary>
    /// A direct cast, so it throws InvalidCastException if CurrentAttack holds something other than
    /// an EnemyAttack; Start assigns an EnemyAttack so it works before the first choice.
    /// </summary>
    public EnemyAttack CurrentEnemyAttack
    {
        get { return (EnemyAttack)CurrentAttack; }
    }

    protected bool canChooseToAttack = true;

    public bool CanChooseToAttack
    {
        get { return canChooseToAttack; }
        set { canChooseToAttack = value; }
    }

    /// <summary>
    /// Used up by the next SpawnProjectile: that projectile takes this trajectory and the property
    /// is set back to null, so it affects one projectile only.
    /// </summary>
    public TrajectoryParam OverrideNextProjectileDir { get; set; }
    /// <summary>
    /// Set when a controlled character's ForceDirectionChooseAlly turns this ally, so later calls
    /// skip it; cleared in Update after the base update.
    /// </summary>
    public bool allyChoosedDirectionThisFrame { get; set; }

    #region unity_methods
    /// <summary>
    /// base.Start runs first so the inherited fight state exists before the fields below are set
    /// up.
    /// </summary>
    protected override void Start()
    {
        base.Start();

        // A blank EnemyAttack keeps CurrentEnemyAttack and its field reads working before any
        // attack is chosen.
        CurrentAttack = new EnemyAttack();

        controller = gameObject.GetComponent<AI2DController>();

        enemiesManager = SingletonMagic<EnemiesManager>.singleton;

        enemySizeCategory = enemiesManager.GetEnemySizeCategory(enemySizeType);
        // Applies overrideRange by writing into the category object that the manager returned.
        enemySizeCategory.rangeX = (overrideRange >= 0) ? overrideRange : enemySizeCategory.rangeX;


        currentFightZoneTarget = null;

        attackWaitTime = UnityEngine.Random.Range(minAttackCooldown, maxAttackCooldown);

        allFightZones = enemiesManager.GetFightZonePerCategory(enemySizeType);

        allEnemies = enemiesManager.GetEnemiesPerCategory(enemySizeType);
        allEnemiesFightComp = enemiesManager.GetEnemiesFightCompPerCategory(enemySizeType);
    }


    /// <summary>
    /// Retries the per-category lookups every physics step until the manager returns lists; does
    /// nothing while no EnemiesManager exists.
    /// </summary>
    void FixedUpdate()
    {
        if (!enemiesManager)
            return;

        if (allFightZones == null)
            allFightZones = enemiesManager.GetFightZonePerCategory(enemySizeType);

        if (allEnemiesFightComp == null)
            allEnemiesFightComp = enemiesManager.GetEnemiesFightCompPerCategory(enemySizeType);

        if (allEnemies == null)
            allEnemies = enemiesManager.GetEnemiesPerCategory(enemySizeType);
    }

    /// <summary>
    /// The ally-direction flag is cleared after the base update so a new round of redirection can
    /// start.
    /// </summary>
    protected override void Update()
    {
        base.Update();
        UpdateStunnableState();
        allyChoosedDirectionThisFrame = false;
    }
    #endregion

    #region attacks
    /// <summary>
    /// An attacksetIndexParam of -1 means set 0. An index of -1 or less picks the attack
    /// automatically: at random through RandomGetNextAttackWithChance, or in combo order through
    /// GetAttackAndSetNextAttack. Any other index is used as given and stored as
    /// CurrentAttackIndex. The chosen set's attacks[index] then becomes CurrentAttack and its
    /// values are copied to the fight state and animator.
    /// </summary>
    public void ChooseAttack(int index = -1, int attacksetIndexParam = -1, bool random = true)
    {
        int attacksetIndex = (attacksetIndexParam != -1 ? attacksetIndexParam : 0);
        var attackSet = GetAttackSetFromType(attacksetIndex);
        if (index <= -1)
        {
            if (random)
            {
                index = RandomGetNextAttackWithChance(attacksetIndex, attackSet);
                CurrentAttackIndex = index;
            }
            else
            {
                // Switching to a set of another type restarts the combo at its first attack.
                if (lastSet != attackSet.type)
                    CurrentAttackIndex = 0;
                index = GetAttackAndSetNextAttack(attacksetIndex);
            }
        }
        else
        {
            CurrentAttackIndex = index;
        }
        // The animator gets both the set number and the attack index as floats, so its transitions
        // can branch on them.
        controller.Animator.SetFloat("AttackSet_Index", (float)attacksetIndex);
        controller.Animator.SetFloat("AttackIndex", (float)index);

        var attackSet2 = GetAttackSetFromType(attacksetIndex);
        CurrentAttack = attackSet2.attacks[index];
        CurrentAttackValue = CurrentAttack.damageValue;
        currentForceValue = CurrentAttack.ForceApplied;
        currentStunValue = CurrentAttack.stunValue;
        CurrentAnimAttackSetIndex = attacksetIndex;
        // The movement ratio gets a random bonus on top of the base: movementRatioX 1 with a bonus
        // of 0.5 gives a value from 1 to 1.5.
        float randomRatioX = UnityEngine.Random.Range(0f, CurrentAttack.movementRatioXRandomBonus);
        float randomRatioY = UnityEngine.Random.Range(0f, CurrentAttack.movementRatioYRandomBonus);
        controller.CurrentXAnimMovementRatio = CurrentAttack.movementRatioX + randomRatioX;
        controller.CurrentYAnimMovementRatio = CurrentAttack.movementRatioY + randomRatioY;
        // Recorded last so the next non-random call can tell whether the set changed.
        lastSet = attackSet.type;
    }

    /// <summary>
    /// Returns the current combo index and advances it with wraparound, so with 3 attacks the calls
    /// return 0, 1, 2, 0. Each call restarts the reset coroutine, so the combo goes back to 0 if no
    /// next attack comes within this attack's duration plus timeBeforeResetCombo.
    /// </summary>
    private int GetAttackAndSetNextAttack(int attacksetIndex)
    {
        int attackIndex;
        var curAttackSet = GetAttackSetFromType(attacksetIndex);
        attackIndex = CurrentAttackIndex;

        CurrentAttackIndex = (CurrentAttackIndex + 1) % curAttackSet.attacks.Count();

        if (lastResetCoroutine != null)
        {
            StopCoroutine(lastResetCoroutine);
        }
        lastResetCoroutine = StartCoroutine(ResetAttacks(curAttackSet.attacks[attackIndex].duration));

        return (attackIndex);
    }

    /// <summary>
    /// Considers every attack in the set, with no chance filter.
    /// </summary>
    private int RandomGetNextAttack(int attacksetIndex, EnemyAttacksSet attacksetFromIndex)
    {
        return RandomGetNextAttack(attacksetIndex, attacksetFromIndex.attacks, false);
    }

    /// <summary>
    /// When the previous attack came from this same set and the set has more than one attack, it
    /// builds a candidate list (only attacks with a positive chance ratio when onlyChance is set).
    /// It removes CurrentAttackIndex so the same attack does not repeat. Example: chances 0, 0.5,
    /// 0.3, current index 1, onlyChance: candidates {1,2}, minus 1, leaves 2. In any other case the
    /// pick is uniform over the whole set.
    /// </summary>
    private int RandomGetNextAttack(int attacksetIndex, EnemyAttack[] attacks, bool onlyChance)
    {
        int attackIndex;


        if (CurrentAnimAttackSetIndex == attacksetIndex)
        {
            var attackSet = GetAttackSetFromType(attacksetIndex);
            var attackSetCount = attackSet.attacks.Length;
            // With one attack there is nothing to vary, so the uniform pick always returns 0.
            if (attackSetCount <= 1)
            {
                attackIndex = UnityEngine.Random.Range(0, attacks.Length);
            }
            else
            {
                // The shared buffer is cleared before each use, so leftovers from the last pick
                // are never candidates.
                possibleIndexes.Clear();
                for (int i = 0; i < attacks.Length; i++)
                {
                    if (!onlyChance || attacks[i].chanceToHappenRatio > 0)
                        possibleIndexes.Add(i);
                }
                possibleIndexes.Remove(CurrentAttackIndex);
                attackIndex = possibleIndexes[UnityEngine.Random.Range(0, possibleIndexes.Count)];
            }
        }
        else
        {
            // After a change of set no repeat avoidance is needed, so any attack of the new set
            // can come up.
            attackIndex = UnityEngine.Random.Range(0, GetAttackSetFromType(attacksetIndex).attacks.Length);
        }

        return (attackIndex);
    }

    /// <summary>
    /// If any attack has a positive chanceToHappenRatio, only those attacks are candidates; the
    /// ratio's size plays no part in the pick.
    /// </summary>
    private int RandomGetNextAttackWithChance(int attacksetIndex, EnemyAttacksSet attacksetFromIndex)
    {
        bool onlyChance = false;
        for (int i = 0; i < attacksetFromIndex.attacks.Length; i++)
        {
            if (attacksetFromIndex.attacks[i].chanceToHappenRatio > 0)
            {
                onlyChance = true;
                break;
            }
        }
        if (onlyChance)
        {
            return (RandomGetNextAttack(attacksetIndex, attacksetFromIndex.attacks, true));
        }
        else
        {
            return (RandomGetNextAttack(attacksetIndex, attacksetFromIndex));
        }
    }

    /// <summary>
    /// Returns null when no set has the requested type; the controlled checks test for that before
    /// reading attacks.
    /// </summary>
    public EnemyAttacksSet GetAttackSetFromType(int wantedType)
    {
        for (int i = 0; i < attackSets.Length; i++)
        {
            if ((int)attackSets[i].type == wantedType)
            {
                return attackSets[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Attacks kept outside attackSets: ChooseSpecialAttack reads specialAttackSet and
    /// ChooseLoopAttack reads loopAttack.
    /// </summary>
    public EnemyAttacksSet specialAttackSet;
    public EnemyAttack loopAttack;

    /// <summary>
    /// Does nothing when the special set is empty. An index of -1 picks one at random. The
    /// animator's set number is fixed at 2, and the combo index and lastSet are left alone.
    /// </summary>
    public void ChooseSpecialAttack(int index = -1)
    {
        if (specialAttackSet.attacks.Length > 0)
        {
            index = (index == -1 ? UnityEngine.Random.Range(0, specialAttackSet.attacks.Length) : index);

            controller.Animator.SetFloat("AttackSet_Index", 2f);
            controller.Animator.SetFloat("AttackIndex", (float)index);

            CurrentAttack = specialAttackSet.attacks[index];
            CurrentAttackValue = CurrentAttack.damageValue;
            currentForceValue = CurrentAttack.ForceApplied;
            currentStunValue = CurrentAttack.stunValue;
            controller.CurrentXAnimMovementRatio = CurrentAttack.movementRatioX + UnityEngine.Random.Range(0f, CurrentAttack.movementRatioXRandomBonus);
            controller.CurrentYAnimMovementRatio = CurrentAttack.movementRatioY + UnityEngine.Random.Range(0f, CurrentAttack.movementRatioYRandomBonus);
        }
    }



    /// <summary>
    /// Forces the attack index to 0 and sets up the loop attack's values, leaving the animator's
    /// AttackSet_Index as it was.
    /// </summary>
    public void ChooseLoopAttack()
    {
        CurrentAttack = loopAttack;
        CurrentAttackIndex = 0;
        controller.Animator.SetFloat("AttackIndex", (float)CurrentAttackIndex);
        CurrentAttackValue = CurrentAttack.damageValue;
        currentForceValue = CurrentAttack.ForceApplied;
        currentStunValue = CurrentAttack.stunValue;
        controller.CurrentXAnimMovementRatio = CurrentAttack.movementRatioX + UnityEngine.Random.Range(0f, CurrentAttack.movementRatioXRandomBonus);
        controller.CurrentYAnimMovementRatio = CurrentAttack.movementRatioY + UnityEngine.Random.Range(0f, CurrentAttack.movementRatioYRandomBonus);
    }

    #endregion


    public void StartFight()
    {
        isInFight = true;
    }

    public void StopFight()
    {
        isInFight = false;
    }

    public bool IsInFight()
    {
        return isInFight;
    }

    public float GetRandomXValue()
    {
        return randomXValue;
    }

    /// <summary>
    /// Rolls a value from 0 to the category's randomXMaxChange, e.g. 0 to 2 for a max change of 2.
    /// </summary>
    public void GenerateRandomXValue()
    {
        randomXValue = UnityEngine.Random.Range(0f, enemySizeCategory.randomXMaxChange);
    }

    public FightZone GetFightZoneTarget()
    {
        return currentFightZoneTarget;
    }

    public void SetFightZoneTarget(FightZone newfightZoneTarget)
    {
        currentFightZoneTarget = newfightZoneTarget;
    }

    public FightZone[] GetAllFightZones()
    {
        return allFightZones;
    }

    public List<UnityEngine.GameObject> GetAllEnemies()
    {
        return allEnemies;
    }

    public List<EnemyFight> GetAllEnemiesFightComp()
    {
        return allEnemiesFightComp;
    }

    public EnemySizeCategory GetEnemySizeCategory()
    {
        return enemySizeCategory;
    }

    /// <summary>
    /// Refetches the category when the manager exists and otherwise returns the cached one; unlike
    /// Start it does not apply overrideRange.
    /// </summary>
    public EnemySizeCategory InitEnemySizeCategory()
    {
        if(SingletonMagic<EnemiesManager>.singleton)
            enemySizeCategory = SingletonMagic<EnemiesManager>.singleton.GetEnemySizeCategory(enemySizeType);
        return enemySizeCategory;
    }

    /// <summary>
    /// Taken from the size category, so it depends on Start or InitEnemySizeCategory having set
    /// one.
    /// </summary>
    public override bool CanOnlyHitOneTimeThisObject()
    {
        return GetEnemySizeCategory().hitOnlyOneInGroup;
    }

    #region resetattack
    /// <summary>
    /// The pending combo-reset coroutine, kept so a new attack or a manual reset can stop it.
    /// </summary>
    UnityEngine.Coroutine lastResetCoroutine;
    /// <summary>
    /// Set type of the last ChooseAttack, used to restart the combo when the set changes.
    /// </summary>
    EnemyAttackSetType lastSet;

    /// <summary>
    /// Waits the global combo delay plus the attack's duration before resetting, e.g. 0.5 + 0.8 =
    /// 1.3 seconds.
    /// </summary>
    private IEnumerator ResetAttacks(float currentAttackDuration)
    {
        yield return new WaitForSeconds(GlobalParam.GlobalGameParam.timeBeforeResetCombo + currentAttackDuration);

        EffectiveResetAttacks();
    }

    /// <summary>
    /// Ends the combo at once: the next ordered attack starts again from index 0, and any pending
    /// reset is stopped.
    /// </summary>
    public void EffectiveResetAttacks()
    {
        CurrentAttackIndex = 0;
        if (lastResetCoroutine != null)
        {
            StopCoroutine(lastResetCoroutine);
        }
    }
    #endregion


    #region controlled
    /// <summary>
    /// Returns true as soon as it requests a state transition. The order is: normal attack by stick
    /// direction, heavy, special, loop, then defend. Defend is checked even when CanAttack is false
    /// or the character is not controlled. Every path is blocked while time is paused.
    /// </summary>
    public bool ControlledAttacksCheck()
    {
        if (CanAttack && controller.GetIsControlled())
        {
            if (controller.inputHandler.GetInputValue(InputType.attack) && controller.IsAbilityAvailable(AbilityType.Attack) && !PauseManager.IsTimePaused)
            {
                if (canControlledAttackInAir || controller.IsGrounded)
                {
                    var upAttacksCheck = controller.FightE.GetAttackSetFromType((int)AttackAngleType.UpAir);
                    var hasUpAttach = upAttacksCheck != null && upAttacksCheck.attacks.Length > 0;

                    var downAttacksCheck = controller.FightE.GetAttackSetFromType((int)AttackAngleType.DownAir);
                    var hasDownAttach = downAttacksCheck != null && downAttacksCheck.attacks.Length > 0;

                    var sideAttacksCheck = controller.FightE.GetAttackSetFromType((int)AttackAngleType.LateralAir);
                    var hasSideAttach = sideAttacksCheck != null && sideAttacksCheck.attacks.Length > 0;

                    // Up wins over down, and both win over lateral: with stick (0.95, 0.8) and an
                    // UpAir set, UpAir is chosen even though horizontal passes 0.9.
                    if (hasUpAttach && controller.inputHandler.data.vertical > 0.7f)
                    {
                        controller.stateMachine.TransitionTo("Attack", new AttackStateParam { attackSetIndex = (int)AttackAngleType.UpAir, randomChoose = attackIndexRandom, attackIndex = -1 });
                        return true;
                    }
                    else if (hasDownAttach && controller.inputHandler.data.vertical < -0.7f)
                    {
                        controller.stateMachine.TransitionTo("Attack", new AttackStateParam { attackSetIndex = (int)AttackAngleType.DownAir, randomChoose = attackIndexRandom, attackIndex = -1 });
                        return true;
                    }
                    else if (hasSideAttach && Mathf.Abs(controller.inputHandler.data.horizontal) >= 0.9f)
                    {
                        // This branch runs only for a controlled character, so randomChoose comes
                        // out false here.
                        if (noFlipAttackType)
                        {
                            int AttackIndex = -1;
                            bool randomChoose = !(controller.GetIsControlled());
                            float newValue = controller.inputHandler.data.horizontal == 0 ? controller.Direction : controller.inputHandler.data.horizontal;
                            if (controller.GetIsControlled())
                            {
                                var normalMvt = (EnemyGroundControlledNormalMovement)controller.stateMachine.GetState("NormalMovement");
                                if (normalMvt != null)
                                {

                                    // On a roof with reversed X control the stick sign is flipped;
                                    // otherwise, with stick-driven movement, the current facing
                                    // Direction replaces the stick value.
                                    if (normalMvt.reverseStickXWhenWalkingOnRoof)
                                    {
                                        if (normalMvt.ReverseXControl)
                                        {
                                            newValue *= -1;
                                        }
                                    }
                                    else if (normalMvt.movementFromStick)
                                        newValue = controller.Direction;
                                }
                            }

                            // Zero counts as right, so the Right set is used when the value is
                            // exactly 0.
                            if (newValue >= 0)
                            {
                                controller.stateMachine.TransitionTo("Attack", new AttackStateParam { attackSetIndex = (int)AttackAngleType.Right, randomChoose = randomChoose, attackIndex = AttackIndex });
                            }
                            else
                            {
                                controller.stateMachine.TransitionTo("Attack", new AttackStateParam { attackSetIndex = (int)AttackAngleType.Left, randomChoose = randomChoose, attackIndex = AttackIndex });
                            }
                        }
                        else
                            controller.stateMachine.TransitionTo("Attack", new AttackStateParam { attackSetIndex = (int)AttackAngleType.LateralAir, randomChoose = attackIndexRandom, attackIndex = -1 });
                        return true;
                    }
                    else
                    {
                        // No clear stick direction: a neutral melee attack, split into Melee or
                        // Melee2 by facing sign when noFlipAttackType is on.
                        if (noFlipAttackType)
                        {
                            int AttackIndex = -1;
                            bool randomChoose = !(controller.GetIsControlled());
                            float newValue = controller.inputHandler.data.horizontal == 0 ? controller.Direction : controller.inputHandler.data.horizontal;
                            if (controller.GetIsControlled())
                            {
                                var normalMvt = (EnemyGroundControlledNormalMovement)controller.stateMachine.GetState("NormalMovement");
                                if (normalMvt != null && normalMvt.movementFromStick)
                                    newValue = controller.Direction;
                            }
                            if (newValue >= 0)
                            {
                                controller.stateMachine.TransitionTo("Attack", new AttackStateParam { attackSetIndex = (int)AttackAngleType.Melee, randomChoose = randomChoose, attackIndex = AttackIndex });
                            }
                            else
                            {
                                controller.stateMachine.TransitionTo("Attack", new AttackStateParam { attackSetIndex = (int)AttackAngleType.Melee2, randomChoose = randomChoose, attackIndex = AttackIndex });
                            }
                        }
                        else
                            controller.stateMachine.TransitionTo("Attack", new AttackStateParam { attackSetIndex = (int)AttackAngleType.Melee, randomChoose = attackIndexRandom, attackIndex = -1 });
                        return true;
                    }
                }
            }

            // Heavy attack needs a non-empty Heavy-type set. If the ability is overridden,
            // OverideAttack runs instead, and the method carries on to the later checks without
            // returning true.
            if (controller.IsAbilityAvailable(AbilityType.HeavyAttack) && heavyAttackActions.AnyCustom(action => controller.inputHandler.GetInputValue(action.inputId, DisabledType.none)) && !PauseManager.IsTimePaused)
            {
                if (canControlledAttackInAir || controller.IsGrounded)
                {
                    if (!controller.IsAbilityOveride(AbilityType.HeavyAttack))
                    {
                        var attackComponent = controller.FightE.attackSets.Where((attackSet) => { return (attackSet.type == EnemyAttackSetType.Heavy); }).FirstOrDefault();
                        if (attackComponent != null && attackComponent.attacks.Count() > 0)
                        {
                            int AttackIndex = -1;
                            bool randomChoose = !(controller.GetIsControlled());
                            controller.stateMachine.TransitionTo("Attack", new AttackStateParam { attackSetIndex = (int)AttackAngleType.Air, randomChoose = randomChoose, attackIndex = AttackIndex });
                            return true;
                        }
                    }
                    else
                    {
                        OverideAttack(AbilityType.HeavyAttack);
                    }
                }
            }

            // Either form of the special input triggers it. Special attack 0 is chosen up front,
            // and the state gets attackIndex -2.
            if (controller.IsAbilityAvailable(AbilityType.SpecialAttack) && (specialAttackActions.AnyCustom(action => controller.inputHandler.GetInputValue(action.inputId, DisabledType.none)) || specialAttackActions.AnyCustom(action => controller.inputHandler.GetInputValue(action.inputId, DisabledType.none, true))))
            {
                if (!PauseManager.IsTimePaused)
                {
                    if (canSpecialAttackInAir || controller.IsGrounded)
                    {
                        controller.FightE.ChooseSpecialAttack(0);
                        controller.stateMachine.TransitionTo(specialAttackStateName, new AttackStateParam { attackIndex = -2, randomChoose = true, attackSetIndex = (int)AttackAngleType.SpecialAttack });
                        return true;
                    }
                }
            }

            // Actions whose inputId is -1 are skipped, so the default loopAttackActions never
            // trigger. The loop attack also needs the character grounded and no "Uturn"-tagged
            // animator state active.
            if (controller.IsAbilityAvailable(AbilityType.SpecialAttack) && !PauseManager.IsTimePaused &&
                (loopAttackActions.AnyCustom(action => action.inputId != -1 && controller.inputHandler.GetInputValue(action.inputId, DisabledType.none))
                || loopAttackActions.AnyCustom(action => action.inputId != -1 && controller.inputHandler.GetInputValue(action.inputId, DisabledType.none, true))))
            {
                if (!controller.IsAnimatorStateWithTagActive("Uturn") && controller.GetIsGrounded())
                {
                    controller.stateMachine.TransitionTo("LoopAttack", null);
                    return true;
                }
            }
        }

        // Defend is gated by the SpecialAttack ability, a positive randomlyDefend and CanDefend,
        // not by the attack or controlled checks above.
        if (controller.IsAbilityAvailable(AbilityType.SpecialAttack) && controller.FightE.randomlyDefend > 0)
        {
            //Accept disabled actions for defend
            if (defendActions.AnyCustom(action => controller.inputHandler.GetInputValue(action.inputId, DisabledType.none)) || defendActions.AnyCustom(action => controller.inputHandler.GetInputValue(action.inputId, DisabledType.none, true)))
            {
                if (!PauseManager.IsTimePaused && controller.FightE.CanDefend) {
                    controller.stateMachine.TransitionTo("Defend", null);
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Default input action ids for each controlled move; being public and serialized, each prefab
    /// can override them.
    /// </summary>
    public RewiredInput[] defendActions = new[] { new RewiredInput { inputId = 5 } };
    public RewiredInput[] specialAttackActions = new[] { new RewiredInput { inputId = 13 } };
    public RewiredInput[] loopAttackActions = new[] { new RewiredInput { inputId = -1 } };
    public RewiredInput[] heavyAttackActions = new[] { new RewiredInput { inputId = 22 } };
    #endregion //controlled

    /// <summary>
    /// Resets the cooldown of every attack in attackSets; specialAttackSet and loopAttack are not
    /// touched.
    /// </summary>
    public void ResetAllAttacksCooldown()
    {
        for (int i = 0; i < attackSets.Length; ++i)
        {
            for (int j = 0; j < attackSets[i].attacks.Length; ++j)
            {
                attackSets[i].attacks[j].ResetCooldown();
            }
        }
    }

    /// <summary>
    /// Only the Howl override causes a transition; any other override type does nothing.
    /// </summary>
    public void OverideAttack(AbilityType abilityType)
    {
        switch (GlobalAbilitySet.GetOverideType(abilityType))
        {
            case OverideAbilityType.Howl:
                controller.stateMachine.TransitionTo("Howl", null);
                break;
            default:
                break;
        }
    }

    #region receiver
    /// <summary>
    /// Candidate buffer reused by RandomGetNextAttack.
    /// </summary>
    List<int> possibleIndexes = new List<int>();

    /// <summary>
    /// Spawns one projectile for each projectilesInfos entry, passing the entry's index so each one
    /// gets its own angle offset and force factor.
    /// </summary>
    public void SpawnProjectiles()
    {
        if (controller.FightE.CurrentEnemyAttack.ProjectileToSpawn != null)
        {
            for (int i = 0; i < controller.FightE.CurrentEnemyAttack.projectilesInfos.Length; i++)
            {
                SpawnProjectile(i);
            }
        }
    }

    /// <summary>
    /// Returns the spawned object, or null when the attack has no projectile, when an online client
    /// does not own this view, or when spawning throws. A non-zero targetVecOverride is a direction
    /// from the bone; otherwise the face target is used. Ends by adding the spawner to the
    /// projectile's ShouldNotHitRootObjects and setting which side its collider or damage trigger
    /// hits.
    /// </summary>
    public GameObject SpawnProjectile(int projectileIndex = 0, Vector2 targetVecOverride = default(Vector2))
    {
        GameObject spawnedProjectile = null;
        if (controller.FightE.CurrentEnemyAttack.ProjectileToSpawn)
        {
            // A grounded enemy on a platform mover first turns to face the player of its best
            // fight zone, so the aim below follows that player.
            if (targetVecOverride == Vector2.zero && controller.IsGrounded && controller.GroundCheckComp.isOnPlatformMover)
            {
                FightZone targetFightZone = VisibilityUtility.GetBestFightZone(controller, this, controller.enemyFight.GetEnemySizeCategory(), randomXValue);

                if (targetFightZone != null && targetFightZone.enabled && targetFightZone.associedPlayer != null)
                {
                    controller.SetFaceTarget(targetFightZone.associedPlayer.transform.position);
                }
            }

            Vector3 bonePosition = controller.GetBonePosition("Bone_Projectile", 1f) + controller.FightE.projectileSpawnOffset;
            Quaternion boneRotation = controller.GetProjectileAttackBoneRotation();

            Vector2 toTargetVect = Vector2.zero;
            if (targetVecOverride != Vector2.zero)
            {
                toTargetVect = bonePosition + (Vector3)targetVecOverride * DEFAULT_TARGET_DISTANCE;
            }
            else
            {
                Vector2 controllerTarget = controller.GetFaceTarget();
                // Falls back to a point straight ahead when there is no face target, or when the
                // attack must follow the owner's facing and the target is behind it. Example: bone
                // x 4, target x 1, sprite direction 1: the signs differ, so the projectile aims at
                // x 19.
                if (controllerTarget == Vector2.zero || (controller.FightE.CurrentEnemyAttack.projectileAlwaysSameDirectionAsOwner && Mathf.Sign(controllerTarget.x - bonePosition.x) != Mathf.Sign(controller.GetSpriteDirection())))
                {
                    toTargetVect = (Vector2)bonePosition + Vector2.right * controller.GetSpriteDirection() * DEFAULT_TARGET_DISTANCE;
                }
                else
                {
                    toTargetVect = controllerTarget;
                }
            }

            // Spreads the aim point sideways by up to the category's randomXMaxChange either way.
            if (controller.FightE.CurrentEnemyAttack.addRandomAtLaunch)
            {
                toTargetVect.x += UnityEngine.Random.Range(-controller.enemyFight.GetEnemySizeCategory().randomXMaxChange, controller.enemyFight.GetEnemySizeCategory().randomXMaxChange);
            }

            // Online, only the owner of the photon view spawns the projectile, passing the spawn
            // id and view id.
            if (PlayerNetSpawner.isOnline)
            {
                if (controller.MyPhotonView.isMine)
                {
                    spawnedProjectile = PrefabPool.Instantiate(controller.FightE.CurrentEnemyAttack.ProjectileToSpawn, bonePosition, boneRotation, additionalParams: new object[] { OnlineSpawnID.WolfSpear, controller.MyPhotonView.viewID });
                }
            }
            else
            {
                // An exception while spawning offline is logged with its stack trace, and the
                // method goes on with a null projectile.
                try
                {
                    spawnedProjectile = PrefabPool.Instantiate(controller.FightE.CurrentEnemyAttack.ProjectileToSpawn, bonePosition, boneRotation);
                }
                catch (Exception e)
                {
                    Magic.Helpers.MagicDebug.DebugLogError("Cannot Spawn Projectile " + e.StackTrace);
                }
            }

            if (spawnedProjectile != null)
            {
                var proj = spawnedProjectile.GetComponent<Projectile>();
                if (proj)
                {
                    var projParams = new TrajectoryParam();
                    // Uses the queued trajectory as is. It clears it so it applies once, and
                    // recovers toTargetVect by removing the up offset so the flip check below
                    // compares like with like.
                    if (controller.FightE.OverrideNextProjectileDir != null)
                    {
                        projParams = OverrideNextProjectileDir;
                        OverrideNextProjectileDir = null;
                        toTargetVect = projParams.target - (Vector3.up * upOffsetForProjectileTarget);
                    }
                    else
                    {
                        // The target is raised by the offset and the trajectory runs from the bone
                        // to it: bone (0,1), aim (10,1), offset 5 give target (10,6) and
                        // trajectory (10,5).
                        projParams.target = toTargetVect + (Vector2.up * upOffsetForProjectileTarget);
                        projParams.baseTrajectory = projParams.target - bonePosition;
                        projParams.setZToZero = false;
                        projParams.overrideTarget = false;
                        projParams.initialForceFactor = 1;

                        // The sign is taken before any override, so an authored trajectory is
                        // mirrored toward the target: override (3,4) with a target on the left
                        // becomes (-3,4).
                        float signX = Mathf.Sign(projParams.baseTrajectory.x);

                        if (controller.FightE.CurrentEnemyAttack.overrideTargetTrajectory)
                        {
                            projParams.overrideTarget = true;
                            projParams.baseTrajectory = controller.FightE.CurrentEnemyAttack.overrideTrajectory;
                            projParams.baseTrajectory.x *= signX;
                        }

                        // The angle offset is multiplied by sprite direction so the spread mirrors
                        // when facing left. An index outside projectilesInfos keeps the default
                        // force factor of 1.
                        if (projectileIndex >= 0 && projectileIndex < controller.FightE.CurrentEnemyAttack.projectilesInfos.Length)
                        {
                            projParams.baseTrajectory = projParams.baseTrajectory.Rotate(controller.FightE.CurrentEnemyAttack.projectilesInfos[projectileIndex].angleOffset * controller.GetSpriteDirection());
                            projParams.initialForceFactor = controller.FightE.CurrentEnemyAttack.projectilesInfos[projectileIndex].forceFactor;
                        }
                    }

                    // Projectiles of these two movement types flip their X scale to face the
                    // target side.
                    if (proj.projectileType == Projectile.ProjectileMovementType.NeedTarget || proj.projectileType == Projectile.ProjectileMovementType.InitialForce)
                    {
                        if (Mathf.Sign(toTargetVect.x - spawnedProjectile.transform.position.x) != Mathf.Sign(spawnedProjectile.transform.localScale.x))
                        {
                            spawnedProjectile.transform.localScale = new Vector3(-1 * spawnedProjectile.transform.localScale.x, spawnedProjectile.transform.localScale.y, spawnedProjectile.transform.localScale.z);
                        }
                    }

                    proj.InitTrajectoryParam(projParams);

                    // Keeps the projectile from hitting the spawner itself, then records the
                    // spawner as owner.
                    proj.ShouldNotHitRootObjects.AddUniqueList(this.gameObject);
                    proj.owner = controller;



                    UpdateAllyTarget(projParams);
                }

                // Team rules: a controlled character's shots hit enemies, except in PvP modes,
                // where both flags are cleared; an ally's shots hit enemies; all others hit
                // players.
                FightCollider attackCollider = spawnedProjectile.GetComponentInChildren<FightCollider>();
                if (attackCollider)
                {
                    attackCollider.attachedGameObject = this.gameObject;
                    attackCollider.SetFightComp(this);
                    if (controller.GetIsControlled())
                    {
                        attackCollider.attackOnlyEnemies = !SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyPvp();
                        attackCollider.attackOnlyPlayers = false;
                    }
                    else if(controller.GetIsAlly())
                    {
                        attackCollider.attackOnlyEnemies = true;
                        attackCollider.attackOnlyPlayers = false;
                    }
                    else
                    {
                        attackCollider.attackOnlyPlayers = true;
                        attackCollider.attackOnlyEnemies = false;
                    }

                }
                else
                {
                    //Setting player or enemy target on trigger if no fight collider is attached
                    var damageTrigger = spawnedProjectile.GetComponent<DamageTrigger>();
                    // Without a fight collider, a DamageTrigger gets the same side rule, and a
                    // controlled shooter in PvP targets players.
                    if(damageTrigger)
                    {
                        damageTrigger.Owner = controller;
                        if (controller.GetIsControlled())
                        {
                            damageTrigger.targetType =  SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyPvp() ?
                                DamageTrigger.TargetType.Players :
                                DamageTrigger.TargetType.Enemies;
                        }
                        else if (controller.GetIsAlly())
                        {
                            damageTrigger.targetType = DamageTrigger.TargetType.Enemies;
                        }
                        else
                        {
                            damageTrigger.targetType = DamageTrigger.TargetType.Players;
                        }
                    }
                }

            }
        }
        return spawnedProjectile;
    }

    /// <summary>
    /// Marks the trajectory as a target override. Then, under the rule gate, it asks each listed
    /// character that can become an ally, is one and has a FollowAlly state to fire along the same
    /// trajectory, facing the shooter's sprite direction.
    /// </summary>
    private void UpdateAllyTarget(TrajectoryParam dir)
    {
        // Try to update target
        dir.overrideTarget = true;

        // Rule gate: allies copying shots must not be disabled, the enemy passivity rule must be
        // active, and the shooter must be controlled and using a projectile attack.
        if (!SingletonNoEdit<SpecialRules>.singleton.IsRuleActive(SpecialRules.RuleType.AlliesDontCopyShootSpecialRule) && SingletonNoEdit<SpecialRules>.singleton.IsRuleActive(SpecialRules.RuleType.EnemiesPasivity) && controller.GetIsControlled() && controller.FightE.CurrentEnemyAttack.ProjectileToSpawn)
        {
            var listAllies = EnemiesManager.MyInstance.GetAllEnemies();
            if (listAllies == null)
                return;
            foreach (var ally in listAllies)
            {
                AI2DController allyController = ally.GetComponent<AI2DController>();
                if (!allyController.canBecomeAlly || !allyController.GetIsAlly())
                    continue;
                var state = allyController.stateMachine.GetState("FollowAlly") as EnemyGroundFollowAllyState;
                if (state != null)
                {
                    state.AttackProjectileThisDir(dir, controller.GetSpriteDirection());
                }
            }
        }
    }

    /// <summary>
    /// Under the same rule gate, without the projectile check, it turns each ally currently in
    /// LoopAttack toward the given direction, marking it so later calls skip it until its next
    /// Update.
    /// </summary>
    public void ForceDirectionChooseAlly(float dir)
    {
        if (!SingletonNoEdit<SpecialRules>.singleton.IsRuleActive(SpecialRules.RuleType.AlliesDontCopyShootSpecialRule) && SingletonNoEdit<SpecialRules>.singleton.IsRuleActive(SpecialRules.RuleType.EnemiesPasivity) && controller.GetIsControlled())
        {
            var listAllies = EnemiesManager.MyInstance.GetAllEnemies();
            if (listAllies == null)
                return;
            for (int i = 0; i < listAllies.Count; i++)
            {
                AI2DController allyController = listAllies[i].GetComponent<AI2DController>();
                if (!allyController.canBecomeAlly || !allyController.GetIsAlly())
                    continue;
                if (allyController.stateMachine.IsStateActive("LoopAttack") && !allyController.FightE.allyChoosedDirectionThisFrame)
                {
                    allyController.FightE.allyChoosedDirectionThisFrame = true;
                    allyController.MeshDirectionChoose(dir);
                }
            }
        }
    }

    /// <summary>
    /// Sends each ally with a FollowAlly state into its infinite loop attack when the controlled
    /// shooter's attack has a projectile.
    /// </summary>
    public void ForceAllyLoopAttack()
    {
        if (!SingletonNoEdit<SpecialRules>.singleton.IsRuleActive(SpecialRules.RuleType.AlliesDontCopyShootSpecialRule) && SingletonNoEdit<SpecialRules>.singleton.IsRuleActive(SpecialRules.RuleType.EnemiesPasivity) && controller.GetIsControlled() && controller.FightE.CurrentEnemyAttack.ProjectileToSpawn)
        {
            var listAllies = EnemiesManager.MyInstance.GetAllEnemies();
            if (listAllies == null)
                return;
            for (int i = 0; i < listAllies.Count; i++)
            {
                AI2DController allyController = listAllies[i].GetComponent<AI2DController>();
                if (!allyController.canBecomeAlly || !allyController.GetIsAlly())
                    continue;
                var state = allyController.stateMachine.GetState("FollowAlly") as EnemyGroundFollowAllyState;
                if (state != null)
                {
                    state.GoToInfiniteLoop();
                }
            }
        }
    }

    /// <summary>
    /// Calls GoOutOfLoopAttack with this controller on each listed character that has a FollowAlly
    /// state, skipping those that can become allies but currently are not.
    /// </summary>
    public void AllyOutOfLoopAttack()
    {
        if (!SingletonNoEdit<SpecialRules>.singleton.IsRuleActive(SpecialRules.RuleType.AlliesDontCopyShootSpecialRule) && SingletonNoEdit<SpecialRules>.singleton.IsRuleActive(SpecialRules.RuleType.EnemiesPasivity) && controller.GetIsControlled() && controller.FightE.CurrentEnemyAttack.ProjectileToSpawn)
        {
            var listAllies = EnemiesManager.MyInstance.GetAllEnemies();
            if (listAllies == null)
                return;
            for (int i = 0; i < listAllies.Count; i++)
            {
                AI2DController allyController = listAllies[i].GetComponent<AI2DController>();
                if (allyController.canBecomeAlly && !allyController.GetIsAlly())
                    continue;
                var state = allyController.stateMachine.GetState("FollowAlly") as EnemyGroundFollowAllyState;
                if (state != null)
                {
                    state.GoOutOfLoopAttack(controller);
                }
            }
        }
    }

    /// <summary>
    /// Undoes InitAttack. It turns the attack collider off, clears the PerformAttack trigger, gives
    /// movement back and puts the movement ratios and animator speed to 1.
    /// </summary>
    public void EndOfAttack()
    {
        controller.Fight.AttackColliderOff();
        controller.Animator.ResetTrigger("PerformAttack");
        controller.CanChooseToMove = true;
        controller.CurrentXAnimMovementRatio = 1f;
        controller.CurrentYAnimMovementRatio = 1f;
        // While frozen, the stored speed is set instead, so unfreezing restores normal speed
        // rather than the attack's speed.
        if (controller.Frozen)
            controller.SetOldAnimatorSpeed(1f);
        else controller.SetAnimatorSpeed(1f);
        // A collider removed for the attack comes back only for controlled characters or ones with
        // separate physics and character colliders.
        if (controller.FightE.CurrentEnemyAttack.removeCharacterCollider && controller.characterCollider)
        {
            if (controller.GetIsControlled() || controller.separatedPhysicAndCharacterCol)
            {
                controller.EnableCharacterColliderWhenPossible();
            }
        }
        // An AI-driven enemy turns to face the closest player once the attack ends.
        if (!controller.isControlled)
        {
            List<Custom2DController> list = null;
            controller.GetplayersList(ref list);
            if (list != null && list.Count > 0)
            {
                Custom2DController targetController = TordeLinGeometry.GetClosestController(list, controller.GetPosition());
                if (targetController)
                {
                    controller.SetFaceTarget(targetController.transform.position);
                }
            }
        }
    }

    /// <summary>
    /// Stops locomotion and jumping, clears the target and the hit flag, zeroes the movement ratios
    /// and applies the current attack's animator speed. It optionally plays the "Attack" animator
    /// state.
    /// </summary>
    public void InitAttack(bool playAnim = true)
    {
        if (playAnim)
            controller.AnimatorPlay("Attack");
        controller.ResetTarget();
        controller.CanChooseToMove = false;
        controller.IsJumping = false;
        controller.SetAlwaysFace(false);
        controller.ResetTarget();
        controller.DesiredSpeedX = 0f;
        controller.Fight.HitSomethingThisAttack = false;
        controller.CurrentXAnimMovementRatio = 0f;
        controller.CurrentYAnimMovementRatio = 0f;
        controller.SetAnimatorSpeed(controller.FightE.CurrentAttack.animatorSpeed);
        // On remote online copies a speed of 0 is forced to 1 so their animation keeps playing.
        if (PlayerNetSpawner.isOnline && !controller.MyPhotonView.isMine)
        {
            if (controller.Animator.speed == 0)
                controller.SetAnimatorSpeed(1);
        }
        // Character collision removed here is brought back by EndOfAttack.
        if (controller.FightE.CurrentEnemyAttack.removeCharacterCollider)
            controller.RevertCharacterCollision();
    }
    #endregion
}

/*
 * Applies damage, or an instant kill, to characters whose colliders touch this trigger, with
 * cooldowns per target. PerformAction resolves the hit collider to a CustomBehavior, directly or
 * through a DamageReceiver. It then runs the target through layer, team, owner, exclusion, size,
 * cooldown and target-type filters, and either kills it or sends damage through its Fight
 * component. LateUpdate counts down cooldowns and briefly turns the collider off and on so targets
 * still inside can be hit again; OnEnable clears cooldowns and the team.
 */
using Magic.Helpers;
using System.Collections.Generic;
using UnityEngine;

public class DamageTrigger : MonoBehaviour, IFxReferences
{
    public LayerMask layers;
    public bool killInstantly;
    public float damage;
    public bool powerUpDamage;
    public float stunDuration;
    public float enemiesDamageMultiplier = 1f;
    public float pvpDamageMultiplier = 1f;
    public float cooldown = 1f;
    /// <summary>
    /// Cooldown record for one target; entries stay in activeCooldowns and are re-armed by index
    /// instead of being removed.
    /// </summary>
    public class BehaviorAndTime
    {
        public Collider2D col;
        public CustomBehavior behavior;
        public float time;
        public bool enabled;
    }

    public bool forceDependsOnDir;

    public enum TargetType
    {
        All,
        Players,
        Enemies,
        Controlled,
        OnlyPlayers,
    }

    public TargetType targetType;

    public bool targetOnlyEnemysize;
    public EnemySizeType[] allEnemyTargets;

    

    [FxName]
    public string overrideHitFx;

    public bool showFxs = true;
    public Vector2 forceApplied = Vector2.zero;

    private List<GameObject> shouldNotHitRootObjects;
    /// <summary>
    /// Team of the owner for PvP checks, -1 for none; OnEnable resets it.
    /// </summary>
    public int lastTeam { get; set; }
    public List<GameObject> ShouldNotHitRootObjects
    {
        get
        {
            if (shouldNotHitRootObjects == null)
            {
                shouldNotHitRootObjects = new List<GameObject>();
            }
            return shouldNotHitRootObjects;
        }

        set
        {
            shouldNotHitRootObjects = value;
        }
    }
    public Custom2DController owner;
    public Custom2DController Owner { get { return owner; }
        // Setting an owner copies that owner's PvP team when the spawner finds hardware for it.
        set
        {
            owner = value;
            if (owner)
            {
                HardwareControllerAndInfo hasChange = PlayerNetSpawner.GetHardWareFromPlayer(owner);
                if (hasChange != null)
                    lastTeam = hasChange.pvpData.team;
            }
        }
    }
    private Collider2D myCol;
    public List<string> FxReferences
    {
        get
        {
            return new List<string>() { overrideHitFx };
        }
    }

    readonly List<BehaviorAndTime> activeCooldowns = new List<BehaviorAndTime>();

    /// <summary>
    /// Reused for every hit; Set overwrites them instead of allocating new ones.
    /// </summary>
    private FightCollider.AttackValues attackValues = new FightCollider.AttackValues();
    private FightCollider.FightColliderInfo fightColliderInfo = new FightCollider.FightColliderInfo();

    public virtual void OnTriggerEnter2D(Collider2D col)
    {
        PerformAction(col);
    }
    public virtual void PerformAction(Collider2D col)
    {
        // Nothing is hit until scenes are loaded and the first players exist.
        if (ScenesLoader.GetIsLoaded() && PlayerNetSpawner.MyInstance.firstPlayersAlreadySpawned)
        {
            if (!enabled)
                return;
            // Shift binds tighter than &, so layer 8 tests bit 256 of the mask.
            if ((1 << col.gameObject.layer & layers) == 0)
                return;

            System.Action action = null;

            CustomBehavior behavior = col.transform.GetComponentInParent<CustomBehavior>();
            if (!behavior)
            {
                // Without a CustomBehavior, a DamageReceiver whose shouldBeHitBy mask contains
                // this object's layer stands in, and its FX spawn is queued to run only if the hit
                // lands.
                DamageReceiver dmgR = col.GetComponent<DamageReceiver>();
                if (dmgR)
                {
                    if (((int)dmgR.shouldBeHitBy & 1 << this.gameObject.layer) != 0)
                    {
                        if (dmgR.fightComp)
                        {
                            behavior = dmgR.fightComp.Controller2D;
                            action += () => { dmgR.SpawnFxOnMe(); };
                        }
                    }
                }
            }
            if (!behavior || behavior.IsDead || (lastTeam != -1 && !Custom2DController.CanPVPHitThisController(lastTeam, behavior)) || (Owner && !Owner.CanPVPHitThisController(behavior)) || (ShouldNotHitRootObjects.Contains(behavior.gameObject)) || (behavior.stateMachine && behavior.stateMachine.IsStateActive("GodMode")))
                return;
            // Size filtering applies only to non-player, non-controlled targets that have FightE;
            // others pass.
            if (targetOnlyEnemysize && !behavior.GetIsPlayerOrControlled())
            {
                if (behavior.Custom2DController && behavior.Custom2DController.FightE)
                {
                    if (!allEnemyTargets.ContainsCustom(behavior.Custom2DController.FightE.enemySizeType))
                    {
                        return;
                    }
                }
            }
            int indexBehaviorInList = -1;
            // A target with a running cooldown is ignored; an expired entry is remembered so it
            // can be re-armed.
            for (int i = 0; i < activeCooldowns.Count; i++)
            {
                if (activeCooldowns[i].behavior == behavior)
                {
                    if (activeCooldowns[i].enabled)
                        return;
                    indexBehaviorInList = i;
                    break;
                }
            }
            if (!CheckControllerType(behavior))
                return;

            if (!behavior.IsDead)
            {
                if (killInstantly)
                {
                    if (!behavior.stateMachine || !behavior.stateMachine.IsStateActive("WaitForControl"))
                    {
                        if (overrideHitFx != string.Empty)
                        {
                            FxSpawner.SpawnFx(overrideHitFx, behavior, true);
                        }
                        // 999 damage serves as the kill; if the target survives, Death is forced
                        // offline or by the owning client only. Instant kills register no
                        // cooldown.
                        behavior.HealthManager.ApplyDamage(999, gameObject);
                        if (!behavior.IsDead)
                        {
                            if (!PlayerNetSpawner.isOnline || (behavior.MyPhotonView && behavior.MyPhotonView.isMine))
                                behavior.Death(behavior.gameObject);
                        }
                        if (action != null)
                            action();
                    }
                }
                else
                {
                    if (behavior.Fight && behavior.Fight.CanReceiveDamages)
                    {
                        float dir = behavior.transform.position.x - transform.position.x;
                        Vector2 force = forceApplied;
                        // Example: forceApplied (10, 5) with a target to the left gives (-10, 5)
                        // when forceDependsOnDir is on.
                        force.x *= forceDependsOnDir ? Mathf.Sign(dir) : 1;
                        float dmg = damage;
                        // Example: damage 20 with pvpDamageMultiplier 0.5 in a PvP mode gives 10;
                        // enemies are multiplied further by enemiesDamageMultiplier.
                        dmg *= SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyPvp() ? pvpDamageMultiplier : 1f;
                        dmg *= !behavior.GetIsControlled() &&
                          !behavior.GetIsPlayer() ? enemiesDamageMultiplier : 1f;

                        attackValues.Set(dmg, 0, force, dir, col, Owner != null ? Owner.Fight : null, powerUpDamage, string.Empty, overrideHitFx);

                        fightColliderInfo.Set(false, false, false, transform, false);

                        behavior.Fight.ReceivedDamageFromTrigger(fightColliderInfo, attackValues, gameObject, showFxs, true);
                        if (action != null)
                            action();
                        if (indexBehaviorInList != -1)
                        {
                            activeCooldowns[indexBehaviorInList].enabled = true;
                            activeCooldowns[indexBehaviorInList].time = cooldown;
                        }
                        else
                        {
                            activeCooldowns.Add(new BehaviorAndTime() { enabled = true, time = cooldown, behavior = behavior, col = col });
                        }
                    }
                }
            }
        }
    }

    public void OnEnable()
    {
        lastTeam = -1;
        activeCooldowns.Clear();
        if (myCol == null)
            myCol = GetComponent<Collider2D>();
    }
    public void LateUpdate()
    {
        for (int i = 0; i < activeCooldowns.Count; i++)
        {
            if (activeCooldowns[i].enabled)
            {
                activeCooldowns[i].time -= Time.deltaTime;
                // On expiry the collider is switched off and turned back on one fixed frame later,
                // so a target still inside can enter the trigger again.
                if (activeCooldowns[i].time <= 0)
                {
                    activeCooldowns[i].enabled = false;
					if (myCol && myCol.enabled)
					{
						myCol.enabled = false;
						MagicUtility.RunAfterOneFixedFrame(SingletonMagic<GlobalGameplayManager>.singleton, ActivateMyCol);
					}
                }
            }
        }
    }
	private void ActivateMyCol()
	{
		if(myCol)
			myCol.enabled = true;
	}

    /// <summary>
    /// All, and any value without a case, accepts every target; Players includes controlled ones,
    /// while OnlyPlayers excludes them.
    /// </summary>
    private bool CheckControllerType(CustomBehavior controller)
    {
        switch (targetType)
        {
            case TargetType.Controlled:
                return controller.GetIsControlled();
            case TargetType.OnlyPlayers:
                return controller.GetIsPlayer() && !controller.GetIsControlled();
            case TargetType.Players:
                return controller.GetIsPlayer() || controller.GetIsControlled();
            case TargetType.Enemies:
                return !controller.GetIsPlayer() && !controller.GetIsControlled();
        }

        return true;
    }

}

/*
 * Keeps the map rules that are currently active. It creates each rule from a RuleType, applies it,
 * calls its OnUpdate every frame, and disables it on request or when scenes load. EnableNewRule
 * builds the rule through GetNewRuleWithType, adds it to currentRules and then calls OnApplyRule.
 * DisableRule and ClearRules call OnDisableRule before dropping the rule. Each type is active at
 * most once. The nested types provide the rule base class, the arrays of parameters a rule reads,
 * and the base class for the editor classes named per type.
 */
using System;
using Magic.Helpers;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


//
//  This class is use to handle all special rules of the map
//
public class SpecialRules : SingletonNoEdit<SpecialRules>
{
    // Enum of special rules.
    public enum RuleType
    {
        /// <summary>
        /// Each value maps to one rule class in GetNewRuleWithType and GetRuleObject, so a new
        /// value needs a case in both. Unity saves enum fields by number, so inserting a value
        /// mid-list shifts every later value in saved data.
        /// </summary>
        AlwaysFlyMode,
        BlockPlayersRule,
        AbilitySet,
        PlayerSubtype,
        OverideAbility,
        EnemiesPasivity,
        SoulMode,
        CanSpawnInTheAir,
        LavaMonsterNoTouchGround,
        AlwaysFadeToBlackOnRevive,
        NoControlledOnRespawn,
        CameraFocusControlledSpecialRule,
        ReverseGravitySpecialRule,
        AspireDeadSoulSpecialRule,
        DeadSoulBreakSpecialRule,
        HowlNoCallAlliesRule,
        AlwaysHideUISpecialRule,
        AutoResetSpecialRule,
        AlliesDontCopyShootSpecialRule,
        NoRespawnSpecialRule,
        HighFightZonesSpecialRule,
        UWShootDependOnSpeedSpecialRule,
        NoAnimSoundsSpecialRule
    }

    // The list of all current special rules in the map
    List<SpecialRule> currentRules = new List<SpecialRule>();

    /// <summary>
    /// ClearRules runs both after all scenes load and before a scene starts loading, so no rule
    /// carries over a scene change. The listeners exist only while this component is enabled.
    /// </summary>
    private void OnEnable()
    {
        Magic.Helpers.EventManager.AddListener(CustomMessage.AllScenesLoaded, new Action<object>(this.ClearRules));
        Magic.Helpers.EventManager.AddListener(CustomMessage.BeforeSceneLoading, new Action<object>(this.ClearRules));
    }

    private void OnDisable()
    {
        // These new delegates compare equal to the ones added in OnEnable, because C# delegate
        // equality depends on method and target.
        Magic.Helpers.EventManager.RemoveListener(CustomMessage.AllScenesLoaded, new Action<object>(this.ClearRules));
        Magic.Helpers.EventManager.RemoveListener(CustomMessage.BeforeSceneLoading, new Action<object>(this.ClearRules));
    }

    private void Update()
    {
        // Every active rule gets OnUpdate once per frame, in the order the rules were enabled.
        foreach (SpecialRule rule in currentRules)
        {
            rule.OnUpdate();
        }
    }

    //
    //  Clean all rules
    //
    void ClearRules(object obj = null)
    {
        // Each rule is disabled with null parameters, so every OnDisableRule must accept null. The
        // event's obj argument is ignored.
        foreach (SpecialRule rule in currentRules)
        {
            if (rule != null)
            {
                rule.OnDisableRule(null);
            }
        }
        // Emptying the list makes IsRuleActive false for every type, so any rule can be enabled
        // again.
        currentRules.Clear();
    }

    //
    //  Return the special rule object for a type. Can return null
    //
    public SpecialRules.SpecialRule GetRuleObject(SpecialRules.RuleType type)
    {
        // Stays null and is returned when no active rule matches the requested type.
        SpecialRules.SpecialRule objectSpecialRule = null;
        for (int i = 0; i < currentRules.Count; i++)
        {
            // Matching uses the rule's class, not its type field. GetNewRuleWithType sets both
            // together, so this lookup and IsRuleActive agree for rules built there.
            switch (type)
            {
                case SpecialRules.RuleType.AlwaysFlyMode:
                    if (currentRules[i] is FlyModeRule)
                    {
                        // The first match in enable order is returned, and the rest of the list is
                        // not scanned.
                        return currentRules[i];
                    }
                    break;
                case RuleType.BlockPlayersRule:
                    if (currentRules[i] is BlockPlayerRule)
                    {
                        return currentRules[i];
                    }
                    break;
                case RuleType.AbilitySet:
                    if (currentRules[i] is AbilitySetRule)
                    {
                        return currentRules[i];
                    }
                    break;
                case RuleType.PlayerSubtype:
                    if (currentRules[i] is PlayerSubtypeRule)
                    {
                        return currentRules[i];
                    }
                    break;
                case RuleType.OverideAbility:
                    if (currentRules[i] is OverideAbilityRule)
                    {
                        return currentRules[i];
                    }
                    break;
                case RuleType.EnemiesPasivity:
                    if (currentRules[i] is EnemiesPassivityRule)
                    {
                        return currentRules[i];
                    }
                    break;
                case RuleType.SoulMode:
                    if (currentRules[i] is SoulModeRule)
                    {
                        return currentRules[i];
                    }
                    break;
                case RuleType.CanSpawnInTheAir:
                    if (currentRules[i] is CanSpawnInTheAirSpecialRule)
                    {
                        return currentRules[i];
                    }
                    break;
                case RuleType.LavaMonsterNoTouchGround:
                    if (currentRules[i] is SetLavaMonsterTouchGroundRule)
                    {
                        return currentRules[i];
                    }
                    break;
                case RuleType.AlwaysFadeToBlackOnRevive:
                    if (currentRules[i] is AlwaysFadeToBlackOnReviveSpecialRule)
                    {
                        return currentRules[i];
                    }
                    break;
                case RuleType.NoControlledOnRespawn:
                    if (currentRules[i] is NoControlledOnRespawnSpecialRule)
                    {
                        return currentRules[i];
                    }
                    break;
                case RuleType.NoAnimSoundsSpecialRule:
                    if (currentRules[i] is NoAnimSoundsSpecialRule)
                    {
                        return currentRules[i];
                    }
                    break;
                case RuleType.AlliesDontCopyShootSpecialRule:
                    if (currentRules[i] is AlliesDontCopyShootSpecialRule)
                    {
                        return currentRules[i];
                    }
                    break;
                // The braces only give this case its own scope. It behaves like the unbraced cases
                // above.
                case RuleType.NoRespawnSpecialRule:
                {
                    if (currentRules[i] is NoRespawnSpecialRule)
                    {
                        return currentRules[i];
                    }
                    break;
                }
                case RuleType.HighFightZonesSpecialRule:
                {
                    if (currentRules[i] is HighFightZonesSpecialRule)
                    {
                        return currentRules[i];
                    }
                    break;
                }
                case RuleType.UWShootDependOnSpeedSpecialRule:
                {
                    if (currentRules[i] is UWShootDependOnSpeedSpecialRule)
                    {
                        return currentRules[i];
                    }
                    break;
                }
                case RuleType.CameraFocusControlledSpecialRule:
                {
                    if (currentRules[i] is CameraFocusControlledSpecialRule)
                    {
                        return currentRules[i];
                    }
                    break;
                }
                case RuleType.ReverseGravitySpecialRule:
                {
                    if (currentRules[i] is ReverseGravitySpecialRule)
                    {
                        return currentRules[i];
                    }
                    break;
                }
                case RuleType.AspireDeadSoulSpecialRule:
                {
                    if (currentRules[i] is AspireDeadSoulSpecialRule)
                    {
                        return currentRules[i];
                    }
                    break;
                }
                case RuleType.DeadSoulBreakSpecialRule:
                {
                    if (currentRules[i] is DeadSoulBreakSpecialRule)
                    {
                        return currentRules[i];
                    }
                    break;
                }
                case RuleType.HowlNoCallAlliesRule:
                {
                    if (currentRules[i] is HowlNoCallAlliesRule)
                    {
                        return currentRules[i];
                    }
                    break;
                }
                case RuleType.AlwaysHideUISpecialRule:
                {
                    if (currentRules[i] is AlwaysHideUISpecialRule)
                    {
                        return currentRules[i];
                    }
                    break;
                }
                case RuleType.AutoResetSpecialRule:
                {
                    if (currentRules[i] is AutoResetSpecialRule)
                    {
                        return currentRules[i];
                    }
                    break;
                }
                // A number outside the enum lands here and matches no rule, so the loop ends and
                // null is returned.
                default:
                    break;
            }
        }
        return objectSpecialRule;
    }

    //
    //  Enable a new rule
    //
    public void EnableNewRule(RuleType type, SpecialRules.SpecialRuleParameters parameters, GameObject target = null)
    {
        // Only one rule per type is allowed. Enabling a type that is already active is ignored,
        // and its new parameters are dropped without any OnApplyRule call.
        if (!IsRuleActive(type))
        {
            SpecialRule newRule = GetNewRuleWithType(type);
            // The rule is added before OnApplyRule runs, so code reached from the apply step
            // already sees it through IsRuleActive and GetRuleObject.
            currentRules.Add(newRule);
            // With a target, only the two-argument OnApplyRule runs. Its base version does
            // nothing, so a rule that overrides only the one-argument form does nothing here but
            // still counts as active.
            if (target)
            {
                newRule.OnApplyRule(parameters, target);
            }
            else
            {
                newRule.OnApplyRule(parameters);
            }
        }
    }

    //
    //  Disable a specific rule
    //
    public void DisableRule(SpecialRules.RuleType type, SpecialRules.SpecialRuleParameters parameters)
    {
        // Finds the first active rule whose type field matches. FirstOrDefault yields null when
        // none does.
        SpecialRules.SpecialRule specialRule = currentRules.Where((SpecialRules.SpecialRule rule) =>
        {
            return rule.type == type;
        }).FirstOrDefault<SpecialRules.SpecialRule>();
        // Disabling a type that is not active does nothing.
        if (specialRule != null)
        {
            // OnDisableRule runs while the rule is still listed, and it is removed only
            // afterwards.
            specialRule.OnDisableRule(parameters);
            currentRules.Remove(specialRule);
        }
    }

    //
    //  Is a rule active ?
    //
    public bool IsRuleActive(RuleType type)
    {
        // A linear scan by the type field. The list is at most as long as the number of enum
        // values, since each type is added once.
        for (int i = 0; i < currentRules.Count; i++)
        {
            if (currentRules[i].type == type)
            {
                return true;
            }
        }
        return false;
    }

    //
    //  build a new special rule object with a type
    //
    private SpecialRule GetNewRuleWithType(RuleType type)
    {
        // Stays null for a number outside the enum. EnableNewRule would still add that null to the
        // list.
        SpecialRule newRule = null;

        // Each case sets type to the value it matched, which IsRuleActive and DisableRule rely on
        // to find the rule.
        switch (type)
        {
            case RuleType.AlwaysFlyMode:
                newRule = new FlyModeRule();
                newRule.type = RuleType.AlwaysFlyMode;
                break;
            case RuleType.BlockPlayersRule:
                newRule = new BlockPlayerRule();
                newRule.type = SpecialRules.RuleType.BlockPlayersRule;
                break;
            case RuleType.AbilitySet:
                newRule = new AbilitySetRule();
                newRule.type = RuleType.AbilitySet;
                break;
            case RuleType.PlayerSubtype:
                newRule = new PlayerSubtypeRule();
                newRule.type = SpecialRules.RuleType.PlayerSubtype;
                break;
            case RuleType.OverideAbility:
                newRule = new OverideAbilityRule();
                newRule.type = RuleType.OverideAbility;
                break;
            case RuleType.EnemiesPasivity:
                newRule = new EnemiesPassivityRule();
                newRule.type = RuleType.EnemiesPasivity;
                break;
            case RuleType.SoulMode:
                newRule = new SoulModeRule();
                newRule.type = RuleType.SoulMode;
                break;
            case RuleType.CanSpawnInTheAir:
                newRule = new CanSpawnInTheAirSpecialRule();
                newRule.type = RuleType.CanSpawnInTheAir;
                break;
            case RuleType.LavaMonsterNoTouchGround:
                newRule = new SetLavaMonsterTouchGroundRule();
                newRule.type = RuleType.LavaMonsterNoTouchGround;
                break;
            case RuleType.AlwaysFadeToBlackOnRevive:
                newRule = new AlwaysFadeToBlackOnReviveSpecialRule();
                newRule.type = RuleType.AlwaysFadeToBlackOnRevive;
                break;
            case RuleType.UWShootDependOnSpeedSpecialRule:
                newRule = new UWShootDependOnSpeedSpecialRule();
                newRule.type = RuleType.UWShootDependOnSpeedSpecialRule;
                break;
            case RuleType.HighFightZonesSpecialRule:
                newRule = new HighFightZonesSpecialRule();
                newRule.type = RuleType.HighFightZonesSpecialRule;
                break;
            case RuleType.NoRespawnSpecialRule:
                newRule = new NoRespawnSpecialRule();
                newRule.type = RuleType.NoRespawnSpecialRule;
                break;
            case RuleType.AlliesDontCopyShootSpecialRule:
                newRule = new AlliesDontCopyShootSpecialRule();
                newRule.type = RuleType.AlliesDontCopyShootSpecialRule;
                break;
            case RuleType.NoControlledOnRespawn:
                newRule = new NoControlledOnRespawnSpecialRule();
                newRule.type = RuleType.NoControlledOnRespawn;
                break;
            case RuleType.NoAnimSoundsSpecialRule:
                newRule = new NoAnimSoundsSpecialRule();
                newRule.type = RuleType.NoAnimSoundsSpecialRule;
                break;
            case RuleType.CameraFocusControlledSpecialRule:
                newRule = new CameraFocusControlledSpecialRule();
                newRule.type = RuleType.CameraFocusControlledSpecialRule;
                break;
            case RuleType.ReverseGravitySpecialRule:
                newRule = new ReverseGravitySpecialRule();
                newRule.type = RuleType.ReverseGravitySpecialRule;
                break;
            case RuleType.AspireDeadSoulSpecialRule:
                newRule = new AspireDeadSoulSpecialRule();
                newRule.type = RuleType.AspireDeadSoulSpecialRule;
                break;
            case RuleType.DeadSoulBreakSpecialRule:
                newRule = new DeadSoulBreakSpecialRule();
                newRule.type = RuleType.DeadSoulBreakSpecialRule;
                break;
            case RuleType.HowlNoCallAlliesRule:
                newRule = new HowlNoCallAlliesRule();
                newRule.type = RuleType.HowlNoCallAlliesRule;
                break;
            case RuleType.AlwaysHideUISpecialRule:
                newRule = new AlwaysHideUISpecialRule();
                newRule.type = RuleType.AlwaysHideUISpecialRule;
                break;
            case RuleType.AutoResetSpecialRule:
                newRule = new AutoResetSpecialRule();
                newRule.type = RuleType.AutoResetSpecialRule;
                break;
        }

        // A fresh, unapplied object is returned on every call. EnableNewRule is what adds it to
        // the list and applies it.
        return newRule;
    }

    //
    //  Return the type of the parameters editing class for a rule type. Can return null
    //
    public Type GetParameterEditingPerRuleType(SpecialRules.RuleType type)
    {
        // Maps a rule type to the editor class for its parameters. For example, SoulMode gives
        // SoulModeRuleParametersEditing, and null means the type has no editor.
        switch (type)
        {
            case SpecialRules.RuleType.AlwaysFlyMode:
                // AlwaysFlyMode is listed but gets no editor, the same as any type left to the
                // default case.
                return null;
            case SpecialRules.RuleType.BlockPlayersRule:
                return typeof(BlockPlayerRuleParametersEditing);
            case SpecialRules.RuleType.AbilitySet:
                return typeof(AbilitySetRuleEditing);
            case SpecialRules.RuleType.PlayerSubtype:
                return typeof(PlayerSubtypeEditing);
            case SpecialRules.RuleType.OverideAbility:
                return typeof(OverideAbilityRuleEditing);
            case SpecialRules.RuleType.EnemiesPasivity:
                return typeof(EnemiesPassivityRuleEditing);
            case SpecialRules.RuleType.SoulMode:
                return typeof(SoulModeRuleParametersEditing);
            case SpecialRules.RuleType.AspireDeadSoulSpecialRule:
                return typeof(AspireDeadSoulSpecialRuleParametersEditing);
            case SpecialRules.RuleType.NoAnimSoundsSpecialRule:
                return typeof(NoAnimSoundsSpecialRuleEditing);
            // Covers every type without its own case, including SoulMode's neighbours such as
            // CanSpawnInTheAir.
            default:
                return null;
        }
    }

    //
    //  GEt type of class child of SpecialRuleEditing available for the enum RemvoveRuleType in SpecialRuleParametersAssignement
    //
    public Type GetRemoveParameterEditingPerRuleType(SpecialRules.RuleType type)
    {
        // Only BlockPlayersRule has a removal editor. Every other type, listed or not, yields
        // null.
        switch (type)
        {
            case SpecialRules.RuleType.AlwaysFlyMode:
                return null;
            case SpecialRules.RuleType.BlockPlayersRule:
                return typeof(RemoveBlockPlayerRuleParametersEditing);
            case SpecialRules.RuleType.AbilitySet:
                return null;
            case SpecialRules.RuleType.PlayerSubtype:
                return null;
            case SpecialRules.RuleType.OverideAbility:
                return null;
            default:
                return null;
        }
    }

    //
    //  Class for a rule
    //
    [Serializable]
    public abstract class SpecialRule
    {
        /// <summary>
        /// Set by GetNewRuleWithType and read by IsRuleActive and DisableRule to identify the rule.
        /// </summary>
        public SpecialRules.RuleType type;

        //
        // On Apply Rule with the Parameters
        //
        public abstract void OnApplyRule(SpecialRules.SpecialRuleParameters parameters);

        //
        // On Update - called every frame while rule is active
        //
        public abstract void OnUpdate();

        //
        // On Disable rule with the parameters
        //
        public abstract void OnDisableRule(SpecialRules.SpecialRuleParameters parameter);

        //
        // On apply rule with parameters and a target (mainly used for disable trigger animation)
        //
        public virtual void OnApplyRule(SpecialRules.SpecialRuleParameters parameters, GameObject target)
        {
        }
    }

    //
    //   Parameters of a special rule
    //
    [Serializable]
    public class SpecialRuleParameters
    {
        /// <summary>
        /// Each rule reads these arrays with its own index layout. SoulModeRule, for example, reads
        /// stringValues 0 for the soul bundle and 1 to 4 for four projectile bundles, checking each
        /// array's length first.
        /// </summary>
        [SerializeField] 
        public bool[] boolValues;
        [SerializeField] 
        public float[] floatValues;
        [SerializeField] 
        public string[] stringValues;
    }

    //
    //  Pattern for all special rules parameters editing classes - all other should extend this class
    //
    public class SpecialRuleEditing
    {
        /// <summary>
        /// Editor classes override this to edit the given parameters. The base version and
        /// SoulModeRuleParametersEditing leave them unchanged.
        /// </summary>
        public virtual void OnGUIEditing(SpecialRules.SpecialRuleParameters parameters)
        { }
    }
}

/*
 * Turns on enemy passivity through EnemiesManager when the rule is applied, and turns it off when
 * the rule is disabled.
 */
using UnityEngine;
using static SpecialRules;

public class EnemiesPassivityRule : SpecialRule
{
    public enum PasivityCondition { Always, AtLeastOneControlled, NobodyInControlled };

    public override void OnApplyRule(SpecialRuleParameters parameters)
    {
        // The condition arrives as a float and is cast to the enum: 0 is Always, 1
        // AtLeastOneControlled, 2 NobodyInControlled. boolValues[0] sets whether enemies can be
        // hit.
        EnemiesManager.MyInstance.EnableEnemiesPassivity((PasivityCondition)parameters.floatValues[0]);
        EnemiesManager.MyInstance.SetCanBeHit(parameters.boolValues[0]);
    }

    public override void OnDisableRule(SpecialRuleParameters parameter)
    {
        EnemiesManager.MyInstance.DisableEnemiesPassivity();
    }

    public override void OnUpdate()
    {

    }

}

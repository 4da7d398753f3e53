using UnityEngine;
using Magic.Helpers;

/// <summary>
/// Cette class permet d'activer la règle spécial qui élargit la zone de combat. 
/// Utilisé uniquement dans les cas ou les ennemies sont proches des trous, et on ne veut pas que le combat s'arrête trop tôt.
/// </summary>
public class HighFightZonesSpecialRule : SpecialRules.SpecialRule
{
    public override void OnApplyRule(SpecialRules.SpecialRuleParameters parameters)
    {
        // Multiplies by ten, and OnDisableRule divides by ten. The two calls must stay paired or
        // the distance drifts, for example 5 becomes 50 and then back to 5.
        SingletonMagic<EnemiesManager>.singleton.maxDistanceIsHole *= 10;
    }

    public override void OnDisableRule(SpecialRules.SpecialRuleParameters parameters)
    {
        // Float division undoes the multiply only if nothing else changed the value while the rule
        // was active.
        SingletonMagic<EnemiesManager>.singleton.maxDistanceIsHole /= 10;
    }

    public override void OnUpdate()
    {
        
    }

}

using UnityEngine;
using Magic.Helpers;

/// <summary>
/// Cette class permet d'activer la règle spécial qui empêche l'IA VIP de reproduire le Shoot du joueur.
/// Utilisé uniquement dans le level 2_22 (Kill du slime). Si le Slime ne se lance pas, le level nexiste plus tout simplement.
/// Cette règle est là pour empêcher l'IA VIP de charger le portail si il tire sur l'ennemie.
/// </summary>
public class AlliesDontCopyShootSpecialRule : SpecialRules.SpecialRule
{

    /// <summary>
    /// All three overrides are empty, so applying this rule changes no state here.
    /// </summary>
    public override void OnApplyRule(SpecialRules.SpecialRuleParameters parameters)
    {
    }

    public override void OnDisableRule(SpecialRules.SpecialRuleParameters parameters)
    {
        
    }

    public override void OnUpdate()
    {

    }

}

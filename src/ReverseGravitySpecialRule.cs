using UnityEngine;

/// <summary>
/// Turns gravity upside down while active; the characters' code reads the rule to turn themselves
/// and their controls over. Disabling puts back the gravity there was before.
/// </summary>
public class ReverseGravitySpecialRule : SpecialRules.SpecialRule
{
    private Vector2 gravityBefore;
    private bool applied;

    public override void OnApplyRule(SpecialRules.SpecialRuleParameters parameters)
    {
        if (applied)
        {
            return;
        }
        gravityBefore = Physics2D.gravity;
        Physics2D.gravity = -gravityBefore;
        applied = true;
    }

    public override void OnDisableRule(SpecialRules.SpecialRuleParameters parameters)
    {
        if (applied)
        {
            Physics2D.gravity = gravityBefore;
            applied = false;
        }
    }

    public override void OnUpdate()
    {
    }
}

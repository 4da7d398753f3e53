using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lets lava monsters go through the ground while active (boolValues[0] true lets them touch it
/// again): the layers of the lava monsters in the scene stop colliding with the "Ground" layer.
/// Disabling puts the collisions back.
/// </summary>
public class SetLavaMonsterTouchGroundRule : SpecialRules.SpecialRule
{
    private readonly HashSet<int> ignoredLayers = new HashSet<int>();

    public override void OnApplyRule(SpecialRules.SpecialRuleParameters parameters)
    {
        bool touchGround = parameters != null && parameters.boolValues != null && parameters.boolValues.Length > 0 && parameters.boolValues[0];
        int ground = LayerMask.NameToLayer("Ground");
        if (ground < 0)
        {
            return;
        }
        foreach (LavaMonsterBehavior monster in Object.FindObjectsOfType<LavaMonsterBehavior>())
        {
            int layer = monster.gameObject.layer;
            Physics2D.IgnoreLayerCollision(layer, ground, !touchGround);
            if (touchGround)
            {
                ignoredLayers.Remove(layer);
            }
            else
            {
                ignoredLayers.Add(layer);
            }
        }
    }

    public override void OnDisableRule(SpecialRules.SpecialRuleParameters parameters)
    {
        int ground = LayerMask.NameToLayer("Ground");
        foreach (int layer in ignoredLayers)
        {
            Physics2D.IgnoreLayerCollision(layer, ground, false);
        }
        ignoredLayers.Clear();
    }

    public override void OnUpdate()
    {
    }
}

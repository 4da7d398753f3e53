/*
 * Overrides selected settings on an AI2DController, referenced directly or found on a referenced
 * GameObject; each setting changes only when its flag is on. ApplyChanges holds the logic and is
 * static, so it can apply any instance's configuration to any controller.
 */
using UnityEngine;
using Magic.Helpers;
using System;

[AddComponentMenu("Activable/ChangeAI2DControllerTargetActivable")]
public class ChangeAI2DControllerTargetActivable : ReferenceActivable
{
    [Space]
    public bool changeMaxDistanceVisibility;
    [ShowOnCondition("changeMaxDistanceVisibility", false)]
    public float newMaxDistanceVisibility;
    [Space]
    public bool changeAlwaysFaceTarget;
    [ShowOnCondition("changeAlwaysFaceTarget", false)]
    public bool newchangeAlwaysFaceTarget;
    [Space]
    public bool changeSpawnWithYZOffset;
    [ShowOnCondition("changeSpawnWithYZOffset", false)]
    public bool newChangeSpawnWithYZOffset;

    public override Type[] CompatibleTypes
    {
        get
        {
            return compatibleTypes;
        }
    }

    public override void OnEnable()
    {
        activationCallbacks[typeof(GameObject)] = (activated, reference) => ActivateTransform(activated, (reference as GameObject).GetComponent<AI2DController>());
        activationCallbacks[typeof(AI2DController)] = (activated, reference) => ActivateTransform(activated, reference as AI2DController);

        base.OnEnable();
    }

    private void ActivateTransform(bool activated, AI2DController toChange)
    {
        // A GameObject without an AI2DController arrives here as null, and nothing changes.
        if (toChange == null)
            return;
        ApplyChanges(this, toChange);
    }

    public static void ApplyChanges(ChangeAI2DControllerTargetActivable activable, AI2DController toChange)
    {
        // Changing the visibility range also resets CurrentTarget to Vector2.zero.
        if (activable.changeMaxDistanceVisibility)
        {
            toChange.maxDistanceVisibility = activable.newMaxDistanceVisibility;
            toChange.CurrentTarget = Vector2.zero;
        }

        if (activable.changeSpawnWithYZOffset)
        {
            toChange.spawnWithYZOffset = activable.newChangeSpawnWithYZOffset;
        }

        if (activable.changeAlwaysFaceTarget)
        {
            // The face-target setting goes through SetAlwaysFace rather than a direct field
            // assignment.
            toChange.SetAlwaysFace(activable.newchangeAlwaysFaceTarget);
        }
    }

    static readonly Type[] compatibleTypes = new Type[] { typeof(GameObject), typeof(Reference), typeof(AI2DController) };
}

/*
 * Sends Custom2DController targets into a "FastRunTransition" state that runs them toward a
 * Transform or toward the first GameObject of another Reference, and on deactivation sends them
 * back to a named state. Activate first flattens the References list, including nested references,
 * into objects, and then hands off to the base class. The callbacks set up in OnEnable route
 * GameObject and controller references to ActivateFastRunObjective. Each controller's position in
 * objects picks its share of the spread offset, so a group fans out around the objective.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[AddComponentMenu("Activable/FastRunObjective")]
public class FastRunObjectiveActivable : ReferenceActivable
{
    private readonly static Type[] compatibleTypes = new Type[]
    {
        typeof (GameObject),
        typeof (Reference),
        typeof (Custom2DController)
    };

    public enum FastRunObjectiveTargetType
    {
        transform,
        reference
    }

    [Magic.Helpers.CustomToolTip("Activate to make target controllers to go to target objectives. \n if exitWhenReachingTarget is set to false the controllers will remain in fastrun state after reaching target", 20f)]
    [Header("Objective")]
    public FastRunObjectiveActivable.FastRunObjectiveTargetType objectiveType;

    [Magic.Helpers.ShowOnCondition("objectiveType", typeof(FastRunObjectiveActivable.FastRunObjectiveTargetType), FastRunObjectiveActivable.FastRunObjectiveTargetType.transform, false)]
    public Transform objective;

    [Magic.Helpers.ShowOnCondition("objectiveType", typeof(FastRunObjectiveActivable.FastRunObjectiveTargetType), FastRunObjectiveActivable.FastRunObjectiveTargetType.reference, false)]
    public Reference objectiveRef;

    [Header("Speed and offset")]
    public float speedRatio = 1f;

    public Vector2 offset;

    public Vector2 targetOffsetPerReference = Vector2.zero;

    [Header("Follow target")]
    public bool exitWhenReachingTarget = true;

    public string stateTagOnDesactivate = "NormalMovement";

    /// <summary>
    /// Flat list of the references from the last Activate, used only to give each controller an
    /// index for the spread offset.
    /// </summary>
    private readonly List<UnityEngine.Object> objects = new List<UnityEngine.Object>();

    public override Type[] CompatibleTypes
    {
        get
        {
            return compatibleTypes;
        }
    }

    public override void OnEnable()
    {
        // The callbacks are put in place before base.OnEnable runs. A GameObject without a
        // Custom2DController yields null, which ActivateFastRunObjective ignores.
        activationCallbacks[typeof(Custom2DController)] = delegate (bool activated, UnityEngine.Object reference)
        {
            ActivateFastRunObjective(activated, reference as Custom2DController);
        };
        activationCallbacks[typeof(GameObject)] = delegate (bool activated, UnityEngine.Object reference)
        {
            ActivateFastRunObjective(activated, (reference as GameObject).GetComponent<Custom2DController>());
        };
        base.OnEnable();
    }

    public override void Activate()
    {
        // The list is rebuilt on each activation, before base.Activate, so the index lookups in
        // ActivateFastRunObjective see the current references.
        objects.Clear();
        UnfoldReferences(References);
        base.Activate();
    }

    public void ActivateFastRunObjective(bool activated, Custom2DController controller)
    {
        // && binds tighter than ||, so this returns when both objectives are unset or when there
        // is no controller.
        if (objective == null && objectiveRef == null || controller == null)
        {
            return;
        }
        if (activated)
        {
            // A controller may be listed by its GameObject or as the component itself, so both are
            // looked up; if neither is found, the spread is zero.
            int index = objects.IndexOf(controller.gameObject);
            if (index == -1)
            {
                index = objects.IndexOf(controller);
            }
            // Example: index 2 with targetOffsetPerReference (1.5, 0) gives (3, 0), which is added
            // with offset to the objective's position.
            Vector2 spreadOffset = (index != -1) ? ((float)index * targetOffsetPerReference) : Vector2.zero;
            FastRunTransitionParam fastRunTransitionParam = new FastRunTransitionParam();
            switch (objectiveType)
            {
                case FastRunObjectiveTargetType.transform:
                    fastRunTransitionParam.target = objective.position + (Vector3)spreadOffset + (Vector3)offset;
                    fastRunTransitionParam.followTarget = objective;
                    break;
                case FastRunObjectiveTargetType.reference:
                    // Takes the first GameObject among the referenced objects; if there is none,
                    // target and followTarget keep their default values.
                    GameObject targetObject = (from refe in objectiveRef.References.Where(delegate (UnityEngine.Object refe)
                    {
                        return refe is GameObject;
                    })
                                             select refe as GameObject).FirstOrDefault<GameObject>();
                    if (targetObject)
                    {
                        fastRunTransitionParam.followTarget = targetObject.transform;
                        fastRunTransitionParam.target = targetObject.transform.position + (Vector3)spreadOffset + (Vector3)offset;
                    }
                    break;
            }
            fastRunTransitionParam.speedRatio = speedRatio;
            fastRunTransitionParam.directionAtEnd = 0f;
            fastRunTransitionParam.exitWhenReachingTarget = exitWhenReachingTarget;
            // followOffset carries the same spread plus offset that was used for the first target.
            fastRunTransitionParam.followOffset = spreadOffset + offset;
            fastRunTransitionParam.tolerance = 1f;
            controller.stateMachine.TransitionTo("FastRunTransition", fastRunTransitionParam, false);
            return;
        }
        // Deactivation sends the controller to stateTagOnDesactivate with no parameter.
        controller.stateMachine.TransitionTo(stateTagOnDesactivate, null, false);
    }

    private void UnfoldReferences(IEnumerable<UnityEngine.Object> refs)
    {
        // Depth first: a Reference with a non-null References list is replaced by its contents,
        // and anything else, including a Reference whose list is null, is added as it is.
        foreach (UnityEngine.Object current in refs)
        {
            Reference reference = current as Reference;
            if (reference != null && reference.References != null)
            {
                UnfoldReferences(reference.References);
            }
            else
            {
                objects.Add(current);
            }
        }
    }
}

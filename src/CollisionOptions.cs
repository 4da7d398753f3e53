/*
 * Decides whether a touching collider or collision passes a set of filters. A test checks the
 * layer mask first, then the optional tag list. When controllersOnly is set, it also checks the
 * controller-type bitmask, whether all players are present, the prefab type and transformation.
 * InitColliders must run first so the all-players check and IsPlayerInSwitch have the owner's
 * colliders to test against. The controllers set persists between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelveTec;
using UnityEngine;
using Magic.Helpers;

[Serializable]
public class CollisionOptions
{
    public LayerMask layers;
    public bool isTrigger = true;
    public bool controllersOnly;
    [BitMask]
    public CustomControllerType controllerType;
    public bool allPlayersMustBePresent;
    public bool checkPlayerPrefab;
    [BitMask]
    public PlayerPrefabType playerPrefabType;
    public bool tagOnly;
    public string[] acceptedTags;
    public bool transformToo = true;

    [NonSerialized, HideInInspector]
    public Collider2D[] colliders;
    /// <summary>
    /// Filled and pruned by both CheckOptions overloads; it records which controllers are currently
    /// inside the owner's colliders.
    /// </summary>
    private readonly HashSet<Custom2DController> controllers = new HashSet<Custom2DController>();

    public bool CheckOptions(Collider2D col, bool bypassAllPlayerCheck = false)
    {
        // The shift binds tighter than the AND, so layer 8 gives bit 256; if that bit is absent
        // from layers, the result is zero and the collider is rejected.
        if ((1 << col.gameObject.layer & (int)layers) == 0)
            return false;

        if (tagOnly && !acceptedTags.ContainsCustom(col.gameObject.tag))
            return false;

        if (controllersOnly)
        {
            // Searches the collider's own transform and then its parents, so a child collider of a
            // controller still counts.
            Custom2DController controller = col.transform.GetComponentInParent<Custom2DController>();
            if (controller == null)
                return false;

#pragma warning disable 618
            // Builds the flags the controller actually has, e.g. a controllable player gives
            // Player|Controllable; a controller with none of the three flags yields 0 and always
            // fails the next test.
            CustomControllerType cct =
                (controller.isPlayer ? CustomControllerType.Player : 0) |
                (controller.isControllable ? CustomControllerType.Controllable : 0) |
                (controller.isControlled ? CustomControllerType.Controlled : 0);
#pragma warning restore 618

            if ((controllerType & cct) == 0)
                return false;

            // Skipped when the caller bypasses it or colliders was never initialised or is empty.
            if (!bypassAllPlayerCheck && allPlayersMustBePresent && colliders != null && colliders.Length > 0)
            {
                // Drops destroyed controllers and those no longer touching the owner's colliders,
                // then adds this one; with 2 of 3 spawned players inside, the counts differ and
                // the check fails.
                controllers.RemoveWhere(ctrlr => ctrlr == null || !IsPlayerInSwitch(ctrlr));
                controllers.Add(controller);
                if (controllers.Count != PlayerNetSpawner.SpawnedPlayers.Count)
                    return false;
            }

            if (checkPlayerPrefab && !controller.IsPlayerPrefabType(playerPrefabType))
                return false;

            if (!transformToo && controller.isTransformation)
                return false;
        }

        return true;
    }

    /// <summary>
    /// Same steps as the Collider2D overload, without the prefab-type and transformation checks.
    /// </summary>
    public bool CheckOptions(Collision2D col, bool bypassAllPlayerCheck = false)
    {
        if ((1 << col.gameObject.layer & (int)layers) == 0)
            return false;

        if (tagOnly && !acceptedTags.ContainsCustom(col.gameObject.tag))
            return false;

        if (controllersOnly)
        {
            Custom2DController controller = col.transform.GetComponentInParent<Custom2DController>();
            if (controller == null)
                return false;

#pragma warning disable 618
            CustomControllerType cct =
                (controller.isPlayer ? CustomControllerType.Player : 0) |
                (controller.isControllable ? CustomControllerType.Controllable : 0) |
                (controller.isControlled ? CustomControllerType.Controlled : 0);
#pragma warning restore 618

            if ((controllerType & cct) == 0)
                return false;

            if (!bypassAllPlayerCheck && allPlayersMustBePresent && colliders != null && colliders.Length > 0)
            {
                controllers.RemoveWhere(ctrlr => ctrlr == null || !IsPlayerInSwitch(ctrlr));
                controllers.Add(controller);
                if (controllers.Count != PlayerNetSpawner.SpawnedPlayers.Count)
                    return false;
            }
        }

        return true;
    }

    public bool IsPlayerInSwitch(Custom2DController controller)
    {
        // True when any of the owner's colliders touches the controller's physics collider.
        return colliders.AnyCustom(col => col.CollideWith(controller.PhysicColComp));
    }

    public void InitColliders(Component self)
    {
        // Collects colliders on the owner and its active children.
        colliders = self.GetComponentsInChildren<Collider2D>();
    }
}

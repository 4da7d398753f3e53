using Magic.Helpers;
using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// The filter of the PlayMaker trigger actions: which objects entering count, by layer, tag and,
/// for characters, by kind (player, controllable, controlled) and playable character.
/// </summary>
[Serializable]
public class ActionCollisionOptions
{
    public LayerMask layers = -1;
    public bool tagOnly;
    public string[] acceptedTags = new string[0];
    public bool controllersOnly;
    [BitMask]
    public CustomControllerType controllerType = (CustomControllerType)int.MaxValue;
    public bool checkPlayerPrefab;
    [BitMask]
    public PlayerPrefabType playerPrefabType = (PlayerPrefabType)int.MaxValue;
    public bool transformToo = true;

    [NonSerialized]
    public Collider2D[] colliders;

    /// <summary>
    /// The colliders of the object doing the check, itself and its children.
    /// </summary>
    public void InitColliders(GameObject self)
    {
        colliders = self ? self.GetComponentsInChildren<Collider2D>() : new Collider2D[0];
    }

    public bool CheckOptions(GameObject go)
    {
        if (!go)
        {
            return false;
        }
        if ((1 << go.layer & (int)layers) == 0)
        {
            return false;
        }
        if (tagOnly && (acceptedTags == null || !acceptedTags.Contains(go.tag)))
        {
            return false;
        }
        if (controllersOnly)
        {
            Custom2DController controller = go.transform.GetComponentInParent<Custom2DController>();
            if (!controller || !CheckController(controller, controllerType, checkPlayerPrefab ? playerPrefabType : (PlayerPrefabType)int.MaxValue))
            {
                return false;
            }
            if (!transformToo && controller.isTransformation)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// The controller is of a kind in controllerType and, for players, a character in
    /// playerPrefabType.
    /// </summary>
    public static bool CheckController(Custom2DController controller, CustomControllerType controllerType, PlayerPrefabType playerPrefabType)
    {
        if (!controller)
        {
            return false;
        }
        CustomControllerType kind =
            (controller.isPlayer ? CustomControllerType.Player : 0) |
            (controller.isControllable ? CustomControllerType.Controllable : 0) |
            (controller.isControlled ? CustomControllerType.Controlled : 0);
        if ((controllerType & kind) == 0)
        {
            return false;
        }
        return !controller.isPlayer || controller.IsPlayerPrefabType(playerPrefabType);
    }
}

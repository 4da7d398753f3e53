/*
 * Builds the list of player GameObjects anew on each read of References. The source is either the
 * spawned players or the spawned and dead players from PlayerNetSpawner. Controllers are dropped
 * if they fail the controller-type mask, the prefab-type mask or the optional trigger overlap.
 * With emptyControlledToo, empty-controlled controllers are added as well, filtered by the trigger
 * only.
 */
using Magic.Helpers;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PlayersReference : Reference
{
    public bool deadPlayersToo;
    public bool emptyControlledToo;
    [BitMask]
    public CustomControllerType playerType;
    [BitMask]
    public PlayerPrefabType playerPrefabType;
    [Space]
    public bool onlyInTrigger;
    /// <summary>
    /// The trigger filter applies only when onlyInTrigger is set and a trigger is assigned;
    /// otherwise position plays no part.
    /// </summary>
    [ShowOnCondition("onlyInTrigger", false)]
    public Collider2D trigger;

    public override IEnumerable<UnityEngine.Object> References
    {
        get
        {
            List<UnityEngine.Object> objList = new List<UnityEngine.Object>();

            // In this branch, as in the live-only branch, a zero playerType means no type
            // filter.
            if(deadPlayersToo)
            {
                // The spawner's collection is copied into a new list, so removing filtered entries
                // leaves it unchanged.
                List<Custom2DController> controllers = new List<Custom2DController>(PlayerNetSpawner.SpawnedPlayersAndDeadPlayers);
                List<Custom2DController> toRemove = new List<Custom2DController>();

                foreach(Custom2DController controller in controllers)
                {
                    // The mask is built from the controller's flags. A controlled player gets
                    // Player|Controlled and passes a playerType of Controlled, because the AND is
                    // nonzero.
                    CustomControllerType type = (CustomControllerType)0;
                    if (controller.isPlayer) type |= CustomControllerType.Player;
                    if (controller.isControllable) type |= CustomControllerType.Controllable;
                    if (controller.isControlled) type |= CustomControllerType.Controlled;
                    if (playerType > 0 && (playerType & type) == 0) toRemove.Add(controller);

                    // A zero prefab mask disables this filter.
                    if (playerPrefabType > 0 && !controller.IsPlayerPrefabType(playerPrefabType)) toRemove.Add(controller);

                    if (onlyInTrigger && trigger)
                        if (!MagicGeometry.CollideWith(trigger, controller.PhysicColComp)) toRemove.Add(controller);

                }

                // Removal waits until after the loop because the list cannot change while it is
                // being iterated.
                controllers.RemoveFrom(toRemove);
                // Null controllers are skipped before their gameObject is read.
                objList = controllers.Where(contr => contr != null).Select(contr => (UnityEngine.Object)contr.gameObject).ToList();
            }
            else
            {
                List<Custom2DController> controllers = new List<Custom2DController>(PlayerNetSpawner.SpawnedPlayers);
                List<Custom2DController> toRemove = new List<Custom2DController>();

                foreach(Custom2DController controller in controllers)
                {
                    CustomControllerType type = (CustomControllerType)0;
                    if (controller.isPlayer) type |= CustomControllerType.Player;
                    if (controller.isControllable) type |= CustomControllerType.Controllable;
                    if (controller.isControlled) type |= CustomControllerType.Controlled;
                    if (playerType > 0 && (playerType & type) == 0) toRemove.Add(controller);

                    if (playerPrefabType > 0 && !controller.IsPlayerPrefabType(playerPrefabType)) toRemove.Add(controller);

                    if (onlyInTrigger && trigger)
                        if (!MagicGeometry.CollideWith(trigger, controller.PhysicColComp)) toRemove.Add(controller);

                }

                controllers.RemoveFrom(toRemove);
                objList = controllers.Where(contr => contr != null).Select(contr => (UnityEngine.Object)contr.gameObject).ToList();
            }

            if (emptyControlledToo)
            {
                // Empty-controlled controllers bypass the type and prefab masks.
                List<Custom2DController> controllers = new List<Custom2DController>(PlayerNetSpawner.EmptyControlledControllers);

                if (onlyInTrigger && trigger)
                {
                    List<Custom2DController> toRemove = new List<Custom2DController>();
                    foreach (Custom2DController controller in controllers)
                    {
                        bool remove = true;

                        if (MagicGeometry.CollideWith(trigger, controller.PhysicColComp))
                        {
                            remove = false;
                        }

                        if (remove) toRemove.Add(controller);
                    }

                    controllers.RemoveFrom(toRemove);
                }

                // Union drops GameObjects already in the list, so an object found in both sources
                // appears once.
                objList = objList.Union(
                    controllers.Where(contr => contr != null)
                    .Select(contr => contr.gameObject)
                    )
                    .ToList();
            }

            return objList;
        }
    }
}

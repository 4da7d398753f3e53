/*
 * While enabled, hooks Trigger to the linked Holdable's OnUseHoldable and unhooks it on disable.
 * Each use walks the objects touching allLava. An object with LavaToStoneGroupReference components
 * sends Treatment to each referenced group's state machine. Only objects without any such
 * reference are passed to their ReactToFan.
 */
using UnityEngine;

public class LavaToStoneFan : MonoBehaviour {
    [Header("Links")]
    public Holdable holdable; // Trigger référence.
    public CollidingEnumerator allLava;

    [Header("Action")]
    public string eventName = "Transformed";

    private void OnEnable() {
        if (holdable) {
            holdable.OnUseHoldable += Trigger;
        }
    }

    private void Trigger() {
        if (!allLava) {
            return;
        }
        
        for (var i = 0; i < allLava.GetCollidingObjectCount(); i++) {
            if (i >= allLava.GetCollidingObjectCount()) {
                break;
            }
            if (!allLava.ObjectsColliding[i]) {
                continue;
            }
            // Objects that carry lava group references skip the ReactToFan check through the
            // continue below.
            var lavaToStoneController = allLava.ObjectsColliding[i].GetComponents<LavaToStoneGroupReference>();
            if (lavaToStoneController != null && lavaToStoneController.Length > 0) {
                for (var j = 0; j < lavaToStoneController.Length; j++) {
                    if(!lavaToStoneController[j]) {
                        continue;
                    }
                    lavaToStoneController[j].lavaToStoneGroup.statemachine.SendMessageToStateMachine(LavaToStoneGroupMessage.Treatment);
                }
                continue;
            }
            var reactToFanController = allLava.ObjectsColliding[i].GetComponent<ReactToFan>();
            if (reactToFanController) {
                reactToFanController.Trigger();
            }
        }
    }

    private void OnDisable() {
        if (holdable) {
            holdable.OnUseHoldable -= Trigger;
        }
    }
}

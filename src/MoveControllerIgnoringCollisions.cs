/*
 * Carries controllers through this trigger along direction at speed while letting them pass
 * through geometry. A controller found in the trigger is registered once: its gravity is disabled,
 * and its non-trigger colliders are turned into triggers and remembered. Leaving restores gravity
 * and those colliders. One coroutine moves every registered controller each frame until none
 * remain.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MoveControllerIgnoringCollisions : MonoBehaviour {
    public Vector2 direction;
    public float speed;

    private bool isUpdating = false;

    private readonly HashSet<Custom2DController> controllers = new HashSet<Custom2DController>();
    private readonly Dictionary<Custom2DController, List<Collider2D>> colliders = new Dictionary<Custom2DController, List<Collider2D>>();
    
    /// <summary>
    /// Stay fires every physics step during an overlap, and the Contains check means only the first
    /// of these registers the controller.
    /// </summary>
    public void OnTriggerStay2D(Collider2D col) {
        var controller = GetController(col);
        if (controller && !controllers.Contains(controller)) {
            controllers.Add(controller);
            controller.DisabledGravity = true;
            var allColidersInController = controller.GetComponentsInChildren<Collider2D>();
            foreach (var currentCol in allColidersInController) {
                if (!currentCol.isTrigger) {
                    currentCol.isTrigger = true;
                    if (!colliders.TryGetValue(controller, out var all)) {
                        colliders[controller] = new List<Collider2D>();
                        all = colliders[controller];
                    }
                    all.Add(currentCol);
                }
            }
            if (!isUpdating) {
                StartCoroutine(UpdateControllers());
            }
        }
    }

    private void OnTriggerExit2D(Collider2D col) {
        var controller = GetController(col);
        if (controller && controllers.Contains(controller)) {
            controllers.Remove(controller);
            controller.DisabledGravity = false;
            if (colliders.TryGetValue(controller, out var allCollidersOfBody)) {
                foreach (var currentCol in allCollidersOfBody) {
                    currentCol.isTrigger = false;
                }
            }
        }
    }

    /// <summary>
    /// The coroutine restarts only when controllers are still registered and no loop is marked as
    /// running.
    /// </summary>
    private void OnEnable() {
        if (!isUpdating && controllers.Any()) {
            StartCoroutine(UpdateControllers());
        }
    }

    private void OnDisable() {
        isUpdating = false;
    }

    private Custom2DController GetController(Collider2D col) {
        return col.gameObject.transform.GetComponentInParent<Custom2DController>();
    }

    /// <summary>
    /// Destroyed controllers are dropped each frame. Direction is not normalized, so direction (1,
    /// 0) with speed 10 moves a controller about 0.17 units per frame at 60 frames a second.
    /// </summary>
    private IEnumerator UpdateControllers() {
        isUpdating = true;
        while (controllers.Any()) {
            controllers.RemoveWhere(ctrlr => ctrlr == null);
            foreach (var controller in controllers) {
                controller.transform.position += (Vector3)direction * speed * Time.deltaTime;
            }
            yield return null;
        }
        isUpdating = false;
    }
}

/*
 * Hides the cursor at start and again once the mouse has stayed still for
 * timeToHideMouseAfterNoMoves seconds, and shows it on any movement.
 */
using UnityEngine;

public class MouseHidder : MonoBehaviour {
    float currentMoveCD;
    public float timeToHideMouseAfterNoMoves = 1;
    Vector3 lastMouseCoordinate = Vector3.zero;

    void Start () {
        Cursor.visible = false;
        currentMoveCD = timeToHideMouseAfterNoMoves;
    }

    void Update() {
        if ((Input.mousePosition - lastMouseCoordinate).sqrMagnitude > 0.1f) {
            Cursor.visible = true;
            currentMoveCD = timeToHideMouseAfterNoMoves;
        }
        else if (currentMoveCD <= 0f) {
            Cursor.visible = false;
        }
        else {
            // Unscaled time keeps the countdown running even when Time.timeScale is 0.
            currentMoveCD -= Time.unscaledDeltaTime;
        }

        lastMouseCoordinate = Input.mousePosition;
    }
}

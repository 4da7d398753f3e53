/*
 * Kills the controller's character when it is squeezed: grounded while touching a roof, or pressed
 * between front and back walls while one of them moves toward it. Update runs both checks each
 * frame unless the character is dead or a player in HollywoodMode; in that case all timers and
 * caches are reset. Each check adds Time.deltaTime while its condition holds and calls
 * controller.Death once a threshold is exceeded. The LastObject caches keep component lookups from
 * repeating every frame.
 */
using UnityEngine;

public class CrushedChecker : MonoBehaviour {
    /// <summary>
    /// Cache for one contact role, holding the last object seen and whether it had a rigidbody or
    /// platform effector. For walls it also holds the object's last position.
    /// </summary>
    public class LastObject {
        public GameObject lastObj;
        public bool hasRigidbody;
        public bool hasPlatformEffector;
        public Vector2 lastPos;
    }

    public Custom2DController controller;
    public CollidingEnumerator roofs;
    /// <summary>
    /// Seconds each squeeze condition has held continuously.
    /// </summary>
    float timeSinceWallFront, timeSinceWallBack;
    float timeSinceGroundedAndRoof;
    /// <summary>
    /// Thresholds in seconds: for example, with maxTimeGroundAndRoof at 0.1 and 60 fps, the
    /// condition must hold for more than 0.1 s, about 7 frames.
    /// </summary>
    public float maxTimeWalls = 0.05f, maxTimeGroundAndRoof = 0.1f;
    public float minMoveWalls = 0.05f;
    private LastObject lastRoof = new LastObject(), lastGround = new LastObject(), lastFrontWall = new LastObject(), lastBackWall = new LastObject();

    void OnEnable() {
        if(!controller) {
            controller = GetComponent<Custom2DController>();
        }
        if(roofs) {
            // Re-applies the roof detector's flags and empties its contact list, so contacts from
            // before the disable are dropped.
            roofs.onTrigger = true;
            roofs.shouldNotBeTrigger = true;
            roofs.Clear();
        }
        timeSinceWallFront = 0;
        timeSinceWallBack = 0;
        timeSinceGroundedAndRoof = 0;
        lastRoof.lastObj = null;
        lastGround.lastObj = null;
        lastFrontWall.lastObj = null;
        lastBackWall.lastObj = null;
        if(controller && controller.WallBackComp) {
            controller.WallBackComp.ForceCheck();
        }
        if(controller && controller.WallFrontComp) {
            controller.WallFrontComp.ForceCheck();
        }
        if(controller.GroundCheckComp) {
            controller.GroundCheckComp.Clear();
            controller.GroundCheckComp.CheckOnceGrounded();
        }
    }

    void Update() {
        // Dead characters and players in HollywoodMode cannot be crushed, and everything is reset
        // so timing restarts from zero afterwards.
        if(controller.IsDead ||
        (controller.GetIsPlayer() &&
            controller is PlayerControllerCustom &&
            (controller as PlayerControllerCustom).HollywoodMode)) {
            if(roofs) {
                roofs.Clear();
            }
            timeSinceWallFront = 0;
            timeSinceWallBack = 0;
            timeSinceGroundedAndRoof = 0;
            lastRoof.lastObj = null;
            lastGround.lastObj = null;
            lastFrontWall.lastObj = null;
            lastBackWall.lastObj = null;
            return;
        }
        // While grabbing a corner both checks are skipped, but their timers keep their values
        // instead of resetting.
        if(controller && !controller.IsDead && roofs && !controller.stateMachine.IsStateActive("GrabCorner")) {
            WallsCheck();
            GroundRoofCheck();
        }
        if(roofs) {
            roofs.onTrigger = true;
            roofs.shouldNotBeTrigger = true;
        }
    }

    private void GroundRoofCheck() {
        // Without a ground hit the roof timer keeps its current value.
        if(!controller.GroundCheckComp || !controller.GroundCheckComp.lastHitCollider) {
            return;
        }

        int roofCount = roofs.ObjectsCollidingCol.Count;
        bool hasCrushedDownUp = false;
        if(controller.GetIsGrounded()) { //grounded and roof -> crush
            // GodMode leaves hasCrushedDownUp false, which resets the timer below.
            if(!(controller.stateMachine && controller.stateMachine.IsStateActive("GodMode"))) {
                for(int i = 0; i < roofCount; i++) {
                    // Skips destroyed roof entries and any pair where the roof or the ground is
                    // tagged NoCrushKill or NoGround.
                    if(!roofs.ObjectsCollidingCol[i] ||
                    roofs.ObjectsCollidingCol[i].CompareTag("NoCrushKill") ||
                    roofs.ObjectsCollidingCol[i].CompareTag("NoGround") ||
                    controller.GroundCheckComp.lastHitCollider.CompareTag("NoCrushKill") ||
                    controller.GroundCheckComp.lastHitCollider.CompareTag("NoGround")) {
                        continue;
                    }

                    // Cached results are reused when the roof or ground is the same object as last
                    // time.
                    bool hasEffector = (roofs.ObjectsCollidingCol[i] == lastRoof.lastObj ? lastRoof.hasPlatformEffector : roofs.ObjectsCollidingCol[i].GetComponent<PlatformEffector2D>() != null); //platform effector check
                    bool roofHasRigidbody = (roofs.ObjectsCollidingCol[i] == lastRoof.lastObj ? lastRoof.hasRigidbody : roofs.ObjectsCollidingCol[i].GetComponentInParent<Rigidbody2D>() != null); //rigidbody check
                    bool downHasRigidbody = (controller.GroundCheckComp.lastHitCollider.gameObject == lastGround.lastObj ? lastGround.hasRigidbody : controller.GroundCheckComp.lastHitCollider.attachedRigidbody != null); //rigidbody check
                    // Caches are rewritten only when the object changes, so lookups run once per
                    // new roof or ground.
                    if(lastRoof.lastObj != roofs.ObjectsCollidingCol[i]) {
                        lastRoof.lastObj = roofs.ObjectsCollidingCol[i].gameObject;
                        lastRoof.hasRigidbody = roofHasRigidbody;
                        lastRoof.hasPlatformEffector = hasEffector;
                    }
                    if(lastGround.lastObj != controller.GroundCheckComp.lastHitCollider.gameObject) {
                        lastGround.lastObj = controller.GroundCheckComp.lastHitCollider.gameObject;
                        lastGround.hasRigidbody = downHasRigidbody;
                    }
                    // A roof with a PlatformEffector2D never crushes. Otherwise at least one of
                    // the two surfaces needs a rigidbody, so a static roof over static ground
                    // never counts.
                    if(!hasEffector && (roofHasRigidbody || downHasRigidbody)) { //no effector on roof and rigidbody on roof or on down
                        hasCrushedDownUp = true;
                        break;
                    }
                }
            }
        }
        if(hasCrushedDownUp) {
            timeSinceGroundedAndRoof += Time.deltaTime;
        } else {
            timeSinceGroundedAndRoof = 0;
        }
        if(timeSinceGroundedAndRoof > maxTimeGroundAndRoof) {
            controller.Death(controller.gameObject);
        }
    }

    private void WallsCheck() {
        bool godMode = false;
        //if immune
        if(controller.stateMachine && controller.stateMachine.IsStateActive("GodMode")) {
            godMode = true;
        }
        bool backHasRigidbody = false, frontHasRigidbody = false;
        bool backMoves = false, frontMoves = false;

        // The timer runs whenever a qualifying wall is touched, even a static one; whether the
        // wall moves is decided separately below.
        if(!godMode && controller.WallBack && controller.WallBackComp.lastHit &&
            !controller.WallBackComp.lastHit.gameObject.CompareTag("NoCrushKill") &&
            !controller.WallBackComp.lastHit.gameObject.CompareTag("NoGround")) {

            // Uses the collider's attached rigidbody, unlike the roof check, which searches
            // parents.
            backHasRigidbody = (controller.WallBackComp.lastHit.gameObject == lastBackWall.lastObj ? lastBackWall.hasRigidbody : controller.WallBackComp.lastHit.attachedRigidbody != null);
            if(lastBackWall.lastObj != controller.WallBackComp.lastHit.gameObject) {
                lastBackWall.lastObj = controller.WallBackComp.lastHit.gameObject;
                lastBackWall.hasRigidbody = backHasRigidbody;
                // Recording the position on first contact makes that frame's movement delta zero.
                lastBackWall.lastPos = controller.WallBackComp.lastHit.transform.position;
            }
            if(backHasRigidbody && lastBackWall != null && controller.WallBackComp.lastHit) {
                // A stored position of exactly (0,0) counts as no sample, so no movement is
                // measured that frame.
                if(lastBackWall.lastPos != Vector2.zero) {
                    Vector2 dist = (Vector2)controller.WallBackComp.lastHit.transform.position - lastBackWall.lastPos;
                    Vector2 distWithMe = (Vector2)controller.GetTransformPosition() - (Vector2)controller.WallBackComp.lastHit.transform.position;
                    // Counts as pushing when the wall moved more than minMoveWalls on X toward the
                    // character: dist runs from the old to the new wall position, and distWithMe
                    // from the wall to the character. For example, a wall moving from x=2 to 2.1
                    // with the character at x=3 gives dot 0.1*0.9 > 0, and 0.1 > 0.05.
                    if(Mathf.Abs(dist.x) > minMoveWalls && dist != Vector2.zero && Vector2.Dot(dist, distWithMe) > 0) {
                        backMoves = true;
                    }
                }
                // Stores this frame's position for the next frame's delta.
                lastBackWall.lastPos = controller.WallBackComp.lastHit.transform.position;
            }

            timeSinceWallBack += Time.deltaTime;
        } else {
            timeSinceWallBack = 0;
        }

        if(!godMode && controller.WallFront && controller.WallFrontComp.lastHit &&
            !controller.WallFrontComp.lastHit.gameObject.CompareTag("NoCrushKill") &&
            !controller.WallFrontComp.lastHit.gameObject.CompareTag("NoGround")) {

            frontHasRigidbody = (controller.WallFrontComp.lastHit.gameObject == lastFrontWall.lastObj ? lastFrontWall.hasRigidbody : controller.WallFrontComp.lastHit.attachedRigidbody != null);
            if(lastFrontWall.lastObj != controller.WallFrontComp.lastHit.gameObject) {
                lastFrontWall.lastObj = controller.WallFrontComp.lastHit.gameObject;
                lastFrontWall.hasRigidbody = frontHasRigidbody;
                lastFrontWall.lastPos = controller.WallFrontComp.lastHit.transform.position;
            }
            if(frontHasRigidbody && lastFrontWall != null && controller.WallFrontComp.lastHit) {
                if(lastFrontWall.lastPos != Vector2.zero) {
                    Vector2 dist = (Vector2)controller.WallFrontComp.lastHit.transform.position - lastFrontWall.lastPos;
                    Vector2 distWithMe = (Vector2)controller.GetTransformPosition() - (Vector2)controller.WallFrontComp.lastHit.transform.position;
                    if(Mathf.Abs(dist.x) > minMoveWalls && dist != Vector2.zero && Vector2.Dot(dist, distWithMe) > 0) {
                        frontMoves = true;
                    }
                }
                lastFrontWall.lastPos = controller.WallFrontComp.lastHit.transform.position;
            }

            timeSinceWallFront += Time.deltaTime;
        } else {
            timeSinceWallFront = 0;
        }

        // Death needs a moving rigidbody wall on at least one side, and walls touched on both
        // sides for longer than maxTimeWalls.
        if((backHasRigidbody && backMoves) || (frontHasRigidbody && frontMoves)) {
            if(timeSinceWallFront > maxTimeWalls && timeSinceWallBack > maxTimeWalls) {
                controller.Death(controller.gameObject);
            }
        }
    }
}

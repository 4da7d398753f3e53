/*
 * Launches 2D controllers off the platform in two stages. When a controller's visual center enters
 * the input trigger within the surface arc, the controllers dictionary gets an entry with a
 * precomputed launch rotation, the controller's jumps are zeroed, and WaitForInput watches for
 * jump input for tolerance seconds. Pressing jump in that time marks the entry for a max bounce.
 * On reaching the bounce trigger, the platform forces either the "BounceJump" or the
 * "MaxBounceJump" jump, plays the bump effects and restores the controller's jumps.
 * StillCanJumpAfterBounce then briefly allows upgrading a normal bounce, and leaving the input
 * trigger drops the entry.
 */
using UnityEngine;
using Magic.Helpers;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using Magic.Visual;
using Rewired;

public class BouncingPlatform : MonoBehaviour, IFxReferences
{
    public CollidingEnumerator checkForInputTrigger;
    public CollidingEnumerator bounceTrigger;
    /// <summary>
    /// Passed as the animation index argument to every PerformJump call made by the platform.
    /// </summary>
    public int animJumpIndex;

    /// <summary>
    /// Selects the rotation that GetNeededRotation returns for a launch. bouncingType is used on
    /// contact, and bouncingTypeOnInput replaces it once jump input has been seen.
    /// </summary>
    public enum BouncingType
    {
        AngleFromCenter,
        TransformRotation,
        Absolute
    }
    public BouncingType bouncingType;
    public BouncingType bouncingTypeOnInput;

    [Header("To Play On Bump")]
    public Activable[] toPlayOnBump;
    public PlayMakerFSM[] toEnableOnBump;
    [FxName]
    public string toSpawnOnBump;
    public TransformScaler toactivateOnBump;

    private Animator animator;
    public Animator Animator
    {
        get
        {
            if (animator == null)
            {
                animator = GetComponentInChildren<Animator>();
            }
            return animator;
        }
    }

    /// <summary>
    /// Holds toSpawnOnBump as its single element, so the list has one entry even when no effect
    /// name is set.
    /// </summary>
    public List<string> FxReferences
    {
        get { return new List<string>() { toSpawnOnBump }; }
    }

    /// <summary>
    /// Per-controller bounce state, kept in controllers. inputDone selects the max bounce jump.
    /// angleWithOffset keeps the raw angle so the rotation can be rebuilt with another
    /// BouncingType. run is the WaitForInput coroutine. alreadyJumpedTime throttles bounces to one
    /// per 0.5 s.
    /// </summary>
    public class BounceInfo
    {
        public bool inputDone;
        public Quaternion neededRotation;
        public float angleWithOffset;
        public Coroutine run;
        public float alreadyJumpedTime;
        public BounceInfo(bool inputDone, Quaternion neededRotation, float angleWithOffset)
        {
            this.inputDone = inputDone;
            this.angleWithOffset = angleWithOffset;
            this.neededRotation = neededRotation;
        }
    }

    /// <summary>
    /// tolerance is how many seconds WaitForInput polls for jump input. surfaceArc is the full
    /// cone, in degrees, around transform.up: a controller counts only within half of it, so 180
    /// accepts directions up to 90° from up.
    /// </summary>
    public float tolerance = 0.5f;
    public float surfaceArc = 180f;
    /// <summary>
    /// Entries are added by either trigger's start handler and removed only by RemoveController, on
    /// exit from the input trigger.
    /// </summary>
    public readonly Dictionary<Custom2DController, BounceInfo> controllers = new Dictionary<Custom2DController, BounceInfo>();
    /// <summary>
    /// When true, a held jump counts as well as a fresh press, both in WaitForInput and in
    /// StillCanJumpAfterBounce.
    /// </summary>
    public bool holdJumpInput = true;
    /// <summary>
    /// noJumpAfterBump is written to CanJumpCd after each forced jump. canMaxJumpAfterBump is the
    /// window, in seconds, that StillCanJumpAfterBounce gives for upgrading to the max jump.
    /// </summary>
    public float noJumpAfterBump = 0.25f;
    public float canMaxJumpAfterBump = 0.25f;

    /// <summary>
    /// Undoes the input-trigger setup by stopping the entry's coroutine, dropping the entry and
    /// re-enabling air X inertia for player controllers. A null or untracked controller is ignored.
    /// </summary>
    private void RemoveController(Custom2DController controller)
    {
        if (controller == null || !controllers.Keys.ContainsCustomWithAlloc(controller))
            return;

        if (controllers[controller].run != null)
            StopCoroutine(controllers[controller].run);
        controllers.Remove(controller);
        PlayerControllerCustom pControl = controller as PlayerControllerCustom;
        if (pControl != null)
            pControl.EnableAirXInertia(true);
    }

    /// <summary>
    /// Ends at once when the controller has no "BounceJump" entry. The loop runs only for a
    /// PlayerControllerCustom and checks input only when "MaxBounceJump" exists. On the first frame
    /// with jump input, it rebuilds the rotation from the stored angle with bouncingTypeOnInput and
    /// sets inputDone. After tolerance seconds it ends and leaves inputDone false.
    /// </summary>
    private IEnumerator WaitForInput(Custom2DController controller)
    {
        // "Collision" fires when the controller enters the input zone, and EndWaiting fires
        // "Bounce" after the launch.
        if (Animator != null)
            Animator.SetTrigger("Collision");

        int normalJumpIdx = GetJumpID(controller, "BounceJump");
        int maxJumpIdx = GetJumpID(controller, "MaxBounceJump");
        if (normalJumpIdx < 0)
            yield break;

        float startTime = Time.time;
        PlayerControllerCustom pController = controller as PlayerControllerCustom;
        while (pController != null && Time.time - startTime <= tolerance)
        {
            if (maxJumpIdx >= 0 && pController != null)
                if ((holdJumpInput && pController.inputHandler.GetInputValue(InputType.jumpHold)) || pController.inputHandler.GetInputValue(InputType.jump))
                {
                    if (controllers.Keys.ContainsCustomWithAlloc(controller))
                    {
                        controllers[controller].neededRotation = GetNeededRotation(controllers[controller].angleWithOffset, bouncingTypeOnInput);
                        controllers[controller].inputDone = true;
                    }
                    yield break;
                }
            yield return null;
        }
    }

    /// <summary>
    /// AngleFromCenter turns the stored angle into a Z rotation, so -30 gives a rotation of -30°
    /// about Z. TransformRotation takes the platform's current rotation. Absolute ignores both and
    /// returns identity.
    /// </summary>
    private Quaternion GetNeededRotation(float angleWithOffset, BouncingType bouncingTypeL)
    {
        Quaternion neededRotation = Quaternion.identity;
        switch (bouncingTypeL)
        {
            case BouncingType.AngleFromCenter:
                neededRotation = Quaternion.Euler(0, 0, angleWithOffset);
                break;
            case BouncingType.TransformRotation:
                neededRotation = transform.rotation;
                break;
            case BouncingType.Absolute:
                neededRotation = Quaternion.identity;
                break;
            default:
                break;
        }
        return neededRotation;
    }

    /// <summary>
    /// Runs at the end of each accepted bounce. It restores the jumps zeroed on entry, stops any
    /// pending WaitForInput and fires "Bounce". The dictionary entry stays in place.
    /// </summary>
    private void EndWaiting(Custom2DController controller)
    {
        controller.AvailableJumps = controller.maxPossibleJumps;
        if (controllers.Keys.ContainsCustomWithAlloc(controller) && controllers[controller].run != null)
            StopCoroutine(controllers[controller].run);
        if (Animator != null)
            Animator.SetTrigger("Bounce");
        PlayerControllerCustom pController = controller as PlayerControllerCustom;
        if (pController != null)
            pController.EnableAirXInertia(true);
    }

    /// <summary>
    /// Linear search of jumpValues for the first entry with a matching name. It returns -1 when
    /// there is none, which WaitForInput uses to skip waiting or skip input checks.
    /// </summary>
    private int GetJumpID(Custom2DController controller, string jumpName)
    {
        int jumpId = -1;
        for (int idJump = 0; idJump < controller.jumpValues.Length; idJump++)
        {
            if (controller.jumpValues[idJump].name == jumpName)
            {
                jumpId = idJump;
                break;
            }
        }
        return jumpId;
    }


    #region Tool
    /// <summary>
    /// These subscriptions are paired with the removals in OnDisable, and either trigger may be
    /// left unassigned.
    /// </summary>
    private void OnEnable()
    {
        if (checkForInputTrigger)
        {
            checkForInputTrigger.StartCollidingEvent += InputTriggerCollisionStart;
            checkForInputTrigger.ExitCollidingEvent += InputTriggerCollisionExit;
        }
        if (bounceTrigger)
        {
            bounceTrigger.StartCollidingEvent += BounceTriggerCollisionStart;
        }
    }

    private void OnDisable()
    {
        if (checkForInputTrigger)
        {
            checkForInputTrigger.ExitCollidingEvent -= InputTriggerCollisionExit;
            checkForInputTrigger.StartCollidingEvent -= InputTriggerCollisionStart;
        }
        if (bounceTrigger)
        {
            bounceTrigger.StartCollidingEvent -= BounceTriggerCollisionStart;
        }
    }

    private void InputTriggerCollisionStart(GameObject col)
    {
        Custom2DController controller = col.transform.GetComponentInParent<Custom2DController>();
        // A controller that already has an entry is ignored, so re-entering does not restart the
        // wait.
        if (controller == null || controllers.Keys.ContainsCustomWithAlloc(controller))
            return;

        // Measures the angle between the platform's up and the direction from its pivot to the
        // controller's visual center.
        float angleBetweenSpeed = Vector3.Angle(transform.up, ((Vector2)controller.transform.position + controller.VisualCenterOffset - (Vector2)transform.position).normalized);
        if (angleBetweenSpeed <= surfaceArc * 0.5f)
        {
            // The angle from AngleFromVector2, shifted by -90, is stored in BounceInfo so that
            // WaitForInput can rebuild the rotation with bouncingTypeOnInput.
            float angleToBounceDirection = MagicGeometry.AngleFromVector2(((Vector2)controller.transform.position + controller.VisualCenterOffset - (Vector2)transform.position).normalized, true) - 90;
            Quaternion neededRotation = GetNeededRotation(angleToBounceDirection, bouncingType);
            controllers.Add(controller, new BounceInfo(false, neededRotation, angleToBounceDirection));

            // Zeroed jumps and disabled air X inertia last until EndWaiting or RemoveController
            // restores them.
            controller.AvailableJumps = 0;
            PlayerControllerCustom pController = controller as PlayerControllerCustom;
            if (pController != null)
                pController.EnableAirXInertia(false);
            controllers[controller].run = StartCoroutine(WaitForInput(controller));
        }
    }

    /// <summary>
    /// The direction here is measured from the bounce trigger's collider center rather than the
    /// platform pivot. A controller that skipped the input trigger gets an entry on the spot with
    /// inputDone false, so it receives the normal bounce.
    /// </summary>
    private void BounceTriggerCollisionStart(GameObject col)
    {
        Custom2DController controller = col.transform.GetComponentInParent<Custom2DController>();
        int jumpIdx = 0;

        if (controller == null)
            return;

        Vector2 dir = ((Vector2)controller.transform.position + controller.VisualCenterOffset - bounceTrigger.MyCol.GetCenter()).normalized;
        float angleBetweenSpeed = Vector2.Angle(transform.up, dir);
        if (angleBetweenSpeed > surfaceArc * 0.5f)
            return;

        if (!controllers.Keys.ContainsCustomWithAlloc(controller))
        {
            float angleToBounceDirection = MagicGeometry.AngleFromVector2(((Vector2)controller.transform.position + controller.VisualCenterOffset - (Vector2)transform.position).normalized, true) - 90;
            Quaternion neededRotation = GetNeededRotation(angleToBounceDirection, bouncingType);
            controllers.Add(controller, new BounceInfo(false, neededRotation, angleToBounceDirection));
        }

        // Allows at most one bounce per 0.5 s per controller. alreadyJumpedTime starts at 0, so
        // first contact passes. StillCanJumpAfterBounce resets it to 0 when its window ends
        // without a max jump.
        if (Time.time > controllers[controller].alreadyJumpedTime + 0.5f)
        {
            Quaternion rotation;
            bool resetPlayerState = false;

            // Contact during an attack with the Crush attack set counts as input and gives the max
            // bounce. Any attack makes the state return to "NormalMovement" after the bounce.
            if (controller.stateMachine.IsStateActive("Attack"))
            {
                PlayerFight fight = controller.GetComponent<PlayerFight>();
                if (fight != null && fight.currentAttackSet.type == PlayerAttackSetType.Crush)
                    controllers[controller].inputDone = true;
                resetPlayerState = true;
            }
             
            controllers[controller].alreadyJumpedTime = Time.time;

            if (!controllers[controller].inputDone)
            {
                jumpIdx = GetJumpID(controller, "BounceJump");
                rotation = controllers[controller].neededRotation;
                // CanJumpCd is zeroed just before the forced jump and set to noJumpAfterBump
                // afterwards. The follow-up window starts only if the normal jump succeeded.
                controller.CanJumpCd = 0;

                if (controller.PerformJump(jumpIdx, animJumpIndex, rotation))
                {
                    controller.CanJumpCd = noJumpAfterBump;
                    StartCoroutine(StillCanJumpAfterBounce(controller, rotation));
                }
            }
            else
            {
                jumpIdx = GetJumpID(controller, "MaxBounceJump");
                controller.CanJumpCd = 0;
                controller.PerformJump(jumpIdx, animJumpIndex, controllers[controller].neededRotation);
                controller.CanJumpCd = noJumpAfterBump;
            }
            
            FxSpawner.SpawnFx(toSpawnOnBump, controller);
            if (toactivateOnBump)
                toactivateOnBump.StartTransformation(toactivateOnBump.tranistionOnHit);
            controller.AvailableJumps = controller.maxPossibleJumps;
            if (toPlayOnBump != null)
                foreach (Activable toPlay in toPlayOnBump)
                    if (toPlay)
                        toPlay.Activate();
            if (toEnableOnBump != null)
            {
                foreach (PlayMakerFSM toEnable in toEnableOnBump)
                    if (toEnable)
                    {
                        // Stop followed by Start makes each FSM run again from its start on every
                        // bump, whether or not it was already enabled.
                        toEnable.Fsm.RestartOnEnable = true;
                        toEnable.enabled = true;
                        toEnable.Fsm.Stop();
                        toEnable.Fsm.Start();
                    }
            }
            EndWaiting(controller);
            controller.ToPlayOnBounce();
            if (resetPlayerState)
                controller.stateMachine.TransitionTo("NormalMovement");
        }
    }

    /// <summary>
    /// Adds frame time to t. The first frame with jump input within canMaxJumpAfterBump seconds
    /// (0.25 by default) performs "MaxBounceJump" with the same rotation and exits without touching
    /// alreadyJumpedTime. When the window runs out, alreadyJumpedTime is cleared so the next
    /// contact is not throttled.
    /// </summary>
    private IEnumerator StillCanJumpAfterBounce(Custom2DController controller, Quaternion neededRotation)
    {
        float t = 0;

        while (t <= canMaxJumpAfterBump)
        {
            if ((holdJumpInput && controller.inputHandler.GetInputValue(InputType.jumpHold)) || controller.inputHandler.GetInputValue(InputType.jump))
            {
                int maxJumpIdx = GetJumpID(controller, "MaxBounceJump");
                controller.PerformJump(maxJumpIdx, animJumpIndex, neededRotation, true);
                t = canMaxJumpAfterBump;
                yield break;
            }
            t += Time.deltaTime;
            yield return null;
        }

        if (controllers.ContainsKey(controller))
            controllers[controller].alreadyJumpedTime = 0;
    }

    private void InputTriggerCollisionExit(GameObject col)
    {
        Custom2DController controller = col.transform.GetComponentInParent<Custom2DController>();
        if (controller == null)
            return;

        // Leaving the input trigger is the only path that removes a controller's entry.
        RemoveController(controller);
    }
    #endregion
}

/*
 * Moves the player camera onto one fixed target, or through a chain of targets, while the camera's
 * own movement behaviour is switched off, and later hands control back. Activate records the
 * current field of view, depth and position, then starts one of two coroutines: MoveCameraToTarget
 * blends position and FOV over a set time, and MoveCameraToTargetPhysic pushes the camera with
 * forces each physics step. In multi-target mode each finished leg waits, advances
 * currentIndexMultiTarget and starts the next leg. Deactivate either returns to the recorded
 * position (ToOldValues) or releases the camera while blending FOV and movement multipliers back
 * (TimedDesactivate). Every entry point stops running coroutines first, so only one routine drives
 * the camera at a time.
 */
using System.Collections;
using System.Collections.Generic;
using Magic.Helpers;
using UnityEngine;
using UnityEngine.Serialization;

[AddComponentMenu("Activable/LockCameraActivable")]
public class LockCameraActivable : Activable {
    [ShowOnCondition("useMultiTargets", true)]
    public Transform target;

    public bool changeFov;

    [ShowOnCondition("changeFov", false)]
    public float targetFOV = 60;

    [ShowOnCondition("physicMvmt", false)]
    public float speed = 50f;

    [ShowOnCondition("physicMvmt", true)]
    public float timeToLock = 2f;

    public float timeToUnLock = 2f;

    [ShowOnCondition("physicMvmt", false)]
    public bool constantMvmt;

    [CustomToolTip(true, "lockCameraActivableDescription", 0f)]
    [Tooltip(" Warning : no Fov changes in physic mvmt")]
    public bool physicMvmt;

    [FormerlySerializedAs("disableCollidersDuringTransition")] public bool disableCameraColDuringTransition;

    public bool mixWithCameraInterpolate;

    [Header("MultiTargets")]
    public bool useMultiTargets;

    public LockCameraTarget[] allTargets;

    [Header("Unlock Camera")]
    public bool unlockWhenTransitionFinished;

    /// <summary>
    /// Scales transition speed; it divides the lock duration in the timed path and multiplies
    /// per-target speed in the physics path, and Deactivate resets it to 1.
    /// </summary>
    private float speedMultiplier = 1;

    public bool goBackToFirstPlaceAfterFinished;

    public bool doNothingOnDesactivate;

    private PlayerCamera playerCamera;

    /// <summary>
    /// Stays 0 until Activate has run, which is what Deactivate's oldFOV &gt; 0 check relies on.
    /// </summary>
    private float oldFOV;

    private float oldZ;

    private bool cameraColWasDisabled = false;

    private CameraSwitching camSwitch;

    private Vector3 oldPos;

    /// <summary>
    /// Index into allTargets of the leg in progress; reset to 0 on each Activate.
    /// </summary>
    private int currentIndexMultiTarget = 0;

    public float SpeedMultiplier
    {
        get => speedMultiplier;
        set
        {
            speedMultiplier = value;
        }
    }


    public void Awake()
    {
        // Needs an object tagged RootCamera with a CameraSwitching component in the scene,
        // otherwise Awake throws.
        var cameraSwitch = GameObject.FindGameObjectWithTag("RootCamera").GetComponent<CameraSwitching>();
        playerCamera     = cameraSwitch.playerCameraScriptComponent;
        // camSwitch comes from CinematicManager, not from the RootCamera object found above.
        camSwitch        = CinematicManager.CameraSwitching;
    }

    public override void Activate()
    {
        oldFOV             = playerCamera.DesiredFieldOfView;
        oldZ               = playerCamera.transform.position.z;
        currentIndexMultiTarget = 0;
        // Stops an earlier lock or unlock routine so two coroutines never drive the camera at
        // once.
        StopAllCoroutines();

        // In multi-target mode the coroutines replace this end with the current target's position,
        // so zero is never used as a destination.
        Vector3 end = useMultiTargets ? Vector3.zero : target.position;
        if (physicMvmt)
        {
            StartCoroutine(MoveCameraToTargetPhysic(end));
        }
        else
        {
            StartCoroutine(MoveCameraToTarget(end));
        }
         // Turns off the camera's own following while the lock is active; TimedDesactivate,
         // ToOldValues and Stop turn it back on.
         playerCamera.EnabledMovementBehavior = false;
        if (!mixWithCameraInterpolate)
        {
            camSwitch.enabled = false;
        }

        // Position that ToOldValues returns to when goBackToFirstPlaceAfterFinished is set.
        oldPos = playerCamera.transform.position;
    }

    public override void Deactivate()
    {
        StopAllCoroutines();

        if (!doNothingOnDesactivate)
        {
            if (goBackToFirstPlaceAfterFinished)
            {
                // Skips the return trip when Activate never ran, because oldFOV and oldPos would
                // not have been recorded yet.
                if (oldFOV > 0)
                {
                    StartCoroutine(ToOldValues());
                }
            }
            else
            {
                StartCoroutine(TimedDesactivate(timeToUnLock));
            }
        }

        SpeedMultiplier = 1f;
    }

    private IEnumerator MoveCameraToTargetPhysic(Vector3 end)
    {
        // In this path the travel rate is speed, or the target's speed times SpeedMultiplier;
        // timeToLock is not used here.
        float effectiveSpeed = speed;
        if (useMultiTargets)
        {
            if (allTargets != null && allTargets.Length > currentIndexMultiTarget &&
                allTargets[currentIndexMultiTarget] != null)
            {
                end                    = allTargets[currentIndexMultiTarget].target.position;
                effectiveSpeed         = allTargets[currentIndexMultiTarget].speed * SpeedMultiplier;
            }
            else
            {
                // A missing or null target ends the sequence without unlocking.
                yield break;
            }
        }

        // The Vector2 conversion drops z, so only x and y distance count toward arrival.
        Vector2 startToEnd = end - playerCamera.transform.position;
        // Runs until the camera is within 1 unit of the target.
        while (startToEnd.sqrMagnitude > 1)
        {
            startToEnd = end - playerCamera.transform.position;

            if (!mixWithCameraInterpolate)
            {
                // Vector3.Lerp clamps its t to 0..1, so a speed of 1 or more snaps the inner
                // camera offset straight to zero.
                playerCamera.cameraComp.transform.localPosition =
                    Vector3.Lerp(playerCamera.cameraComp.transform.localPosition, Vector3.zero, effectiveSpeed);
            }

            Vector2 force = Vector2.zero;
            if (constantMvmt)
            {
                // Example with speed 50 and a distance of 20: constant mode pushes with magnitude
                // 50, the near branch does not apply, and the proportional branch gives 20 × 50 =
                // 1000; at a distance of 5 the near branch gives 10 × 50 = 500.
                force = startToEnd.normalized * effectiveSpeed;
            }
            else if (startToEnd.magnitude < 10)
            {
                force = startToEnd.normalized * 10f * effectiveSpeed;
            }
            else
            {
                force = (startToEnd) * effectiveSpeed;
            }

            playerCamera.AddCameraMovement(force);

            // Forces are applied once per physics step rather than once per frame.
            yield return new WaitForFixedUpdate();
        }

        // Only the last target in the list can reach the unlock step below; earlier legs chain
        // into a fresh coroutine instead.
        if (useMultiTargets && currentIndexMultiTarget < allTargets.Length - 1)
        {
            // WaitForSeconds uses scaled time, unlike the unscaled timing used for the blends.
            yield return new WaitForSeconds(allTargets[currentIndexMultiTarget].timeToStayIn);
            currentIndexMultiTarget++;
            StartCoroutine(MoveCameraToTargetPhysic(end));
            yield break;
        }

        if (unlockWhenTransitionFinished)
        {
            Deactivate();
        }
    }

    private IEnumerator MoveCameraToTarget(Vector3 end)
    {
        float effectivetimeToLock = timeToLock;
        if (useMultiTargets)
        {
            if (allTargets != null && allTargets.Length > currentIndexMultiTarget &&
                allTargets[currentIndexMultiTarget] != null)
            {
                end                    = allTargets[currentIndexMultiTarget].target.position;
                // In the timed path the target's speed value is used as the leg's duration in
                // seconds.
                effectivetimeToLock = allTargets[currentIndexMultiTarget].speed;
            }
            else
            {
                yield break;
            }
        }

        var start         = playerCamera.transform.position;
        var startLocalCam = playerCamera.cameraComp.transform.localPosition;
        var fromFOV       = playerCamera.DesiredFieldOfView;

        var startTime = Time.unscaledTime;
        var t         = 0f;

        while (t <= 1.0f)
        {
            // Example: effectivetimeToLock 2 and SpeedMultiplier 2 give a 1-second leg, so 0.5 s
            // after start t = 0.5; unscaled time keeps the blend running while the game is paused.
            t = (Time.unscaledTime - startTime) / (effectivetimeToLock / SpeedMultiplier);


            if (!mixWithCameraInterpolate)
            {
                playerCamera.cameraComp.transform.localPosition = MagicAnimation.SmoothStep(startLocalCam, Vector3.zero, t);
            }

            playerCamera.SetPosition(MagicAnimation.SmoothStep(start, end, t));

            if (changeFov)
            {
                // Mathf.SmoothStep clamps t, so the overshoot on the last iteration lands exactly
                // on targetFOV.
                playerCamera.DesiredFieldOfView = Mathf.SmoothStep(fromFOV, targetFOV, t);
            }

            yield return null;
        }

        if (useMultiTargets && currentIndexMultiTarget < allTargets.Length - 1)
        {
            yield return new WaitForSeconds(allTargets[currentIndexMultiTarget].timeToStayIn);
            currentIndexMultiTarget++;
            StartCoroutine(MoveCameraToTarget(end));
            yield break;
        }

        if (unlockWhenTransitionFinished)
        {
            Deactivate();
        }
    }

    private IEnumerator TimedDesactivate(float timeToUnLock)
    {
        // Control is handed back straight away, and the FOV and movement multipliers are then
        // eased in over timeToUnLock.
        playerCamera.EnabledMovementBehavior = true;
        if (!mixWithCameraInterpolate)
        {
            camSwitch.enabled = true;
        }

        var newFOV     = playerCamera.DesiredFieldOfView;
        var startTime  = Time.unscaledTime;
        var t          = 0f;


        while (t <= 1.0f)
        {
            t = (Time.unscaledTime - startTime) / timeToUnLock;

            if (changeFov)
            {
                playerCamera.DesiredFieldOfView = Mathf.Lerp(newFOV, oldFOV, t);
            }

            var pos = playerCamera.transform.position;
            pos.z = Mathf.Lerp(pos.z, oldZ, t);

            if (goBackToFirstPlaceAfterFinished)
            {
                playerCamera.SetPosition(pos);
            }

            // Ramps the camera's movement multipliers from 0 up to 1 so its own following fades
            // back in instead of jumping.
            playerCamera.SetAllMovementMultiplier(t);

            yield return null;
        }
    }

    private IEnumerator ToOldValues()
    {
        Vector3 start;

        if (!physicMvmt)
        {
            start = playerCamera.transform.position;
            var newFOV     = playerCamera.DesiredFieldOfView;
            var startTime  = Time.unscaledTime;
            var t          = 0f;


            while (t <= 1.0f)
            {
                // The return trip reuses timeToLock as its duration, not timeToUnLock.
                t = (Time.unscaledTime - startTime) / timeToLock;

                if (changeFov)
                {
                    playerCamera.DesiredFieldOfView = Mathf.Lerp(newFOV, oldFOV, t);
                }

                playerCamera.SetPosition(Vector3.Lerp(start, oldPos, t));
                yield return null;
            }
        }
        else
        {
            Vector2 startToEnd = oldPos - playerCamera.transform.position;
            // Stops once the x/y distance is under about 0.1 units (squared distance 0.01).
            while (startToEnd.sqrMagnitude > 0.010000001f)
            {
                startToEnd = oldPos - playerCamera.transform.position;

                if (!mixWithCameraInterpolate)
                {
                    playerCamera.cameraComp.transform.localPosition =
                        Vector3.Lerp(playerCamera.cameraComp.transform.localPosition, Vector3.zero,
                                speed   * Time.unscaledDeltaTime);
                }

                Vector2 force = Vector2.zero;
                if (constantMvmt)
                {
                    force = startToEnd.normalized * speed;
                }
                else if (startToEnd.magnitude < 1)
                {
                    force = startToEnd.normalized * speed;
                }
                else
                {
                    force = (startToEnd) * speed;
                }


                playerCamera.AddCameraMovement(force);
                yield return  new WaitForFixedUpdate();
            }
        }

        // Control returns only after the camera has arrived back at oldPos.
        playerCamera.EnabledMovementBehavior = true;
        if (!mixWithCameraInterpolate)
        {
            camSwitch.enabled = true;
        }
    }

    /// <summary>
    /// Releases the camera at once, with no FOV or position blend.
    /// </summary>
    public override void Stop()
    {
        base.Stop();
        StopAllCoroutines();
        playerCamera.EnabledMovementBehavior = true;
        if (!mixWithCameraInterpolate)
        {
            camSwitch.enabled = true;
        }
    }

    /// <summary>
    /// Stops the routines but leaves camera movement and camSwitch as they are, so the camera stays
    /// locked.
    /// </summary>
    public void InstantStop() { StopAllCoroutines(); }
}

/*
 * Moves the view between the gameplay camera reached through PlayerCamera.singleton and a
 * cinematic Camera, and blends trigger-requested offsets of position, rotation and field of view
 * on the gameplay camera. With useMainCamera true, the switch methods start a coroutine that
 * drives the gameplay camera's cine position and rotation toward and then along the cinematic
 * camera, and a second coroutine blends them back. With it false, the cinematic camera is
 * activated, and LateUpdate, through CinematicCameraChanges, blends its transform and field of
 * view between the two cameras. Trigger blending also runs from LateUpdate, on every frame except
 * while such a non-main transition is active. A game-to-cine switch (smooth or cut) is expected
 * before the matching cine-to-game switch, whose paths finish by calling
 * CinematicManager.EffectiveEndCine.
 */
using System.Collections;
using Magic;
using Magic.Helpers;
using UnityEngine;

/// <summary>
/// Runs in edit mode too; the pause check in LateUpdate applies only while Application.isPlaying,
/// so edit-mode updates keep running.
/// </summary>
[ExecuteInEditMode]
public class CameraSwitching : MonoBehaviour
{
    /// <summary>
    /// Gameplay camera that every method here drives; Start overwrites any inspector value with
    /// PlayerCamera.singleton, and LateUpdate does nothing while it is missing.
    /// </summary>
    public PlayerCamera playerCameraScriptComponent;

    /// <summary>
    /// GameObject of the cinematic camera: the main-camera coroutines read its pose, and LateUpdate
    /// writes it when blending in the other mode.
    /// </summary>
    GameObject cameraTarget;
    /// <summary>
    /// Non-main-camera transition flags, read only by CinematicCameraChanges. The game-to-cine
    /// switch sets the first; the cine-to-game switch sets the second and clears the first. Each is
    /// cleared again when its blend completes.
    /// </summary>
    bool isSwitchingToCine = false;
    bool isSwitchingToGame = false;
    /// <summary>
    /// Tolerance used three ways when ending the out-blend: 0.1 units of distance (compared
    /// squared, so 0.01), 0.1 of field of view and 0.1 degrees of z rotation.
    /// </summary>
    const float MIN_DIST = 0.1f;
    /// <summary>
    /// Normalised 0..1 progress of a cine transition. CinematicCameraChanges advances it each
    /// frame, MainCameraFollowCineCam recomputes it from Time.time, and the switch methods that
    /// start a blend reset it to 0.
    /// </summary>
    float timeAfterStartedTransition = 0f;
    /// <summary>
    /// Field of view and transform captured on entering and on leaving a non-main cine, used as the
    /// blend target and the blend start respectively.
    /// </summary>
    CameraTarget targetCinematicTransition;
    CameraTarget targetCinematicTransitionOut;
    private Camera cameraTargetComponent;
    /// <summary>
    /// Transition durations in seconds. Per-frame blending divides Time.deltaTime by them, and the
    /// coroutines skip their blend loops when the value is zero or negative.
    /// </summary>
    float timeTransIn = 0f;
    float timeTransOut = 0f;
    /// <summary>
    /// End-of-cine options, replaced by each game-to-cine switch (null included);
    /// MainCameraFollowTimedGoBackToNormal substitutes a default instance when it is null.
    /// </summary>
    CinematicManager.EndOfCineAdditionalParameters endOfCineAdditionalParameters;

    /// <summary>
    /// Optional easing curves applied to progress; a null curve, or one without keys, falls back to
    /// linear progress.
    /// </summary>
    AnimationCurve transitionCurveIn;
    AnimationCurve transitionCurveOut;

    /// <summary>
    /// Mode flag: true drives the gameplay camera through coroutines, false hands rendering to the
    /// cinematic camera. Every switch call overwrites it first.
    /// </summary>
    bool useMainCamera = true;

    /// <summary>
    /// Handle of the running follow or return coroutine, kept so that the next switch can stop it
    /// before starting another.
    /// </summary>
    Coroutine mainCameraFollowCine;
    /// <summary>
    /// Gameplay camera z recorded at a main-camera switch into a cine, put back by
    /// StopCineCoroutines.
    /// </summary>
    float zBeforeCine;

    /// <summary>
    /// Start field of view of the trigger blend, snapshotted from DesiredFieldOfView when a new
    /// trigger request is accepted.
    /// </summary>
    private float currentFieldOfView = 0;
    /// <summary>
    /// Target field of view of the trigger blend; a value of -1 or less, together with zero
    /// offsets, marks a request to return to normal.
    /// </summary>
    private float fieldOfViewModifiedByTriggers = -1;
    /// <summary>
    /// Trigger blend duration before scaling by GlobalGameParam.singleton.cameraTriggerTimeRatio.
    /// It starts at -1, so with a positive ratio the elapsed-time checks fail and no trigger blend
    /// runs until the first request.
    /// </summary>
    private float modifiedByTriggersSwitchingTime = -1;
    private float timeSinceStartedModifyingByTriggers = 0f;
    /// <summary>
    /// Desired offsets are the trigger's target local pose. Current offsets are the camera
    /// component's local pose when the request arrived, and they serve as the blend start.
    /// </summary>
    private Vector3 desiredPositionOffsetFromTrigger = Vector3.zero;
    private Vector3 desiredRotationOffsetFromTrigger = Vector3.zero;
    private Vector3 currentPositionOffsetFromTrigger = Vector3.zero;
    private Vector3 currentRotationOffsetFromTrigger = Vector3.zero;

    /// <summary>
    /// Selects the return-to-normal branch of CameraChangesFromTrigger; every accepted trigger
    /// request recomputes it.
    /// </summary>
    [SerializeField]
    private bool resetTriggerValue = true;

    /// <summary>
    /// Field of view that the reset branch returns to; Start sets it from the player camera, or
    /// from GlobalGameParam when that gives 0.
    /// </summary>
    public float normalFieldOfView { get; set; }

    public void Start()
    {
        playerCameraScriptComponent = PlayerCamera.singleton;
        isSwitchingToCine = false;

        if (playerCameraScriptComponent)
        {
            normalFieldOfView = playerCameraScriptComponent.NormalDesiredFieldOfView;
        }
        // Also covers a missing player camera, since the property then keeps its default of 0.
        if (normalFieldOfView == 0)
        {
            normalFieldOfView = GlobalGameParam.singleton.normalCameraFoV;
        }
    }

    public void LateUpdate()
    {
        if (Application.isPlaying && PauseManager.IsTimePaused)
        {
            return;
        }
        if (playerCameraScriptComponent)
        {
            // CinematicCameraChanges clears this while a non-main transition is running, so
            // trigger offsets are not applied on top of the cinematic blend.
            bool canSwitchPosRotFieldOfViewFromTrigger = true;
            //Le différent cas
            if (!useMainCamera)
            {
                canSwitchPosRotFieldOfViewFromTrigger = CinematicCameraChanges(canSwitchPosRotFieldOfViewFromTrigger);
            }
            CameraChangesFromTrigger(canSwitchPosRotFieldOfViewFromTrigger);
        }
    }

    /// <summary>
    /// Advances the current trigger blend by one frame and applies it to the gameplay camera.
    /// Progress is elapsed / (switchingTime × cameraTriggerTimeRatio); e.g. switchingTime 2, ratio
    /// 1 and 0.5 s elapsed give 0.25. Field of view uses Mathf.SmoothStep, position is eased by a
    /// SmoothStep of the progress, and rotation is a plain Quaternion.Lerp. Mathf.SmoothStep and
    /// Quaternion.Lerp clamp their factor, so a last frame that overshoots the duration lands
    /// exactly on the target.
    /// </summary>
    private void CameraChangesFromTrigger(bool canSwitchPosRotFieldOfViewFromTrigger)
    {
        if (canSwitchPosRotFieldOfViewFromTrigger)
        {
            // Return-to-normal branch: blends from the snapshot to normalFieldOfView, a zero local
            // offset and identity rotation, and stops updating once the elapsed time reaches the
            // scaled duration.
            if (resetTriggerValue)
            {
                if (timeSinceStartedModifyingByTriggers < modifiedByTriggersSwitchingTime * GlobalGameParam.singleton.cameraTriggerTimeRatio)
                {
                    // While the camera may not dezoom in play mode, a reset that starts from a
                    // positive z offset is held without advancing time. It resumes from the same
                    // point once CanDezoom allows it.
                    if (Application.isPlaying && !PlayerCamera.singleton.CanDezoom && currentPositionOffsetFromTrigger.z > 0)
                    {
                        return;
                    }
                    timeSinceStartedModifyingByTriggers += MagicUtility.GetEditorDeltaTime(playerCameraScriptComponent.UpdateWhenGameInPause);
                    Mathf.Min(timeSinceStartedModifyingByTriggers, modifiedByTriggersSwitchingTime * GlobalGameParam.singleton.cameraTriggerTimeRatio);
                    float ratio = timeSinceStartedModifyingByTriggers / (modifiedByTriggersSwitchingTime * GlobalGameParam.singleton.cameraTriggerTimeRatio);
                    playerCameraScriptComponent.DesiredFieldOfView = Mathf.SmoothStep(currentFieldOfView, normalFieldOfView, ratio);
                    playerCameraScriptComponent.SetCameraCompLocalPosition(MagicAnimation.SmoothStep(currentPositionOffsetFromTrigger, Vector3.zero, Mathf.SmoothStep(0, 1, ratio)));
                    playerCameraScriptComponent.SetCameraCompLocalRotation(Quaternion.Lerp(Quaternion.Euler(currentRotationOffsetFromTrigger.x, currentRotationOffsetFromTrigger.y, currentRotationOffsetFromTrigger.z), Quaternion.identity, ratio));
                }
            }
            else
            {
                // Blend-to-trigger branch. It uses <=, so if the elapsed time lands exactly on the
                // scaled duration, the final pose keeps being reapplied while the inner check
                // below no longer advances time.
                if (timeSinceStartedModifyingByTriggers <= modifiedByTriggersSwitchingTime * GlobalGameParam.singleton.cameraTriggerTimeRatio && GlobalGameParam.singleton)
                {
                    float desiredZ = desiredPositionOffsetFromTrigger.z;

                    // Limits the z target. When the desired z is larger in magnitude than the
                    // current local z, and the camera's world z already exceeds |maxZCamera|, the
                    // target becomes the local z minus testMax. E.g. maxZCamera 20, world z 25,
                    // local z 3 and desired z 10 give testMax -5 and testMin -7, so desiredZ = 3 -
                    // (-5) = 8.
                    float testMax = Mathf.Abs(GlobalGameParam.singleton.maxZCamera) - Mathf.Abs(playerCameraScriptComponent.GetCameraCompPosition().z);
                    float testMin = Mathf.Abs(playerCameraScriptComponent.GetCameraCompLocalPosition().z) - Mathf.Abs(desiredPositionOffsetFromTrigger.z);

                    if (testMin < 0 && testMax < 0)
                    {
                        desiredZ = playerCameraScriptComponent.GetCameraCompLocalPosition().z - testMax;
                    }

                    // With dezoom disallowed in play mode, a target z below the snapshot z freezes
                    // the blend for this frame, time included.
                    if (Application.isPlaying && !PlayerCamera.singleton.CanDezoom)
                    {
                        if (desiredZ < currentPositionOffsetFromTrigger.z)
                        {
                            return;
                        }
                    }

                    if (timeSinceStartedModifyingByTriggers < modifiedByTriggersSwitchingTime * GlobalGameParam.singleton.cameraTriggerTimeRatio)
                    {
                        timeSinceStartedModifyingByTriggers += MagicUtility.GetEditorDeltaTime(playerCameraScriptComponent.UpdateWhenGameInPause);
                    }
                    Mathf.Min(timeSinceStartedModifyingByTriggers, modifiedByTriggersSwitchingTime * GlobalGameParam.singleton.cameraTriggerTimeRatio);
                    // The position target keeps the trigger's x and y and uses the possibly
                    // limited z.
                    Vector3 finalPos = new Vector3(desiredPositionOffsetFromTrigger.x, desiredPositionOffsetFromTrigger.y, desiredZ);
                    float ratio = timeSinceStartedModifyingByTriggers / (modifiedByTriggersSwitchingTime * GlobalGameParam.singleton.cameraTriggerTimeRatio);
                    playerCameraScriptComponent.DesiredFieldOfView = Mathf.SmoothStep(currentFieldOfView, fieldOfViewModifiedByTriggers, ratio);
                    playerCameraScriptComponent.SetCameraCompLocalPosition(MagicAnimation.SmoothStep(currentPositionOffsetFromTrigger, finalPos, Mathf.SmoothStep(0, 1, ratio)));
                    playerCameraScriptComponent.SetCameraCompLocalRotation(Quaternion.Lerp(Quaternion.Euler(currentRotationOffsetFromTrigger.x, currentRotationOffsetFromTrigger.y, currentRotationOffsetFromTrigger.z), Quaternion.Euler(desiredRotationOffsetFromTrigger.x, desiredRotationOffsetFromTrigger.y, desiredRotationOffsetFromTrigger.z), ratio));
                }
            }
        }
    }

    /// <summary>
    /// Resultat eact des multiplier Pos Rot Fov a appliquer a la camera, <myst>sans</myst> prendre en compte le fov de base !
    /// </summary>
    /// <param name="newPosOffset">New position offset</param>
    /// <param name="newRotOffset">New rotation offset</param>
    /// <param name="newFieldOfView">New field of view offset</param>
    /// <param name="switchingTime">temp pour switch des infos</param>
    /// <param name="resetTime">Pour savoir si on doit reset à 0 le temps passé dans cette modification avant le switch de valeur</param>
    public void SwitchToNewPositionRotationFieldOfViewFromTrigger(Vector3 newPosOffset, Vector3 newRotOffset, float newFieldOfView, float switchingTime, bool resetTime = true)
    {
        // Only a change of position offset, rotation offset or switching time starts a new blend.
        // A call that differs only in newFieldOfView is ignored, as is a repeat of the running
        // request.
        if (newPosOffset != desiredPositionOffsetFromTrigger || newRotOffset != desiredRotationOffsetFromTrigger || switchingTime != modifiedByTriggersSwitchingTime)
        {
            desiredPositionOffsetFromTrigger = newPosOffset;
            desiredRotationOffsetFromTrigger = newRotOffset;
            // Snapshots the live camera pose and desired field of view as the new start, so a
            // request arriving mid-blend continues from where the camera is.
            currentPositionOffsetFromTrigger = playerCameraScriptComponent.GetCameraCompLocalPosition();
            currentRotationOffsetFromTrigger = playerCameraScriptComponent.GetCameraCompLocalRotation().eulerAngles;
            currentFieldOfView = playerCameraScriptComponent.DesiredFieldOfView;
            fieldOfViewModifiedByTriggers = newFieldOfView;
            // Reset mode needs all three neutral values. E.g. ResetChangesFromTrigger passes zero
            // offsets and -1, which sets it to true, while -1 with a non-zero offset keeps the
            // target branch.
            resetTriggerValue = (fieldOfViewModifiedByTriggers <= -1f && desiredPositionOffsetFromTrigger == Vector3.zero && newRotOffset == Vector3.zero);
            modifiedByTriggersSwitchingTime = switchingTime;
            if (resetTime)
            {
                timeSinceStartedModifyingByTriggers = 0f;
            }
            else
            {
                // Keeps the elapsed time but caps it at half the new, unscaled switchingTime: with
                // switchingTime 2, 1.5 s becomes 1.0 s, while 0.4 s stays 0.4 s.
                timeSinceStartedModifyingByTriggers = timeSinceStartedModifyingByTriggers > switchingTime * 0.5f ? switchingTime * 0.5f : timeSinceStartedModifyingByTriggers;
            }
        }
    }

    /// <summary>
    /// Snapshots the current pose and effective field of view, clears the target field of view and
    /// restarts the timer. The desired offsets and resetTriggerValue are left unchanged.
    /// </summary>
    [System.Obsolete]
    public void ResetPositionRotationFieldOfViewFromTrigger()
    {
        currentPositionOffsetFromTrigger = playerCameraScriptComponent.GetCameraCompLocalPosition();
        currentRotationOffsetFromTrigger = playerCameraScriptComponent.GetCameraCompLocalRotation().eulerAngles;
        currentFieldOfView = playerCameraScriptComponent.GetCameraCompEffectiveFieldOfView();
        fieldOfViewModifiedByTriggers = -1f;
        timeSinceStartedModifyingByTriggers = 0f;
    }

    /// <summary>
    /// Requests a return to normal over switchingTime and applies the first step at once instead of
    /// waiting for LateUpdate. The step is applied even when the request matched the running one
    /// and was ignored.
    /// </summary>
    public void ResetChangesFromTrigger(float switchingTime)
    {
        SwitchToNewPositionRotationFieldOfViewFromTrigger(Vector3.zero, Vector3.zero, -1, switchingTime);
        CameraChangesFromTrigger(true);
    }

    /// <summary>
    /// Runs the non-main-camera blends one frame at a time. It returns false while either direction
    /// is active, which suppresses trigger blending for that frame.
    /// </summary>
    private bool CinematicCameraChanges(bool canSwitchPosRotFieldOfViewFromTrigger)
    {
        if (useMainCamera)
        {
            return canSwitchPosRotFieldOfViewFromTrigger;
        }

        //Si on switch par la transition
        if (isSwitchingToCine)
        {

            // When progress has already reached 1, this frame only clears the flag; triggers stay
            // suppressed until the next frame.
            if (timeAfterStartedTransition < 1f)
            {
                float curveEquivalent = 0;
                // Progress grows by deltaTime / timeTransIn; e.g. timeTransIn 2 at 50 frames per
                // second adds 0.01 per frame, finishing in about 100 frames.
                timeAfterStartedTransition += Time.deltaTime / timeTransIn;
                timeAfterStartedTransition = Mathf.Clamp(timeAfterStartedTransition, 0f, 1f);

                if (transitionCurveIn != null && transitionCurveIn.keys.Length > 0)
                {
                    curveEquivalent = transitionCurveIn.Evaluate(timeAfterStartedTransition);
                }
                else
                {
                    curveEquivalent = timeAfterStartedTransition;
                }

                // Blends the cinematic camera from the gameplay camera's live pose toward the
                // captured target. The field of view goes through
                // PlayerCamera.FromDesiredFovToEffectiveFov for that camera.
                cameraTarget.transform.position = MagicAnimation.SmoothStep(playerCameraScriptComponent.GetCameraCompPosition(), targetCinematicTransition.transform.position, curveEquivalent);
                cameraTarget.transform.rotation = Quaternion.Lerp(playerCameraScriptComponent.GetCameraCompRotation(), targetCinematicTransition.transform.rotation, curveEquivalent);
                cameraTargetComponent.fieldOfView = PlayerCamera.FromDesiredFovToEffectiveFov(
                    Mathf.SmoothStep(playerCameraScriptComponent.GetCameraCompEffectiveFieldOfView(), targetCinematicTransition.fieldOfView, curveEquivalent),
                    cameraTargetComponent);
            }
            else
            {
                isSwitchingToCine = false;
            }
            canSwitchPosRotFieldOfViewFromTrigger = false;
        }

        //Si on switch apres la cine
        if (isSwitchingToGame)
        {
            // Reverse blend, from the captured out target toward the gameplay camera's live pose
            // and field of view.
            if (timeAfterStartedTransition < 1f)
            {
                float curveEquivalent = 0;
                timeAfterStartedTransition += Time.deltaTime / timeTransOut;
                timeAfterStartedTransition = Mathf.Clamp(timeAfterStartedTransition, 0f, 1f);

                if (transitionCurveOut != null && transitionCurveOut.keys.Length > 0)
                {
                    curveEquivalent = transitionCurveOut.Evaluate(timeAfterStartedTransition);
                }
                else
                {
                    curveEquivalent = timeAfterStartedTransition;
                }

                cameraTarget.transform.position = MagicAnimation.SmoothStep(targetCinematicTransitionOut.transform.position, playerCameraScriptComponent.GetCameraCompPosition(), curveEquivalent);
                cameraTarget.transform.rotation = Quaternion.Lerp(targetCinematicTransitionOut.transform.rotation, playerCameraScriptComponent.GetCameraCompRotation(), curveEquivalent);
                cameraTargetComponent.fieldOfView = PlayerCamera.FromDesiredFovToEffectiveFov(
                      Mathf.SmoothStep(targetCinematicTransitionOut.fieldOfView, playerCameraScriptComponent.GetCameraCompEffectiveFieldOfView(), curveEquivalent),
                      cameraTargetComponent);
            }
            // && binds tighter than ||, so the transition ends either at full progress or when
            // position, field of view and z rotation are all within MIN_DIST of the gameplay
            // camera.
            if (timeAfterStartedTransition >= 1f ||
                (cameraTarget.transform.position - playerCameraScriptComponent.GetCameraCompPosition()).sqrMagnitude < MIN_DIST * MIN_DIST
                && Mathf.Abs(cameraTargetComponent.fieldOfView - playerCameraScriptComponent.DesiredFieldOfView) < MIN_DIST
                && Mathf.Abs(cameraTarget.transform.rotation.eulerAngles.z - playerCameraScriptComponent.GetCameraCompRotation().eulerAngles.z) < MIN_DIST)
            {
                // The final cinematic pose is copied to the gameplay camera only when an
                // in-transition target was captured earlier. The gameplay camera is then
                // reactivated and the cinematic camera disabled.
                if (targetCinematicTransition != null)
                {
                    playerCameraScriptComponent.SetCameraCompPosition(cameraTarget.transform.position);
                    playerCameraScriptComponent.SetCameraCompRotation(cameraTarget.transform.rotation);
                    playerCameraScriptComponent.SetCameraCompEffectiveFieldOfView(cameraTargetComponent.fieldOfView);
                }
                playerCameraScriptComponent.ActivateCamera();
                cameraTargetComponent.enabled = false;
                isSwitchingToGame = false;
                CinematicManager.EffectiveEndCine();
            }
            canSwitchPosRotFieldOfViewFromTrigger = false;
        }

        return canSwitchPosRotFieldOfViewFromTrigger;
    }

    /// <summary>
    /// Main-camera entry coroutine. It blends the gameplay camera's cine rotation, cine position
    /// and desired field of view toward the live cinematic camera, starting from the values read
    /// one frame after the coroutine starts. It then tracks that pose every frame.
    /// </summary>
    public IEnumerator MainCameraFollowCineCam()
    {
        //Prendre comme position de lerp, la position en cours
        yield return null;

        Quaternion startRot = playerCameraScriptComponent.GetRotation();

        Vector3 startPos = playerCameraScriptComponent.GetPosition(true);

        float startFov = playerCameraScriptComponent.DesiredFieldOfView;

        float startTime = Time.time;

        timeAfterStartedTransition = 0f;

        // The safe zone ratio stays 0 through the cine; the return paths set it back to 1.
        playerCameraScriptComponent.SafeZoneSizeRatio = 0f;

        playerCameraScriptComponent.ResetMovementToAddNextFrame();

        // The blend loop is skipped entirely when timeTransIn is 0 or less, or when the target is
        // gone or has an invalid position, leaving only the tracking loop.
        while (timeAfterStartedTransition <= 1f
            && cameraTarget != null
            && MagicGeometry.IsValid(cameraTarget.transform.position)
            && timeTransIn > 0f)
        {
            // While paused, frames pass without writing to the camera.
            if (PauseManager.IsTimePaused)
            {
                yield return null;
                continue;
            }

            float lerpRatio = 0;

            // Progress comes from Time.time, not per-frame accumulation; e.g. timeTransIn 2 and
            // 0.5 s since start give 0.25. The last pass can exceed 1, but the three blends below
            // clamp their factor to 0..1.
            timeAfterStartedTransition = (Time.time - startTime) / timeTransIn;

            if (transitionCurveIn != null && transitionCurveIn.keys.Length > 0)
            {
                lerpRatio = transitionCurveIn.Evaluate(timeAfterStartedTransition);
            }
            else
            {
                lerpRatio = timeAfterStartedTransition;
            }

            playerCameraScriptComponent.SetCineRotation(Quaternion.Lerp(startRot, cameraTarget.transform.rotation, lerpRatio));
            playerCameraScriptComponent.SetCinePosition(Vector3.Lerp(startPos, cameraTarget.transform.position, lerpRatio));

            playerCameraScriptComponent.DesiredFieldOfView = Mathf.SmoothStep(startFov, cameraTargetComponent.fieldOfView, lerpRatio);

            yield return null;
        }

        // Tracking loop: copies the cinematic camera's pose and field of view directly on each
        // unpaused frame. It ends only through StopCoroutine or when the gameplay camera or the
        // target is destroyed.
        while (true)
        {
            if (!playerCameraScriptComponent || !cameraTarget)
            {
                yield break;
            }

            if (PauseManager.IsTimePaused)
            {
                yield return null;
                continue;
            }

            playerCameraScriptComponent.SetCineRotation(cameraTarget.transform.rotation);
            playerCameraScriptComponent.SetCinePosition(cameraTarget.transform.position);

            playerCameraScriptComponent.DesiredFieldOfView = cameraTargetComponent.fieldOfView;

            yield return null;
        }
    }

    /// <summary>
    /// Main-camera return coroutine. It hands control back to gameplay movement and blends the cine
    /// offset and field of view back to normal over timeTransOut. It then folds the cine rotation
    /// into the base rotation and ends the cine.
    /// </summary>
    public IEnumerator MainCameraFollowTimedGoBackToNormal()
    {
        //Prendre comme position de lerp, la position en cours
        float startTime = Time.time;
        float t = 0f;

        // Saved and temporarily replaced with twice timeTransOut for the blend. It is restored
        // after the blend, then overwritten at the end by the global normal value.
        float oldMaxTimeOffCamVal = playerCameraScriptComponent.MaxTimeOffCam;

        playerCameraScriptComponent.SafeZoneSizeRatio = 0f;

        playerCameraScriptComponent.MaxTimeOffCam = timeTransOut * 2;

        playerCameraScriptComponent.EnabledMovementBehavior = true;

        playerCameraScriptComponent.GetPlayersInUpdate = true;

        Quaternion startRot = playerCameraScriptComponent.GetCineLocalRotation();

        Vector3 startPos = playerCameraScriptComponent.GetCineLocalPosition();

        float startFov = playerCameraScriptComponent.DesiredFieldOfView;

        CinematicManager.MakeAllPlayerVisibleAgain();

        //Stop momentum
        playerCameraScriptComponent.SetAllMovementMultiplier(0f);
        // Clears pending movement so nothing from before the cine is applied on the next frame.
        playerCameraScriptComponent.ResetMovementToAddNextFrame();

        if (endOfCineAdditionalParameters == null)
        {
            endOfCineAdditionalParameters = new CinematicManager.EndOfCineAdditionalParameters();
        }
        // When normal movement is reactivated, the x and y of the cine offset move into the base
        // position, leaving only z in the cine offset. E.g. cine (2, 1, -5) adds (2, 1, 0) to the
        // base and leaves (0, 0, -5).
        Vector3 cineWithoutZ = playerCameraScriptComponent.GetCineLocalPosition();
        cineWithoutZ.z = 0f;
        if (endOfCineAdditionalParameters.reactivateNormalCameraMovement)
        {
            playerCameraScriptComponent.SetPosition(playerCameraScriptComponent.GetPosition(true) + cineWithoutZ);
            playerCameraScriptComponent.SetCineLocalPosition(new Vector3(0, 0, playerCameraScriptComponent.GetCineLocalPosition().z));
        }
        // Skipped when timeTransOut is 0 or less; the block after the loop then applies the final
        // values at once.
        while (t <= 1f && timeTransOut > 0f)
        {
            float lerpRatio = 0;

            t = (Time.time - startTime) / timeTransOut;

            if (transitionCurveOut != null && transitionCurveOut.keys.Length > 0)
            {
                lerpRatio = transitionCurveOut.Evaluate(t);
            }
            else
            {
                lerpRatio = t;
            }

            if (endOfCineAdditionalParameters.reactivateNormalCameraMovement)
            {
                // The movement multiplier ramps from 0 toward 0.125 with the eased progress. z
                // eases toward 0 from its current value rather than from the snapshot, so the
                // easing compounds across frames.
                playerCameraScriptComponent.SetAllMovementMultiplier(0.125f * lerpRatio);
                playerCameraScriptComponent.SetCineLocalPosition(MagicAnimation.SmoothStep(playerCameraScriptComponent.GetCineLocalPosition(), new Vector3(playerCameraScriptComponent.GetCineLocalPosition().x, playerCameraScriptComponent.GetCineLocalPosition().y, 0f), lerpRatio));
            }
            else
            {
                // Without reactivated movement, the whole cine offset lerps from the snapshot to
                // zero.
                playerCameraScriptComponent.SetCineLocalPosition(Vector3.Lerp(startPos, Vector3.zero, lerpRatio));
            }

            // Field of view returns to normal unless a trigger blend duration is set and the
            // gameplay camera allows trigger interpolation during a cine; in that case it is left
            // to the trigger blend.
            if (modifiedByTriggersSwitchingTime == 0 || !playerCameraScriptComponent.CanTakeInterpolateTriggerDuringCine)
            {
                playerCameraScriptComponent.DesiredFieldOfView = Mathf.SmoothStep(startFov, GlobalGameParam.singleton.normalCameraFoV, lerpRatio);
            }

            yield return null;
        }

        if (timeTransOut <= 0f)
        {
            playerCameraScriptComponent.SetCineLocalPosition(Vector3.zero);
            if (modifiedByTriggersSwitchingTime == 0 || !playerCameraScriptComponent.CanTakeInterpolateTriggerDuringCine)
            {
                playerCameraScriptComponent.DesiredFieldOfView = GlobalGameParam.singleton.normalCameraFoV;
            }
        }

        PlayerCamera.ChangeAllMovementMultiplier(playerCameraScriptComponent.GetMaxAllMovementMultiplier(), 1, 2, PlayerCamera.AllMov.both, true);

        playerCameraScriptComponent.MaxTimeOffCam = oldMaxTimeOffCamVal;

        // Folds the cine rotation into the base rotation (base × cine) before clearing it.
        playerCameraScriptComponent.SetRotation(playerCameraScriptComponent.GetRotation() * playerCameraScriptComponent.GetCineLocalRotation());
        playerCameraScriptComponent.SetCineLocalRotation(Quaternion.identity);

        playerCameraScriptComponent.SafeZoneSizeRatio = 1f;

        CinematicManager.EffectiveEndCine();

        playerCameraScriptComponent.MaxTimeOffCam = GlobalGameParam.singleton.normalTimeBeforeDeathPlayerOffCam;
    }

    #region Cinegames switches

    /// <summary>
    /// Starts a smooth switch into a cine. In main-camera mode it freezes gameplay movement and
    /// player gathering, pins the camera target to the current position, records z and restarts the
    /// follow coroutine. Otherwise it moves the cinematic camera onto the gameplay camera's pose
    /// and activates it, and LateUpdate then blends it toward the captured target.
    /// </summary>
    public void SwitchFromGameToCine(Camera cameraTgt, float transIn, float transOut, AnimationCurve transitionCurveIn = null, AnimationCurve transitionCurveOut = null,
        bool useMainCamera = true, CinematicManager.EndOfCineAdditionalParameters endOfCineAdditionalParameters = null)
    {
        this.useMainCamera = useMainCamera;
        if (useMainCamera)
        {
            // This guard only matters after a non-main switch has left isSwitchingToCine set; the
            // main-camera branch never sets it.
            if (!isSwitchingToCine)
            {
                cameraTarget = cameraTgt.gameObject;
                cameraTargetComponent = cameraTgt;
                timeTransIn = transIn;
                timeTransOut = transOut;

                this.transitionCurveIn = transitionCurveIn;
                this.transitionCurveOut = transitionCurveOut;

                playerCameraScriptComponent.EnabledMovementBehavior = false;
                playerCameraScriptComponent.GetPlayersInUpdate = false;

                playerCameraScriptComponent.SetCamTarget(playerCameraScriptComponent.GetPosition(true));
                zBeforeCine = playerCameraScriptComponent.GetPosition(true).z;
                if (mainCameraFollowCine != null)
                {
                    StopCoroutine(mainCameraFollowCine);
                }
                mainCameraFollowCine = base.StartCoroutine(MainCameraFollowCineCam());
            }
        }
        else
        {
            if (!isSwitchingToCine)
            {
                isSwitchingToCine = true;
                isSwitchingToGame = false;
                cameraTarget = cameraTgt.gameObject;
                cameraTargetComponent = cameraTgt;
                // Captured before the camera's field of view is overwritten below, so the in-blend
                // targets the cinematic camera's own field of view.
                targetCinematicTransition = new CameraTarget()
                {
                    fieldOfView = cameraTargetComponent.fieldOfView,
                    transform = cameraTgt.transform
                };
                timeTransIn = transIn;
                timeTransOut = transOut;
                this.transitionCurveIn = transitionCurveIn;
                this.transitionCurveOut = transitionCurveOut;

                //Set la camera a la position de celle du jeu
                cameraTargetComponent.transform.position = playerCameraScriptComponent.GetPosition(true);
                cameraTargetComponent.transform.rotation = playerCameraScriptComponent.GetRotation();
                cameraTargetComponent.fieldOfView = playerCameraScriptComponent.DesiredFieldOfView;
                //On switch au cam ( en subsituant les singletons )
                PlayerCamera.ActivateCamera(cameraTargetComponent);

                playerCameraScriptComponent.DisableCameraComp();

                timeAfterStartedTransition = 0f;
            }
        }
        // Stored even when a guard skipped the switch.
        this.endOfCineAdditionalParameters = endOfCineAdditionalParameters;
    }

    /// <summary>
    /// Starts the smooth return. Main-camera mode replaces the follow coroutine with the return
    /// coroutine. Otherwise it flags the out-blend for LateUpdate and captures the cinematic
    /// camera's current field of view and transform as the blend start.
    /// </summary>
    public void SwitchFromCineToGame(bool useMainCamera)
    {
        this.useMainCamera = useMainCamera;

        if (useMainCamera)
        {
            if (mainCameraFollowCine != null)
            {
                StopCoroutine(mainCameraFollowCine);
            }
            mainCameraFollowCine = StartCoroutine(MainCameraFollowTimedGoBackToNormal());

        }
        else
        {
            // Ignored while an out-blend is already running.
            if (!isSwitchingToGame)
            {
                isSwitchingToCine = false;
                isSwitchingToGame = true;
                timeAfterStartedTransition = 0f;
                //On switch au cam du jeu
                PlayerCamera.ActivateCamera(cameraTargetComponent);

                targetCinematicTransitionOut = new CameraTarget()
                {
                    fieldOfView = cameraTargetComponent.fieldOfView,
                    transform = cameraTarget.transform
                };
            }
        }
    }

    /// <summary>
    /// Cut variant of the game-to-cine switch. Its main-camera branch matches the smooth switch.
    /// The other branch activates the cinematic camera at once, with no in-blend and no captured
    /// target, and does not store the curves.
    /// </summary>
    public void SwitchFromGameToCineCut(Camera cameraTgt, float transIn, float transOut, AnimationCurve transitionCurveIn = null, AnimationCurve transitionCurveOut = null,
        bool useMainCamera = true, CinematicManager.EndOfCineAdditionalParameters endOfCineAdditionalParameters = null)
    {
        this.useMainCamera = useMainCamera;
        if (useMainCamera)
        {
            if (!isSwitchingToCine)
            {
                cameraTarget = cameraTgt.gameObject;
                cameraTargetComponent = cameraTgt;
                timeTransIn = transIn;
                timeTransOut = transOut;
                this.transitionCurveIn = transitionCurveIn;
                this.transitionCurveOut = transitionCurveOut;

                playerCameraScriptComponent.EnabledMovementBehavior = false;
                playerCameraScriptComponent.GetPlayersInUpdate = false;

                zBeforeCine = playerCameraScriptComponent.GetPosition(true).z;
                playerCameraScriptComponent.SetCamTarget(playerCameraScriptComponent.GetPosition(true));
                if (mainCameraFollowCine != null)
                {
                    StopCoroutine(mainCameraFollowCine);
                }
                mainCameraFollowCine = base.StartCoroutine(MainCameraFollowCineCam());
            }
        }
        else
        {
            timeTransIn = transIn;
            timeTransOut = transOut;
            cameraTarget = cameraTgt.gameObject;
            cameraTargetComponent = cameraTgt;
            //On switch au cam du jeu
            PlayerCamera.ActivateCamera(cameraTargetComponent);
            playerCameraScriptComponent.DisableCameraComp();
            isSwitchingToCine = false;
        }
        this.endOfCineAdditionalParameters = endOfCineAdditionalParameters;
    }

    /// <summary>
    /// Cut return. In main-camera mode it stops the follow coroutine, fades the camera out and back
    /// in, and after twice loadingFadeTime resets everything in EffectiveEndOfCutCine. Otherwise it
    /// switches cameras and ends the cine in the same frame.
    /// </summary>
    public void SwitchFromCineToGameCut(bool useMainCamera)
    {
        this.useMainCamera = useMainCamera;
        if (useMainCamera)
        {
            if (mainCameraFollowCine != null)
            {
                StopCoroutine(mainCameraFollowCine);
            }

            PlayerCamera.singleton.FadeOutThenInCamera(true);

            MagicUtility.RunAfter(this, () =>
            {
                EffectiveEndOfCutCine();
            }, GlobalGameParam.singleton.loadingFadeTime * 2, false);
        }
        else
        {
            PlayerCamera.ActivateCamera(cameraTargetComponent);
            playerCameraScriptComponent.EnableCameraComp();
            cameraTargetComponent.enabled = false;
            CinematicManager.EffectiveEndCine();
        }
    }

    /// <summary>
    /// Snaps every gameplay camera setting that the cine changed back to normal in one go, ending
    /// with the base position moved onto the freshly updated camera target.
    /// </summary>
    private void EffectiveEndOfCutCine()
    {
        // With timeTransOut at 0, a later MainCameraFollowTimedGoBackToNormal skips its blend and
        // applies the final values at once.
        timeTransOut = 0;
        Vector3 cineWithoutZ = playerCameraScriptComponent.GetCineLocalPosition();
        cineWithoutZ.z = 0f;
        playerCameraScriptComponent.SetPosition(playerCameraScriptComponent.GetPosition(true) + cineWithoutZ);
        playerCameraScriptComponent.SetCineLocalPosition(Vector3.zero);

        playerCameraScriptComponent.SafeZoneSizeRatio = 1f;
        playerCameraScriptComponent.SetCineLocalRotation(Quaternion.identity);

        playerCameraScriptComponent.EnabledMovementBehavior = true;
        playerCameraScriptComponent.GetPlayersInUpdate = true;

        playerCameraScriptComponent.DesiredFieldOfView = GlobalGameParam.singleton.normalCameraFoV;

        playerCameraScriptComponent.SetAllMovementMultiplier(1);
        playerCameraScriptComponent.MaxTimeOffCam = GlobalGameParam.singleton.normalTimeBeforeDeathPlayerOffCam;

        playerCameraScriptComponent.ResetMovementToAddNextFrame();

        CinematicManager.MakeAllPlayerVisibleAgain();

        playerCameraScriptComponent.ForceUpdateCameraTarget();
        playerCameraScriptComponent.SetPosition(playerCameraScriptComponent.GetCamTarget());

        CinematicManager.EffectiveEndCine();
    }

    /// <summary>
    /// Stops the follow or return coroutine and, by default, restores the z recorded at switch-in
    /// while keeping x and y. Nothing happens if no such coroutine was ever started.
    /// </summary>
    public void StopCineCoroutines(bool setOldPos = true)
    {
        if (mainCameraFollowCine != null)
        {
            StopCoroutine(mainCameraFollowCine);
            if (setOldPos)
            {
                playerCameraScriptComponent.SetPosition(new Vector3(playerCameraScriptComponent.GetPosition(true).x, playerCameraScriptComponent.GetPosition(true).y, zBeforeCine));
            }
        }
    }

    #endregion
}

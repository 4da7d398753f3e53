/*
 * Swaps chosen settings of the player camera when activated and puts the saved ones back on
 * deactivation. Three independent groups each have a change flag: the random-move parameters, the
 * off-camera kill or teleport rules, and whether interpolate triggers are taken during cinematics.
 * Values are saved at each Activate, so Deactivate restores what was in place at the most recent
 * Activate. The flags should not change between the two calls.
 */
using UnityEngine;
using Magic.Visual;
using Magic.Helpers;

[AddComponentMenu("Activable/ChangeCameraParametersActivable")]
public class ChangeCameraParametersActivable : Activable
{
    [CustomToolTip("Change parameters of main camera on Activate. Reset to old values on Desactivate", 20)]
    public bool changeRandomMove;
    [ShowOnCondition("changeRandomMove", false)]
    public BrownianMotion newBrownianMotion;

    public bool changeCanTakeInterpolateTriggerDuringCine;
    [ShowOnCondition("changeCanTakeInterpolateTriggerDuringCine", false)]
    public bool newCanTakeInterpolateTriggerDuringCine;

    public bool changeCameraKillOrTeleportPlayerOffCam;

    [ShowOnCondition("changeCameraKillOrTeleportPlayerOffCam", false)]
    public float timeToKillPlayerOffCam;
    [ShowOnCondition("changeCameraKillOrTeleportPlayerOffCam", false)]
    public bool cameraTeleportOrKillEvenFirstPlayer = false;
    [ShowOnCondition("changeCameraKillOrTeleportPlayerOffCam", false)]
    public bool playerOffCamAreKilled;

    private BrownianMotion.PositionMoveParams oldMotionMove;
    private BrownianMotion.RotationMoveParams oldMotionRotate;

    private PlayerCamera cam;
    private bool oldCanTakeInterpolateTriggerDuringCine;

    private float lastTimeToKillPlayerOffCam;
    private bool lastCameraKillEveryOneValue;
    private bool lastCameraKillValue;

    void Awake()
    {
        // Activate and Deactivate fetch the camera again, so this cached value only serves until
        // then.
        cam = SingletonNoEdit<PlayerCamera>.singleton;
    }

    public override void Activate()
    {
        cam = SingletonNoEdit<PlayerCamera>.singleton;
        // The double negation turns the Unity object into a bool, so a missing or destroyed
        // random-move component skips this group.
        if (changeRandomMove && !!cam.cameraRandomMove)
        {
            oldMotionMove = new BrownianMotion.PositionMoveParams();
            oldMotionRotate = new BrownianMotion.RotationMoveParams();
            
            // The current move and rotate are stored before the template's values replace them.
            oldMotionMove = cam.cameraRandomMove.move;
            oldMotionRotate = cam.cameraRandomMove.rotate;
            cam.cameraRandomMove.move = newBrownianMotion.move;
            cam.cameraRandomMove.rotate = newBrownianMotion.rotate;
        }
        if (changeCameraKillOrTeleportPlayerOffCam)
        {
            // Each of the three off-camera values is saved just before it is overwritten.
            lastTimeToKillPlayerOffCam = cam.MaxTimeOffCam;
            cam.MaxTimeOffCam = timeToKillPlayerOffCam;

            lastCameraKillEveryOneValue = cam.CameraTeleportEvenFirstPlayerOff;
            cam.CameraTeleportEvenFirstPlayerOff = cameraTeleportOrKillEvenFirstPlayer;

            lastCameraKillValue = cam.PlayerOffCamAreKilled;
            cam.PlayerOffCamAreKilled = playerOffCamAreKilled;
        }

        if (changeCanTakeInterpolateTriggerDuringCine)
        {
            // The saved value comes from RealCanTakeInterpolateTriggerDuringCine, not from the
            // property being set.
            oldCanTakeInterpolateTriggerDuringCine = cam.RealCanTakeInterpolateTriggerDuringCine;

        cam.CanTakeInterpolateTriggerDuringCine = newCanTakeInterpolateTriggerDuringCine;
        // Turning the option off also calls ResetChangesFromTrigger on the cinematic camera
        // switching.
        if (!newCanTakeInterpolateTriggerDuringCine)
        {
            CinematicManager.CameraSwitching.ResetChangesFromTrigger(2);
        }
        }

    }

    public override void Deactivate()
    {
        cam = SingletonNoEdit<PlayerCamera>.singleton;
        if (changeRandomMove && !!cam.cameraRandomMove)
        {
            cam.cameraRandomMove.move = oldMotionMove;
            cam.cameraRandomMove.rotate = oldMotionRotate;
        }
        if (changeCameraKillOrTeleportPlayerOffCam)
        {
            cam.MaxTimeOffCam = lastTimeToKillPlayerOffCam;
            cam.CameraTeleportEvenFirstPlayerOff = lastCameraKillEveryOneValue;
            cam.PlayerOffCamAreKilled = lastCameraKillValue;
        }

        if (changeCanTakeInterpolateTriggerDuringCine)
        {
            cam.CanTakeInterpolateTriggerDuringCine = oldCanTakeInterpolateTriggerDuringCine;
            // Restoring a false value resets the trigger changes in the same way.
            if (!oldCanTakeInterpolateTriggerDuringCine)
            {
                CinematicManager.CameraSwitching.ResetChangesFromTrigger(2);
            }
        }

        base.Deactivate();
    }

    /// <summary>
    /// Stop ends up as a full Deactivate, restoring every changed group.
    /// </summary>
    public override void Stop()
    {
        base.Stop();
        Deactivate();
        
    }
}

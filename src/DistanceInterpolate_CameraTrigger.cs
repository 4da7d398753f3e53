/*
 * Moves the game camera by a position offset, and optionally changes field of view and multiplayer
 * zoom values, scaled by how deep a test point lies in the trigger's zones. The test point is the
 * players' center point, or the camera position when no players are spawned. All instances share
 * activeCameraInterpolates. An instance joins it when the point enters its zones and leaves when
 * the point exits, the instance is disabled, or its loop ends. Only the last entry drives the
 * camera, and when the list empties the camera changes are reset over switchingTime.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Magic.Helpers;



[ExecuteInEditMode]
public class DistanceInterpolate_CameraTrigger : DistanceInterpolate
{
    /// <summary>
    /// Shared by every instance. Its order decides which overlapping trigger controls the camera.
    /// </summary>
    public static List<DistanceInterpolate_CameraTrigger> activeCameraInterpolates = new List<DistanceInterpolate_CameraTrigger>();
    
    [Header("Offsets")]
    public Vector3 positionOffset = Vector3.zero;

    [ShowOnCondition("changeMultiPlayerZoom", false)]
    public float multiPlayerZOffsetOverride = -1f;

    [ShowOnCondition("changeMultiPlayerZoom", false)]
    public float multiPlayerDezoomSpeedOverride = -1f;
    [ShowOnCondition("changeMultiPlayerZoom", false)]
    public float multiPlayerZoomSpeedOverride = -1f;
    [ShowOnCondition("changeMultiPlayerZoom", false)]
    public float multiPlayerMinimumZOffsetOverride = 0f;
    public bool changeMultiPlayerZoom = false;

    [ShowOnCondition("changeFieldOfView", false)]
    public float newFieldOfView = 60f;
    public bool changeFieldOfView = false;

    public enum SpeedType { Normal, Fast_ONLY_SPECIAL_CASES };
    [Header("Behavior")]
    public SpeedType speedType;    
    /// <summary>
    /// Blend duration, recomputed in OnEnable.
    /// </summary>
    private float switchingTime = 1f;
    private const float MIN_BLEND_TIME = 1f;


    private PlayerCamera playerCam;
    private CameraSwitching cameraToChange;
    private bool modified = false;


    public void Start()
    {
        if (exteriorZoneGo)
        {
            exteriorZoneGo.layer = LayerMask.NameToLayer("Level Design");
        }

        if (centerZoneGo)
        {
            centerZoneGo.layer = LayerMask.NameToLayer("Level Design");
        }
    }

    public override void OnEnable()
    {
        base.OnEnable();
        playerCam = SingletonNoEdit<PlayerCamera>.singleton;
        cameraToChange = CinematicManager.CameraSwitching;


        // The offset is weighted by 1.5 on x and 2 on y before its length is taken. For example,
        // (4, 3, 0) becomes (6, 6, 0) with length about 8.49. That length times
        // cameraInterpolateZoomRatioPerDist is then held between MIN_BLEND_TIME and
        // maxCameraInterpolateTime.
        Vector3 pos = positionOffset;
        pos.x *= 1.5f;
        pos.y *= 2f;
        switchingTime = Mathf.Clamp(Mathf.Max(pos.magnitude * GlobalGameParam.singleton.cameraInterpolateZoomRatioPerDist, MIN_BLEND_TIME), MIN_BLEND_TIME, GlobalGameParam.singleton.maxCameraInterpolateTime);
        // Fast halves the clamped time, which can bring it below MIN_BLEND_TIME.
        if(speedType == SpeedType.Fast_ONLY_SPECIAL_CASES)
        {
            switchingTime*=0.5f;
        }
    }

    public override void OnDisable()
    {
        // Runs after the base stops coroutines, so the instance leaves the shared list and resets
        // the camera if no other instance remains.
        base.OnDisable();
        ClearEffect();
    }

    public override void Interpolate()
    {
        base.Interpolate();

        if (!playerCam)
            playerCam = SingletonNoEdit<PlayerCamera>.singleton;

        // While there is no camera, or it refuses triggers during a cinematic, the instance
        // withdraws its contribution. It resets the camera only when no other instance is active.
        if (!playerCam || !playerCam.CanTakeInterpolateTriggerDuringCine)
        {
            if (modified)
            {
                DistanceInterpolate_CameraTrigger.activeCameraInterpolates.Remove(this);
                modified = false;
                if (DistanceInterpolate_CameraTrigger.activeCameraInterpolates.Count() <= 0)
                {
                    cameraToChange.ResetChangesFromTrigger(switchingTime);
                    if (playerCam)
                    {
                        playerCam.MultiPlayerZOffsetOverrideFromTrigger = -1f;
                        playerCam.MultiPlayerZMinimumOffsetOverrideFromTrigger = 0f;
                    }
                }
            }

            return;
        }

        if (cameraToChange == null)
        {
            cameraToChange = CinematicManager.CameraSwitching;
        }


        bool inCenterZone = false;
        Vector3 playerRelativePosInZones = Vector3.zero;
        bool containCenter = false;
        bool containExterior = false;
        // With players spawned, the test point is their center point; otherwise it is the camera
        // component position.
        if (PlayerNetSpawner.SpawnedPlayers.Count > 0)
        {
            playerRelativePosInZones = PlayerCamera.FindCurrentPlayersCenterPoint(true, true);

            containCenter = centerCollider.OverlapPoint(playerRelativePosInZones);
            containExterior = exteriorCollider.OverlapPoint(playerRelativePosInZones);
        }
        else
        {
            playerRelativePosInZones = cameraToChange.playerCameraScriptComponent.GetCameraCompPosition();
            containCenter = centerCollider.OverlapPoint(playerRelativePosInZones);
            containExterior = exteriorCollider.OverlapPoint(playerRelativePosInZones);
        }

        // Leaving both zones after having applied changes removes every entry of this instance,
        // then resets the camera if the list is empty.
        if (modified && !containCenter && !containExterior)
        {
            while (DistanceInterpolate_CameraTrigger.activeCameraInterpolates.ContainsCustom(this))
            {
                DistanceInterpolate_CameraTrigger.activeCameraInterpolates.Remove(this);
            }
            modified = false;
            if (DistanceInterpolate_CameraTrigger.activeCameraInterpolates.Count() <= 0)
            {
                cameraToChange.ResetChangesFromTrigger(switchingTime);
                playerCam.MultiPlayerZOffsetOverrideFromTrigger = -1f;
                playerCam.MultiPlayerZMinimumOffsetOverrideFromTrigger = 0f;
            }
            return;
        }
        float ratio = 0;
        
        
        bool wasModified = modified;

        // The center gives ratio 1. The exterior gives the depth ratio, or 1 when
        // setExteriorZoneOnCenter treats the whole exterior as center.
        if (containCenter)
        {
            ratio = 1;
            inCenterZone = true;
            modified = true;
        }
        else if (containExterior)
        {
            modified = true;

            if(setExteriorZoneOnCenter)
            {
                ratio = 1;
            }
            else
            {
                ratio = Mathf.Clamp(GetRatioCollider(playerRelativePosInZones, centerCollider, exteriorCollider), 0, 1);
            }
        }

        if (modified)
        {
            // The Contains check keeps a single entry while Interpolate keeps running inside the
            // zones.
            if (!wasModified || !DistanceInterpolate_CameraTrigger.activeCameraInterpolates.Contains(this))
            {
                DistanceInterpolate_CameraTrigger.activeCameraInterpolates.Add(this);
            }
        }

        // Only the last element of the shared list applies its values, so among overlapping
        // triggers the one entered most recently controls the camera.
        if(modified && this==DistanceInterpolate_CameraTrigger.activeCameraInterpolates.LastCustom())
        {
            // GetRatioCollider yields NaN when both of its distances are zero; the camera move is
            // skipped for such a ratio.
            if (!float.IsNaN(ratio))
            {
                cameraToChange.SwitchToNewPositionRotationFieldOfViewFromTrigger(ratio * positionOffset, Vector3.zero, changeFieldOfView ? newFieldOfView : SingletonNoEdit<PlayerCamera>.singleton.DesiredFieldOfView, switchingTime, ratio >= 1);
            }

            // NaN inspector values are replaced before scaling: offsets by 0, speeds by -1.
            if (float.IsNaN(multiPlayerZOffsetOverride))
                multiPlayerZOffsetOverride = 0f;
            if (float.IsNaN(multiPlayerMinimumZOffsetOverride))
                multiPlayerMinimumZOffsetOverride = 0f;
            if (float.IsNaN(multiPlayerDezoomSpeedOverride))
                multiPlayerDezoomSpeedOverride = -1f;
            if (float.IsNaN(multiPlayerZoomSpeedOverride))
                multiPlayerZoomSpeedOverride = -1f;

            // Each override is scaled by ratio. Example: ratio 0.5 with a speed override of 4
            // sends 2.
            playerCam.MultiPlayerDezoomSpeedOverrideFromTrigger = ratio * multiPlayerDezoomSpeedOverride;
            playerCam.MultiPlayerZoomSpeedOverrideFromTrigger = ratio*multiPlayerZoomSpeedOverride;
            playerCam.MultiPlayerZOffsetOverrideFromTrigger = ratio * multiPlayerZOffsetOverride;
            playerCam.MultiPlayerZMinimumOffsetOverrideFromTrigger = ratio * multiPlayerMinimumZOffsetOverride;
        }
    }

    protected override void ClearEffect()
    {
        base.ClearEffect();
        // List.Remove drops only the first match, so the loop removes any duplicate entries.
        while (DistanceInterpolate_CameraTrigger.activeCameraInterpolates.ContainsCustom(this))
        {
            DistanceInterpolate_CameraTrigger.activeCameraInterpolates.Remove(this);
        }
        modified = false;
        if (DistanceInterpolate_CameraTrigger.activeCameraInterpolates.Count() <= 0)
        {
            // The static CameraSwitching is read and checked here, rather than using the cached
            // cameraToChange.
            if (CinematicManager.CameraSwitching)
            {
                CinematicManager.CameraSwitching.ResetChangesFromTrigger(switchingTime);
            }
            if (playerCam)
            {
                playerCam.MultiPlayerZOffsetOverrideFromTrigger = -1f;
                playerCam.MultiPlayerZMinimumOffsetOverrideFromTrigger = 0f;
            }
        }
    }

    /// <summary>
    /// The zone lists are unused; all of the work happens in Interpolate.
    /// </summary>
    public override void DoSomethingWithCenterTriggerObjects(List<GameObject> centerObjects)
    {
    }

    public override void DoSomethingWithExteriorTriggerObjects(List<GameObject> exteriorObjects)
    {
    }
}

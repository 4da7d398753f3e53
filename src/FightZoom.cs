/*
 * Moves a camera effect object toward a target for a set time, then eases it back to its parent's
 * origin. PerformZoom stores the target, offset, speed, depth, duration and callback on the
 * singleton, and LateUpdate runs FightZoomHandling each frame to lerp the handler's local
 * position. When zoomedSince passes zoomDuration, or StopZoom is called, the zoom state resets and
 * the callback fires once. With no zoom running, the handler drifts back to zero at the last
 * zoomSpeed. This drift is skipped while every spawned player is non-null and in the GodMode
 * state, which also holds when no players are spawned.
 */
using Magic.Helpers;
using System.Linq;
using UnityEngine;

public class FightZoom : SingletonMagic<FightZoom>
{

    public GameObject fightCameraEffectHandler;
    
    private Transform target;
    private Vector3 offset;
    private float zoomSpeed;
    private float zoomZValueTarget;
    private float zoomDuration;

    private System.Action callback;

    private bool isPerformingZoom = false;

    /// <summary>
    /// Seconds spent in the current zoom; reset to 0 whenever a zoom starts, ends or is stopped.
    /// </summary>
    private float zoomedSince = 0;

    public void Start() {
        MagicDebug.Assert(fightCameraEffectHandler == null, "no fightCameraEffectHandler linked in FightZoom component");
    }

    public static void PerformZoom(Transform target, Vector3 offset, float zoomSpeed, float zoomZValueTarget, float zoomDuration, System.Action callback = null)
    {
        // Calling this during a running zoom restarts the timer and replaces the callback without
        // invoking the previous one.
        singleton.zoomedSince = 0;
        singleton.target = target;
        singleton.offset = offset;
        singleton.zoomSpeed = zoomSpeed;
        singleton.zoomZValueTarget = zoomZValueTarget;
        singleton.zoomDuration = zoomDuration;
        singleton.isPerformingZoom = true;
        singleton.callback = callback;
    }

    /// <summary>
    /// zoomSpeed is kept, so the ease-back lerp in FightZoomHandling brings the handler back at
    /// the zoom's speed. Use StopZoomInstant to snap it back at once.
    /// </summary>
    public static void StopZoom()
    {
        // zoomSpeed is deliberately left untouched here, see the summary above.
        singleton.zoomDuration = 0f;
        singleton.zoomZValueTarget = 0f;
        singleton.zoomedSince = 0;
        singleton.isPerformingZoom = false;
        if (singleton.callback != null)
        {
            singleton.callback();
            singleton.callback = null;
        }
    }

    public static void StopZoomInstant()
    {
        StopZoom();
        singleton.fightCameraEffectHandler.transform.localPosition = new Vector3(0f, 0f, 0f);
    }

    protected void LateUpdate()
    {
        FightZoomHandling();
    }
    
    private void FightZoomHandling()
    {
        if (isPerformingZoom && target)
        {
            float newPosX = target.transform.position.x + offset.x;
            // Only the parent's world position is subtracted, so x and y are offsets from the
            // parent measured in world units.
            float relativeToParentX = newPosX - fightCameraEffectHandler.transform.parent.position.x;


            float newPosY = target.transform.position.y + offset.y;
            float relativeToParentY = newPosY - fightCameraEffectHandler.transform.parent.position.y;

            zoomedSince += Time.deltaTime;
            // The lerp factor is deltaTime * zoomSpeed, so zoomSpeed 5 at 60 fps covers about 8%
            // of the remaining distance per frame. Vector3.Lerp clamps the factor, so a factor of
            // 1 or more snaps straight to the goal.
            fightCameraEffectHandler.transform.localPosition = Vector3.Lerp(fightCameraEffectHandler.transform.localPosition, new Vector3(relativeToParentX, relativeToParentY, zoomZValueTarget), Time.deltaTime * zoomSpeed);

            // The callback is cleared after it runs, so it fires at most once per PerformZoom.
            if (zoomedSince > zoomDuration)
            {
                zoomDuration = 0f;
                zoomZValueTarget = 0f;
                zoomedSince = 0;
                isPerformingZoom = false;
                if (singleton.callback != null)
                {
                    singleton.callback();
                    singleton.callback = null;
                }
            }
        }
        else
        {
            if(fightCameraEffectHandler.transform.localPosition != Vector3.zero) {
                // Easing back happens only if at least one spawned player is null or outside
                // GodMode.
                if (!PlayerNetSpawner.SpawnedPlayers.All(contr => contr != null && contr.stateMachine.IsStateActive("GodMode"))) {
                    // A squared length under 0.1 means a distance under about 0.32, which is close
                    // enough to snap to zero instead of lerping forever.
                    if (fightCameraEffectHandler.transform.localPosition.sqrMagnitude < 0.1f) {
                        fightCameraEffectHandler.transform.localPosition = new Vector3(0f, 0f, 0f);
                    } else {
                        fightCameraEffectHandler.transform.localPosition = Vector3.Lerp(fightCameraEffectHandler.transform.localPosition, new Vector3(0f, 0f, 0f), Time.deltaTime * zoomSpeed);
                    }
                }
            }
        }
    }

}

/*
 * Runs a fast cinematic without a cutscene: CinematicManager.StartFastCinematic handles the
 * players, and two coroutines drive the PlayerCamera cine position. FirstBlend glides the camera
 * for FIRSTBLEND seconds from its spot to a child helper transform, while EffectiveFastCine moves
 * that helper through each target, either smoothly with distance-based timing or by fade and jump,
 * holds on it, then fades, restores camera behaviour and calls StopCurrentFastCine. Players can
 * also be teleported or walked to a common target. A scene load stops both coroutines and ends the
 * cinematic. ConsoleProDebug formats log lines with a command suffix through MagicDebug, and
 * ConsoleProRemoteServer only logs a notice.
 */
using Magic.Helpers;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FastCineTrigger : MonoBehaviour
{
    public bool playOnEnable;
    [Header("When play it")]
    public bool triggerOnlyOnce = true;
    public bool launchOnTriggerEnter = true;
    public float speedRatioMovePlayer = 1;
    public float directionAtEnd = 1;

    [Header("Behavior")]
    public bool atEndTeleportCamToStartPosition;
    public bool resetBehaviorAtEnd = true;

    [Header("All targets")]
    public FastCineTarget[] allTargets;

    private float timePerTarget = 2;

    [Header("Move all players to")]
    public Transform targetAllPlayers;
    public bool teleportInsteadOfWalk;
    public float offsetPerPlayer;

    [Header("Other triggers")]
    public bool canTakeInterpolateTriggerDuringCine;
    public float reactivateInfluenceAfter = 2;
    /// <summary>
    /// Kept from PlayerCamera at start and written back when the sequence ends.
    /// </summary>
    bool lastCanTakeInterpolate;
    [Serializable]
    public class FastCineTarget
    {
        public Transform target;
        public bool teleportCam;
        public float offsetTimeStayOnTarget;
    }

    /// <summary>
    /// Duration in seconds of the opening camera glide in FirstBlend.
    /// </summary>
    const float FIRSTBLEND = 1f;

    bool hasBeenTriggered;

    Custom2DController controllerThatEntered;

    bool thisCinePlaying;
    Vector3 startPosition;
    Coroutine cineRoutine;
    Coroutine firstBlendRoutine;
    Transform currentCineTarget;

    WaitForSeconds wait;

    private void Awake()
    {
        // One cached wait reused for every fade pause, twice the loading fade time;
        // GlobalGameParam must be available in Awake.
        wait = new WaitForSeconds(GlobalGameParam.singleton.loadingFadeTime * 2);
    }

    private void OnEnable()
    {
        // The helper transform is created once as a child and reused across enables; the camera
        // follows it during the sequence.
        if (!currentCineTarget) {
            GameObject go = new GameObject("FastCineTarget");
            currentCineTarget = go.transform;
            currentCineTarget.parent = this.gameObject.transform;
        }
        // playOnEnable starts through EffectiveStartCinematic directly, so triggerOnlyOnce does
        // not apply on this path.
        if (playOnEnable) {
            EffectiveStartCinematic();
        }

        EventManager.AddListener(CustomMessage.StartLoadingAll, OnStartLoadScene);
    }

    private void OnDisable()
    {
        EventManager.RemoveListener(CustomMessage.StartLoadingAll, OnStartLoadScene);
    }

    private void OnStartLoadScene(object obj)
    {
        // On a scene load both coroutines stop where they are, and only the instance whose
        // sequence is running ends the fast cinematic; the camera restore at the end of
        // EffectiveFastCine does not run.
        if (cineRoutine != null) {
            StopCoroutine(cineRoutine);
        }
        if (firstBlendRoutine != null) {
            StopCoroutine(firstBlendRoutine);
        }
        if (thisCinePlaying) {
            CinematicManager.StopCurrentFastCine();
        }
    }

    private void EffectiveStartCinematic()
    {
        // Nothing starts while any cinematic, cutscene or fast, is active or while this instance's
        // sequence runs.
        if (CinematicManager.isInCinematic) { return; }
        if (!thisCinePlaying) {
            List<Custom2DController> SpawnedPlayers = PlayerNetSpawner.SpawnedPlayers;
            hasBeenTriggered = true;
            // The default argument hides the players on game maps.
            CinematicManager.StartFastCinematic();
            if (cineRoutine != null) {
                StopCoroutine(cineRoutine);
            }
            if (firstBlendRoutine != null) {
                StopCoroutine(firstBlendRoutine);
            }
            // Both coroutines run together: FirstBlend moves the camera toward the helper while
            // EffectiveFastCine moves the helper, and the latter writes the camera during smooth
            // moves only once firstBlendRoutine is cleared.
            firstBlendRoutine = StartCoroutine(FirstBlend());
            cineRoutine = StartCoroutine(EffectiveFastCine());

            // The real value is saved before overriding so the end of EffectiveFastCine can
            // restore it.
            lastCanTakeInterpolate = SingletonNoEdit<PlayerCamera>.singleton.RealCanTakeInterpolateTriggerDuringCine;
            SingletonNoEdit<PlayerCamera>.singleton.CanTakeInterpolateTriggerDuringCine = canTakeInterpolateTriggerDuringCine;


            if (targetAllPlayers) {
                if (teleportInsteadOfWalk) {
                    // Teleport mode moves everyone to the target at once, with no per-player
                    // offset.
                    GlobalGameplayManager.TeleportAllPlayerTo(targetAllPlayers.gameObject, false, null, default(Vector3), null);
                } else {
                    for (int i = 0; i < SpawnedPlayers.Count; i++) {
                        if (SpawnedPlayers[i]) {
                            if (controllerThatEntered) {
                                // Inside the loop this teleport to the entering character repeats
                                // once per spawned player, before that player is sent running.
                                GlobalGameplayManager.TeleportAllPlayerTo(controllerThatEntered.isPlayer && controllerThatEntered.PlayerController && controllerThatEntered.PlayerController.underworldSoul ? controllerThatEntered.PlayerController.underworldSoul.gameObject : controllerThatEntered.gameObject, false, controllerThatEntered.gameObject, Vector3.zero, controllerThatEntered.gameObject);
                            }

                            FastRunTransitionParam param = new FastRunTransitionParam();
                            param.speedRatio = speedRatioMovePlayer;
                            param.tolerance = 1;
                            param.target = targetAllPlayers.position;
                            param.exitWhenReachingTarget = true;

                            // With offsetPerPlayer 1.5, the player at index 2 runs to 3 units
                            // right of the target.
                            param.target += Vector2.right * (offsetPerPlayer * i);
                            SpawnedPlayers[i].stateMachine.TransitionTo("FastRunTransition", param);
                        }
                    }
                }
            }
        }
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (launchOnTriggerEnter) {
            LaunchCine(other.gameObject);
        }
    }

    public void LaunchCine(GameObject go)
    {
        controllerThatEntered = go.GetComponentInParent<Custom2DController>();
        if (controllerThatEntered) {
            if (controllerThatEntered.isPlayer || controllerThatEntered.isControlled) {
                TryLaunchCine();
            }
        }
    }

    public void TryLaunchCine()
    {
        if (!triggerOnlyOnce || !hasBeenTriggered) {
            EffectiveStartCinematic();
        }
    }

    IEnumerator FirstBlend()
    {
        // Camera movement behaviour is switched off, then two frames pass before the start
        // position is read.
        SingletonNoEdit<PlayerCamera>.singleton.EnabledMovementBehavior = false;
        yield return null;
        yield return null;

        Vector3 startPos = SingletonNoEdit<PlayerCamera>.singleton.GetPosition(true);

        float startTime = Time.time;
        float timeAfterStartedTransition = 0;
        // The safe zone shrinks to zero for the sequence and is set back to 1 at the end of
        // EffectiveFastCine.
        SingletonNoEdit<PlayerCamera>.singleton.SafeZoneSizeRatio = 0;
        SingletonNoEdit<PlayerCamera>.singleton.ResetMovementToAddNextFrame();
        while (timeAfterStartedTransition <= FIRSTBLEND) {
            if (PauseManager.IsPaused) { yield return null; continue; }
            float lerpRatio = 0;
            // Normalised elapsed time; the loop ends once it passes 1, and Vector3.Lerp clamps a
            // ratio above 1 to the target.
            timeAfterStartedTransition = (Time.time - startTime) / FIRSTBLEND;
            lerpRatio = timeAfterStartedTransition;


            SingletonNoEdit<PlayerCamera>.singleton.SetCinePosition(Vector3.Lerp(startPos, currentCineTarget.transform.position, lerpRatio));


            yield return null;
        }
        // Clearing the handle lets EffectiveFastCine take over writing the camera position.
        firstBlendRoutine = null;
    }

    IEnumerator EffectiveFastCine()
    {
        thisCinePlaying = true;
        // The helper starts at the camera's current cine position, so the first move begins where
        // the camera is.
        currentCineTarget.position = SingletonNoEdit<PlayerCamera>.singleton.GetCinePosition();
        startPosition = SingletonNoEdit<PlayerCamera>.singleton.GetPosition(true);

        for (int i = 0; i < allTargets.Length; i++) {
            // Empty entries or entries without a target are skipped.
            if (allTargets[i] == null || allTargets[i].target == null) { continue; }

            Vector3 initialPos = currentCineTarget.position;

            // Teleport targets fade the camera, wait, jump helper and camera onto the target, then
            // wait again, with no travel.
            if (allTargets[i].teleportCam) {
                yield return null;
                SingletonNoEdit<PlayerCamera>.singleton.FadeOutThenInCamera(true);
                yield return wait;
                currentCineTarget.position = allTargets[i].target.position;
                SingletonNoEdit<PlayerCamera>.singleton.SetCinePosition(currentCineTarget.position);

                yield return wait;
            } else {
                // Travel time scales with distance and is clamped: if fastCineRatioDist were 0.2,
                // a 10 unit move would get 2 seconds before clamping to the minimum and maximum.
                timePerTarget = Mathf.Clamp((allTargets[i].target.position - initialPos).magnitude * GlobalGameParam.singleton.fastCineRatioDist, GlobalGameParam.singleton.fastCineMinTimePerTarget, GlobalGameParam.singleton.fastCineMaxTimePerTarget);
                float timeSinceThisTarget = 0;
                // Paused frames add no time; the last step may stop short of the target, which the
                // snap after the loop covers.
                while (timeSinceThisTarget < timePerTarget) {
                    if (PauseManager.IsPaused) { yield return null; continue; }

                    currentCineTarget.position = MagicGeometry.SmoothStep2(initialPos, allTargets[i].target.position, timeSinceThisTarget / timePerTarget);

                    if (firstBlendRoutine == null) {
                        SingletonNoEdit<PlayerCamera>.singleton.SetCinePosition(currentCineTarget.position);
                    }

                    timeSinceThisTarget += Time.deltaTime;

                    yield return null;
                }
            }

            currentCineTarget.position = allTargets[i].target.position;
            SingletonNoEdit<PlayerCamera>.singleton.SetCinePosition(currentCineTarget.position);

            float timeWait = 0;
            // Hold time is the global stay plus the target's offset, so a negative offset shortens
            // the hold.
            while (timeWait < GlobalGameParam.singleton.fastCineTimeStayPerTarget + allTargets[i].offsetTimeStayOnTarget) {
                if (PauseManager.IsPaused) { yield return null; continue; }

                timeWait += Time.deltaTime;
                currentCineTarget.position = allTargets[i].target.position;
                SingletonNoEdit<PlayerCamera>.singleton.SetCinePosition(currentCineTarget.position);
                yield return null;
            }
            currentCineTarget.position = allTargets[i].target.position;
            SingletonNoEdit<PlayerCamera>.singleton.SetCinePosition(currentCineTarget.position);
        }
        yield return null;

        // Ending: fade, wait, restore camera following and safe zone, place the camera, wait
        // again, then end the fast cinematic so players are restored.
        SingletonNoEdit<PlayerCamera>.singleton.FadeOutThenInCamera(true);

        yield return wait;
        SingletonNoEdit<PlayerCamera>.singleton.influenceCooldown = reactivateInfluenceAfter;
        SingletonNoEdit<PlayerCamera>.singleton.EnabledMovementBehavior = true;
        SingletonNoEdit<PlayerCamera>.singleton.GetCamTargetInUpdate = true;
        SingletonNoEdit<PlayerCamera>.singleton.UseSafeZone = true;
        SingletonNoEdit<PlayerCamera>.singleton.SafeZoneSizeRatio = 1;
        SingletonNoEdit<PlayerCamera>.singleton.SetCineLocalPosition(Vector3.zero);
        SingletonNoEdit<PlayerCamera>.singleton.ForceUpdateCameraTarget();
        // Either back to where the camera was when the sequence started, or straight onto the
        // freshly updated camera target.
        SingletonNoEdit<PlayerCamera>.singleton.SetPosition(atEndTeleportCamToStartPosition ? startPosition : SingletonNoEdit<PlayerCamera>.singleton.GetCamTarget());
        yield return wait;
        CinematicManager.StopCurrentFastCine();

        // Cleared only after StopCurrentFastCine, so a new start on this instance stays blocked
        // until the players are restored.
        thisCinePlaying = false;
        if (resetBehaviorAtEnd) {
            for (int i = 0; i < PlayerNetSpawner.SpawnedPlayers.Count; i++) {
                if (PlayerNetSpawner.SpawnedPlayers[i]) {
                    // Behaviour is reset after CinematicManager has restored movement.
                    PlayerNetSpawner.SpawnedPlayers[i].ResetBehavior(false, true, false);
                }
            }
        }

        SingletonNoEdit<PlayerCamera>.singleton.CanTakeInterpolateTriggerDuringCine = lastCanTakeInterpolate;
    }
}


/// <summary>
/// Logging helpers that send their output through MagicDebug.DebugLog.
/// </summary>
public static class ConsoleProDebug
{
    public static void Clear() //useless anymore
    {

    }

    public static void LogToFilter(string inLog, string inFilterName)
    {
        // Appends a second line with a Filter command; for inLog "hit" and inFilterName "Combat"
        // the message is hit, a line break, then CPAPI with cmd Filter and name Combat.
        MagicDebug.DebugLog(inLog + "\n" + "CPAPI:{\"cmd\":\"Filter\" \"name\":\"" + inFilterName + "\"}");
    }


    public static void Watch(string inName, string inValue)
    {
        // Logs the pair as "name : value", followed by a Watch command line naming inName.
        MagicDebug.DebugLog(inName + " : " + inValue + "\n" + "CPAPI:{\"cmd\":\"Watch\" \"name\":\"" + inName + "\"}");
    }
}

namespace FlyingWormConsole3
{
    public class ConsoleProRemoteServer : MonoBehaviour
    {
        public bool useNATPunch = false;
        public int port = 51000;

        public void Awake()
        {
                // Awake only logs a notice; no server is started here.
                MagicDebug.DebugLog("Console Pro Remote Server is disabled in release mode, please use a Development build or define DEBUG to use it");
} }
}

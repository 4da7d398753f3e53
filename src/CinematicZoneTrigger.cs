/*
 * Launches one cutscene through CinematicManager.StartCinematic when a player or controlled
 * character enters its 2D trigger, when activated, or, with playAtStart, after the loading fade.
 * Each launch waits one fixed frame, then until MoveCameraToGoodPlaceDone has arrived since the
 * last enable or the first players have spawned. If a walk target is set and a character entered,
 * all players are teleported to that character and later sent running to the target, spread by
 * offsetPerPlayer, once no spawned player is transformed. With triggerOnlyOnce, hasBeenTriggered
 * allows a single launch.
 */
using CinemaDirector;
using Magic.Helpers;
using System;
using UnityEngine;

[AddComponentMenu("Activable/CinematicZoneTrigger")]
public class CinematicZoneTrigger : Activable
{
    /// <summary>
    /// Lower bounds for nonzero transition times, applied in OnValidate.
    /// </summary>
    const float MIN_CINE_TRANS_IN = 1.5f;
    const float MAX_CINE_TRANS_OUT = 1.5f;

    [CustomToolTip("Launch cinematic in parameter on enter or on Activate", 20f)]
    public Cutscene cinematicToLaunch;
    public Camera cinematicCameraStart;

    [Header("Transitions")]
    public bool cutTransitionsIn;
    public bool cutTransitionsOut;
    public float transitionInTime = 2;
    public float transitionOutTime = 4;
    [Space]
    [CustomToolTip("Value at time 0 need to be 0 , and value at time 1 need to be 1. No Curve applied (linear transition) if there is no points inside.", 10f)]
    public AnimationCurve transitionCurveIn;
    public AnimationCurve transitionCurveOut;
    public CinematicManager.EndOfCineAdditionalParameters endOfCineAdditionalParameters = null;

    [Header("When play it")]
    public bool triggerOnlyOnce = true;
    public bool launchOnTriggerEnter = true;
    public bool playAtStart;
    public Transform playersGoToThisTarget;
    public float offsetPerPlayer;

    [Header("Behavior")]
    public bool useMainCamera = true;
    public bool makePlayersInvisible = true;

    Action<object> toDoOnEndOfLoading;

    bool canTrigger;

    bool hasBeenTriggered;
    Custom2DController controllerThatEntered;

    private void Awake()
    {
        if (cinematicToLaunch != null) {
            cinematicToLaunch.Optimize();
            cinematicToLaunch.initialize();
        }
    }

    public void OnValidate()
    {
        // Zero and negative times are left as set; only values between zero and 1.5 are raised, so
        // 0.8 becomes 1.5.
        if (transitionInTime > 0 && transitionInTime < MIN_CINE_TRANS_IN) {
            transitionInTime = MIN_CINE_TRANS_IN;
        }
        if (transitionOutTime > 0 && transitionOutTime < MAX_CINE_TRANS_OUT) {
            transitionOutTime = MAX_CINE_TRANS_OUT;
        }
    }

    void OnEnable()
    {
        // canTrigger is reset on each enable, so the camera message must arrive again after a
        // re-enable; the lambda is kept in a field so OnDisable removes the same delegate.
        canTrigger = false;
        toDoOnEndOfLoading = (a) => {
            canTrigger = true;
        };
        EventManager.AddListener(CustomMessage.MoveCameraToGoodPlaceDone, toDoOnEndOfLoading);
    }

    public void OnDisable()
    {
        canTrigger = false;

        EventManager.RemoveListener(CustomMessage.MoveCameraToGoodPlaceDone, toDoOnEndOfLoading);
    }

    void Start()
    {
        if (!cinematicCameraStart) {
            MagicDebug.DebugLog("CinematicZoneTrigger " + gameObject.name + " has no CinematicCamera linked");
        }
        if (cinematicToLaunch == null) {
            MagicDebug.DebugLog("CinematicZoneTrigger " + gameObject.name + " has no cinematic linked");
        }
        if (playAtStart) {
            // This path calls EffectiveStartCinematic directly, skipping the camera check and the
            // triggerOnlyOnce test in TryLaunchCine.
            this.RunAfter(() => {
                EffectiveStartCinematic();
            }, GlobalGameParam.singleton.loadingFadeTime);
        }
    }

    private void EffectiveStartCinematic()
    {
        // Set here as well so the playAtStart path also counts as triggered.
        hasBeenTriggered = true;
        this.RunWhenTrue(() => {
            CinematicManager.StartCinematic(cinematicToLaunch, cinematicCameraStart, cutTransitionsIn, cutTransitionsOut, transitionInTime, transitionOutTime, transitionCurveIn, transitionCurveOut, useMainCamera, makePlayersInvisible, endOfCineAdditionalParameters);
            if (playersGoToThisTarget && controllerThatEntered) {
                // The teleport target is the entering player's underworld soul object when it has
                // one, otherwise the entering character itself.
                GlobalGameplayManager.TeleportAllPlayerTo(controllerThatEntered.isPlayer && controllerThatEntered.PlayerController && controllerThatEntered.PlayerController.underworldSoul ? controllerThatEntered.PlayerController.underworldSoul.gameObject : controllerThatEntered.gameObject, false, controllerThatEntered.gameObject, Vector3.zero, controllerThatEntered.gameObject);
            this.RunWhenTrue(() => {
                    // The player list is read when the players can move, not at launch, so players
                    // spawned in between are sent too.
                    for (int i = 0; i < PlayerNetSpawner.SpawnedPlayers.Count; i++) {
                        if (PlayerNetSpawner.SpawnedPlayers[i]) {
                            FastRunTransitionParam param = new FastRunTransitionParam();
                            param.speedRatio = 1;
                            param.tolerance = 1;
                            param.target = playersGoToThisTarget.position;
                            param.exitWhenReachingTarget = true;

                            // Spreads players along the x axis: with offsetPerPlayer 2, the player
                            // at index 3 aims 6 units right of the target.
                            param.target += Vector2.right * (offsetPerPlayer * i);
                            PlayerNetSpawner.SpawnedPlayers[i].stateMachine.TransitionTo("FastRunTransition", param);
                        }
                }
                }, CanStartMovingPlayers);
            }
        }, () => canTrigger || PlayerNetSpawner.MyInstance.firstPlayersAlreadySpawned);
        
    }

    /// <summary>
    /// True for an empty list or when no spawned player is transformed; the first transformed one
    /// ends the scan with false.
    /// </summary>
    public static bool CanStartMovingPlayers()
    {
        bool res = true;
        for (int i = 0; i < PlayerNetSpawner.SpawnedPlayers.Count; i++) {
            if (PlayerNetSpawner.SpawnedPlayers[i] && PlayerNetSpawner.SpawnedPlayers[i].isTransformation) {
                res = false;
                break;
            }
        }
        return res;
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (launchOnTriggerEnter) {
            LaunchCine(other.gameObject);
        }
    }

    public void LaunchCine(GameObject go)
    {   
        // The field is overwritten by any entering object, even one that does not go on to launch.
        controllerThatEntered = go.GetComponentInParent<Custom2DController>();
        if (controllerThatEntered) {
            if (controllerThatEntered.isPlayer || controllerThatEntered.isControlled) {
                TryLaunchCine();
            }
        }
    }

    public void TryLaunchCine()
    {
        // Without a start camera nothing launches and hasBeenTriggered stays unset.
        if (!cinematicCameraStart) { return; }

        if (!triggerOnlyOnce || !hasBeenTriggered) {
            // Marked before the one-frame delay so that, with triggerOnlyOnce, further enters
            // during that frame do not queue more launches.
            hasBeenTriggered = true;
            this.RunAfterOneFixedFrame(() => {
                EffectiveStartCinematic();
            });
        }
    }

    public override void Activate()
    {
        TryLaunchCine();
    }
}

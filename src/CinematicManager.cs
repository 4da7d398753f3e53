/*
 * Keeps one global cinematic state in static fields and switches the game in and out of it.
 * StartCinematic freezes player or controlled characters, blocks spawning, optionally hides them
 * and disables their fight zones, broadcasts CinematicStart, plays the Cutscene and hands the view
 * to CameraSwitching; StartFastCinematic does the same player steps without a cutscene or camera
 * switch. The static lists record which controllers were changed at start, so EffectiveEndCine can
 * undo those changes, re-enable spawning, broadcast CinematicEnd and reset time scale.
 * EndOfCinematic, hooked to the cutscene's finish event, only hands the camera back, while
 * StopCurrentCine runs both it and EffectiveEndCine. isInCinematic blocks a second start until the
 * end runs.
 */
using CinemaDirector;
using Magic.Helpers;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static CustomSceneManager;

public class CinematicManager : MonoBehaviour {
    /// <summary>
    /// Cached scene lookup, read through the CameraSwitching property, which searches again
    /// whenever the cache is null or the object was destroyed.
    /// </summary>
    static CameraSwitching cameraSwitching;
    static bool cutIn;
    /// <summary>
    /// cutOut and useMainCamera are kept from the start call because EndOfCinematic, raised later
    /// by the cutscene, receives only the sender and needs them to choose the cut or blended return
    /// and the camera.
    /// </summary>
    static bool cutOut;
    static bool useMainCamera;
    static bool makePlayersInvisible;

    public static bool isInCinematic;
    public static Cutscene currentCine;
    /// <summary>
    /// Records of controllers changed at start, rebuilt on each start and read at the end, so the
    /// end reverts what the start changed rather than whatever is spawned by then.
    /// </summary>
    static List<Custom2DController> movableControllers;
    static List<Custom2DController> invisibleControllers;
    static List<Custom2DController> invisibleFromEnemiesControllers;

    public static CameraSwitching CameraSwitching
    {
        get
        {
            if (cameraSwitching == null) {
                cameraSwitching = FindObjectOfType<CameraSwitching>();
            }
            return cameraSwitching;
        }
        set { cameraSwitching = value; }
    }

    [Serializable]
    public class EndOfCineAdditionalParameters
    {
        public bool reactivateNormalCameraMovement = true;
    }

    /// <summary>
    /// Fills the cache on load; if nothing is found, the getter searches again on each access until
    /// one exists.
    /// </summary>
    public void Awake()
    {
        CameraSwitching = FindObjectOfType<CameraSwitching>();
    }

    public static void StartCinematic(Cutscene cineToLaunch, Camera CameraTarget, bool cutInParam, bool cutOutParam, float timeTransIn, float timeTransOut, AnimationCurve transitionCurveIn = null, AnimationCurve transitionCurveOut = null, bool useMainCamera = true, bool makePlayersInvisibleParam = true, EndOfCineAdditionalParameters endOfCineAdditionalParameters = null)
    {
        // A second start while one runs, or a start before ScenesLoader reports loaded, returns
        // without changing anything or sending any message.
        if (isInCinematic || !ScenesLoader.GetIsLoaded()) { return; }
        cutIn = cutInParam;
        cutOut = cutOutParam;


        // The flag is raised before the players are touched and before CinematicStart is sent, so
        // any start requested from within those steps hits the guard above.
        isInCinematic = true;
        makePlayersInvisible = makePlayersInvisibleParam;
        CinematicManager.useMainCamera = useMainCamera;
        PlayerCamera.StopMovementBehaviorCoroutine();
        SingletonNoEdit<PlayerCamera>.singleton.FadeOutRandomMove();

        // Players are only frozen, hidden and blocked from spawning on game maps; on other map
        // types the cutscene plays with players untouched.
        if (CustomSceneManager.currentMapType == MapType.GameMap) {
            PlayersWillNeverMove(ref movableControllers);
            CanSpawnPlayers(false);
            if (makePlayersInvisible) {
                // This runs before MakeAllPlayerInvisible, so its union still sees
                // invisibleControllers as left by the previous cinematic rather than the list
                // rebuilt on the next line.
                MakeAllPlayerVisibleFromEnemies(ref invisibleFromEnemiesControllers, false);
                MakeAllPlayerInvisible(ref invisibleControllers);
            }
        }
        EventManager.SendMessage(CustomMessage.CinematicStart);
        // The cutscene starts and has EndOfCinematic subscribed before the camera switch; when no
        // CameraSwitching exists the cutscene still plays but the view is not switched.
        EffectiveStartCine(cineToLaunch);
        if (CameraSwitching) {
            // A cut entry passes null curves, so transitionCurveIn and transitionCurveOut only
            // take effect with the blended switch.
            if (cutIn) {
                CameraSwitching.SwitchFromGameToCineCut(CameraTarget, timeTransIn, timeTransOut, null, null, useMainCamera, endOfCineAdditionalParameters);
            } else {
                CameraSwitching.SwitchFromGameToCine(CameraTarget, timeTransIn, timeTransOut, transitionCurveIn, transitionCurveOut, useMainCamera, endOfCineAdditionalParameters);
            }
        }
        SingletonNoEdit<PlayerCamera>.singleton.ForceRecenterOffset();
    }

    public static void StopCurrentCine()
    {
        // Stopping calls EndOfCinematic directly with the cutscene as sender, which unsubscribes
        // it and returns the camera, then EffectiveEndCine restores players. The flag is cleared
        // afterwards even when no cutscene is current, in which case no restore step runs.
        if (isInCinematic && currentCine) {
            currentCine.Stop();
            EndOfCinematic(currentCine);
            EffectiveEndCine();
        }
        isInCinematic = false;
    }

    /// <summary>
    /// Same player-side steps as StartCinematic, but without the scene-loaded check, cutscene,
    /// camera switch or camera coroutine stop; the caller drives the camera and ends with
    /// StopCurrentFastCine.
    /// </summary>
    public static void StartFastCinematic(bool makePlayersInvisibleParam = true)
    {
        if (isInCinematic) { return; }

        isInCinematic = true;
        makePlayersInvisible = makePlayersInvisibleParam;

        SingletonNoEdit<PlayerCamera>.singleton.FadeOutRandomMove();

        if (CustomSceneManager.currentMapType == MapType.GameMap) {
            PlayersWillNeverMove(ref movableControllers);
            CanSpawnPlayers(false);
            if (makePlayersInvisible) {
                MakeAllPlayerVisibleFromEnemies(ref invisibleFromEnemiesControllers, false);
                MakeAllPlayerInvisible(ref invisibleControllers);
            }
        }
        EventManager.SendMessage(CustomMessage.CinematicStart);
    }

    public static void StopCurrentFastCine()
    {
        // Does nothing when no cinematic is active, because EffectiveEndCine returns early.
        EffectiveEndCine();
    }

    static void EffectiveStartCine(Cutscene cineToLaunch)
    {
        currentCine = cineToLaunch;
        cineToLaunch.Play();
        // The handler is removed again in EndOfCinematic; without that removal, each launch of a
        // reused cutscene would add one more handler.
        cineToLaunch.CutsceneFinished += EndOfCinematic;
    }

    public static void EffectiveEndCine()
    {
        // A second call returns here, since the first one clears the flag at its end.
        if (!isInCinematic) { return; }

        if (CustomSceneManager.currentMapType == MapType.GameMap) {
            // Restore runs in reverse of the start: movement first, then fight zones and
            // visibility, then the invisible record is emptied and spawning re-enabled.
            PlayersWillMove(ref movableControllers);
            if (makePlayersInvisible) {
                MakeAllPlayerVisibleFromEnemies(ref invisibleFromEnemiesControllers, true);
                MakeAllPlayerVisibleAgain(ref invisibleControllers);
            }
            // Emptying the record after showing the players means a later
            // MakeAllPlayerVisibleAgain() call does nothing and the next start's union finds no
            // old entries.
            ReInitVisiblePlayers();
            CanSpawnPlayers(true);
        }
        SingletonNoEdit<PlayerCamera>.singleton.FadeInRandomMove();
        EventManager.SendMessage(CustomMessage.CinematicEnd);
        currentCine = null;
        TimeManager.ResetTimeScale();
        isInCinematic = false;
    }

    public static void MakeAllPlayerVisibleAgain()
    {
        MakeAllPlayerVisibleAgain(ref invisibleControllers);
    }
    public static void CanSpawnPlayers(bool enable)
    {
        PlayerNetSpawner.canSpawnPlayer = enable;
    }

    /// <summary>
    /// The ref parameter shares its name with the static field normally passed in; it is created or
    /// emptied, then refilled. Only non-null, visible player or controlled characters are frozen;
    /// already invisible ones are neither frozen nor recorded.
    /// </summary>
    public static void PlayersWillNeverMove(ref List<Custom2DController> movableControllers)
    {
        if (movableControllers == null) { movableControllers = new List<Custom2DController>(); } else { movableControllers.Clear(); }
        foreach (Custom2DController controller in PlayerNetSpawner.SpawnedPlayers) {
            if (controller != null) {
                if (controller.isPlayer || controller.isControlled) {
                    if (!controller.Invisible) {
                        controller.SendMessageToStateMachine(PlayerStateMachineMessage.StartCinematic);
                        // The second argument is false while the FlyMode state is active and true
                        // otherwise; the freeze is applied after the StartCinematic message has
                        // reached the state machine.
                        controller.ResetBehavior(true, !controller.stateMachine.IsStateActive("FlyMode"), true);
                        controller.WillNeverMove = true;
                        movableControllers.Add(controller);
                        // For a transformed player, the first controller of its transformation
                        // manager is recorded too, so its WillNeverMove is cleared at the end; if
                        // the manager has none, FirstOrDefault adds a null entry that
                        // PlayersWillMove skips.
                        if (controller.isPlayer && controller.isTransformation) {
                            PlayerControllerCustom properController = controller as PlayerControllerCustom;
                            if (properController) {
                                PlayerControllerCustom transformationMain = properController.transformationManager.Controllers.FirstOrDefault();
                                movableControllers.Add(transformationMain);
                            }
                        }
                    }
                }
            }
        }
    }

    public static void PlayersWillMove(ref List<Custom2DController> movableControllers)
    {
        // Nothing is restored when no freeze was ever recorded.
        if (movableControllers == null) { return; }
        foreach (Custom2DController controller in movableControllers) {
            if (!controller) { continue; }
            if (controller.isPlayer || controller.isControlled) {
                controller.WillNeverMove = false;
            }
        }
        movableControllers.Clear();
        // Inputs are re-enabled on every visible player or controlled spawned character, not only
        // on recorded ones, while WillNeverMove is cleared only on recorded ones.
        foreach (Custom2DController controller in PlayerNetSpawner.SpawnedPlayers) {
            if (!controller) { continue; }
            if (controller.GetIsPlayerOrControlled() && !controller.Invisible) {
                controller.EnableInputs = true;
            }
        }
    }

    /// <summary>
    /// Only characters hidden by this call are recorded, so a player already invisible before the
    /// cinematic stays invisible after MakeAllPlayerVisibleAgain.
    /// </summary>
    public static void MakeAllPlayerInvisible(ref List<Custom2DController> invisibleControllers)
    {
        if (invisibleControllers == null) { invisibleControllers = new List<Custom2DController>(); } else { invisibleControllers.Clear(); }
        foreach (Custom2DController controller in PlayerNetSpawner.SpawnedPlayers) {
            if (controller) {
                if (controller.isPlayer || controller.isControlled) {
                    if (!controller.Invisible) {
                        controller.Invisible = true;
                        invisibleControllers.Add(controller);
                    }
                }
            }
        }
    }

    public static void MakeAllPlayerVisibleAgain(ref List<Custom2DController> invisibleControllers)
    {
        // With no record, nothing is shown and no RefreshPlayerList is sent.
        if (invisibleControllers != null) {
            foreach (Custom2DController controller in invisibleControllers) {
                // Every controller hidden here, transformations included, is shown again.
                if (!controller) { continue; }
                if (controller.isPlayer || controller.isControlled) {
                    controller.Invisible = false;
                }
            }
            EventManager.SendMessage(CustomMessage.RefreshPlayerList);
        }
    }

    public static void ReInitVisiblePlayers()
    {
        if (invisibleControllers == null) { invisibleControllers = new List<Custom2DController>(); } else { invisibleControllers.Clear(); }
    }

    /// <summary>
    /// Hiding (visible false) disables fight zones on spawned players plus any still listed in
    /// invisibleControllers, with Union dropping duplicates, and records them; showing re-enables
    /// only the recorded ones. RefreshPlayerList is sent in both cases, even when the record is
    /// null.
    /// </summary>
    public static void MakeAllPlayerVisibleFromEnemies(ref List<Custom2DController> invisibleFromEnemiesControllers, bool visible)
    {
        if (!visible) {
            if (invisibleFromEnemiesControllers == null) { invisibleFromEnemiesControllers = new List<Custom2DController>(); } else { invisibleFromEnemiesControllers.Clear(); }
            IEnumerable<Custom2DController> allPlayers = 
                invisibleControllers != null && invisibleControllers.Count > 0 ? 
                PlayerNetSpawner.SpawnedPlayers.Union(invisibleControllers) : 
                PlayerNetSpawner.SpawnedPlayers;
            foreach (Custom2DController controller in allPlayers) {
                if (!controller) { continue; }
                if (controller.isPlayer || controller.isControlled) {
                    controller.GenerateFightZones = visible;
                    invisibleFromEnemiesControllers.Add(controller);
                }
            }
        } else {
            if (invisibleFromEnemiesControllers != null) {
                foreach (Custom2DController controller in invisibleFromEnemiesControllers) {
                    if (!controller) { continue; }
                    if (controller.isPlayer || controller.isControlled) {
                        controller.GenerateFightZones = visible;
                    }
                }
            }
        }
        EventManager.SendMessage(CustomMessage.RefreshPlayerList);
    }

    public static void MakeAllPlayerVisibleFromEnemies(bool visible)
    {
        // Passing invisibleControllers as the record means a hide first empties that same list, so
        // the union sees it empty and only spawned players are affected, after which the list
        // holds all of them.
        MakeAllPlayerVisibleFromEnemies(ref invisibleControllers, visible);
    }

    /// <summary>
    /// The signature fits the cutscene finish event; the second parameter is ignored. It returns
    /// the camera only; players and isInCinematic are left to EffectiveEndCine.
    /// </summary>
    public static void EndOfCinematic(object sender, object uselessParam = null)
    {
        // A null sender, as from a direct call, skips the unsubscribe.
        if (sender != null) {
            ((Cutscene)sender).CutsceneFinished -= EndOfCinematic;
        }
        if (CameraSwitching) {
            // cutOut from the start call chooses a cut or a blended return to the game camera.
            if (!cutOut) {
                CameraSwitching.SwitchFromCineToGame(useMainCamera);
            } else {
                CameraSwitching.SwitchFromCineToGameCut(useMainCamera);
            }
        }
    }
}

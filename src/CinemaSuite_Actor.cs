/*
 * Cutscene events that pass work on to game systems: dialog through DialogManager, Activable
 * toggling, MasterAudio custom events, PlayMaker FSM events, and actions on spawned players. Each
 * event class does all its work in its Trigger override. The player event reads its settings from
 * a Cinematic_PlayerAction component on the same GameObject. It then filters
 * PlayerNetSpawner.SpawnedPlayers by control state and input slot before moving, animating,
 * killing or changing the state of each match. Movement gives each accepted player a position
 * offset scaled by how many players were accepted before it.
 */
using CinemaDirector;
using DarkTonic.MasterAudio;
using Magic;
using Magic.Helpers;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

[CutsceneItem("Custom", "Dialog", CutsceneItemGenre.GlobalItem)]
class CinemaSuite_Dialog_Actor : CinemaGlobalEvent
{
    [DialogName]
    public string[] dialogName = new string[1];
    public bool pauseCutscene = false;
    public bool needConfirmationToContinue = false;
    [ShowOnCondition("needConfirmationToContinue", true)]
    public float durationBeforeContinue = 1f;
    public GameObject soundTarget = null;
    /// <summary>
    /// Pauses the cutscene before starting the dialog when pauseCutscene is set. The same flag and
    /// the cutscene's GameObject are also passed to StartDialog, and soundTarget becomes null when
    /// unassigned.
    /// </summary>
    public override void Trigger()
    {
        if(pauseCutscene)Cutscene.Pause();
        SingletonMagic<DialogManager>.singleton.StartDialog(dialogName, needConfirmationToContinue, durationBeforeContinue,
            soundTarget ? soundTarget.transform : null, pauseCutscene, Cutscene.gameObject);
    }
}
[CutsceneItem("Custom", "Activable Action", CutsceneItemGenre.GlobalItem)]
class CinemaSuite_ActivableAction_Actor : CinemaGlobalEvent
{
    public Activable[] toActivate = new Activable[0];
    public Activable[] toDeactivate = new Activable[0];
    public override void Trigger()
    { 
        // All activations run before any deactivation, so an Activable listed in both arrays gets
        // Activate and then Deactivate. Null arrays and null entries are skipped.
        if(toActivate != null) {foreach(var a in toActivate) {if(a != null)a.Activate(); } }
        if(toDeactivate != null) { foreach (var a in toDeactivate) { if(a != null)  a.Deactivate(); } }
    }
}
[CutsceneItem("Custom", "Play Custom Event", CutsceneItemGenre.GlobalItem)]
class CinemaSuite_PlayCustomEvents : CinemaGlobalEvent
{
    public string[] toPlay;
    public Transform target;
    public override void Trigger()
    {
        if (target)
        {
            // Receivers are gathered again for each event name, from target and all its children.
            // With two names and three receivers, FireCustomEvent runs six times. Nothing fires
            // when target is unassigned.
            for (int i = 0; i < toPlay.Length; i++)
            {
                var toActivate = target.GetComponentsInChildren<ICustomEventReceiver>();
                foreach (var item in toActivate)
                {
                    MasterAudio.FireCustomEvent(toPlay[i], item, "Event from " + nameof(CinemaSuite_PlayCustomEvents), gameObject);
                }
            }
        }
    }
}
[CutsceneItem("Custom", "PlayMaker Evt", CutsceneItemGenre.GlobalItem)]
class CinemaSuite_FSM_Event : CinemaGlobalEvent
{
    public PlayMakerFSM[] targets;
    public string eventName;
    public override void Trigger()
    {
        // Sends the same event name to every assigned FSM and skips empty slots.
        for(int i = 0; i < targets.Length; i++)
        {
            if (targets[i])targets[i].SendEvent(eventName);
        }
    }
}

[CutsceneItem("Custom", "Player Action", CutsceneItemGenre.GlobalItem)]
[RequireComponent(typeof(Cinematic_PlayerAction))]
class CinemaSuite_PlayerAction_Actor : CinemaGlobalEvent
{
    public Cinematic_PlayerAction cinematic_PlayerAction;

    /// <summary>
    /// At runtime the reference is always read again from this GameObject, which RequireComponent
    /// keeps supplied with a Cinematic_PlayerAction.
    /// </summary>
    void Start()
    {
        cinematic_PlayerAction = GetComponent<Cinematic_PlayerAction>();
    }
    /// <summary>
    /// In the editor the reference is filled only while it is still empty.
    /// </summary>
    void OnValidate()
    {
        if(!cinematic_PlayerAction)
            cinematic_PlayerAction = GetComponent<Cinematic_PlayerAction>();
    }
    public override void Trigger()
    {
        // Branches on actionType. Only Movement uses target and restrictPlayerType; the other
        // three act on PlayerNetSpawner.SpawnedPlayers directly, with just the control-state and
        // input-slot filters.
        if (cinematic_PlayerAction)
        {
            if (cinematic_PlayerAction.actionType == Cinematic_PlayerAction.PlayerActionType.Movement)
            {
                if (cinematic_PlayerAction.target)
                {
                    // Counts only players that pass every filter, so skipped players leave no gap
                    // in the line of offsets.
                    int cpt = 0;
                    // Copies the spawner's collection so players can be removed for this call
                    // without changing it.
                    List<Custom2DController> players = new List<Custom2DController>(PlayerNetSpawner.SpawnedPlayers);
                    if (cinematic_PlayerAction.restrictPlayerType)
                    {
                        List<Custom2DController> toDelete = new List<Custom2DController>();
                        foreach (Custom2DController item in players)
                        {
                            // Builds the player's flags from its three booleans, and drops a
                            // player whose flags share none with playerType. Example: a player
                            // that is only isPlayer, with playerType set to Controllable alone,
                            // gives Player & Controllable == 0 and is removed.
                            CustomControllerType controllerType = 0;
                            if (item.isPlayer) controllerType |= CustomControllerType.Player;
                            if (item.isControllable) controllerType |= CustomControllerType.Controllable;
                            if (item.isControlled) controllerType |= CustomControllerType.Controlled;
                            if ((cinematic_PlayerAction.playerType & controllerType) == 0)toDelete.Add(item);
                            // A playerPrefabType of zero turns this check off.
                            if (cinematic_PlayerAction.playerPrefabType > 0 && (!item.IsPlayerPrefabType(cinematic_PlayerAction.playerPrefabType)))
                                toDelete.Add(item);
                        }
                        MagicUtility.RemoveFrom(players, toDelete);
                    }
                    foreach (Custom2DController player in players)
                    {
                        // onlyTargetControlled keeps only controlled players and
                        // onlyTargetRealPlayers keeps only uncontrolled ones. Setting both skips
                        // everyone.
                        if (cinematic_PlayerAction.onlyTargetControlled && !player.isControlled ||
                            cinematic_PlayerAction.onlyTargetRealPlayers && player.isControlled)
                            continue;
                        // Input slots 0 to 3 map to the four playerXAffected flags. A
                        // playerIdInputs outside that range is never skipped here.
                        if (!cinematic_PlayerAction.playerOneAffected && player.playerIdInputs == 0 ||
                            !cinematic_PlayerAction.playerTwoAffected && player.playerIdInputs == 1 ||
                            !cinematic_PlayerAction.playerThreeAffected && player.playerIdInputs == 2 ||
                            !cinematic_PlayerAction.playerFourAffected && player.playerIdInputs == 3)
                            continue;
                        if (cinematic_PlayerAction.teleport)
                        {
                            // The Vector2 result converts to a Vector3 with z set to 0. Example: a
                            // target at (10, 2) with the default offset (-5, 0) puts the third
                            // accepted player (cpt 2) at (0, 2, 0).
                            player.transform.position = ((Vector2)cinematic_PlayerAction.target.position + cpt * cinematic_PlayerAction.offsetToApplyPerPlayer);
                        }
                        else
                        {
                            if (player.isTransformation)
                                player.ResetBehavior();
                            // The lambda runs later, so it needs its own copy. Capturing cpt
                            // itself would give every deferred run the final count.
                            int playerIndex = cpt;
                            // The move is deferred through MagicUtility.RunWhenTrue with
                            // CinematicZoneTrigger.CanStartMovingPlayers as the condition. Because
                            // of this, target.position is read when the lambda runs, not when the
                            // event triggers.
                            MagicUtility.RunWhenTrue(this, () =>
                            {
                                var param = new FastRunTransitionParam();
                                param.speedRatio = cinematic_PlayerAction.speed;
                                param.tolerance = 1f;
                                param.directionAtEnd = cinematic_PlayerAction.directionAtEnd;
                                param.target = (Vector2)cinematic_PlayerAction.target.position + playerIndex * cinematic_PlayerAction.offsetToApplyPerPlayer;
                                player.stateMachine.TransitionTo("FastRunTransition", param);
                            }, CinematicZoneTrigger.CanStartMovingPlayers);
                        }
                        cpt++;
                    }
                }
            }
            else if (cinematic_PlayerAction.actionType == Cinematic_PlayerAction.PlayerActionType.Animation)
            {
                foreach (Custom2DController player in PlayerNetSpawner.SpawnedPlayers)
                {
                    if (cinematic_PlayerAction.onlyTargetControlled && !player.isControlled ||
                        cinematic_PlayerAction.onlyTargetRealPlayers && player.isControlled)
                        continue;
                    if (!cinematic_PlayerAction.playerOneAffected && player.playerIdInputs == 0 ||
                        !cinematic_PlayerAction.playerTwoAffected && player.playerIdInputs == 1 ||
                        !cinematic_PlayerAction.playerThreeAffected && player.playerIdInputs == 2 ||
                        !cinematic_PlayerAction.playerFourAffected && player.playerIdInputs == 3)
                        continue;
                    // A blend of zero or less plays the state at once instead of cross-fading.
                    if (cinematic_PlayerAction.animationBlend <= 0f)
                        player.AnimatorPlay(cinematic_PlayerAction.animationStateNameToPlay);
                    else
                        player.AnimatorCrossFade(cinematic_PlayerAction.animationStateNameToPlay, cinematic_PlayerAction.animationBlend);
                }
            }
            else if (cinematic_PlayerAction.actionType == Cinematic_PlayerAction.PlayerActionType.Kill)
            {
                foreach (Custom2DController player in PlayerNetSpawner.SpawnedPlayers)
                {
                    if (cinematic_PlayerAction.onlyTargetControlled && !player.isControlled ||
                        cinematic_PlayerAction.onlyTargetRealPlayers && player.isControlled)
                        continue;
                    if (!cinematic_PlayerAction.playerOneAffected && player.playerIdInputs == 0 ||
                        !cinematic_PlayerAction.playerTwoAffected && player.playerIdInputs == 1 ||
                        !cinematic_PlayerAction.playerThreeAffected && player.playerIdInputs == 2 ||
                        !cinematic_PlayerAction.playerFourAffected && player.playerIdInputs == 3)
                        continue;
                    player.Death();
                }
            }
            else if (cinematic_PlayerAction.actionType == Cinematic_PlayerAction.PlayerActionType.TransitionToState)
            {
                foreach (Custom2DController player in PlayerNetSpawner.SpawnedPlayers)
                {
                    if (cinematic_PlayerAction.onlyTargetControlled && !player.isControlled ||
                        cinematic_PlayerAction.onlyTargetRealPlayers && player.isControlled)
                        continue;
                    if (!cinematic_PlayerAction.playerOneAffected && player.playerIdInputs == 0 ||
                        !cinematic_PlayerAction.playerTwoAffected && player.playerIdInputs == 1 ||
                        !cinematic_PlayerAction.playerThreeAffected && player.playerIdInputs == 2 ||
                        !cinematic_PlayerAction.playerFourAffected && player.playerIdInputs == 3)
                        continue;
                    // Transitions by state name only, without the parameter object that Movement
                    // passes.
                    player.stateMachine.TransitionTo(cinematic_PlayerAction.state);
                }
            }
        }
    }
}

/// <summary>
/// Settings read by CinemaSuite_PlayerAction_Actor, with no logic of its own. Despite the headers,
/// the four playerXAffected flags and the control-state flags apply to every action type, and
/// animationBlend is used only by Animation.
/// </summary>
[System.Serializable]
public class Cinematic_PlayerAction : MonoBehaviour
{
    public PlayerActionType actionType;
    [Header("Player attributes")]
    public bool onlyTargetControlled = false;
    public bool onlyTargetRealPlayers = false;
    public bool restrictPlayerType = false;
    [BitMask]
    public CustomControllerType playerType = CustomControllerType.Player | CustomControllerType.Controllable | CustomControllerType.Controlled;
    [BitMask]
    public PlayerPrefabType playerPrefabType = 0;

    [Header("Movement")]
    public Transform target;
    public bool teleport = false;
    public bool playerOneAffected = true;
    public bool playerTwoAffected = true;
    public bool playerThreeAffected = true;
    public bool playerFourAffected = true;
    /// <summary>
    /// Passed as the speedRatio of the run transition, and unused when teleport is set.
    /// </summary>
    public float speed = 1f;
    public float animationBlend = 0f;
    /// <summary>
    /// Added once per previously accepted player: the first stands on target, the next 5 units to
    /// the left, and so on.
    /// </summary>
    public Vector2 offsetToApplyPerPlayer = Vector2.left * 5f;
    /// <summary>
    /// Passed unchanged to FastRunTransitionParam.directionAtEnd when players run rather than
    /// teleport.
    /// </summary>
    [Range(-1, 1f)]
    public float directionAtEnd = 1f;

    [Header("Animation")]
    public string animationStateNameToPlay = string.Empty;

    [Header("TransitionToState")]
    public string state = string.Empty;

    public enum PlayerActionType
    {
        Movement,
        Animation,
        Kill,
        TransitionToState
    }
}

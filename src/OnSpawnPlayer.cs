/*
 * Builds and links the companion objects that a spawned player prefab needs, one frame after
 * Start, and wires them into its PlayerControllerCustom. Init creates the transformation manager
 * and transformation bodies, then the cape, shadow, audio, ground-check and extra objects, then fx
 * followers. When online, only the owning client creates the transformation objects, on the
 * network, and other clients link their copies through Photon RPCs; offline, they are created with
 * plain Instantiate. Init then restores saved life and power ratios, sets skins, icons and AI
 * through PvPInit, and applies the always-fly and soul-mode special rules. OnReset repeats the
 * restore, rule, AI and skin steps, but only once Init has completed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Facepunch.Steamworks;
using Magic;
using Magic.Helpers;
using Magic.Visual;
using VelveTec;
using Rewired;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.Playables;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.Timeline;
using UnityEngine.Video;

public class OnSpawnPlayer : MonoBehaviour, IFxReferences
{

    [HeaderAttribute("Links")]
    public PlayerControllerCustom controller;
    public GameObject transformationGameObject;
    public GameObject[] allTransformationGameObjects;

    [HeaderAttribute("ToSpawn")]
    public GameObject cape;
    public GameObject shadow;
    public GameObject slopeChecks;
    public GameObject audioGo;
    public GameObject dialogAudioGo;
    public GameObject groundCheck;
    public GameObject[] otherGameObjects;
    public FxFollower[] allFxFollower;

    [HeaderAttribute("PVP")]
    public bool spawnTeamIcon;
    public PlayerPropertiesPreset preset;
    
    [HeaderAttribute("Behavior")]
    public bool forceAI_Adventure;

    /// <summary>
    /// Only TransformManagerSpawnAndLinks reads or sets this, so the manager prefab is created at
    /// most once through that path; Init does not touch it.
    /// </summary>
    private bool transformationGameObjectInstanciated;

    /// <summary>
    /// Set as the last step of Init; until then OnReset does nothing, so a reset arriving before
    /// the deferred Init cannot run against unlinked objects.
    /// </summary>
    private bool initDone;

    /// <summary>
    /// Indexed in parallel with allTransformationGameObjects: TransformSpawnAndLinks reads and sets
    /// the entry at the index of the matching prefab, so it needs at least as many entries by the
    /// time that method runs.
    /// </summary>
    public bool[] allTransformationGameObjectsInstanciated
    {
        get;
        set;
    }

    /// <summary>
    /// Zero means no saved position. When it is nonzero under AlwaysFlyMode, RunSpecialRules
    /// recreates the fly-mode follower object here instead of transitioning to FlyMode, then resets
    /// it to zero.
    /// </summary>
    public Vector2 lastFlyModeObjPos
    {
        get;
        set;
    }

    /// <summary>
    /// Zero means the soul spawns at the default offset above the player; WaitAndSpawnSoul reads it
    /// once and then clears it.
    /// </summary>
    public Vector3 nextSoulPos
    {
        get;
        set;
    }

    /// <summary>
    /// Builds a new list of the fxFollower names in allFxFollower order on each read; the setter
    /// has no body, so assigned values are not kept.
    /// </summary>
    public List<string> FxReferences
    {
        get
        {
            return allFxFollower.Select(fxFol => fxFol.fxFollower).ToList();
        }
        set
        {
        }
    }

    public void Awake()
    {
        
    }

    public void Start()
    {
        // Init is deferred by one frame, and the coroutine runs on GlobalGameplayManager.singleton
        // rather than on this component.
        MagicUtility.RunAfterOneFrame(GlobalGameplayManager.singleton, () => Init());
    }

    private void Init()
    {
        // Without a controller nothing is spawned and initDone stays false, so OnReset also stays
        // inactive.
        if (!controller)
        {
            return;
        }

        // In PvP modes a player whose hardware entry has the Child subtype skips LoadSpawningInfo
        // during Init; the entry is looked up by playerIdInputs.
        bool initAwaitingPlayerState = GlobalGameplayManager.singleton.CurrentGameModeImplyPvp() &&
            PlayerNetSpawner.hardwareController[controller.playerIdInputs].playerSubTypeIndex == PlayerSubType.Child;

        // All non-transformation spawns are parented to this holder, which is handed to
        // controller.RelatedGameObject at the end of Init.
        GameObject otherObjects = new GameObject();
        otherObjects.name = gameObject.name + "_Other_GameObjects";

        //Spawn child objects
        if (PlayerNetSpawner.isOnline)
        {
            // Only the owner creates network transformations; other clients receive the view IDs
            // and link their copies in TransformManagerLinksRPC and TransformLinkV2RPC.
            if (controller.MyPhotonView.isMine)
            {
                if (transformationGameObject)
                {
                    TransformManagerLinks(CustomNetworkManager.InstantiateOnNetwork(transformationGameObject, transformationGameObject.transform.position, transformationGameObject.transform.rotation));
                    // This must follow TransformManagerLinks, because the view ID is read from the
                    // manager that call just stored on the controller.
                    controller.MyPhotonView.RPC("TransformManagerLinksRPC", PhotonTargets.Others, controller.transformationManager.GetComponent<PhotonView>().viewID);
                }
                if (allTransformationGameObjects != null)
                {
                    foreach (GameObject go in allTransformationGameObjects)
                    {
                        if (go == null)
                        {
                            MagicDebug.DebugLogError("Missing transformation GO in list", this.gameObject);
                            continue;
                        }
                        GameObject transformation = CustomNetworkManager.InstantiateOnNetwork(go, go.transform.position, go.transform.rotation);
                        TransformLinkV2(transformation);
                        controller.MyPhotonView.RPC("TransformLinkV2RPC", PhotonTargets.Others, transformation.GetComponent<PhotonView>().viewID);
                    }
                }
                Room room = PhotonNetwork.room;
                ExitGames.Client.Photon.Hashtable roomCustomProperties = new ExitGames.Client.Photon.Hashtable();
                // The key is playerSpawned with the player's input id appended, so player 2 sets
                // playerSpawned followed by "2" to true.
                roomCustomProperties.Add(GlobalNetworkParam.instance.playerSpawned + controller.playerIdInputs, true);
                room.SetCustomProperties(roomCustomProperties);
            }
        }
        else
        {
            if (transformationGameObject)
            {
                TransformManagerLinks(Instantiate(transformationGameObject));
            }
            if (allTransformationGameObjects != null)
            {
                foreach (GameObject go in allTransformationGameObjects)
                {
                    // A null entry is logged and skipped offline, as in the online loop
                    // above.
                    if (go == null)
                    {
                        MagicDebug.DebugLogError("Missing transformation GO in list", this.gameObject);
                    }
                    else
                    {
                        TransformLinkV2(Instantiate(go));
                    }
                }
            }
        }

        //Spawn cape
        if (cape)
        {
            // Takes x and y from this transform and z from the prefab's own position, keeping the
            // prefab's depth; the shadow and audio spawns below use the same rule.
            GameObject capeInstance = Instantiate(cape, new Vector3(transform.position.x, transform.position.y, cape.transform.position.z), Quaternion.identity, otherObjects.transform);
            TordeLinGameObject.RecursiveLink(capeInstance.transform, controller);
            controller.capeGameObject = capeInstance;
        }

        //Spawn Shadows
        if (shadow)
        {
            GameObject shadowInstance = Instantiate(shadow, new Vector3(transform.position.x, transform.position.y, shadow.transform.position.z), Quaternion.identity, otherObjects.transform);
            TordeLinGameObject.RecursiveLink(shadowInstance.transform, controller);
            controller.shadows = shadowInstance.GetComponentsInChildren<CastShadowModifier>();
        }

        //Spawn Audio
        if (audioGo)
        {
            GameObject audioGoInstance = Instantiate(audioGo, new Vector3(transform.position.x, transform.position.y, audioGo.transform.position.z), Quaternion.identity, otherObjects.transform);
            TordeLinGameObject.RecursiveLink(audioGoInstance.transform, controller);
            // controller.graphics needs an AnimationEventsHandler; otherwise GetComponent returns
            // null and this assignment throws.
            controller.graphics.GetComponent<AnimationEventsHandler>().eventSound = audioGoInstance.transform;
        }

        if (dialogAudioGo)
        {
            GameObject dialogAudioGoInstance = Instantiate(dialogAudioGo, new Vector3(transform.position.x, transform.position.y, dialogAudioGo.transform.position.z), Quaternion.identity, otherObjects.transform);
            TordeLinGameObject.RecursiveLink(dialogAudioGoInstance.transform, controller);
            controller.graphics.GetComponent<AnimationEventsHandler>().dialogEventSound = dialogAudioGoInstance.transform;
        }

        if (groundCheck)
        {
            // Unlike the spawns above, the ground check takes the controller's full position,
            // including z.
            GameObject groudCheckgoInstance = Instantiate(groundCheck, controller.transform.position, Quaternion.identity, otherObjects.transform);
            TordeLinGameObject.RecursiveLink(groudCheckgoInstance.transform, controller);
            controller.groundCheck = groudCheckgoInstance.transform;
            controller.GroundCheckCollider = groudCheckgoInstance.GetComponent<CircleCollider2D>();
            controller.GroundCheckComp = groudCheckgoInstance.GetComponent<GroundCheck>();
        }

        //Spawn other gos

        if(allFxFollower != null && allFxFollower.Length > 0)
        {
            // Names that are empty or "None" are skipped. An fx that has an Animator is added to
            // attachedFxAnimators, and the list is created on first use.
            foreach(string fx in allFxFollower.Select(fxFol => fxFol.fxFollower))
            {
                if (fx != string.Empty && fx != "None")
                {
                    GameObject fxGameObject = FxSpawner.SpawnFx(fx, controller, false);
                    if (fxGameObject)
                    {
                        Animator anim = fxGameObject.GetComponent<Animator>();
                        if (anim)
                        {
                            if(controller.AnimationEventHandler.attachedFxAnimators == null)
                            {
                                controller.AnimationEventHandler.attachedFxAnimators = new List<Animator>();
                            }
                            controller.AnimationEventHandler.attachedFxAnimators.Add(anim);
                        }
                    }
                }
            }
        }

        // Offline, the controller's PhotonView is disabled.
        if (!PlayerNetSpawner.isOnline && controller.MyPhotonView)
        {
            controller.MyPhotonView.enabled = false;
        }
        if (otherGameObjects != null)
        {
            foreach (GameObject go in otherGameObjects)
            {
                // Each entry is instantiated at the controller's position with no null check, so
                // every slot must be assigned.
                GameObject otherGameObjectsInstance = Instantiate(go, controller.transform.position, Quaternion.identity, otherObjects.transform);
                TordeLinGameObject.RecursiveLink(otherGameObjectsInstance.transform, controller);
            }
        }
        controller.RelatedGameObject = otherObjects;

        if (!initAwaitingPlayerState)
        {
            LoadSpawningInfo();
        }

        HardwareControllerAndInfo h = PlayerNetSpawner.GetHardWareFromPlayer(controller);

        // The life bar icon needs hardware info, a PvP mode, spawnTeamIcon, UI that is not always
        // hidden, and a non-Child subtype.
        if (h != null && GlobalGameplayManager.singleton.CurrentGameModeImplyPvp() && spawnTeamIcon && !PlayerUI.GetPlayerUI().alwaysHideUI && 
            PlayerNetSpawner.hardwareController[controller.playerIdInputs].playerSubTypeIndex != PlayerSubType.Child)
        {
            controller.SpawLifeBarIcon(h);
        }

        //Network object spawn, init pvp infos (skin, icon, etc...)
        if (!PlayerNetSpawner.isOnline || PlayerNetSpawner.isOnline && controller.MyPhotonView.isMine)
        {
            // Remote copies do not run this here; they run PvPInit from TransformManagerLinksRPC
            // when the manager link arrives.
            PvPInit();
        }

        RunSpecialRules();

        initDone = true;
    }

    /// <summary>
    /// forceAI_Adventure selects the adventure path. Otherwise, in PvP modes the AI type follows
    /// the game mode: Runner gives Runner, ScoringGame gives GatherBonuses, and any other mode
    /// gives Fight. Hardware that is not AI deactivates the AI.
    /// </summary>
    private void PvPInit()
    {
        //PvP AI
        if (!forceAI_Adventure)
        {
            HardwareControllerAndInfo h = PlayerNetSpawner.GetHardWareFromPlayer(controller);
            if (h != null)
            {
                //Set skins
                if (GlobalGameplayManager.singleton.CurrentGameModeImplyPvp())
                {
                    controller.ChangeSkin(h.pvpData.skinId);

                    if (spawnTeamIcon && !PlayerUI.GetPlayerUI().alwaysHideUI && PlayerNetSpawner.hardwareController[controller.playerIdInputs].playerSubTypeIndex != PlayerSubType.Child)
                    {
                        // The null check keeps a repeated PvPInit from OnReset or the RPC from
                        // spawning a second arrow icon.
                        if (controller.ArrowIcon == null)
                        {
                            controller.SpawnArrowIcon(h);
                        }
                        
                    }
                    if (controller.LifeBar)
                    {
                        AutoScaleSprite autoScaleSprite = controller.LifeBar.GetComponent<AutoScaleSprite>();
                        if(autoScaleSprite)
                        {
                            autoScaleSprite.ResizeNow();
                        }
                    }
                    if (controller.playerAI)
                    {
                        if (h.isAI)
                        {
                            if (GlobalGameplayManager.singleton.GetCurrentGameMode() == GlobalGameplayManager.GameMode.Runner)
                            {
                                controller.playerAI.type = PlayerIA.IAType.Runner;
                            }
                            else if (GlobalGameplayManager.singleton.GetCurrentGameMode() == GlobalGameplayManager.GameMode.ScoringGame)
                            {
                                controller.playerAI.type = PlayerIA.IAType.GatherBonuses;
                            }
                            else
                            {
                                controller.playerAI.type = PlayerIA.IAType.Fight;
                            }
                            controller.playerAI.InitAI(controller);
                        }
                        else
                        {
                            controller.playerAI.Activate(false);
                        }
                    }
                    if (preset != null)
                    {
                        // The life ratio is read before ResetPreset and passed back to
                        // SetLifeRatioTo after ProcessPreset, so the preset does not reset current
                        // health.
                        float currentLife = controller.HealthManager.CurrentLifeRatio;
                        controller.ResetPreset();
                        controller.ProcessPreset(preset.playerModifiers, true);
                        controller.HealthManager.SetLifeRatioTo(currentLife);
                    }
                }
                else
                {
                    // Outside PvP, the saved skin for playerprefabIndex is applied when it
                    // differs; additiveLockedPlayer then overrides it with the pvp skin, and the
                    // hardware entry is forced to non-AI.
                    int skinId = SaveManager.GetSavedData().savedGameValues.GetSkinForCharacter(h.playerprefabIndex);

                    if (skinId != controller.CurrentSkinID)
                    {
                        controller.ChangeSkin(skinId);
                    }

                    if (h.additiveLockedPlayer)
                    {
                        controller.ChangeSkin(h.pvpData.skinId);
                    }

                    h.isAI = false;
                }
            }
        }
        else
        {
            //Adventure AI
            AdventureAI();
        }
    }

    /// <summary>
    /// The fly-mode part runs one frame later on this component, while the soul-mode part runs at
    /// once.
    /// </summary>
    public void RunSpecialRules()
    {
        MagicUtility.RunAfterOneFrame(this, () =>
        {
            if (GlobalGameplayManager.singleton.specialRules.IsRuleActive(SpecialRules.RuleType.AlwaysFlyMode))
            {
                // With a saved position, the follower object is rebuilt and the state machine is
                // left as it is. Without one, the controller transitions straight into FlyMode.
                // MaxFlyModeTime is set to 0 either way.
                if (lastFlyModeObjPos != Vector2.zero)
                {
                    controller.CanEnterFlyMode = true;
                    controller.MaxFlyModeTime = 0;
                    PlayerState_FlyMode fMs = (PlayerState_FlyMode)controller.stateMachine.GetState("FlyMode");
                    if (fMs != null)
                    {
                        if (!fMs.objectFollowingPlayerInstance)
                        {
                            fMs.objectFollowingPlayerInstance = Instantiate(fMs.objectFollowingPlayerPrefab, (Vector3)lastFlyModeObjPos, Quaternion.identity);
                            if (fMs.objectFollowingPlayerInstance)
                            {
                                fMs.cloudLightningInstance = fMs.objectFollowingPlayerInstance.GetComponentInChildren<CloudLightning>();
                            }
                        }
                    }
                    lastFlyModeObjPos = Vector2.zero;
                }
                else
                {
                    controller.CanEnterFlyMode = true;
                    controller.MaxFlyModeTime = 0;
                    controller.stateMachine.TransitionTo("FlyMode", true);
                }
            }
        });

        // A soul is spawned only if the controller has none and is alive, after the
        // damage-receiver calls below run in this order.
        if (GlobalGameplayManager.singleton.specialRules.IsRuleActive(SpecialRules.RuleType.SoulMode) && !controller.underworldSoul && !controller.IsDead)
        {
            controller.DesactivateDamageReceiver(true);
            controller.Fight.SetCanReceiveDamages(true);
            controller.BlockDamageReceiverChanges();
            // A pending wait is stopped before a new one starts, so only one soul wait runs per
            // component.
            if(waitForSoulPrefab != null)
            {
                StopCoroutine(waitForSoulPrefab);
            }
            waitForSoulPrefab = StartCoroutine(WaitAndSpawnSoul());
        }
    }

    private Coroutine waitForSoulPrefab;

    /// <summary>
    /// Waits as many frames as needed until UnderworldSoulParam has a SoulPrefab. The default
    /// position is transform.position plus up × 1.25 × elasticJumpAnchorDistance, so a distance of
    /// 2 gives 2.5 units above the player.
    /// </summary>
    IEnumerator WaitAndSpawnSoul()
    {
        yield return new WaitWhile(() => UnderworldSoulParam.singleton.SoulPrefab == null);
        GameObject soul = Instantiate(UnderworldSoulParam.singleton.SoulPrefab, nextSoulPos != Vector3.zero ? nextSoulPos :
            transform.position + Vector3.up * 1.25f * UnderworldSoulParam.singleton.elasticJumpAnchorDistance, Quaternion.identity);
        nextSoulPos = Vector3.zero;
        controller.underworldSoul = soul.GetComponent<SoulReferences>();
        if (controller.underworldSoul)
        {
            SpringJoint2D sJ = controller.underworldSoul.GetComponent<SpringJoint2D>();
            if (sJ)
            {
                sJ.connectedBody = controller.RigidB2D;
                // The spring length is anchorDistance plus visualCenterOffset.y; for example, 1
                // plus 0.5 gives 1.5, anchored at the visual center.
                sJ.distance = UnderworldSoulParam.singleton.anchorDistance + controller.visualCenterOffset.y;
                sJ.connectedAnchor = controller.visualCenterOffset;
            }

            AdaptLineRendererToBone aL = controller.underworldSoul.GetComponentInChildren<AdaptLineRendererToBone>();
            if (aL)
            {
                aL.skeletonToFollow = controller.customAnimator;
            }

            DamageReceiver dR = controller.underworldSoul.GetComponentInChildren<DamageReceiver>();
            if (dR)
            {
                dR.fightComp = controller.Fight;
            }

            controller.underworldSoul.InitSprite(controller.GetIdPlayerUI_ID());
            // Removing the handler before adding it leaves exactly one OnDeath subscription, even
            // if the same soul is hooked twice.
            controller.OnDeathEvent -= controller.underworldSoul.OnDeath;
            controller.OnDeathEvent += controller.underworldSoul.OnDeath;

            Transform colorChangeSprite = controller.underworldSoul.transform.FindChildWithTagRecursive("ColorChange");
            if (colorChangeSprite)
            {
                IColorHelper.ApplyColorToGameObject(PlayerUI.GetPlayerUI().GetColorOfPlayer(controller.playerIdInputs),
                    colorChangeSprite.gameObject, true);
            }
        }

        // The register lookup runs on the spawned soul whether or not it has SoulReferences.
        AttachToRegisterControllers register = soul.GetComponentInChildren<AttachToRegisterControllers>();
        if (register)
        {
            register.attachedController = controller;
        }
    }

    /// <summary>
    /// Order on reset: restore life and power, reapply special rules, then adventure AI, then skins
    /// and PvP AI.
    /// </summary>
    public void OnReset()
    {
        if (initDone)
        {
            LoadSpawningInfo();

            RunSpecialRules();

            AdventureAI();

            PvPInit();
        }
    }

    /// <summary>
    /// This runs only with forceAI_Adventure and an assigned playerAI; it forces the Fight type and
    /// sends RefreshPlayerList after 1.1 seconds.
    /// </summary>
    void AdventureAI()
    {
        if (forceAI_Adventure && controller.playerAI)
        {
            controller.playerAI.type = PlayerIA.IAType.Fight;
            controller.playerAI.InitAI(controller);
            EventManager.SendDelayedMessage(CustomMessage.RefreshPlayerList, 1.1f);
        }
    }

    /// <summary>
    /// Applies only outside PvP. Life becomes maxLife × lastLifeRatio, so 100 × 0.4 gives 40, and
    /// the power-up resource is set the same way. A negative UniquePlayerPrefabID skips the restore
    /// but still reaches the death check.
    /// </summary>
    void LoadSpawningInfo()
    {
        //Spawning Info 
        if (controller.HealthManager && PlayerNetSpawner.MyInstance != null && !GlobalGameplayManager.singleton.CurrentGameModeImplyPvp())
        {
            if (controller.UniquePlayerPrefabID >= 0)
            {
                if (controller.HealthManager != null && PlayerNetSpawner.availablePlayers[controller.UniquePlayerPrefabID] != null && PlayerNetSpawner.availablePlayers[controller.UniquePlayerPrefabID].spawningInfo != null)
                {
                    controller.HealthManager.CurrentLife = controller.HealthManager.maxLife * PlayerNetSpawner.availablePlayers[controller.UniquePlayerPrefabID].spawningInfo.lastLifeRatio;
                }
                if (controller.FightP != null && PlayerNetSpawner.availablePlayers[controller.UniquePlayerPrefabID] != null && PlayerNetSpawner.availablePlayers[controller.UniquePlayerPrefabID].spawningInfo != null)
                {
                    controller.FightP.CurrentPowerUpRessource = controller.FightP.maxPowerUpRessource * PlayerNetSpawner.availablePlayers[controller.UniquePlayerPrefabID].spawningInfo.lastPowerUpRatio;
                }
            }
            // Life at or below zero is clamped to 0 and triggers Death, so a player whose saved
            // ratio was 0 dies on load.
            if (controller.HealthManager.CurrentLife <= 0)
            {
                controller.HealthManager.CurrentLife = 0;
                controller.Death();
            }
        }
    }

    /// <summary>
    /// Runs on non-owner clients: it finds the networked manager by view ID, links it, and then
    /// runs PvPInit, which Init skips for those clients.
    /// </summary>
    [PunRPC]
    void TransformManagerLinksRPC(int viewID)
    {
        GameObject go = PhotonView.Find(viewID).gameObject;
        TransformManagerLinks(go);
        PvPInit();
    }

    [PunRPC]
    void TransformLinkV2RPC(int viewID)
    {
        MagicDebug.DebugLog("RPC V2");
        GameObject go = PhotonView.Find(viewID).gameObject;
        TransformLinkV2(go);
    }

    /// <summary>
    /// Destroys the given object if it still exists.
    /// </summary>
    void OnUnspawn(GameObject spawned)
    {
        if (spawned)
        {
            Destroy(spawned);
        }
    }

    /// <summary>
    /// Finds the first prefab whose NetworkIdentity assetId string equals the requested one. The
    /// search stops at that match, and the method returns null if that slot was already
    /// instantiated. Every prefab in the list needs a NetworkIdentity.
    /// </summary>
    GameObject TransformSpawnAndLinks(Vector3 position, NetworkHash128 assetid)
    {
        GameObject transformation = null;
        int i = 0;
        foreach (GameObject go in allTransformationGameObjects)
        {
            if (go.GetComponent<NetworkIdentity>().assetId.ToString().Equals(assetid.ToString()))
            {
                if (!allTransformationGameObjectsInstanciated[i])
                {
                    allTransformationGameObjectsInstanciated[i] = true;
                    transformation = Instantiate(go) as GameObject;
                }
                break;
            }
            i++;
        }

        if (transformation)
        {
            TransformLinkV2(transformation);
        }
        return transformation;
    }
    
    /// <summary>
    /// The body must have a PlayerControllerCustom. It is reset and shares the main controller's
    /// HealthManager and transformationManager, so TransformManagerLinks must have run first. It is
    /// then registered with the manager, given the same input id and hidden.
    /// </summary>
    public void TransformLinkV2(GameObject go)
    {
        if (go)
        {
            PlayerControllerCustom player = go.GetComponent<PlayerControllerCustom>();
            player.ResetAll();
            player.stateMachine.ResetStateMachine();
            player.isControllerInUse = false;
            player.HealthManager = controller.HealthManager;
            player.transformationManager = controller.transformationManager;
            controller.transformationManager.gameObjects.Add(go);
            controller.transformationManager.UpdateControllers();
            player.UpdatePlayerInput(controller.playerIdInputs);
            player.DesactivateAllForHidingTransformOrControl();
        }
    }

    /// <summary>
    /// Creates the manager at most once per component and returns null on later calls.
    /// </summary>
    GameObject TransformManagerSpawnAndLinks(Vector3 position, NetworkHash128 assetId)
    {
        if (!transformationGameObjectInstanciated)
        {
            GameObject transformation = Instantiate(transformationGameObject);
            TransformManagerLinks(transformation);
            transformationGameObjectInstanciated = true;
            return transformation;
        }
        return null;
    }
    
    /// <summary>
    /// The main controller is added to the manager's list before the other bodies. The manager's
    /// HealthManager is adopted only when the controller has none, and it then gets a
    /// back-reference to the controller.
    /// </summary>
    void TransformManagerLinks(GameObject go)
    {
        controller.transformationManager = go.GetComponent<TransformationManager>();
        controller.transformationManager.gameObjects.Add(controller.gameObject);
        controller.transformationManager.UpdateControllers();
        if (!controller.HealthManager)
        {
            controller.HealthManager = controller.transformationManager.gameObject.GetComponent<HealthManager>();
            controller.HealthManager.controller = controller;
        }
    }
}

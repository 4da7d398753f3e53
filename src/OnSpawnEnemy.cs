/*
 * Sets up a spawned enemy's companion objects and its PvP behaviour. Awake loads the controller's
 * skins, then Start builds an empty holder object named after this enemy and instantiates the
 * audio, dialog audio and shadow prefabs under it at the enemy's position. Each copy is linked
 * back to the controller, and the holder is stored as the controller's RelatedGameObject. It also
 * pulls a controlled prefab from the Enemy asset bundles and hands it to ControllableEnemy.
 * Finally PvPInit applies the PvP preset and AI role, and it runs again one frame after each later
 * re-enable.
 */
using UnityEngine;
using System.Collections.Generic;
using Magic.Helpers;
using VelveTec;

#region OnSpawnEnemyHelper
/// <summary>
/// Serializable holder for a single effect name, so it can be edited as a list entry in the
/// inspector.
/// </summary>
[System.Serializable]
public class FxFollower
{
    [FxName]
    public string fxFollower;
}
#endregion

public class OnSpawnEnemy : MonoBehaviour
{
    public Custom2DController controller;
    public GameObject audioGo;
    /// <summary>
    /// At most one of these is spawned per enemy, picked at random and parented under the spawned
    /// audioGo copy.
    /// </summary>
    public GameObject[] additionnalRandomAudioGo;
    public GameObject dialogAudioGo;
    /// <summary>
    /// Prefab name looked up in the Enemy asset bundles by LinkControlled; an empty string skips
    /// the controlled object.
    /// </summary>
    public string controlledGameObjectAssetBundle;
    public GameObject shadow;
    public List<string> audioSourcePaths;

    [Header("PVP")]
    public EnemiesPropertiesPreset pvpPreset = null;

    /// <summary>
    /// Set only once EnemySpawned has finished, so OnEnable does nothing on the first enable, which
    /// comes before Start.
    /// </summary>
    bool initDone = false;

    const float CONTROLLED_DELAY = 1f;

    #region Init
    void Awake()
    {
        if (controller) controller.LoadAllSkins();
    }

    void Start()
    {
        EnemySpawned();
    }

    void EnemySpawned()
    {
        // Without a controller nothing is built and initDone stays false, so later re-enables
        // never run PvPInit.
        if (!controller) return;

        // Holder for every companion object; it is created at scene root, not under this enemy.
        GameObject others = new GameObject();
        others.name = gameObject.name + "_Other_GameObjects";


        //adding the audioGo (made into Prefab by preference)
        if (audioGo)
        {
            GameObject spawedAudioGo = ((GameObject)Instantiate(this.audioGo, new Vector3(transform.position.x, transform.position.y, transform.position.z), Quaternion.identity, others.transform));
            TordeLinGameObject.RecursiveLink(spawedAudioGo.transform, controller);
            if (controller.graphics)
            {
                AnimationEventsHandler eventHandler = controller.graphics.GetComponent<AnimationEventsHandler>();
                if (eventHandler)
                {
                    // Animation events play their sounds from this transform.
                    eventHandler.eventSound = spawedAudioGo.transform;
                }
            }
            if (additionnalRandomAudioGo != null && additionnalRandomAudioGo.Length > 0)
            {
                // The integer overload excludes the maximum, so with 3 entries the index is 0, 1
                // or 2.
                int index = Random.Range(0, additionnalRandomAudioGo.Length);
                if (index >= 0 && index < additionnalRandomAudioGo.Length)
                {
                    if (additionnalRandomAudioGo[index] != null)
                    {
                        GameObject spawnedAudioGo2 = ((GameObject)Instantiate(additionnalRandomAudioGo[index], new Vector3(transform.position.x, transform.position.y, transform.position.z), Quaternion.identity, spawedAudioGo.transform));
                        TordeLinGameObject.RecursiveLink(spawnedAudioGo2.transform, controller);
                    }
                }
            }
        }

        //adding the dialogAudioGo (made into Prefab by preference)
        if (dialogAudioGo)
        {
            // Keeps the prefab's own z instead of the enemy's, unlike audioGo.
            GameObject spawedAudioGo = ((GameObject)Instantiate(this.dialogAudioGo, new Vector3(transform.position.x, transform.position.y, dialogAudioGo.transform.position.z), Quaternion.identity, others.transform));
            TordeLinGameObject.RecursiveLink(spawedAudioGo.transform, controller);
            // Unlike the audioGo branch, graphics and its AnimationEventsHandler are not checked
            // here.
            controller.graphics.GetComponent<AnimationEventsHandler>().dialogEventSound = spawedAudioGo.transform;
        }

        //Controlled
        LinkControlled();

        //shadow
        if (shadow)
        {
            // The shadow likewise keeps its prefab z and only takes x and y from the enemy.
            GameObject spawnedShadow = ((GameObject)Instantiate(this.shadow, new Vector3(transform.position.x, transform.position.y, shadow.transform.position.z), Quaternion.identity, others.transform));
            TordeLinGameObject.RecursiveLink(spawnedShadow.transform, controller);
            // Every CastShadowModifier under the spawned shadow is handed to the controller.
            controller.shadows = spawnedShadow.GetComponentsInChildren<Magic.Visual.CastShadowModifier>();
        }

        controller.RelatedGameObject = others;

        //move movable related graphics
        AI2DController aiController = controller as AI2DController;
        // For AI controllers spawning with a Y/Z offset, the graphics are snapped back onto the
        // root, and a non-zero spawning target keeps its x and y but takes Zoffset as z.
        if (aiController != null && aiController.spawnWithYZOffset)
        {
            controller.graphics.transform.localPosition = Vector3.zero;
            if (aiController.SpawningTarget != Vector3.zero)
                aiController.SpawningTarget = new Vector3(aiController.SpawningTarget.x, aiController.SpawningTarget.y, aiController.Zoffset);
        }
        PvPInit();
        initDone = true;
    }

    public void OnEnable()
    {
        if (initDone)
        {
            if (SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyPvp())
            {
                // Delayed one frame after re-enabling and only in PvP modes, since PvPInit's first
                // half only acts in PvP.
                MagicUtility.RunAfterOneFrame(this, () => PvPInit());
            }
        }
    }

    void PvPInit()
    {
        if (SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyPvp() && pvpPreset != null)
        {
            AI2DController aiController = controller as AI2DController;
            // The life ratio is saved before the preset reset and restored afterwards, so an enemy
            // at 0.5 health stays at half health under the PvP modifiers.
            float ratio = aiController.HealthManager.CurrentLifeRatio;
            ((AI2DController)controller).ResetPreset();
            ((AI2DController)controller).ProcessPreset(pvpPreset.enemyModifiers, true, string.Empty);
            aiController.HealthManager.SetLifeRatioTo(ratio);
        }
        // The rest only applies to controllers that belong to a player hardware entry.
        HardwareControllerAndInfo aiHardware = PlayerNetSpawner.GetHardWareFromPlayer(controller);
        if (aiHardware != null)
        {
            if (SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyPvp())
            {
                // In PvP, slope angles above 180 are clamped to 60.
                if (controller.maxSlopeAngle > 180)
                {
                    controller.maxSlopeAngle = 60;
                }
                if (controller.playerAI)
                {
                    if (aiHardware.isAI)
                    {
                        // AI-driven players get a role that matches the mode: Runner mode runs,
                        // ScoringGame gathers bonuses, and every other PvP mode fights.
                        if (SingletonMagic<GlobalGameplayManager>.singleton.GetCurrentGameMode() == GlobalGameplayManager.GameMode.Runner)
                        {
                            controller.playerAI.type = PlayerIA.IAType.Runner;
                        }
                        else if (SingletonMagic<GlobalGameplayManager>.singleton.GetCurrentGameMode() == GlobalGameplayManager.GameMode.ScoringGame)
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
                        // A human-driven player's AI component is switched off.
                        controller.playerAI.Activate(false);
                    }
                }
            }
            else
            {
                // Outside PvP, the hardware entry is forced to non-AI.
                aiHardware.isAI = false;
            }
        }
    }

    void LinkControlled()
    {
        //Controlled
        if (controlledGameObjectAssetBundle != string.Empty)
        {
            GameObject controlledGaObj = ScenesLoader.GetPrefab(AssetBundleCustomManager.AssetBundleType.Enemy, controlledGameObjectAssetBundle);
            if (controlledGaObj)
            {
                // The prefab is instantiated through PrefabPool rather than Object.Instantiate.
                ControlledLinks(PrefabPool.Instantiate(controlledGaObj));
            }
        }
    }

    #endregion

    /// <summary>
    /// Registers go as this enemy's controlledGameObject and parks it at the enemy's position,
    /// grounded, shadowless and idle, before its controller is deactivated for hiding or control.
    /// </summary>
    public void ControlledLinks(GameObject go)
    {
        if (go != null)
        {
            Magic.StateMachine.StateMachine controlledSM = go.GetComponent<Magic.StateMachine.StateMachine>();
            // Requires go to carry a StateMachine and a Custom2DController, and this object to
            // carry a ControllableEnemy.
            Custom2DController controlledController = controlledSM.GetComponent<Custom2DController>();

            MagicDebug.DebugLog("set controlledGameObject to " + go.name);
            GetComponent<ControllableEnemy>().controlledGameObject = go;

            controlledController.transform.position = transform.position;
            controlledController.IsGrounded = true;
            controlledController.DisableShadowInstant();
            controlledController.AnimatorPlay("Idle");

            go.GetComponent<Custom2DController>().DesactivateAllForHidingTransformOrControl();
        }
    }

    #region Unspawn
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

    public void OnReset()
    {

    }
    #endregion
}

/*
 * Drives a debug overlay drawn into one TextMeshPro label. Each frame it smooths the frame time,
 * handles debug hotkeys and a Rewired button chord, then rebuilds a StringBuilder with either a
 * short FPS line or a full report of scene, memory, camera, respawn and adventure stats. Outside
 * the editor in non-debug builds, and in demo mode on non-debug builds, Update hides the overlay
 * and returns early. Visibility follows HideInfos together with LogMode, and a static dictionary
 * keeps the largest pool size reported for each object name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Magic;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.Profiling;
using Debug = UnityEngine.Debug;
using SceneManager = UnityEngine.SceneManagement.SceneManager;

public class buildTools : SingletonNoEdit<buildTools>
{
    public bool logRespawnPathIndex = true;
    public bool logCamPath = true;
    public bool logTime = true;
    public bool logLastInputs = true;
    public bool logDeaths = true;
    public bool hideInfosXboxOne;
    public bool hideInfosSwitch;
    public bool hideInfosPS4;
    public int lastInputsCount = 3;
    /// <summary>
    /// Only a real change of mode does anything. None sets HideInfos to true, while FPS or Full
    /// sets it to false.
    /// </summary>
    public buildTools.LogMode LogModeCurrent {
        get => this.logMode;
        set {
            if (this.logMode != value) {
                this.logMode = value;
                if (this.logMode == buildTools.LogMode.None) {
                    this.HideInfos = true;
                } else {
                    this.HideInfos = false;
                }
            }
        }
    }
    /// <summary>
    /// Recent input mapping names, newest first. OnInputUpdate trims the list to a single entry.
    /// </summary>
    private List<string> inputText = new List<string>();
    /// <summary>
    /// Names already inserted into inputText, checked so the same name is not inserted twice.
    /// </summary>
    private List<string> inputThisFrame = new List<string>();
    public StringBuilder sb;
    /// <summary>
    /// Seconds the red frame-time warning stays on after a slow frame starts it.
    /// </summary>
    private float deltaTimeWarningDuration = 1f;
    public TextMeshProUGUI mainInfo2;
    bool hideInfos;

    /// <summary>
    /// The setter switches the label's parent, not the label itself. It acts only when the value
    /// changes and the label's active state disagrees with it.
    /// </summary>
    public bool HideInfos {
        get {
            return this.hideInfos;
        }
        set {
            if (this.hideInfos != value) {
                this.hideInfos = value;
                if (value) {
                    if (this.mainInfo2.gameObject.activeInHierarchy) {
                        this.mainInfo2.transform.parent.gameObject.SetActive(false);
                    }
                } else if (!this.mainInfo2.gameObject.activeInHierarchy) {
                    this.mainInfo2.transform.parent.gameObject.SetActive(true);
                }
            }
        }
    }

    public void OnEnable() {
        // The dictionary is static, so it is created once and then shared by later enables.
        if (maxPoolRefs == null) maxPoolRefs = new Dictionary<string, int>();
        // Seeded with the active scene name, but Update empties the builder before each rebuild.
        this.sb = new StringBuilder(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        // && binds tighter than ||, so the overlay hides when noDebugHud is set, or in demo mode
        // on a non-debug build.
        if (Magic.Helpers.MagicUtility.IsCmdArgumentSet("noDebugHud") || GlobalParam.GlobalSettingsInfo.demoMode && !Debug.isDebugBuild)
        {
            this.HideInfos = true;
        }
        // Player 0's Rewired input, read for the log mode chord in Update.
        this.input = ReInput.players.GetPlayer(0);
    }

    float lastMusicVolume;
    bool muted;

    public float deltaTime;
    private void Update() {
        // HideInfos may already be true, in which case the setter does nothing, so the parent is
        // also deactivated here directly.
        if (!Application.isEditor && !Debug.isDebugBuild ) {
            this.HideInfos = true;
          
            if (this.mainInfo2.gameObject.activeInHierarchy) {
                this.mainInfo2.transform.parent.gameObject.SetActive(false);
            }
            return;
        }
        
        if(GlobalParam.GlobalSettingsInfo.demoMode && !Debug.isDebugBuild) {
            this.HideInfos = true;
          
            if (this.mainInfo2.gameObject.activeInHierarchy) {
                this.mainInfo2.transform.parent.gameObject.SetActive(false);
            }
            return;
        }
        
        // Exponential moving average of unscaled frame time, moving 10% toward each new frame. For
        // example, 0.016 followed by a 0.026 frame gives 0.016 + 0.010 * 0.1 = 0.017.
        deltaTime += (Time.unscaledDeltaTime - deltaTime) * 0.1F;
        if (Input.GetButtonDown("ShowFPS")) {
            this.HideInfos = !this.HideInfos;
        }
        // Fires on the frame one button goes down while the other is held. Pressing both on the
        // same frame still cycles the mode only once.
        if ( input.GetButtonDown("Change Player") && input.GetButton("DashButton") || input.GetButton("Change Player") && input.GetButtonDown("DashButton"))
        {
            ChangeLogMode();
           
        }


        if (Input.GetKeyDown(KeyCode.I)) {
            if (Input.GetKey(KeyCode.LeftAlt)) {
                PlayerUI.GetPlayerUI().alwaysHideUI = !PlayerUI.GetPlayerUI().alwaysHideUI;
                PlayerUI.GetPlayerUI().interfaceGO.SetActive(!PlayerUI.GetPlayerUI().alwaysHideUI);
                PlayerUI.GetPlayerUI().PlayerUIUpdate(true, true);
            }
        }

        // AltGr+M mutes music by saving the current volume and setting -80. The next press
        // restores the saved volume.
        if(Input.GetKeyDown(KeyCode.M)) {
            if(Input.GetKey(KeyCode.AltGr) ) {
                
                    if(muted) {
                        muted = false;
                        GlobalAudioManager.SetMusicVolume(lastMusicVolume);
                    } else {
                        lastMusicVolume = GlobalAudioManager.GetMusicVolume();
                        muted = true;
                        GlobalAudioManager.SetMusicVolume(-80);
                    }
                
            }
        }

        // When hidden or in None mode, the text is not rebuilt at all.
        if (this.HideInfos || this.LogModeCurrent == LogMode.None) {
            if (this.mainInfo2.gameObject.activeInHierarchy) {
                this.mainInfo2.transform.parent.gameObject.SetActive(false);
            }
            return;
        } else if (!this.HideInfos && !this.mainInfo2.gameObject.activeInHierarchy) {
            this.mainInfo2.transform.parent.gameObject.SetActive(true);
        }
        
        // Clears the builder while keeping its buffer for reuse.
        this.sb.Length = 0;
        // Stays -1 until an averaged frame time exists.
        float framesPerSecond = -1f;
        if (this.deltaTime > 0f) {
            framesPerSecond = 1f / this.deltaTime;
        }

        // A frame over 40 ms, slower than 25 fps, starts the warning. The warning clears
        // deltaTimeWarningDuration seconds after it began, and slow frames during it do not extend
        // it.
        if (!this.lastDeltaTimeLong) {
            if (Time.deltaTime > 0.04f) {
                this.lastDeltaTimeLong = true;
                this.lastTimeFreeze = Time.time;
            }
        } else if (Time.time > lastTimeFreeze + deltaTimeWarningDuration) this.lastDeltaTimeLong = false;
        
        if (this.LogModeCurrent == LogMode.FPS) {
            if (this.lastDeltaTimeLong) {
                this.mainInfo2.color = Color.red;
            } else {
                this.mainInfo2.color = Color.white;
            }
            // For example, an averaged deltaTime of 0.0167 prints 16.7 ms - 59.88 fps.
            this.sb.Append((deltaTime * 1000f).ToString("F1")).Append(" ms - ").Append(framesPerSecond.ToString("F")).AppendLine(" fps");
        } else {
            
            this.sb.Append(SceneManager.GetActiveScene().name);
            // The version, platform and time line appears only when a version string is set.
            if (!string.IsNullOrEmpty(GlobalParam.GlobalGameParam.curVersion)) {
                this.sb.Append(" - ").Append(GlobalParam.GlobalGameParam.curVersion).Append(" - ").Append(Application.platform).Append(" - ").AppendLine(Time.time.ToString("F2"));
            }
            this.sb.Append((deltaTime * 1000f).ToString("F1")).Append(" ms - ").Append(framesPerSecond.ToString("F")).AppendLine(" fps");
            // Bytes times 0.000001 gives megabytes, padded to four integer digits. For example,
            // 12345678 bytes prints as 0012.346.
            this.sb.Append("Mono used ").Append((Profiler.GetMonoUsedSizeLong() * 0.000001f).ToString("0000.000")).AppendLine(" Mo");
            this.sb.Append("Allocated ").Append((Profiler.GetTotalAllocatedMemoryLong() * 0.000001f).ToString("0000.000")).AppendLine(" Mo");
            this.sb.Append("Used heaap ").Append((Profiler.usedHeapSizeLong * 0.000001f).ToString("0000.000")).AppendLine(" Mo");
           
            // Respawn info is shown only in Adventure mode on a game map, with a scenes loader
            // present and a current respawn path set.
            if (this.logRespawnPathIndex && SingletonMagic<GlobalGameplayManager>.singleton.GetCurrentGameMode() == GlobalGameplayManager.GameMode.Adventure && SingletonNoEdit<ScenesLoader>.singleton && CustomSceneManager.currentMapType == CustomSceneManager.MapType.GameMap && RespawnPath.CurrentRespawnPathOnlyGet) {
                this.sb.Append("RP iD : ").Append(this.lastIndexRespawnPath).Append(" - ").AppendLine(RespawnPath.CurrentRespawnPath.respawnMode.ToString());
                // The printed index comes from the previous lookup. The closest index behind the
                // camera is recomputed once the countdown reaches zero, and the countdown runs on
                // scaled time.
                if (this.nextLogRespawn <= 0f) {
                    this.lastIndexRespawnPath = RespawnPath.CurrentRespawnPath.ClosestIndexBehind(SingletonNoEdit<PlayerCamera>.singleton.GetCameraCompPosition());
                    this.nextLogRespawn = LOGRESPAWN_EVERY;
                } else {
                    this.nextLogRespawn -= Time.deltaTime;
                }
            }
            if (this.logCamPath && Camera.main) {
                this.sb.Append("Camera : ").Append(Camera.main.transform.position.x.ToString("F1")).Append("; ").Append(Camera.main.transform.position.y.ToString("F1")).Append("; ").AppendLine(Camera.main.transform.position.z.ToString("F1"));
            }
            
            this.sb.Append("CleanLists : ").AppendLine(SingletonNoEdit<ScenesLoader>.singleton.forceCleanOnLoad.ToString());
            
            // The adventure stats read the first spawned player only.
            if (PlayerNetSpawner.SpawnedPlayers.Count > 0) {
                this.sb.Append("Glid dist : ").AppendLine(PlayerNetSpawner.SpawnedPlayers[0].Custom2DController.GetGlidingDistance().ToString());
                this.sb.Append("wall jump count  : ").AppendLine(SaveManager.GetSavedData().savedGameValues.GetWallJumpCount.ToString());
                this.sb.Append("Level checkpoint : ").Append(GlobalParam.CheckPointsList.GetCheckPointsPerScene(SingletonMagic<GlobalGameplayManager>.singleton.adventureBehavior.CurrentLevelDescriptor.name).Count.ToString()).Append(";").Append("Activate checkpoint : ").AppendLine(SingletonMagic<GlobalGameplayManager>.singleton.adventureBehavior.GetCheckpointActivateValue.ToString());
                this.sb.Append("Time since startup : ").AppendLine(SingletonMagic<GlobalGameplayManager>.singleton.adventureBehavior.GetElapsedTime().ToString());
            }
            this.sb.Append($"{GlobalSettingsInfo.singleton.parallelLoading.ToString()} - ");
            this.sb.Append($"{GlobalSettingsInfo.singleton.fpsCap.ToString()} - ");
            this.sb.AppendLine("CYVATRALogs On");
        }
        
        
        this.ApplyTextInfo();
        
        
    }

    /// <summary>
    /// Pushes the rebuilt text to the label once per frame that reaches it.
    /// </summary>
    private void ApplyTextInfo() {
        this.mainInfo2.text = this.sb.ToString();
    }

    /// <summary>
    /// Once Rewired players exist and player 0 is found, subscribes OnInputUpdate to all of that
    /// player's action events in the Update loop and sets inputInitDone.
    /// </summary>
    private void TryInitGetInputs() {
        if (ReInput.players != null) {
            Player player = ReInput.players.GetPlayer(0);
            if (player != null) {
                this.rewiredPlayer = player;
                this.inputInitDone = true;
                player.AddInputEventDelegate(new Action<InputActionEventData>(this.OnInputUpdate),UpdateLoopType.Update,InputActionEventType.All);
            }
        }
    }

    private void OnInputUpdate(InputActionEventData actionEvent) {
        // Only events whose axis reads zero are recorded.
        if (this.rewiredPlayer != null && actionEvent.GetAxis() == 0f) {
            string mappingName = InputVisual.GetMappingName(this.rewiredPlayer, actionEvent.actionId);
            if (!this.inputThisFrame.Contains(mappingName)) {
                this.inputText.Insert(0, mappingName);
                this.inputThisFrame.Add(mappingName);
                // Keeps only the newest entry, because any list longer than one item loses its
                // last item.
                if (this.inputText.Count > 1) {
                    this.inputText.RemoveAt(this.inputText.Count - 1);
                }
            }
        }
    }
    

    private bool inputInitDone;

    private Rewired.Player rewiredPlayer;

    private static Dictionary<string, int> maxPoolRefs;

    public void OnDestroy() {
        PrintPoolStats();
    }

    private void PrintPoolStats()
    {

    }

    /// <summary>
    /// Keeps the largest size reported for each name, so reports of 5 then 3 leave 5. Calls made
    /// before the dictionary is created in OnEnable are ignored.
    /// </summary>
    public static void ChangePoolMaxSize(string objectName, int nb) {
        if (maxPoolRefs != null) {
            if (!maxPoolRefs.ContainsKey(objectName)) {
                maxPoolRefs.Add(objectName, nb);
            } else {
                maxPoolRefs[objectName] = Mathf.Max(maxPoolRefs[objectName], nb);
            }
        }
    }

    private LogMode logMode;

    public enum LogMode {
        None,
        FPS,
        Full
    }

    /// <summary>
    /// Cycles from None to FPS to Full and back to None. Going through the property setter also
    /// updates HideInfos.
    /// </summary>
    void ChangeLogMode() {
        switch (LogModeCurrent) {
            case LogMode.None:
                LogModeCurrent = LogMode.FPS;
                break;
            case LogMode.FPS:
                LogModeCurrent = LogMode.Full;
                break;
            case LogMode.Full:
                LogModeCurrent = LogMode.None;
                break;
            default: throw new ArgumentOutOfRangeException();
        }
    }
    private Player input;

    private float lastTimeFreeze;

    /// <summary>
    /// True while the slow-frame warning is active. In FPS mode it turns the text red.
    /// </summary>
    public bool lastDeltaTimeLong;

    /// <summary>
    /// Seconds between two lookups of the closest respawn path index; nextLogRespawn is reset to it.
    /// </summary>
    private const float LOGRESPAWN_EVERY = 1f;

    /// <summary>
    /// Seconds left before the next respawn index lookup.
    /// </summary>
    private float nextLogRespawn;

    /// <summary>
    /// The last closest respawn index computed, printed in the full report.
    /// </summary>
    private int lastIndexRespawnPath;
}

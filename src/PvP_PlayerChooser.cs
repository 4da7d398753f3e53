/*
 * Runs the PvP character-select screen. Each slot in perPlayerData steps through empty, choosing a
 * character, optionally choosing a controlled creature, choosing a skin, choosing a team and
 * ready, all driven by Rewired input in Update. Slot i, PlayerNetSpawner.hardwareController entry
 * i and the Rewired player with id i share one index, and many methods write to both arrays.
 * Offline, joystick presses join players, a slot cursor adds CPU slots, and Start launches once
 * every slot is ready or empty across two or more teams. Online, PhotonNetwork.RaiseEvent sends
 * local changes and OnReceiveRaiseEventPlayerChooser applies them on other clients, while a
 * countdown forces players ready.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DarkTonic.MasterAudio;
using ExitGames.Client.Photon;
using I2.Loc;
using Magic.Helpers;
using Magic.Visual;
using Rewired;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using Random = UnityEngine.Random;

/// <summary>
/// Offline, a player's cursor can rest on another slot, recorded in that player's currentSlotIndex,
/// so perPlayerData[player.id] can drive the state of perPlayerData[currentSlotIndex]. Online,
/// Update does not use the cursor and each player drives its own slot.
/// </summary>
public class PvP_PlayerChooser : MonoBehaviour
{
    [Serializable]
    public class PlayerChoose
    {
        public Transform cursorPosition;
        public int relatedPlayerIndexPrefab;
    }

    /// <summary>
    /// Records the character prefab index, skin id and subtype that a slot's 3D preview was spawned
    /// with. RefreshPrevisualisation compares these against the hardware controller and respawns
    /// the preview when they no longer match. Prefab and skin values of -1 mark a slot with no
    /// preview. The two coroutine handles let ChangePrevisualisationSkin stop a running skin swap
    /// before it starts the next one.
    /// </summary>
    public class PrevisualisationPlayerData
    {
        public int prefabIndex;
        public int skinID;
        public PlayerSubType playerSubType;
        public Coroutine changeSkinRun;
        public Coroutine changeSkeletonColorRun;

        public PrevisualisationPlayerData(int prefabIndex, int skinID, PlayerSubType playerSubType)
        {
            this.prefabIndex = prefabIndex;
            this.skinID = skinID;
            this.playerSubType = playerSubType;
        }
    }

    /// <summary>
    /// One slot's entry in the snapshot the master client sends with event 14 in reply to event 13.
    /// choosingState carries a PerPlayerData.ChoosingState as an int. The receiver drops any entry
    /// whose state is not a defined enum value or whose indices fall outside allPossiblePlayers or
    /// allPossibleControlled. Slots whose hardware controller is inactive keep the defaults set
    /// here, including -1 for the character index.
    /// </summary>
    public class OnlinePlayerChooseData
    {
        public int choosingState;
        public int currentlyChoosedIndex = -1;
        public int currentlyChoosedControlledIndex;
        public int currentlyChoosedSkinIndex;

        public OnlinePlayerChooseData()
        {
            choosingState = 0;
            currentlyChoosedIndex = -1;
            currentlyChoosedControlledIndex = 0;
            currentlyChoosedSkinIndex = 0;
        }
    }

    /// <summary>
    /// Scene references and runtime state for one slot. Fields set in the inspector point at the
    /// slot's UI. The spawned* properties hold objects this class creates during selection and
    /// destroys in Reset, CompleteKickPlayer, OnEnable and the go-back methods.
    /// </summary>
    [Serializable]
    public class PerPlayerData
    {
        /// <summary>
        /// These numeric values travel over the network: event 7 sends [slot, state] as ints. Empty
        /// is 0, ChoosingPlayer 1, ChoosingColor 2, ChoosingTeam 3, ready 4 and ChoosingControlled
        /// 5, which is why senders write literals such as 4 for ready. Reordering or inserting
        /// members would change what remote clients decode.
        /// </summary>
        public enum ChoosingState
        {
            Empty,
            ChoosingPlayer,
            ChoosingColor,
            ChoosingTeam,
            ready,
            ChoosingControlled
        }

        public Text title;
        public Text playerName;
        public GameObject pressToJoin;
        public GameObject pressToAddAi;
        public GameObject readyIcon;
        public GameObject previsualisationPosition;
        public Transform menuPrevisualisationPosition;
        public Transform slotPosition;
        public Transform ColorChoosePosition;
        public Transform TeamChoosePosition;
        public Transform ControlledIconPosition;
        public MeshBuilderV3 teamImage;
        public Image teamBackgroundImage;
        /// <summary>
        /// Slot this player's cursor currently points at, or -1 when the player has no cursor.
        /// Offline, Update dispatches on perPlayerData[currentSlotIndex], so a human whose cursor
        /// rests on a CPU slot drives that slot's state machine.
        /// </summary>
        public int currentSlotIndex = -1;
        /// <summary>
        /// Index into allPossiblePlayers, also copied into the hardware controller's
        /// playerprefabIndex. A value of -1 means no character is chosen; ChoosingPlayerBehavior
        /// and the online countdown raise it to 0 before using it as an array index.
        /// </summary>
        private int currentlyChoosedIndex = -1;
        /// <summary>
        /// Seconds left before the stick may step the selection again. A step sets it to the
        /// chooser's moveStickCD, and it counts down by unscaled delta time only on frames where no
        /// step is taken.
        /// </summary>
        private float moveStickCD;
        /// <summary>
        /// Index into allPossibleControlled for the creature this slot picked. Stepping wraps
        /// around at both ends of that array.
        /// </summary>
        private int currentlyChoosedControlledIndex;
        public ControlledArrowChooseData controlledArrowData;

        public int CurrentlyChoosedIndex
        {
            get { return currentlyChoosedIndex; }
            set { currentlyChoosedIndex = value; }
        }

        public float MoveStickCD
        {
            get { return moveStickCD; }
            set { moveStickCD = value; }
        }

        public int CurrentlyChoosedControlledIndex
        {
            get { return currentlyChoosedControlledIndex; }
            set { currentlyChoosedControlledIndex = value; }
        }

        /// <summary>
        /// Objects the slot owns while choosing: the character cursor, the creature cursor, the
        /// chosen creature icon, the colour and team menus and the 3D preview. Reset destroys every
        /// one of them.
        /// </summary>
        public GameObject spawnedPrevisualisationObject { get; set; }
        public PrevisualisationPlayerData previsualisationPlayerData { get; set; }

        public GameObject spawnedSlotSelectionIcon { get; set; }
        public GameObject spawnedColorSelectionMenu { get; set; }
        public Animator spawnedColorSelectionMenuAnimator { get; set; }

        public GameObject spawnedTeamSelectionMenu { get; set; }
        public Animator spawnedTeamSelectionMenuAnimator { get; set; }
        public GameObject spawnedPlayerSelection { get; set; }
        public GameObject spawnedControlledSelection { get; set; }
        public Animator spawnedPlayerSelectionAnimator { get; set; }
        public Animator spawnedControlledSelectionAnimator { get; set; }
        public ChoosingState choosingState { get; set; }
        public GameObject spawnedControlledIcon { get; set; }

        /// <summary>
        /// Returns the slot to Empty. It destroys every spawned object the slot owns, drops the
        /// animator and preview references, and resets the indices to their no-selection values. It
        /// leaves the inspector UI references, the title text and the hardware controller entry
        /// alone, so GoBackOldMenu resets PlayerNetSpawner separately before calling
        /// ResetPlayerData.
        /// </summary>
        public void Reset()
        {
            currentSlotIndex = -1;
            currentlyChoosedIndex = -1;
            moveStickCD = 0;
            currentlyChoosedControlledIndex = 0;
            if (spawnedPrevisualisationObject)
            {
                MagicGameObject.Destroy(spawnedPrevisualisationObject, false);
                spawnedPrevisualisationObject = null;
            }
            if (spawnedSlotSelectionIcon)
            {
                MagicGameObject.Destroy(spawnedSlotSelectionIcon, false);
                spawnedSlotSelectionIcon = null;
            }
            if (spawnedColorSelectionMenu)
            {
                MagicGameObject.Destroy(spawnedColorSelectionMenu, false);
                spawnedColorSelectionMenu = null;
            }
            if (spawnedTeamSelectionMenu)
            {
                MagicGameObject.Destroy(spawnedTeamSelectionMenu, false);
                spawnedTeamSelectionMenu = null;
            }
            if (spawnedPlayerSelection)
            {
                MagicGameObject.Destroy(spawnedPlayerSelection, false);
                spawnedPlayerSelection = null;
            }
            if (spawnedControlledSelection)
            {
                MagicGameObject.Destroy(spawnedControlledSelection, false);
                spawnedControlledSelection = null;
            }
            if (spawnedControlledIcon)
            {
                MagicGameObject.Destroy(spawnedControlledIcon, false);
                spawnedControlledIcon = null;
            }
            spawnedPlayerSelectionAnimator = null;
            spawnedControlledSelectionAnimator = null;
            spawnedTeamSelectionMenuAnimator = null;
            spawnedColorSelectionMenuAnimator = null;
            previsualisationPlayerData = null;
            choosingState = ChoosingState.Empty;
        }

        [Serializable]
        public class ControlledArrowChooseData
        {
            public GameObject arrowHandler;
            public Animator upArrow;
            public Animator downArrow;
        }
    }

    public enum ControlledChooseMode
    {
        IconsAndSelector,
        OneIconAndArrows
    }

    /// <summary>
    /// One selectable character portrait. data pairs a prefab index with a subtype, and
    /// GetNextPlayer and GetPreviousPlayer step through the array in this order. iconPos is where a
    /// slot's selection cursor is parented while this entry is highlighted. playerName is a
    /// localization term that GetTranslatedPlayerName translates.
    /// </summary>
    [Serializable]
    public class PlayerPortraitAndData
    {
        public Transform iconPos;
        [I2Term] public string playerName;
        public PlayerIndexAndSubType data;
    }

    /// <summary>
    /// One selectable creature. LoadControlledPrefab appends controlledAssetBundleName to the enemy
    /// asset bundle path, and the same name is stored in the hardware controller's
    /// pvpData.controllableName. controlledPrefab is filled at runtime by that load and cleared by
    /// CleanAllControlledPrefab, so it is neither serialized nor shown in the inspector.
    /// </summary>
    [Serializable]
    public class ControlledPortraitAndData
    {
        public Transform iconPos;
        [Tooltip("Only the name of the assetbundle, not the path")]
        public string controlledAssetBundleName;
        public Sprite controlledAssetSprite;
        [NonSerialized]
        [HideInInspector]
        public GameObject controlledPrefab;
    }

    public Pvp_Menu pvpMenu;

    /// <summary>
    /// Delay in seconds between two stick steps while browsing characters, creatures or slots.
    /// After each step it is copied into the slot's MoveStickCD.
    /// </summary>
    public float moveStickCD = 0.5f;
    /// <summary>
    /// Alpha given to the team colour when it tints a slot's background image. The title keeps the
    /// colour exactly as returned.
    /// </summary>
    public float teamBackgroundAlpha = 0.78f;

    [Header("SlotSelection")]
    public float xOffsetSlotPositionPerPlayer = 5f;

    [Header("Data")] public PerPlayerData[] perPlayerData;
    public PlayerPortraitAndData[] allPossiblePlayers;
    /// <summary>
    /// Optional preview scale for each character prefab index. An index outside the array, or a
    /// null array, gives a scale of 1.
    /// </summary>
    public float[] overrideCharacterScale;

    public Animator fade;
    [FormerlySerializedAs("teamHelper")] public GameObject slotChangeHelper;
    public GameObject pvpChooserSceneObject;
    public Localize selectHelpherLocalize;
    [I2Term] public string selectTerm;
    [I2Term] public string addAITerm;
    public GameObject backHelper;
    public Text onlineTimerText;

    [Header("prefabs/FXs")]
    public GameObject colorSelectionPrefab;

    public GameObject playerSelectionPrefab;
    public GameObject playerSelectionVisualPrefab;
    public GameObject teamSelectionPrefab;
    /// <summary>
    /// Animator of the start panel, driven through its Open and Close states. portraitObject is the
    /// CanvasGroup faded out while the panel is open, and teamInfoObject is the hint shown when
    /// every ready slot is on one team.
    /// </summary>
    public Animator readyObject;
    public CanvasGroup portraitObject;
    public GameObject teamInfoObject;

    public GameObject fxOnPlayerSelected;
    public Animator VsAnimObject;
    public GameObject pressToAddAi;

    /// <summary>
    /// When false, no 3D previews are spawned or reskinned, and skin changes only update data and
    /// play sounds.
    /// </summary>
    [Header("Cut")] public bool previsualisationPlayers = true;
    public bool allAISameTime = true;

    [Header("Controlled Choose")]
    public ControlledChooseMode controlledChooseMode;
    public GameObject selectedControlledIconPrefab;
    public ControlledPortraitAndData[] allPossibleControlled;

    public GameObject slotSelectionIconPrefab;
    public Sprite slotSelectionSpriteDefault;
    public Sprite slotSelectionSpriteXbox;
    public Sprite slotSelectionSpritePS4;
    public Sprite slotSelectionSpriteSwitch;

    [Header("Sounds")]
    public string validationSound = "Menu_PVP_Butt_Valid_PC";

    public string playerReadySound = "Menu_PVP_Butt_Valid_PC";
    public string switchPlayerSound = "Menu_PVP_Butt_Switch_PC";
    public string switchSkinSound = "Menu_PVP_Butt_Switch_PC";
    public string cantChooseSkinSound = "Menu_PVP_Butt_Skin_Locked";
    public string switchTeamSound = "Menu_PVP_Butt_Switch_PC";
    public string switchSlotSound = "Menu_PVP_Butt_Switch_PC";
    public string canChooseTeamSound = string.Empty;

    public string unselectPlayerSound = "Menu_PVP_Butt_Back";
    public string startGameSound = "Menu_PVP_Butt_Valid_IA";

    private CanvasGroup canvasGroup;
    private bool gameStarted;
    private bool loadMenu;
    /// <summary>
    /// Number of character prefabs not marked blocked, filled in shortly after Start. A newly
    /// joined local player gets character id % playersSize. The value stays at 4 until Start's
    /// delayed call runs.
    /// </summary>
    private int playersSize = 4;
    /// <summary>
    /// Unscaled seconds since the screen was enabled, counted only on frames where input is
    /// processed. ReadyBehavior refuses cancel until this exceeds 1.
    /// </summary>
    private float timeSinceActive;

    /// <summary>
    /// When autoPlayerChoose is true, the character, creature, colour and team steps confirm
    /// themselves on the first frame they run, and stick input and cancel in the first three steps
    /// are ignored. CPU slots then get a character equal to their slot index and skin 1.
    /// </summary>
    public bool canSpawnAI;
    public bool autoPlayerChoose;
    /// <summary>
    /// GoBackOldMenu and EffectiveStartGame branch on whether this is null, and OnDisable clears
    /// it.
    /// </summary>
    public Destination destination { get; set; }

    [Header("Confirmation Windows")]
    public GameObject confirmationWindowPrefab;

    [I2Term] public string confirmExitGameDescTerm;
    [I2Term] public string confirmExitGameTitleTerm;
    [I2Term] public string confirmExitGameYesButtonTerm;
    [I2Term] public string confirmExitGameNoButtonTerm;

    public bool disableObjects;
    public GameObject[] toDisable;
    public GameObject pvpOptionIcon;

    private InGameConfirmWindow confirmWndComp;
    /// <summary>
    /// True while the online exit confirmation window is open. Update skips all input handling
    /// until the window's confirm or cancel callback clears it.
    /// </summary>
    private bool waitConfirmation;

    /// <summary>
    /// Tracks whether the offline start panel is open, so each change plays its Open or Close
    /// animation once rather than every frame.
    /// </summary>
    private bool readyPanelOpen;
    /// <summary>
    /// Handle of the portrait fade that goes with the start panel. It is stopped before a new fade
    /// begins, so the two do not run on the same CanvasGroup at once.
    /// </summary>
    private Coroutine portraitFadeCoroutine;
    /// <summary>
    /// Counts LoadControlledPrefab coroutines that have finished, whether or not their bundle
    /// loaded. LoadAllControlledPrefab resets it to 0.
    /// </summary>
    private int loadedControlledCount;
    /// <summary>
    /// Online countdown in seconds, set to 40 on enable. When it reaches 0, every local slot is
    /// forced ready.
    /// </summary>
    private float onlineTimer;
    /// <summary>
    /// Latches once the countdown has reached 0. The forced ready then runs in a single frame, and
    /// ReadyBehavior refuses cancel afterwards.
    /// </summary>
    private bool readyTimerDone;
    private bool singleInRoom;


    /// <summary>
    /// Cached here so OnEnable can fade this CanvasGroup in.
    /// </summary>
    private void Awake()
    {
        canvasGroup = GetComponent<CanvasGroup>();
    }

    /// <summary>
    /// Rebuilds the screen each time it is shown. It resets timers and flags, clears the previews
    /// and every slot's UI, then fills slots from the hardware controllers: from the room online,
    /// from controllers that are still active offline. Last, it pins the camera and fades the
    /// CanvasGroup in from alpha 0.
    /// </summary>
    private void OnEnable()
    {
        readyTimerDone = false;
        // Online games show a 40-second countdown as text. Offline the timer text is hidden and
        // Update never decrements the timer.
        if (PlayerNetSpawner.isOnline)
        {
            onlineTimer = 40;
            onlineTimerText.text = onlineTimer.ToString();
            onlineTimerText.gameObject.SetActive(true);
        }
        else
        {
            onlineTimerText.gameObject.SetActive(false);
        }
        // Both subscriptions made here are removed again in OnDisable.
        PhotonNetwork.OnEventCall += OnReceiveRaiseEventPlayerChooser;

        UnspawnAllPrevisualisationObjects();

        ReInput.ControllerDisconnectedEvent += OnControllerDisconnected;
        timeSinceActive = 0;
        gameStarted = false;
        // Cleared so Update keeps refreshing previews; OnDisable sets it back to true.
        PlayerNetSpawner.PvP_PlayerChoiceDone = false;
        readyObject.gameObject.SetActive(false);
        readyPanelOpen = false;
        teamInfoObject.SetActive(false);
        if (VsAnimObject)
        {
            VsAnimObject.gameObject.SetActive(false);
        }

        // Offline, when the global setting asks for it, hardware controllers and slot data are
        // wiped so no selection carries over from an earlier session. Otherwise earlier choices
        // stay in the hardware controllers and are replayed by the offline branch below.
        if (!PlayerNetSpawner.isOnline && GlobalGameParam.singleton.alwaysResetPlayerChoosePvP)
        {
            PlayerNetSpawner.InitHardwareController(true);
            ResetPlayerData();
        }

        PlayerNetSpawner.ResetSpawningInfo();

        // Resets the UI of every slot. index walks in step with perPlayerData to reach the
        // matching controllerUIData entry of PlayerUI, so that list needs at least as many entries
        // as there are slots.
        var index = 0;
        foreach (var per in perPlayerData)
        {
            PlayerUI.GetPlayerUI().controllerUIData[index].playerIconInstance.SetActive(false);
            per.readyIcon.SetActive(false);
            perPlayerData[index].choosingState = PerPlayerData.ChoosingState.Empty;
            per.spawnedPrevisualisationObject = null;

            // A placeholder holding -1 values, rather than null, lets EndChoosePlayerColor read
            // skinID and fall back to the hardware controller's skin.
            per.previsualisationPlayerData = new PrevisualisationPlayerData(-1, -1, PlayerSubType.Normal);

            per.playerName.text = string.Empty;
            per.playerName.transform.parent.gameObject.SetActive(false);

            if (per.spawnedSlotSelectionIcon)
            {
                MagicGameObject.Destroy(per.spawnedSlotSelectionIcon, false);
                per.spawnedSlotSelectionIcon = null;
            }

            index++;

            if (per.controlledArrowData.arrowHandler)
            {
                per.controlledArrowData.arrowHandler.SetActive(false);
            }

            if (per.spawnedColorSelectionMenu)
            {
                MagicGameObject.Destroy(per.spawnedColorSelectionMenu, false);
                per.spawnedColorSelectionMenu = null;
            }

            if (per.spawnedPlayerSelection)
            {
                MagicGameObject.Destroy(per.spawnedPlayerSelection, false);
                per.spawnedPlayerSelection = null;
            }

            if (per.spawnedTeamSelectionMenu)
            {
                MagicGameObject.Destroy(per.spawnedTeamSelectionMenu, false);
                per.spawnedTeamSelectionMenu = null;
            }

            if (per.spawnedControlledSelection)
            {
                MagicGameObject.Destroy(per.spawnedControlledSelection, false);
                per.spawnedControlledSelection = null;
            }

            if (per.spawnedControlledIcon)
            {
                MagicGameObject.Destroy(per.spawnedControlledIcon, false);
                per.spawnedControlledIcon = null;
            }
                
            if (per.teamBackgroundImage)
            {
                per.teamBackgroundImage.gameObject.SetActive(false);
            }
        }


        if (PlayerNetSpawner.isOnline)
        {
            //==== ONLINE ETAPE DONNER LES VALEURS DE LA ROOM

            for (var i = 0; i < PlayerNetSpawner.hardwareController.Length; i++)
            {
                // Online, the activated controllers mirror the players in the room. Each starts on
                // character 0 with subtype Normal, a team equal to its slot index and state
                // ChoosingPlayer, and is titled with its network nickname as a human. pressToJoin
                // is hidden for every slot because online slots are not joined by button.
                if (PlayerNetSpawner.hardwareController[i].activated)
                {
                    PlayerNetSpawner.hardwareController[i].playerSubTypeIndex = PlayerSubType.Normal;
                    PlayerNetSpawner.hardwareController[i].pvpData.team = i;
                    perPlayerData[i].CurrentlyChoosedIndex = 0;
                    PlayerNetSpawner.hardwareController[i].playerprefabIndex = 0;
                    perPlayerData[i].choosingState = PerPlayerData.ChoosingState.ChoosingPlayer;
                    perPlayerData[i].spawnedSlotSelectionIcon = null;
                    PlayerNetSpawner.CheckSkinIdAllPlayers(PlayerNetSpawner.hardwareController[i], SkinChangeException.OnlyThisOne);
                    PlayerUI.GetPlayerUI().SetControllerIconIA(PlayerNetSpawner.hardwareController[i].index, false);
                    PlayerNetSpawner.hardwareController[i].isAI = false;
                    SetGoodTitleColor(i);
                    perPlayerData[i].title.text = PlayerNetSpawner.hardwareController[i].controllerNickname;
                }

                perPlayerData[i].pressToJoin.SetActive(false);
            }
            // A client that is not the master asks the others for the current state with event 13.
            // Only the master answers, with event 14 addressed to this sender, and
            // OnReceiveRaiseEventPlayerChooser applies that snapshot over the defaults set above.
            if (!PhotonNetwork.isMasterClient)
            {
                const byte eventcode = 13;
                var raiseEventOptions = new RaiseEventOptions {Receivers = ReceiverGroup.Others};
                PhotonNetwork.RaiseEvent(eventcode, null,
                    true, raiseEventOptions);
            }
        }
        else
        {
            //============ ETAPE DONNER LES VALEURES DES CONTROLLER DEJA CONNECTES
            foreach (var ply in PlayerNetSpawner.ActiveHardwareController)
            {
                // Offline, controllers still active from an earlier visit are replayed. Humans get
                // a cursor on their own slot, numbered index + 1, and return to ChoosingPlayer.
                // CPU slots are pushed through every step by ChooseAllInOnce and end ready.
                if (!ply.isAI)
                {
                    if (slotSelectionIconPrefab)
                    {
                        perPlayerData[ply.index].spawnedSlotSelectionIcon = Instantiate(slotSelectionIconPrefab, perPlayerData[ply.index].slotPosition);
                        perPlayerData[ply.index].spawnedSlotSelectionIcon.transform.localPosition = Vector3.zero;
                        perPlayerData[ply.index].currentSlotIndex = ply.index;
                        Text relatedPlayerText = perPlayerData[ply.index].spawnedSlotSelectionIcon.GetComponentInChildren<Text>();
                        if (relatedPlayerText)
                        {
                            relatedPlayerText.text = (ply.index + 1).ToString();
                        }
                        perPlayerData[ply.index].title.text = "P" + (ply.index + 1);
                        perPlayerData[ply.index].title.gameObject.SetActive(true);
                        perPlayerData[ply.index].pressToJoin.SetActive(false);
                    }
                    ply.playerSubTypeIndex = PlayerSubType.Normal;
                    perPlayerData[ply.index].choosingState = PerPlayerData.ChoosingState.ChoosingPlayer;
                    PlayerUI.GetPlayerUI().SetControllerIconIA(ply.index, false);
                }
                else
                {
                    // The Rewired player passed in is the first one whose id maps to a slot.
                    // ChooseAllInOnce only forwards it to the colour and team menus and uses its
                    // id to hide that player's cursor.
                    ChooseAllInOnce(ply.index, ReInput.players.AllPlayers.Where(player => player.id >= 0 && player.id < PlayerNetSpawner.hardwareController.Length).FirstOrDefault());
                    PlayerUI.GetPlayerUI().SetControllerIconIA(ply.index, true);
                    perPlayerData[ply.index].choosingState = PerPlayerData.ChoosingState.ready;
                }

                SetGoodTitleColor(ply.index);
            }

            // If nobody is active and slot 0 is inactive, slot 0 is activated as P1 in
            // ChoosingPlayer so the screen opens with someone choosing. This branch spawns no
            // cursor icon for it.
            if (PlayerNetSpawner.ActiveHardwareCount <= 0 && !PlayerNetSpawner.hardwareController[0].activated)
            {
                PlayerNetSpawner.hardwareController[0].SetActive(true);
                PlayerNetSpawner.hardwareController[0].pvpData.team = 0;

                perPlayerData[0].title.text = "P" + 1;
                perPlayerData[0].CurrentlyChoosedIndex = 0;
                perPlayerData[0].currentSlotIndex = 0;
                perPlayerData[0].title.gameObject.SetActive(true);
                perPlayerData[0].pressToJoin.SetActive(false);
                perPlayerData[0].choosingState = PerPlayerData.ChoosingState.ChoosingPlayer;
            }
        }

        if (disableObjects)
        {
            foreach (var go in toDisable)
            {
                if (go)
                {
                    go.SetActive(false);
                }
            }
        }

        CheckAddAIInfo();
        // The camera is pinned to the CameraTargetEditor under the chooser scene object. Update
        // pins it again whenever the camera reports it is no longer blocked.
        SingletonNoEdit<PlayerCamera>.singleton.BlockCameraPositionTo(pvpChooserSceneObject.GetComponentInChildren<CameraTargetEditor>().transform.position, true);

        // The canvas starts fully transparent and fades to opaque over the global loading fade
        // time. loadMenu is cleared so Update handles input again after an earlier exit set it.
        canvasGroup.alpha = 0;
        MagicAnimation.CrossFadeAlphaCanvasGroup(this, canvasGroup, 1f, GlobalGameParam.singleton.loadingFadeTime);
        loadMenu = false;
    }

    /// <summary>
    /// Returns the cursor sprite for PS4, Switch or Xbox One, and the default sprite for any other
    /// RuntimePlatform, such as desktop players or the editor.
    /// </summary>
    private Sprite GetSlotSelectionSpriteForCurrentPlatform()
    {
        switch (Application.platform)
        {
            case RuntimePlatform.PS4:
                return slotSelectionSpritePS4; 
            case RuntimePlatform.Switch:
                return slotSelectionSpriteSwitch;
            case RuntimePlatform.XboxOne:
                return slotSelectionSpriteXbox;
            default:
                return slotSelectionSpriteDefault;
        }
    }

    /// <summary>
    /// Counts selectable characters through RunAfter, a hundredth of a second after Start rather
    /// than at once. Until then playersSize keeps its default of 4.
    /// </summary>
    private void Start()
    {
        this.RunAfter(() =>
        {
            playersSize = PlayerNetSpawner.MyInstance.currentPlayersPrefabs.Where(prefabPlay => !prefabPlay.blocked).Count();
        }, 0.01f);
    }

    /// <summary>
    /// Undoes OnEnable. It removes both event handlers and marks the player choice as done, the
    /// same flag that gates preview refresh. It then destroys every slot cursor, clears all
    /// previews and destination, and forgets the loaded creature prefabs.
    /// </summary>
    private void OnDisable()
    {
        PhotonNetwork.OnEventCall -= OnReceiveRaiseEventPlayerChooser;
        ReInput.ControllerDisconnectedEvent -= OnControllerDisconnected;
        PlayerNetSpawner.PvP_PlayerChoiceDone = true;
        foreach (var per in perPlayerData)
        {
            if (per.spawnedSlotSelectionIcon)
            {
                MagicGameObject.Destroy(per.spawnedSlotSelectionIcon, false);
                per.spawnedSlotSelectionIcon = null;
                per.currentSlotIndex = -1;
            }
        }

        UnspawnAllPrevisualisationObjects();

        destination = null;
        CleanAllControlledPrefab();
    }

    /// <summary>
    /// Works through each frame in order: the online countdown and lobby checks; then per-player
    /// dispatch on slot state, the option menu and launch checks, unless a start, menu load, option
    /// menu or confirmation window blocks input; then preview refresh, the online ready handshake,
    /// camera pinning and the two helper prompts.
    /// </summary>
    private void Update()
    {
        if (PlayerNetSpawner.isOnline)
        {
            if (onlineTimer > 0)
            {
                onlineTimer -= Time.deltaTime;
            }
            
            // Shows whole seconds by truncation, so 12.7 displays as 12. Once the countdown passes
            // 0 it is no longer decremented, and a small negative remainder still truncates to 0.
            onlineTimerText.text = $"{(int)onlineTimer}";
            foreach (Player ply in ReInput.players.AllPlayers)
            {
                // Rewired ids that do not map to a slot in both arrays are skipped before any
                // indexing.
                if (ply.id < 0 || ply.id >= PlayerNetSpawner.hardwareController.Length || ply.id >= perPlayerData.Length)
                {
                    continue;
                }
                // Only slots played on this machine are forced ready or shown the not-joinable
                // message. Remote slots get their state from network events.
                if (PlayerNetSpawner.hardwareController[ply.id].activated && PlayerNetSpawner.hardwareController[ply.id].isLocalClient)
                {
                    // When the countdown expires, a local slot with no character or creature
                    // picked gets index 0. A slot that is not yet ready has its skin reset to 0
                    // and previewed before it is declared ready.
                    if(onlineTimer <= 0 && !readyTimerDone)
                    {
                        onlineTimer = 0;
                        if (perPlayerData[ply.id].CurrentlyChoosedIndex < 0)
                        {
                            perPlayerData[ply.id].CurrentlyChoosedIndex = 0;
                        }
                        if (perPlayerData[ply.id].CurrentlyChoosedControlledIndex < 0)
                        {
                            perPlayerData[ply.id].CurrentlyChoosedControlledIndex = 0;
                        }
                        if (perPlayerData[ply.id].choosingState != PerPlayerData.ChoosingState.ready)
                        {
                            PlayerNetSpawner.hardwareController[ply.id].pvpData.skinId = 0;
                            ChangeSkin(ply.id, PlayerNetSpawner.hardwareController[ply.id].pvpData.skinId);
                        }
                        int[] tab = { ply.id, 4 };
                        // The timer forces a ready broadcast with state 4. It runs once per enable
                        // for each local Rewired player, because readyTimerDone latches after the
                        // loop.
                        PhotonNetwork.RaiseEvent(7, tab, true, null);
                        // An open exit confirmation is closed by cancelling it before the slot is
                        // declared ready.
                        if (confirmWndComp != null)
                        {
                            confirmWndComp.CancelButtonDown();
                        }
                        SetPlayerReady(ply.id);
                    }

                    // When at most one active controller remains, any pending exit confirmation is
                    // cancelled, and a message window offers the way back to the previous menu.
                    // The IsWindowActive check keeps the window from being opened again on later
                    // frames.
                    if (PlayerNetSpawner.ActiveHardwareCount <= 1 && !OnlineWindowUI.IsWindowActive())
                    {
                        if (waitConfirmation)
                        {
                            confirmWndComp.CancelButtonDown();
                        }
                        
                        OnlineWindowUI.ShowMessageWindow(PlatformManager.Current.notJoinableMessage, () => { GoBackOldMenu(); }, string.Empty,
                        string.Empty);
                    }
                }
                // For every active slot, local or remote, the owner's onlineUserID is looked up
                // among the Photon room's players. A slot whose owner is no longer in the room is
                // kicked.
                if (PlayerNetSpawner.hardwareController[ply.id].activated)
                {
                    var playerInLobby = false;

                    foreach (var photonPlayer in PhotonNetwork.playerList)
                    {
                        if (photonPlayer.UserId == PlayerNetSpawner.hardwareController[ply.id].onlineUserID)
                        {
                            playerInLobby = true;
                        }
                    }

                    if (!playerInLobby)
                    {
                        CompleteKickPlayer(ply.id);
                    }
                }
            }

            // Set after the loop, so every local player gets the forced ready in the same frame
            // before the latch closes.
            if (onlineTimer <= 0)
            {
                readyTimerDone = true;
            }
        }
        // While a start or menu load is under way, the option menu is open or a confirmation is
        // pending, input is ignored but previews keep following the hardware controllers.
        if (gameStarted || loadMenu || pvpMenu.IsPvpOptionMenuActive() || waitConfirmation)
        {
            if (!PlayerNetSpawner.PvP_PlayerChoiceDone && previsualisationPlayers)
            {
                RefreshPrevisualisation();
            }
            return;
        }

        timeSinceActive += Time.unscaledDeltaTime;

        // Offline, a player id indexes both that player's slot data and its hardware controller.
        // The slot it acts on is chosen further down.
        foreach (Player ply in ReInput.players.AllPlayers)
        {
            if (ply.id < 0 || ply.id >= PlayerNetSpawner.hardwareController.Length)
            {
                continue;
            }

            // Handles ids that have no live human slot: inactive controllers, CPU-controlled ids
            // and slots still Empty. An inactive controller whose slot is not Empty is kicked,
            // which clears its UI.
            if (!PlayerNetSpawner.hardwareController[ply.id].activated || PlayerNetSpawner.hardwareController[ply.id].isAI ||
                perPlayerData[ply.id].choosingState == PerPlayerData.ChoosingState.Empty)
            {
                if (!PlayerNetSpawner.hardwareController[ply.id].activated &&
                    perPlayerData[ply.id].choosingState != PerPlayerData.ChoosingState.Empty)
                {
                    CompleteKickPlayer(ply.id);
                }

                // Offline, any of these buttons on an unjoined joystick joins that player.
                // Keyboard and mouse input cannot join, because only Joystick as the last active
                // controller type passes.
                if (!PlayerNetSpawner.isOnline)
                {
                    //Look if one unconnected controller has pressed Btn => spawn this player
                    if (ply.GetButtonDown("Start") || ply.GetButtonDown("MenuValidate") || ply.GetButtonDown("MenuCancel") ||
                        ply.GetButtonDown("Attack") || ply.GetButtonDown("Heavy Attack") || ply.GetButtonDown("Change Player") || ply.GetButtonDown("Dash Right"))
                    {
                        ControllerType lastController = InputVisual.GetLastActiveControllerType(ply);
                        if (lastController == ControllerType.Joystick)
                        {
                            int plyIndex = ply.id;

                            // Any cursor parked on the joining player's own slot moves to the next
                            // slot no cursor points at, so the newcomer can take its slot.
                            // CompleteKickPlayer then clears whatever held that slot, such as a
                            // CPU.
                            foreach (var per in perPlayerData)
                            {
                                if (per.currentSlotIndex == plyIndex)
                                {
                                    var newSlot = FindNextSlotIndexWithNoRealPlayer(per.currentSlotIndex);
                                    if (newSlot != -1)
                                    {
                                        per.spawnedSlotSelectionIcon.transform.parent = perPlayerData[newSlot].slotPosition;
                                        per.spawnedSlotSelectionIcon.transform.localPosition = Vector3.zero;
                                        per.currentSlotIndex = newSlot;
                                    }
                                }
                            }

                            CompleteKickPlayer(plyIndex);
                            PlayerNetSpawner.hardwareController[plyIndex].playerSubTypeIndex = PlayerSubType.Normal;
                            PlayerNetSpawner.hardwareController[plyIndex].SetActive(true);
                            PlayerNetSpawner.hardwareController[plyIndex].pvpData.team = plyIndex;
                            // The default character follows the id. With playersSize 4, ids 0 to 3
                            // get characters 0 to 3, and id 5 would get 1.
                            perPlayerData[plyIndex].CurrentlyChoosedIndex = plyIndex % playersSize;
                            PlayerNetSpawner.hardwareController[plyIndex].playerprefabIndex = perPlayerData[plyIndex].CurrentlyChoosedIndex;
                            PlayerNetSpawner.hardwareController[plyIndex].pvpData.skinId = 0;
                            PlayerNetSpawner.CheckSkinIdAllPlayers(PlayerNetSpawner.hardwareController[plyIndex], SkinChangeException.OnlyThisOne);
                            PlayerUI.GetPlayerUI().SetControllerIconIA(PlayerNetSpawner.hardwareController[plyIndex].index, false);
                            PlayerNetSpawner.hardwareController[plyIndex].isAI = false;

                            perPlayerData[plyIndex].title.text = "P" + (plyIndex + 1);
                            perPlayerData[plyIndex].title.gameObject.SetActive(true);
                            perPlayerData[plyIndex].pressToJoin.SetActive(false);

                            SetGoodTitleColor(plyIndex);

                            perPlayerData[plyIndex].choosingState = PerPlayerData.ChoosingState.ChoosingPlayer;

                            // Any old cursor is replaced by a fresh one on the player's own slot,
                            // labelled with the 1-based player number.
                            if (slotSelectionIconPrefab)
                            {
                                if (perPlayerData[plyIndex].spawnedSlotSelectionIcon)
                                {
                                    MagicGameObject.Destroy(perPlayerData[plyIndex].spawnedSlotSelectionIcon, false);
                                    perPlayerData[plyIndex].spawnedSlotSelectionIcon = null;
                                    perPlayerData[plyIndex].currentSlotIndex = -1;
                                }
                                perPlayerData[plyIndex].spawnedSlotSelectionIcon = Instantiate(slotSelectionIconPrefab, perPlayerData[plyIndex].slotPosition);
                                perPlayerData[plyIndex].spawnedSlotSelectionIcon.transform.localPosition = Vector3.zero;
                                perPlayerData[plyIndex].currentSlotIndex = plyIndex;
                                Text relatedPlayerText = perPlayerData[plyIndex].spawnedSlotSelectionIcon.GetComponentInChildren<Text>();
                                if (relatedPlayerText)
                                {
                                    relatedPlayerText.text = (plyIndex + 1).ToString();
                                }
                            }

                            CheckAddAIInfo();
                            MasterAudio.FireCustomEvent(validationSound, transform);
                        }
                    }
                    else if (perPlayerData[ply.id].choosingState == PerPlayerData.ChoosingState.Empty)
                    {
                        // Offline, an Empty slot belonging to an idle id keeps showing the join
                        // prompt instead of its title.
                        perPlayerData[ply.id].pressToJoin.SetActive(true);
                        perPlayerData[ply.id].title.gameObject.SetActive(false);
                    }
                }
            }
            else
            {
                // Offline, the state machine that runs is the one for the slot the cursor points
                // at, not the player's own slot. Online there is no cursor and the id is used
                // directly.
                var index = perPlayerData[ply.id].currentSlotIndex;

                if (PlayerNetSpawner.isOnline)
                {
                    index = ply.id;
                }

                switch (perPlayerData[index].choosingState)
                {
                    case PerPlayerData.ChoosingState.Empty:
                        EmptySlotBehavior(index, ply);
                        break;
                    case PerPlayerData.ChoosingState.ChoosingPlayer:
                        ChoosingPlayerBehavior(index, ply);
                        break;
                    case PerPlayerData.ChoosingState.ChoosingColor:
                        ChoosingColorBehavior(index, ply);
                        break;
                    case PerPlayerData.ChoosingState.ChoosingTeam:
                        ChoosingTeamBehavior(index, ply);
                        break;
                    case PerPlayerData.ChoosingState.ready:
                        ReadyBehavior(index, ply);
                        break;
                    case PerPlayerData.ChoosingState.ChoosingControlled:
                        ChoosingControlledBehavior(index, ply);
                        break;
                }
            }

            // Offline with PvP options enabled, Select opens the option menu, which then blocks
            // input through IsPvpOptionMenuActive. Otherwise the option icon is hidden.
            if (GlobalGameParam.singleton.pvpOptions && !PlayerNetSpawner.isOnline)
            {
                if (!PlayerNetSpawner.isOnline && ply.GetButtonDown("Select") && GlobalGameParam.singleton.pvpOptions)
                {
                    MasterAudio.FireCustomEventOnMasterAudio(GlobalGameParam.singleton.menu_validateMediumSoundEvent);
                    pvpMenu.ActivatePvpOptionMenu(canvasGroup, SingletonMagic<GlobalGameplayManager>.singleton.GetCurrentGameMode(), true);
                }
            }
            else
            {
                if (pvpOptionIcon)
                {
                    pvpOptionIcon.SetActive(false);
                }
            }

            //============

            //check if lauch is ok
            if (!PlayerNetSpawner.isOnline &&
                PlayerNetSpawner.ActiveHardwareCount > 1 &&
                AtLeastTwoTeam()&&
                AllReadyOrEmpty()
            )
            {
                // Launch is possible when play is offline, more than one controller is active,
                // ready slots span at least two distinct teams, and every slot is ready or Empty.
                // The first such frame opens the start panel, fades the portraits out and returns
                // early, skipping the rest of Update once. Later frames hide the team hint and
                // start the match when Start is pressed.
                if ((readyObject.gameObject) && !readyPanelOpen)
                {
                    readyPanelOpen = true;
                    readyObject.gameObject.SetActive(true);
                    readyObject.Play("Open");
                    if (portraitFadeCoroutine != null)
                    {
                        StopCoroutine(portraitFadeCoroutine);
                    }
                    portraitFadeCoroutine = MagicAnimation.CrossFadeAlphaCanvasGroup(this, portraitObject, 0f, 0.1f);
                    return;
                }
                else
                {
                    teamInfoObject.SetActive(false);
                    if (ply.GetButtonDown("Start"))
                    {
                        StartGame();
                        gameStarted = true;
                        MasterAudio.FireCustomEvent(startGameSound, transform);
                        return;
                    }
                }
            }
            else if (!PlayerNetSpawner.isOnline &&
                     PlayerNetSpawner.ActiveHardwareCount > 1 &&
                     !AtLeastTwoTeam() &&
                     AllReadyOrEmpty()
            )
            {
                // Every slot is ready, but all ready slots share one team. The team hint is shown,
                // and an open start panel is closed with the portraits faded back in.
                teamInfoObject.SetActive(true);
                if (readyPanelOpen)
                {
                    // Checking the current animator state keeps Close from being replayed while it
                    // is already running.
                    if (!readyObject.GetCurrentAnimatorStateInfo(0).IsName("Close"))
                    {
                        readyObject.Play("Close");
                        readyPanelOpen = false;
                        if (portraitFadeCoroutine != null)
                        {
                            StopCoroutine(portraitFadeCoroutine);
                        }
                        portraitFadeCoroutine = MagicAnimation.CrossFadeAlphaCanvasGroup(this, portraitObject, 1f, 0.1f);
                    }
                }
            }
            else
            {
                // Not ready to launch: the panel closes if it is open and the team hint is hidden.
                if (readyPanelOpen)
                {
                    if (!readyObject.GetCurrentAnimatorStateInfo(0).IsName("Close"))
                    {
                        readyObject.Play("Close");
                        readyPanelOpen = false;
                        if (portraitFadeCoroutine != null)
                        {
                            StopCoroutine(portraitFadeCoroutine);
                        }
                        portraitFadeCoroutine = MagicAnimation.CrossFadeAlphaCanvasGroup(this, portraitObject, 1f, 0.1f);
                    }
                }
                teamInfoObject.SetActive(false);
            }
        }

        // Previews follow character changes every frame until OnDisable marks the choice as done.
        if (!PlayerNetSpawner.PvP_PlayerChoiceDone && previsualisationPlayers)
        {
            RefreshPrevisualisation();
        }

        // Online, this client's ready flag in its Photon custom properties becomes true only when
        // its main player is ready, plus the additional local player when HasAdditionalPlayer is
        // set (that flag is read into hasMainPlayer). The property is written only when its value
        // differs, so no network update is sent every frame.
        if (PlayerNetSpawner.isOnline)
        {
            bool hasMainPlayer = SingletonNoEdit<CustomNetworkManager>.singleton.HasAdditionalPlayer;
            int additionalPlayerIndex = SingletonNoEdit<CustomNetworkManager>.singleton.AdditionalPlayerID;
            int mainPlayerIdex = SingletonNoEdit<CustomNetworkManager>.singleton.MainPlayerID;
            bool shouldDoneMainPlayerReady = perPlayerData[mainPlayerIdex].choosingState == PerPlayerData.ChoosingState.ready;
            bool shouldDoneAdditionalPlayerReady = hasMainPlayer ? perPlayerData[additionalPlayerIndex].choosingState == PerPlayerData.ChoosingState.ready : false;
            if (shouldDoneMainPlayerReady)
            {
                if (!hasMainPlayer || shouldDoneAdditionalPlayerReady)
                {
                    if (!(bool)PhotonNetwork.player.CustomProperties[GlobalNetworkParam.instance.ready])
                    {
                        var playerCustomizableProperties = new Hashtable();
                        playerCustomizableProperties.Add(GlobalNetworkParam.instance.ready, true);
                        PhotonNetwork.SetPlayerCustomProperties(playerCustomizableProperties);
                    }
                }
                else
                {
                    if ((bool)PhotonNetwork.player.CustomProperties[GlobalNetworkParam.instance.ready])
                    {
                        var playerCustomizableProperties = new Hashtable();
                        playerCustomizableProperties.Add(GlobalNetworkParam.instance.ready, false);
                        PhotonNetwork.SetPlayerCustomProperties(playerCustomizableProperties);
                    }
                }
            }
            else
            {
                if ((bool)PhotonNetwork.player.CustomProperties[GlobalNetworkParam.instance.ready])
                {
                    var playerCustomizableProperties = new Hashtable();
                    playerCustomizableProperties.Add(GlobalNetworkParam.instance.ready, false);
                    PhotonNetwork.SetPlayerCustomProperties(playerCustomizableProperties);
                }
            }

            // The match starts once every room member reports ready and at least two members are
            // present; gameStarted keeps StartGame from running twice. For example, three members
            // with flags true, true and false leave allPlayerReady false.
            bool allPlayerReady = true;

            var playerCount = 0;

            foreach (var player in PhotonNetwork.playerList)
            {
                playerCount++;

                if (!(bool) player.CustomProperties[GlobalNetworkParam.instance.ready])
                {
                    allPlayerReady = false;
                }
            }

            if (allPlayerReady && !gameStarted && playerCount >= 2)
            {
                StartGame();
                gameStarted = true;
            }

            // The master reopens the room while it holds fewer than four members and the match has
            // not started, since StartGame closes it.
            if (PhotonNetwork.isMasterClient && playerCount < 4 && !PhotonNetwork.room.IsOpen && !gameStarted)
            {
                PhotonNetwork.room.IsOpen = true;
            }
        }

        // Pins the camera again on any frame before the match starts where something has released
        // it.
        if (!gameStarted && pvpChooserSceneObject != null && !SingletonNoEdit<PlayerCamera>.singleton.IsCameraBlocked())
        {
            SingletonNoEdit<PlayerCamera>.singleton.BlockCameraPositionTo(pvpChooserSceneObject.GetComponentInChildren<CameraTargetEditor>().transform.position, true);
        }

        CheckSlotChangeInfo();
        CheckAddAIInfo();
    }

    /// <summary>
    /// Offline, shows the slot-change hint when some active player's cursor sits on a ready or
    /// Empty slot, the two states in which ChangeSlotBehavior lets the cursor move. Online the hint
    /// stays hidden.
    /// </summary>
    private void CheckSlotChangeInfo()
    {
        if (slotChangeHelper)
        {
            bool slotHelperActive = false;
            if (!PlayerNetSpawner.isOnline)
            {
                for (int i = 0; i < ReInput.players.AllPlayers.Count; i++)
                {
                    if (ReInput.players.AllPlayers[i].id < 0 || ReInput.players.AllPlayers[i].id >= PlayerNetSpawner.hardwareController.Length)
                    {
                        continue;
                    }
                    if (PlayerNetSpawner.hardwareController[ReInput.players.AllPlayers[i].id].activated)
                    {
                        int index = perPlayerData[ReInput.players.AllPlayers[i].id].currentSlotIndex;
                        if (index != -1)
                        {
                            if (perPlayerData[index].choosingState == PerPlayerData.ChoosingState.ready || perPlayerData[index].choosingState == PerPlayerData.ChoosingState.Empty)
                            {
                                slotHelperActive = true;
                                break;
                            }
                        }
                    }
                }
            }

            slotChangeHelper.SetActive(slotHelperActive);
        }
    }

    /// <summary>
    /// Shows the add-CPU prompt when a ready slot's cursor points at a ready or Empty slot and
    /// FindFirstEmptySlotIndex still finds an Empty slot. Those are the same states in which
    /// ReadyBehavior and EmptySlotBehavior accept Heavy Attack. Online, the select hint switches to
    /// selectTerm.
    /// </summary>
    private void CheckAddAIInfo()
    {
        if (PlayerNetSpawner.isOnline)
        {
            selectHelpherLocalize.Term = selectTerm;
        }
        bool aiCanBeAdded = perPlayerData.AnyCustom((PerPlayerData perPlay) =>
            perPlay.choosingState == PerPlayerData.ChoosingState.ready &&
            perPlay.currentSlotIndex != -1 &&
            (perPlayerData[perPlay.currentSlotIndex].choosingState == PerPlayerData.ChoosingState.Empty || perPlayerData[perPlay.currentSlotIndex].choosingState == PerPlayerData.ChoosingState.ready));

        if (aiCanBeAdded && FindFirstEmptySlotIndex() != -1)
        {
            pressToAddAi.SetActive(true);
        }
        else
        {
            pressToAddAi.SetActive(false);
        }
    }

    /// <summary>
    /// Leaves the chooser. Hardware controllers are reset at once, but slot data is wiped only
    /// after one fade duration. The level selector follows when a destination was set, and the main
    /// menu otherwise.
    /// </summary>
    public void GoBackOldMenu()
    {
        PlayerNetSpawner.InitHardwareController(true);
        this.RunAfter(() => { ResetPlayerData(); }, GlobalGameParam.singleton.loadingFadeTime);
        if (destination != null)
        {
            GoBackToLevelSelector();
        }
        else
        {
            GoBackToMainMenu();
        }
    }

    /// <summary>
    /// Fades the screen and canvas out and sets loadMenu so Update stops handling input. It then
    /// asks ScenesLoader for the main menu and deactivates the chooser after the fade.
    /// </summary>
    private void GoBackToMainMenu()
    {
        if (fade)
        {
            fade.Play("FadeOutMenu");
        }

        MagicAnimation.CrossFadeAlphaCanvasGroup(this, canvasGroup, 0f, GlobalGameParam.singleton.loadingFadeTime);
        SingletonNoEdit<PlayerCamera>.singleton.FadeOutThenInCamera(false);
        loadMenu = true;
        ScenesLoader.ReturnToMainMenu();
        this.RunAfter(() => { pvpMenu.Activate_PVP_PlayerChooser(false); }, GlobalGameParam.singleton.loadingFadeTime);
    }

    /// <summary>
    /// Fades out and, after twice the fade time, hands over to RemoveMenu, which picks the next
    /// menu.
    /// </summary>
    private void GoBackToLevelSelector()
    {
        if (fade)
        {
            fade.Play("FadeOutMenu");
        }

        MagicAnimation.CrossFadeAlphaCanvasGroup(this, canvasGroup, 0f, GlobalGameParam.singleton.loadingFadeTime);
        loadMenu = true;
        SingletonNoEdit<PlayerCamera>.singleton.FadeInCamera();
        this.RunAfter(RemoveMenu, GlobalGameParam.singleton.loadingFadeTime * 2);
    }

    /// <summary>
    /// Online, the room is left, along with the platform party if the platform layer has started,
    /// and the online lobby is shown. Offline, the map chooser returns. The camera is reset and
    /// faded back in afterwards.
    /// </summary>
    private void RemoveMenu()
    {
        pvpMenu.Activate_PVP_PlayerChooser(false);
        SingletonNoEdit<PlayerCamera>.singleton.StopFadeInCamera();
        SingletonNoEdit<PlayerCamera>.singleton.InitializeCamera(null);
        if (PlayerNetSpawner.isOnline)
        {
            PhotonNetwork.LeaveRoom();
            if (PlatformManager.Current.IsStartOK()) {
                PlatformManager.Current.LeaveParty();
            }
            pvpMenu.Activate_PVP_LevelModeChoose(Pvp_Menu.PVPmenuType.OnlineLobby);
        }
        else
        {
            pvpMenu.Activate_PVP_LevelModeChoose(Pvp_Menu.PVPmenuType.MapChoose);
        }

        SingletonNoEdit<PlayerCamera>.singleton.FadeOutCamera();
    }

    /// <summary>
    /// Exits at once without fades, resetting controllers and slot data in the same frame. Offline
    /// it returns to the local-or-online menu, not the map chooser that RemoveMenu uses.
    /// </summary>
    public void ForceCloseMenu()
    {
        PlayerNetSpawner.InitHardwareController(true);
        ResetPlayerData();
        if (PlayerNetSpawner.isOnline)
        {
            PhotonNetwork.LeaveRoom();
            if (PlatformManager.Current.IsStartOK()) {
                PlatformManager.Current.LeaveParty();
            }
            pvpMenu.Activate_PVP_LevelModeChoose(Pvp_Menu.PVPmenuType.OnlineLobby);
        }
        else
        {
            pvpMenu.Activate_PVP_LevelModeChoose(Pvp_Menu.PVPmenuType.LocalOrOnline);
        }

        pvpMenu.Activate_PVP_PlayerChooser(false);
        SingletonNoEdit<PlayerCamera>.singleton.InitializeCamera(null);
    }

    /// <summary>
    /// Counts distinct team ids among active controllers whose slot is ready. Ready slots on teams
    /// 0, 0 and 1 give 2 and pass. Two ready slots both on team 2 give 1 and fail, whatever the
    /// unready slots hold.
    /// </summary>
    private bool AtLeastTwoTeam()
    {
        return PlayerNetSpawner.ActiveHardwareController.Where(hard =>
            perPlayerData[hard.index].choosingState == PerPlayerData.ChoosingState.ready).Select(hard => hard.pvpData.team).Distinct().Count() > 1;
    }

    /// <summary>
    /// Any slot in ChoosingPlayer, ChoosingControlled, ChoosingColor or ChoosingTeam blocks the
    /// launch.
    /// </summary>
    private bool AllReadyOrEmpty()
    {
        return perPlayerData.All((PerPlayerData perPlay) => perPlay.choosingState == PerPlayerData.ChoosingState.ready || perPlay.choosingState == PerPlayerData.ChoosingState.Empty);
    }

    /// <summary>
    /// Begins the start sequence only. Online, it flags spawning for the next scene and, on the
    /// master, closes the room. It then shows the begin-fight UI and plays the VS animation;
    /// loading the map is left to EffectiveStartGame.
    /// </summary>
    public void StartGame()
    {
        if (PlayerNetSpawner.isOnline)
        {
            CustomNetworkManager._needSpawnOnNextScene = true;
            if (PhotonNetwork.inRoom && PhotonNetwork.isMasterClient)
            {
                PhotonNetwork.room.IsOpen = false;
            }
        }
        pvpMenu.DisplayBeginFight(false);
        if (VsAnimObject)
        {
            VsAnimObject.gameObject.SetActive(true);
            VsAnimObject.Play("Begin");
        }
    }

    /// <summary>
    /// Switches to gameplay in one of two ways. With a destination set, in a game started from the
    /// build scene, the creature bundles are registered, the map is loaded, and the game mode is
    /// initialized after all scenes load. Otherwise the current scene is kept: timer text meshes
    /// are collected, the countdown starts, and EffectiveStartGameEditor runs after two fade
    /// durations.
    /// </summary>
    public void EffectiveStartGame()
    {
        if (fade)
        {
            fade.Play("FadeOutMenu");
        }
        
        MagicAnimation.CrossFadeAlphaCanvasGroup(this, canvasGroup, 0f, GlobalGameParam.singleton.loadingFadeTime);

        if (destination != null && ScenesLoader.GameFromBuildScene)
        {
            if (fade)
            {
                fade.Play("FadeOutMenu");
            }

            loadMenu = true;
            // Runs before LoadCurrentPvPMap and fills ScenesLoader.ControlledEnemiesToLoad with
            // the creatures picked on this screen.
            GetAllControllableToLoad();
            MagicDebug.DebugLogError("LoadCurrentPvPMap");

            pvpMenu.LoadCurrentPvPMap(destination);

            SingletonNoEdit<ScenesLoader>.singleton.toDoAtNextAllScenesLoaded.Add(() =>
            {
                OnLoadPvPScene();
            });
        }
        else
        {
            // Every object tagged PvpTimerHolder that carries a TextMesh becomes an extra match
            // timer display. Tagged objects without one are dropped.
            PlayerUI.GetPlayerUI().additionnalPvpTimerHolder = GameObject.FindGameObjectsWithTag("PvpTimerHolder")
                .Select(obj => obj.GetComponent<TextMesh>()).Where(obj => obj != null).ToList();
            SingletonNoEdit<PlayerCamera>.singleton.FadeOutThenInCamera(false);
            this.RunAfter(EffectiveStartGameEditor, GlobalGameParam.singleton.loadingFadeTime * 2);
            SingletonNoEdit<PvpSystem>.singleton.countdowCoroutine = SingletonNoEdit<PvpSystem>.singleton.StartCoroutine(SingletonNoEdit<PvpSystem>.singleton.CountdownCoroutine());
            pvpMenu.ExitEditorMenu();
        }
        UnrulyAnalytics.OnPvpMatchStart();
    }

    private void OnLoadPvPScene()
    {
        SingletonMagic<GlobalGameplayManager>.singleton.InitGameMode();
    }


    /// <summary>
    /// Closes the chooser, moves the camera to the spawn position, refreshes the player UI and
    /// initializes the game mode.
    /// </summary>
    private void EffectiveStartGameEditor()
    {
        pvpMenu.Activate_PVP_PlayerChooser(false);
        SingletonNoEdit<PlayerCamera>.singleton.InitializeCamera(null);
        PlayerNetSpawner.MoveCameraToGoodPlace(PlayerNetSpawner.MyInstance.GetCameraSpawnPositionAndAddBlend());
        PlayerUI.GetPlayerUI().PlayerUIUpdate(true, true);
        SingletonMagic<GlobalGameplayManager>.singleton.InitGameMode();
    }

    public void ResetPlayerData()
    {
        foreach (var per in perPlayerData)
        {
            per.Reset();
        }
    }

    //=======================
    //AI SELECTION
    //=======================

    public void ChooseAllInOnce(int dataIndex, Rewired.Player player)
    {
        // Takes a slot through every step without input, as OnEnable does for CPU slots. It places
        // the cursor on the stored character and adds the creature icon, then opens and closes the
        // colour and team menus in turn. EndChooseTeam finally sets the slot to ready.
        if (perPlayerData[dataIndex].teamBackgroundImage)
        {
            perPlayerData[dataIndex].teamBackgroundImage.gameObject.SetActive(true);
        }
        if (!perPlayerData[dataIndex].spawnedPlayerSelection)
        {
            // The cursor prefab is spawned unparented and the visual goes under its child number
            // dataIndex, so the prefab needs a child for each slot; slot 3 needs four children.
            perPlayerData[dataIndex].spawnedPlayerSelection = Instantiate(playerSelectionPrefab);
            var playerSelectionVisual = Instantiate(playerSelectionVisualPrefab, perPlayerData[dataIndex].spawnedPlayerSelection.transform.GetChild(dataIndex));
            playerSelectionVisual.transform.localPosition = Vector3.zero;
            playerSelectionVisual.transform.localRotation = Quaternion.identity;
            playerSelectionVisual.transform.localScale = Vector3.one;
            perPlayerData[dataIndex].spawnedPlayerSelectionAnimator = perPlayerData[dataIndex].spawnedPlayerSelection.GetComponentInChildren<Animator>();
            InitPlayerSelectionIcon(dataIndex, perPlayerData[dataIndex].spawnedPlayerSelection);
        }

        // The character comes from the hardware controller, as set by AddNewAIOnSlot or kept from
        // an earlier visit.
        perPlayerData[dataIndex].CurrentlyChoosedIndex = PlayerNetSpawner.hardwareController[dataIndex].playerprefabIndex;

        perPlayerData[dataIndex].spawnedPlayerSelection.transform.SetParent(allPossiblePlayers[perPlayerData[dataIndex].CurrentlyChoosedIndex].iconPos);
        perPlayerData[dataIndex].spawnedPlayerSelection.transform.localPosition = Vector3.zero;
        perPlayerData[dataIndex].spawnedPlayerSelection.transform.localScale = Vector3.one;

        SetGoodTitleColor(dataIndex);
        SetGoodPlayerName(dataIndex);

        // ChooseControlled stores the creature name and plays the validation sound even in modes
        // without creatures. Its ChoosingControlled state is overwritten by the colour and team
        // steps below.
        ChooseControlled(dataIndex, player);

        if (!perPlayerData[dataIndex].spawnedControlledIcon) 
        {
            perPlayerData[dataIndex].spawnedControlledIcon = Instantiate(selectedControlledIconPrefab, perPlayerData[dataIndex].ControlledIconPosition);
        }
        else
        {
            perPlayerData[dataIndex].spawnedControlledIcon.transform.SetParent(perPlayerData[dataIndex].ControlledIconPosition);
        }
        
        perPlayerData[dataIndex].spawnedControlledIcon.transform.localPosition = Vector3.zero;
        perPlayerData[dataIndex].spawnedControlledIcon.transform.localScale = Vector3.one;
  
        Image image = perPlayerData[dataIndex].spawnedControlledIcon.GetComponent<Image>();
        image.sprite = allPossibleControlled[perPlayerData[dataIndex].CurrentlyChoosedControlledIndex].controlledAssetSprite;
  
        SetGoodTitleColor(dataIndex);

        if (perPlayerData[player.id].spawnedSlotSelectionIcon)
        {
            perPlayerData[player.id].spawnedSlotSelectionIcon.SetActive(false);
        }
        if (perPlayerData[dataIndex].spawnedPlayerSelectionAnimator)
        {
            if (!perPlayerData[dataIndex].spawnedPlayerSelectionAnimator.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
            {
                perPlayerData[dataIndex].spawnedPlayerSelectionAnimator.Play("Idle");
            }
        }
        ChoosePlayerColor(dataIndex, player);
        EndChoosePlayerColor(dataIndex);
        ChooseTeam(dataIndex, player);
        EndChooseTeam(dataIndex);
        // As with the call above, the slot icon for player.id is hidden only if it exists.
        if (perPlayerData[player.id].spawnedSlotSelectionIcon)
        {
            perPlayerData[player.id].spawnedSlotSelectionIcon.SetActive(false);
        }
    }

    /// <summary>
    /// Per-frame handler while a slot picks a character. It keeps the cursor on the highlighted
    /// portrait and steps through allPossiblePlayers with the horizontal stick. Validate moves on
    /// to the creature or colour step; cancel leaves the screen or removes the slot.
    /// </summary>
    public void ChoosingPlayerBehavior(int dataIndex, Rewired.Player player)
    {
        // A -1 index is raised to 0 before UpdateCharacterSelectionIcon uses it to index
        // allPossiblePlayers.
        if (perPlayerData[dataIndex].CurrentlyChoosedIndex < 0)
        {
            perPlayerData[dataIndex].CurrentlyChoosedIndex = 0;
        }
        if (perPlayerData[dataIndex].teamBackgroundImage)
        {
            perPlayerData[dataIndex].teamBackgroundImage.gameObject.SetActive(true);
        }
        UpdateCharacterSelectionIcon(dataIndex);

        SetGoodTitleColor(dataIndex);
        SetGoodPlayerName(dataIndex);
        if (PlayerNetSpawner.isOnline && !perPlayerData[dataIndex].title.gameObject.activeSelf)
        {
            perPlayerData[dataIndex].title.gameObject.SetActive(true);
            perPlayerData[dataIndex].title.text = PlayerNetSpawner.hardwareController[dataIndex].controllerNickname;
        }
        // The stick is read only once the cooldown has run out; otherwise the cooldown counts
        // down. Each step restarts it, so holding right with moveStickCD 0.5 steps about twice a
        // second. Online, only slots owned by this machine react.
        if (!autoPlayerChoose && perPlayerData[dataIndex].MoveStickCD <= 0)
        {
            if (!PlayerNetSpawner.isOnline || PlayerNetSpawner.hardwareController[dataIndex].isLocalClient)
            {
                if (player.GetAxis("Move Horizontal") > 0.5f)
                {
                    MasterAudio.FireCustomEvent(switchPlayerSound, transform);

                    // Steps to the next portrait entry, wrapping around, and copies its prefab
                    // index and subtype into the hardware controller. Remote clients get event 3
                    // carrying slot, prefab index, chosen index, skin id and subtype, in that
                    // order.
                    PlayerIndexAndSubType nextPlayer = GetNextPlayer(new PlayerIndexAndSubType
                    {
                        index = perPlayerData[dataIndex].CurrentlyChoosedIndex,
                        subType = (int) PlayerNetSpawner.hardwareController[dataIndex].playerSubTypeIndex
                    });
                    PlayerNetSpawner.hardwareController[dataIndex].playerSubTypeIndex = (PlayerSubType) nextPlayer.subType;
                    perPlayerData[dataIndex].CurrentlyChoosedIndex = nextPlayer.index;
                    perPlayerData[dataIndex].MoveStickCD = moveStickCD;
                    PlayerNetSpawner.hardwareController[dataIndex].playerprefabIndex = nextPlayer.index;
                    PlayerNetSpawner.CheckSkinIdAllPlayers(PlayerNetSpawner.hardwareController[dataIndex], SkinChangeException.OnlyThisOne);
                    if (PlayerNetSpawner.isOnline)
                    {
                        int[] tabOnline = {dataIndex, PlayerNetSpawner.hardwareController[dataIndex].playerprefabIndex, perPlayerData[dataIndex].CurrentlyChoosedIndex, PlayerNetSpawner.hardwareController[dataIndex].pvpData.skinId, (int) PlayerNetSpawner.hardwareController[dataIndex].playerSubTypeIndex};
                        PhotonNetwork.RaiseEvent(3, tabOnline, true, null);
                    }
                    if (previsualisationPlayers)
                    {
                        ChangePrevisualisationSkin(PlayerNetSpawner.hardwareController[dataIndex]);
                    }
                }
                else if (player.GetAxis("Move Horizontal") < -0.5f)
                {
                    // Same as the right-hand case but moving to the previous entry, wrapping from
                    // the first entry to the last.
                    PlayerIndexAndSubType prevPlayer = GetPreviousPlayer(new PlayerIndexAndSubType
                    {
                        index = perPlayerData[dataIndex].CurrentlyChoosedIndex,
                        subType = (int) PlayerNetSpawner.hardwareController[dataIndex].playerSubTypeIndex
                    });

                    PlayerNetSpawner.hardwareController[dataIndex].playerSubTypeIndex = (PlayerSubType) prevPlayer.subType;
                    perPlayerData[dataIndex].CurrentlyChoosedIndex = prevPlayer.index;
                    perPlayerData[dataIndex].MoveStickCD = moveStickCD;
                    PlayerNetSpawner.hardwareController[dataIndex].playerprefabIndex = prevPlayer.index;
                    PlayerNetSpawner.CheckSkinIdAllPlayers(PlayerNetSpawner.hardwareController[dataIndex], SkinChangeException.OnlyThisOne);

                    MasterAudio.FireCustomEvent(switchPlayerSound, transform);

                    if (PlayerNetSpawner.isOnline)
                    {
                        int[] tabOnline = {dataIndex, PlayerNetSpawner.hardwareController[dataIndex].playerprefabIndex, perPlayerData[dataIndex].CurrentlyChoosedIndex, PlayerNetSpawner.hardwareController[dataIndex].pvpData.skinId, (int) PlayerNetSpawner.hardwareController[dataIndex].playerSubTypeIndex};
                        PhotonNetwork.RaiseEvent(3, tabOnline, true, null);
                    }
                    if (previsualisationPlayers)
                    {
                        ChangePrevisualisationSkin(PlayerNetSpawner.hardwareController[dataIndex]);
                    }
                }
            }
        }
        else
        {
            perPlayerData[dataIndex].MoveStickCD -= Time.unscaledDeltaTime;
        }

        // && binds tighter than ||, so autoPlayerChoose alone confirms every frame. A button
        // press, by contrast, must come from a local slot when online.
        if (autoPlayerChoose || player.GetButtonDown("MenuValidate") && (!PlayerNetSpawner.isOnline || PlayerNetSpawner.hardwareController[dataIndex].isLocalClient))
        {
            if (fxOnPlayerSelected)
            {
                Instantiate(fxOnPlayerSelected, allPossiblePlayers[perPlayerData[dataIndex].CurrentlyChoosedIndex].iconPos.position + (Vector3.forward * -0.1f), Quaternion.identity);
            }

            perPlayerData[dataIndex].playerName.transform.parent.gameObject.SetActive(false);

            // Modes that use creatures go to the creature step next; other modes open the colour
            // menu directly.
            if (SingletonMagic<GlobalGameplayManager>.singleton.GetCurrentModeData().UseControlled)
            {
                ChooseControlled(dataIndex, player);
            }
            else
            {
                ChoosePlayerColor(dataIndex, player);
                
                MasterAudio.FireCustomEvent(validationSound, transform);
            }
            
            UpdateCharacterSelectionIcon(dataIndex);
        }

        // Online, cancel opens the exit confirmation. Offline, the last human cancelling returns
        // to the previous menu; otherwise the slot is kicked, which also covers a human removing a
        // CPU slot their cursor points at.
        if (!autoPlayerChoose && player.GetButtonDown("MenuCancel") && !OnlineWindowUI.IsWindowActive())
        {
            if (!PlayerNetSpawner.isOnline || PlayerNetSpawner.hardwareController[dataIndex].isLocalClient)
            {
                if (PlayerNetSpawner.isOnline)
                {
                    ExitOnlineGameSession();
                }
                else
                {
                    if (!PlayerNetSpawner.hardwareController[dataIndex].isAI)
                    {
                        // With one human and two CPU slots active the count is 1, so the human's
                        // cancel leaves the screen rather than kicking itself.
                        var realPlayerCount = PlayerNetSpawner.ActiveHardwareController.Where(hard => hard != null && !hard.isAI).Count();
                        if (realPlayerCount <= 1)
                        {
                            GoBackOldMenu();
                            return;
                        }
                    }

                    CompleteKickPlayer(dataIndex);
                }

                MasterAudio.FireCustomEvent(unselectPlayerSound, transform);
            }
        }

        // The acting player's cursor is hidden while the slot is in a choosing state.
        // ChangeSlotBehavior shows it again once the slot is ready or Empty.
        if (perPlayerData[player.id].spawnedSlotSelectionIcon)
        {
            perPlayerData[player.id].spawnedSlotSelectionIcon.SetActive(false);
        }
    }

    /// <summary>
    /// Per-frame handler while a slot picks its creature with the vertical stick. Validate opens
    /// the colour menu; cancel returns to character choice.
    /// </summary>
    public void ChoosingControlledBehavior(int dataIndex, Rewired.Player player)
    {
        // Every frame, the arrows are shown and the creature icon is created or reparented under
        // ControlledIconPosition. The icon's sprite follows CurrentlyChoosedControlledIndex.
        if (perPlayerData[dataIndex].controlledArrowData.arrowHandler && !perPlayerData[dataIndex].controlledArrowData.arrowHandler.activeSelf)
        {
            perPlayerData[dataIndex].controlledArrowData.arrowHandler.SetActive(true);
        }

        if (!perPlayerData[dataIndex].spawnedControlledIcon) 
        {
            perPlayerData[dataIndex].spawnedControlledIcon = Instantiate(selectedControlledIconPrefab, perPlayerData[dataIndex].ControlledIconPosition);
        }
        else
        {
            perPlayerData[dataIndex].spawnedControlledIcon.transform.SetParent(perPlayerData[dataIndex].ControlledIconPosition);
        }
        
        perPlayerData[dataIndex].spawnedControlledIcon.transform.localPosition = Vector3.zero;
        perPlayerData[dataIndex].spawnedControlledIcon.transform.localScale = Vector3.one;
  
        Image image = perPlayerData[dataIndex].spawnedControlledIcon.GetComponent<Image>();
        image.sprite = allPossibleControlled[perPlayerData[dataIndex].CurrentlyChoosedControlledIndex].controlledAssetSprite;
  
        SetGoodTitleColor(dataIndex);

        if (!autoPlayerChoose && perPlayerData[dataIndex].MoveStickCD <= 0)
        {
            if (!PlayerNetSpawner.isOnline || PlayerNetSpawner.hardwareController[dataIndex].isLocalClient)
            {
                if (player.GetAxis("Move Vertical") > 0.5f)
                {
                    MasterAudio.FireCustomEvent(switchPlayerSound, transform);

                    // Up steps forward with wraparound: with three creatures, index 2 goes to 0,
                    // and down from 0 goes to 2. The new bundle name is stored at once and online
                    // event 4 sends [slot, index]. The method then returns, so validation waits
                    // for a later frame.
                    perPlayerData[dataIndex].CurrentlyChoosedControlledIndex = (perPlayerData[dataIndex].CurrentlyChoosedControlledIndex + 1) % allPossibleControlled.Length;
                    PlayerNetSpawner.hardwareController[dataIndex].pvpData.controllableName = allPossibleControlled[perPlayerData[dataIndex].CurrentlyChoosedControlledIndex].controlledAssetBundleName;

                    perPlayerData[dataIndex].MoveStickCD = moveStickCD;
                    perPlayerData[dataIndex].controlledArrowData.upArrow.Play("ArrowMovingSelection");
                    if (PlayerNetSpawner.isOnline)
                    {
                        int[] tabOnline = {dataIndex, perPlayerData[dataIndex].CurrentlyChoosedControlledIndex};
                        PhotonNetwork.RaiseEvent(4, tabOnline, true, null);
                    }
                    return;
                }
                else if (player.GetAxis("Move Vertical") < -0.5f)
                {
                    MasterAudio.FireCustomEvent(switchPlayerSound, transform);

                    perPlayerData[dataIndex].CurrentlyChoosedControlledIndex = perPlayerData[dataIndex].CurrentlyChoosedControlledIndex - 1 < 0
                        ? allPossibleControlled.Length - 1
                        : perPlayerData[dataIndex].CurrentlyChoosedControlledIndex - 1;
                    PlayerNetSpawner.hardwareController[dataIndex].pvpData.controllableName = allPossibleControlled[perPlayerData[dataIndex].CurrentlyChoosedControlledIndex].controlledAssetBundleName;

                    perPlayerData[dataIndex].MoveStickCD = moveStickCD;
                    perPlayerData[dataIndex].controlledArrowData.downArrow.Play("ArrowMovingSelection");
                    
                    if (PlayerNetSpawner.isOnline)
                    {
                        int[] tabOnline = {dataIndex, perPlayerData[dataIndex].CurrentlyChoosedControlledIndex};
                        PhotonNetwork.RaiseEvent(4, tabOnline, true, null);
                    }
                    return;
                }
            }
        }
        else
        {
            perPlayerData[dataIndex].MoveStickCD -= Time.unscaledDeltaTime;
        }

        // Validation moves on to the colour menu and returns early, skipping the cursor hiding
        // below for this frame.
        if (autoPlayerChoose || player.GetButtonDown("MenuValidate") && (!PlayerNetSpawner.isOnline || PlayerNetSpawner.hardwareController[dataIndex].isLocalClient))
        {
            if (fxOnPlayerSelected)
            {
                Instantiate(fxOnPlayerSelected, perPlayerData[dataIndex].ControlledIconPosition.position + (Vector3.forward * -0.1f), Quaternion.identity);
            }

            MasterAudio.FireCustomEvent(validationSound, transform);
            ChoosePlayerColor(dataIndex, player);
            return;
        }
        else if (!autoPlayerChoose && player.GetButtonDown("MenuCancel"))
        {
            if (!PlayerNetSpawner.isOnline || PlayerNetSpawner.hardwareController[dataIndex].isLocalClient)
            {
                GoBackFromChooseControlled(dataIndex);
                return;
            }
        }

        if (perPlayerData[player.id].spawnedSlotSelectionIcon)
        {
            perPlayerData[player.id].spawnedSlotSelectionIcon.SetActive(false);
        }
        if (perPlayerData[dataIndex].spawnedPlayerSelectionAnimator)
        {
            if (!perPlayerData[dataIndex].spawnedPlayerSelectionAnimator.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
            {
                perPlayerData[dataIndex].spawnedPlayerSelectionAnimator.Play("Idle");
            }
        }
    }

    /// <summary>
    /// Keeps a slot's character cursor under the highlighted portrait, creating it and its numbered
    /// visual on first use. It plays Flashing unless the cursor is already in that state.
    /// </summary>
    public void UpdateCharacterSelectionIcon(int dataIndex)
    {
        if (!perPlayerData[dataIndex].spawnedPlayerSelection)
        {
            perPlayerData[dataIndex].spawnedPlayerSelection = Instantiate(playerSelectionPrefab, allPossiblePlayers[perPlayerData[dataIndex].CurrentlyChoosedIndex].iconPos);
            var playerSelectionVisual = Instantiate(playerSelectionVisualPrefab, perPlayerData[dataIndex].spawnedPlayerSelection.transform.GetChild(dataIndex));
            playerSelectionVisual.transform.localPosition = Vector3.zero;
            playerSelectionVisual.transform.localRotation = Quaternion.identity;
            playerSelectionVisual.transform.localScale = Vector3.one;
            perPlayerData[dataIndex].spawnedPlayerSelectionAnimator = perPlayerData[dataIndex].spawnedPlayerSelection.GetComponentInChildren<Animator>();
            InitPlayerSelectionIcon(dataIndex, perPlayerData[dataIndex].spawnedPlayerSelection);
        }
        else
        {
            perPlayerData[dataIndex].spawnedPlayerSelection.transform.SetParent(allPossiblePlayers[perPlayerData[dataIndex].CurrentlyChoosedIndex].iconPos);
        }
        
        perPlayerData[dataIndex].spawnedPlayerSelection.transform.localPosition = Vector3.zero;
        perPlayerData[dataIndex].spawnedPlayerSelection.transform.localScale = Vector3.one;

        if (!perPlayerData[dataIndex].spawnedPlayerSelectionAnimator.GetCurrentAnimatorStateInfo(0).IsName("Flashing"))
        {
            perPlayerData[dataIndex].spawnedPlayerSelectionAnimator.Play("Flashing");
        }            
    }

    /// <summary>
    /// Brings every active slot in line with whether the current mode uses creatures. With
    /// creatures, a slot past the character step that lacks a creature icon gets one. Without them,
    /// a slot in ChoosingControlled falls back to ChoosingPlayer and loses its creature icon and
    /// arrows.
    /// </summary>
    public void UpdateUIToNewRules()
    {
        foreach (HardwareControllerAndInfo ply in PlayerNetSpawner.ActiveHardwareController)
        {
            var plyIndex = ply.index;

            if (SingletonMagic<GlobalGameplayManager>.singleton.GetCurrentModeData().UseControlled)
            {
                if (perPlayerData[plyIndex].choosingState != PerPlayerData.ChoosingState.ChoosingPlayer && !perPlayerData[plyIndex].spawnedControlledIcon)
                {
                    // Only the id of the first Rewired player that maps to a slot is used, and
                    // only to hide that player's cursor.
                    Player plyReinput = ReInput.players.AllPlayers.Where(player => player.id >= 0 && player.id < PlayerNetSpawner.hardwareController.Length).FirstOrDefault();

                    perPlayerData[plyIndex].spawnedControlledIcon = Instantiate(selectedControlledIconPrefab, perPlayerData[plyIndex].ControlledIconPosition);
                    perPlayerData[plyIndex].spawnedControlledIcon.transform.localPosition = Vector3.zero;
                    perPlayerData[plyIndex].spawnedControlledIcon.transform.localScale = Vector3.one;
              
                    Image image = perPlayerData[plyIndex].spawnedControlledIcon.GetComponent<Image>();
                    image.sprite = allPossibleControlled[perPlayerData[plyIndex].CurrentlyChoosedControlledIndex].controlledAssetSprite;
              
                    SetGoodTitleColor(plyIndex);

                    if (perPlayerData[plyReinput.id].spawnedSlotSelectionIcon)
                    {
                        perPlayerData[plyReinput.id].spawnedSlotSelectionIcon.SetActive(false);
                    }
                    if (perPlayerData[plyIndex].spawnedPlayerSelectionAnimator)
                    {
                        if (!perPlayerData[plyIndex].spawnedPlayerSelectionAnimator.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
                        {
                            perPlayerData[plyIndex].spawnedPlayerSelectionAnimator.Play("Idle");
                        }
                    }
                }
            }
            else
            {
                if (perPlayerData[plyIndex].choosingState == PerPlayerData.ChoosingState.ChoosingControlled)
                {
                    perPlayerData[plyIndex].choosingState = PerPlayerData.ChoosingState.ChoosingPlayer;
                }

                if (perPlayerData[plyIndex].spawnedControlledIcon)
                {
                    MagicGameObject.Destroy(perPlayerData[plyIndex].spawnedControlledIcon, false);
                    perPlayerData[plyIndex].spawnedControlledIcon = null;
                }

                if (perPlayerData[plyIndex].controlledArrowData.arrowHandler)
                {
                    perPlayerData[plyIndex].controlledArrowData.arrowHandler.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// While the colour menu is up, this handler reacts only to validate and cancel. Validate
    /// commits through EndChoosePlayerColor, which offline leads to the team menu; cancel goes back
    /// a step. Both cursor animators are held in Idle.
    /// </summary>
    public void ChoosingColorBehavior(int dataIndex, Rewired.Player player)
    {
        if (autoPlayerChoose || player.GetButtonDown("MenuValidate") && (!PlayerNetSpawner.isOnline || PlayerNetSpawner.hardwareController[dataIndex].isLocalClient))
        {
            EndChoosePlayerColor(dataIndex, player);
        }

        if (!autoPlayerChoose && player.GetButtonDown("MenuCancel"))
        {
            if (!PlayerNetSpawner.isOnline || PlayerNetSpawner.hardwareController[dataIndex].isLocalClient)
            {
                GoBackFromChoosePlayerColor(dataIndex);
            }
        }

        if (perPlayerData[player.id].spawnedSlotSelectionIcon)
        {
            perPlayerData[player.id].spawnedSlotSelectionIcon.SetActive(false);
        }
        if (perPlayerData[dataIndex].spawnedPlayerSelectionAnimator)
        {
            if (!perPlayerData[dataIndex].spawnedPlayerSelectionAnimator.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
            {
                perPlayerData[dataIndex].spawnedPlayerSelectionAnimator.Play("Idle");
            }
        }
        if (perPlayerData[dataIndex].spawnedControlledSelectionAnimator)
        {
            if (!perPlayerData[dataIndex].spawnedControlledSelectionAnimator.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
            {
                perPlayerData[dataIndex].spawnedControlledSelectionAnimator.Play("Idle");
            }
        }
    }

    /// <summary>
    /// Validate finishes the team step and marks the slot ready. Cancel destroys the team menu
    /// without finishing and reopens the colour menu.
    /// </summary>
    public void ChoosingTeamBehavior(int dataIndex, Rewired.Player player)
    {
        if (autoPlayerChoose || player.GetButtonDown("MenuValidate") && (!PlayerNetSpawner.isOnline || PlayerNetSpawner.hardwareController[dataIndex].isLocalClient))
        {
            EndChooseTeam(dataIndex);
        }

        if (player.GetButtonDown("MenuCancel"))
        {
            if (!PlayerNetSpawner.isOnline || PlayerNetSpawner.hardwareController[dataIndex].isLocalClient)
            {
                MasterAudio.FireCustomEvent(unselectPlayerSound, transform);

                EndChooseTeam(dataIndex, false);
                ChoosePlayerColor(dataIndex, player);
            }
        }

        perPlayerData[player.id].spawnedSlotSelectionIcon.SetActive(false);

        //fix animator ui
        if (perPlayerData[dataIndex].spawnedPlayerSelectionAnimator)
        {
            if (!perPlayerData[dataIndex].spawnedPlayerSelectionAnimator.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
            {
                perPlayerData[dataIndex].spawnedPlayerSelectionAnimator.Play("Idle");
            }
        }
        if (perPlayerData[dataIndex].spawnedControlledSelectionAnimator)
        {
            if (!perPlayerData[dataIndex].spawnedControlledSelectionAnimator.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
            {
                perPlayerData[dataIndex].spawnedControlledSelectionAnimator.Play("Idle");
            }
        }
    }

    /// <summary>
    /// Offline cursor movement for a player whose cursor rests on a ready or Empty slot. The cursor
    /// steps to the next or previous slot that the ExceptMe search methods accept, and it is shown
    /// again in every mode.
    /// </summary>
    public void ChangeSlotBehavior(Rewired.Player player)
    {
        if (!PlayerNetSpawner.isOnline)
        {
            // Reads the slot under the player's cursor, so currentSlotIndex must point at a real
            // slot when this runs.
            bool ready_Empty = perPlayerData[perPlayerData[player.id].currentSlotIndex].choosingState == PerPlayerData.ChoosingState.ready || perPlayerData[perPlayerData[player.id].currentSlotIndex].choosingState == PerPlayerData.ChoosingState.Empty;
            if (PlayerNetSpawner.hardwareController[player.id].activated && ready_Empty)
            {
                if (perPlayerData[player.id].MoveStickCD <= 0)
                {
                    if (player.GetAxis("Move Horizontal") > 0.5f && perPlayerData[player.id].spawnedSlotSelectionIcon)
                    {
                        int newIndex = FindNextSlotIndexWithNoRealPlayerExceptMe(perPlayerData[player.id].currentSlotIndex, player);
                        if (newIndex != -1)
                        {
                            ChangeSlotTo(player, newIndex);
                            CheckAddAIInfo();
                            MasterAudio.FireCustomEvent(switchSlotSound, transform);
                        }
                    }

                    if (player.GetAxis("Move Horizontal") < -0.5f && perPlayerData[player.id].spawnedSlotSelectionIcon)
                    {
                        int prevIndex = FindPreviouSlotIndexWithNoRealPlayerExceptMe(perPlayerData[player.id].currentSlotIndex, player);
                        if (prevIndex != -1)
                        {
                            ChangeSlotTo(player, prevIndex);
                            CheckAddAIInfo();
                            MasterAudio.FireCustomEvent(switchSlotSound, transform);
                        }
                    }
                }
                else
                {
                    perPlayerData[player.id].MoveStickCD -= Time.unscaledDeltaTime;
                }
            }
        }

        if (perPlayerData[player.id].spawnedSlotSelectionIcon)
        {
            perPlayerData[player.id].spawnedSlotSelectionIcon.SetActive(true);
        }
    }

    /// <summary>
    /// Moves the cursor icon under the target slot and restarts the stick cooldown, so the same
    /// stick push does not move it again on the next frame.
    /// </summary>
    private void ChangeSlotTo(Rewired.Player player, int newIndex)
    {
        perPlayerData[player.id].spawnedSlotSelectionIcon.transform.SetParent(perPlayerData[newIndex].slotPosition);
        perPlayerData[player.id].spawnedSlotSelectionIcon.transform.localPosition = Vector3.zero;
        perPlayerData[player.id].currentSlotIndex = newIndex;
        perPlayerData[player.id].MoveStickCD = moveStickCD;
    }

    /// <summary>
    /// Handler for a ready slot. Cancel reopens the colour menu online or the team menu offline.
    /// Offline, the cursor can move and CPUs can be added, and both cursor animators are held in
    /// Idle.
    /// </summary>
    public void ReadyBehavior(int dataIndex, Rewired.Player player)
    {
        // Cancel is refused during the first second after enable and once the online countdown has
        // forced ready.
        if (player.GetButtonDown("MenuCancel") && timeSinceActive > 1f && !readyTimerDone)
        {
            if (PlayerNetSpawner.isOnline && !readyTimerDone)
            {
                GoBackFromReady(dataIndex, player);
            }
            else
            {
                ChooseTeam(dataIndex, player);
                MasterAudio.FireCustomEvent(unselectPlayerSound, transform);

                perPlayerData[dataIndex].readyIcon.SetActive(false);
                return;
            }
        }

        if (!PlayerNetSpawner.isOnline)
        {
            ChangeSlotBehavior(player);
        }

        //fix animator ui
        if (perPlayerData[dataIndex].spawnedPlayerSelectionAnimator)
        {
            if (!perPlayerData[dataIndex].spawnedPlayerSelectionAnimator.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
            {
                perPlayerData[dataIndex].spawnedPlayerSelectionAnimator.Play("Idle");
            }
        }
        if (perPlayerData[dataIndex].spawnedControlledSelectionAnimator)
        {
            if (!perPlayerData[dataIndex].spawnedControlledSelectionAnimator.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
            {
                perPlayerData[dataIndex].spawnedControlledSelectionAnimator.Play("Idle");
            }
        }

        // Heavy Attack adds a CPU on the first Empty slot and moves this player's cursor there, so
        // this player drives that slot's ChoosingPlayer state.
        if (player.GetButtonDown("Heavy Attack") && !PlayerNetSpawner.isOnline)
        {
            int newIndex = FindFirstEmptySlotIndex();
            if (newIndex != -1)
            {
                ChangeSlotTo(player, newIndex);
                AddNewAIOnSlot(newIndex);
            }
        }
    }

    /// <summary>
    /// Runs when a human's cursor rests on an Empty slot. If that slot's controller is inactive,
    /// validate turns it into a CPU slot, while Heavy Attack adds a CPU on the first Empty slot and
    /// moves the cursor there. With neither button pressed, the join prompt stays visible.
    /// </summary>
    public void EmptySlotBehavior(int dataIndex, Rewired.Player player)
    {
        if (!PlayerNetSpawner.hardwareController[dataIndex].activated)
        {
            if (player.GetButtonDown("MenuValidate"))
            {
                AddNewAIOnSlot(dataIndex);
            }
            else if (player.GetButtonDown("Heavy Attack"))
            {
                int newIndex = FindFirstEmptySlotIndex();
                if (newIndex != -1)
                {
                    ChangeSlotTo(player, newIndex);
                    AddNewAIOnSlot(newIndex);
                }
            }
            else
            {
                perPlayerData[dataIndex].pressToJoin.SetActive(true);
                perPlayerData[dataIndex].title.gameObject.SetActive(false);
            }
        }

        ChangeSlotBehavior(player);
    }

    /// <summary>
    /// Activates a slot as a CPU on its own team, numbered by slot: slot 2 is titled CPU3 on team
    /// 2. With autoPlayerChoose the character equals the slot index and skin 1 is preset; otherwise
    /// the character is 0. The slot starts in ChoosingPlayer, driven by whichever cursor points at
    /// it.
    /// </summary>
    private void AddNewAIOnSlot(int dataIndex)
    {
        PlayerNetSpawner.hardwareController[dataIndex].playerSubTypeIndex = PlayerSubType.Normal;
        PlayerNetSpawner.hardwareController[dataIndex].SetActive(true);
        PlayerNetSpawner.hardwareController[dataIndex].pvpData.team = dataIndex;

        if (autoPlayerChoose)
        {
            perPlayerData[dataIndex].CurrentlyChoosedIndex = dataIndex;
            PlayerNetSpawner.hardwareController[dataIndex].pvpData.skinId = 1;            
        }
        else
        {
            perPlayerData[dataIndex].CurrentlyChoosedIndex = 0;
        }
        PlayerNetSpawner.hardwareController[dataIndex].playerprefabIndex = perPlayerData[dataIndex].CurrentlyChoosedIndex;
        PlayerNetSpawner.CheckSkinIdAllPlayers(PlayerNetSpawner.hardwareController[dataIndex], SkinChangeException.OnlyThisOne);
        PlayerNetSpawner.hardwareController[dataIndex].isAI = true;
        PlayerUI.GetPlayerUI().SetControllerIconIA(dataIndex, true);

        perPlayerData[dataIndex].title.text = "CPU" + (dataIndex + 1);
        perPlayerData[dataIndex].title.gameObject.SetActive(true);
        perPlayerData[dataIndex].pressToJoin.SetActive(false);
        MasterAudio.FireCustomEvent(validationSound, transform);

        perPlayerData[dataIndex].choosingState = PerPlayerData.ChoosingState.ChoosingPlayer;
    }

    /// <summary>
    /// Marks a slot ready with a sound, the ready icon and an optional effect. Online, callers
    /// broadcast the state themselves.
    /// </summary>
    private void SetPlayerReady(int dataIndex)
    {
        perPlayerData[dataIndex].choosingState = PerPlayerData.ChoosingState.ready;
        MasterAudio.FireCustomEvent(playerReadySound, transform);
        perPlayerData[dataIndex].readyIcon.SetActive(true);
        if (fxOnPlayerSelected)
        {
            Instantiate(fxOnPlayerSelected, perPlayerData[dataIndex].readyIcon.transform.position + (Vector3.forward * -0.1f), Quaternion.identity);
        }
    }

    /// <summary>
    /// Opens the colour menu for a slot; online, event 7 with value 2 announces ChoosingColor. The
    /// menu receives the character prefab's skin list and the committed skin id. If the prefab or
    /// its controller is missing, the menu is created but not initialized.
    /// </summary>
    public void ChoosePlayerColor(int playerIndex, Rewired.Player player)
    {
        if (PlayerNetSpawner.isOnline)
        {
            int[] tabOnline = {playerIndex, 2};
            PhotonNetwork.RaiseEvent(7, tabOnline, true, null);
        }

        perPlayerData[playerIndex].choosingState = PerPlayerData.ChoosingState.ChoosingColor;
        perPlayerData[playerIndex].spawnedColorSelectionMenu = Instantiate(colorSelectionPrefab, perPlayerData[playerIndex].ColorChoosePosition);
        perPlayerData[playerIndex].spawnedColorSelectionMenu.transform.localPosition = Vector3.one;
        perPlayerData[playerIndex].spawnedColorSelectionMenu.transform.localScale = Vector3.one;
        perPlayerData[playerIndex].spawnedColorSelectionMenuAnimator = perPlayerData[playerIndex].spawnedColorSelectionMenu.GetComponent<Animator>();

        if (perPlayerData[playerIndex].controlledArrowData.arrowHandler)
        {
            perPlayerData[playerIndex].controlledArrowData.arrowHandler.SetActive(false);
        }

        PvP_PlayerChooser_ColorChoose colorChoose = perPlayerData[playerIndex].spawnedColorSelectionMenu.GetComponent<PvP_PlayerChooser_ColorChoose>();

        GameObject spawnedPrefab = PlayerNetSpawner.GetPlayerTypePrefab(PlayerNetSpawner.hardwareController[playerIndex].playerprefabIndex, PlayerNetSpawner.hardwareController[playerIndex].index, ForceModeGetPlayerPrefab.Hardware);
        if (spawnedPrefab)
        {
            Custom2DController controller = spawnedPrefab.GetComponent<Custom2DController>();
            if (controller)
            {
                colorChoose.Init(playerIndex, controller.allSkinData, player, PlayerNetSpawner.hardwareController[playerIndex].playerprefabIndex, PlayerNetSpawner.hardwareController[playerIndex].pvpData.skinId, this);
            }
        }
    }

    /// <summary>
    /// Enters the creature step; online, event 7 with value 5 announces ChoosingControlled. The
    /// bundle name of the currently highlighted creature is stored right away.
    /// </summary>
    public void ChooseControlled(int playerIndex, Rewired.Player player)
    {
        if (PlayerNetSpawner.isOnline)
        {
            int[] tabOnline = {playerIndex, 5};
            PhotonNetwork.RaiseEvent(7, tabOnline, true, null);
        }

        MasterAudio.FireCustomEvent(validationSound, transform);

        perPlayerData[playerIndex].choosingState = PerPlayerData.ChoosingState.ChoosingControlled;
        PlayerNetSpawner.hardwareController[playerIndex].pvpData.controllableName = allPossibleControlled[perPlayerData[playerIndex].CurrentlyChoosedControlledIndex].controlledAssetBundleName;
    }

    /// <summary>
    /// Commits the skin shown in the preview. A locked skin plays a refusal sound and leaves the
    /// slot in ChoosingColor with its menu open. Online, an unlocked skin sends the slot straight
    /// to ready and skips the team step. Offline, a null player readies the slot; a real player
    /// moves on to the team menu.
    /// </summary>
    public void EndChoosePlayerColor(int playerIndex, Rewired.Player player = null)
    {
        // The preview data is looked up through the hardware controller's own index rather than
        // through playerIndex directly.
        int previewSkinId = perPlayerData[PlayerNetSpawner.hardwareController[playerIndex].index].previsualisationPlayerData.skinID;
        if (previewSkinId < 0)
        {
            previewSkinId = PlayerNetSpawner.hardwareController[playerIndex].pvpData.skinId;
        }
        if (!IsSkinUnlocked(PlayerNetSpawner.hardwareController[playerIndex].playerprefabIndex, previewSkinId))
        {
            MasterAudio.FireCustomEvent(cantChooseSkinSound, transform);
            return;
        }
        // The skin is read from the preview data, which holds the skin that was last shown. When
        // no preview skin is set, the one stored in the hardware controller is kept.
        PlayerNetSpawner.hardwareController[playerIndex].pvpData.skinId = previewSkinId;
        if (PlayerNetSpawner.isOnline)
        {
            int[] tabOnline = {playerIndex, PlayerNetSpawner.hardwareController[playerIndex].pvpData.skinId};
            // Skin and ready are sent as two events with the skin first, so receivers store the
            // skin before event 7 marks the slot ready; after that they would ignore event 6.
            PhotonNetwork.RaiseEvent(6, tabOnline, true, null);

            int[] tabOnlineready = {playerIndex, 4};
            PhotonNetwork.RaiseEvent(7, tabOnlineready, true, null);
            SetPlayerReady(playerIndex);
        }
        else
        {
            if (player == null)
            {
                SetPlayerReady(playerIndex);
            }
            else
            {
                if (fxOnPlayerSelected)
                {
                    PvP_PlayerChooser_ColorChoose colorChoose = perPlayerData[playerIndex].spawnedColorSelectionMenu.GetComponent<PvP_PlayerChooser_ColorChoose>();
                    Instantiate(fxOnPlayerSelected, colorChoose.GeturrentColorPosition() + new Vector3(0, 0, -0.1f), Quaternion.identity);
                }
                MasterAudio.FireCustomEvent(validationSound, transform);

                ChooseTeam(playerIndex, player);
            }
        }

        if (perPlayerData[playerIndex].spawnedColorSelectionMenu)
        {
            MagicGameObject.Destroy(perPlayerData[playerIndex].spawnedColorSelectionMenu, false);
            perPlayerData[playerIndex].spawnedColorSelectionMenu = null;
        }
    }

    /// <summary>
    ///     Contains logic for Default and Unlock pvp skin mode
    /// </summary>
    private bool IsSkinUnlocked(int characterIndex, int skinIndex)
    {
        // Skin 0 counts as unlocked for every character. Any other skin needs its buyable name,
        // built from the character and skin index, to be marked unlocked in the save data.
        return skinIndex == 0 || SaveManager.GetSavedData().buyableSaveData.IsUnlocked(BuyableList.GetBuyableSkinName(characterIndex, skinIndex));
    }

    /// <summary>
    /// Opens the team menu at the same anchor as the colour menu, hides the ready icon and starts
    /// the menu on the slot's current team.
    /// </summary>
    public void ChooseTeam(int playerIndex, Rewired.Player player)
    {
        perPlayerData[playerIndex].choosingState = PerPlayerData.ChoosingState.ChoosingTeam;

        perPlayerData[playerIndex].spawnedTeamSelectionMenu = Instantiate(teamSelectionPrefab, perPlayerData[playerIndex].ColorChoosePosition);
        perPlayerData[playerIndex].spawnedTeamSelectionMenu.transform.localPosition = Vector3.one;
        perPlayerData[playerIndex].spawnedTeamSelectionMenu.transform.localScale = Vector3.one;
        perPlayerData[playerIndex].spawnedTeamSelectionMenuAnimator = perPlayerData[playerIndex].spawnedTeamSelectionMenu.GetComponent<Animator>();

        perPlayerData[playerIndex].readyIcon.SetActive(false);

        PvP_PlayerChooser_TeamChoose teamChoose = perPlayerData[playerIndex].spawnedTeamSelectionMenu.GetComponent<PvP_PlayerChooser_TeamChoose>();
        teamChoose.Init(playerIndex, player, PlayerNetSpawner.hardwareController[playerIndex].pvpData.team, this);
    }

    /// <summary>
    /// Destroys the team menu. With finish left true the slot becomes ready; cancel passes false
    /// and leaves the next state to the caller.
    /// </summary>
    public void EndChooseTeam(int playerIndex, bool finish = true)
    {
        if (perPlayerData[playerIndex].spawnedTeamSelectionMenu)
        {
            MagicGameObject.Destroy(perPlayerData[playerIndex].spawnedTeamSelectionMenu, false);
            perPlayerData[playerIndex].spawnedTeamSelectionMenu = null;
        }

        if (finish)
        {
            MasterAudio.FireCustomEvent(playerReadySound, transform);
            perPlayerData[playerIndex].choosingState = PerPlayerData.ChoosingState.ready;
            SetPlayerReady(playerIndex);
            if (fxOnPlayerSelected)
            {
                Instantiate(fxOnPlayerSelected, perPlayerData[playerIndex].readyIcon.transform.position + (Vector3.forward * -0.1f), Quaternion.identity);
            }
        }
    }

    /// <summary>
    /// Leaves the colour menu. ChangeSkin returns the preview to the committed skin, which online
    /// also sends event 6. The slot goes back to ChoosingControlled online or in creature modes,
    /// otherwise to ChoosingPlayer; online, event 7 with value 5 announces the creature step.
    /// </summary>
    public void GoBackFromChoosePlayerColor(int playerIndex)
    {
        if (PlayerNetSpawner.isOnline)
        {
            int[] tabOnline = {playerIndex, 5};
            PhotonNetwork.RaiseEvent(7, tabOnline, true, null);
        }

        ChangeSkin(playerIndex, PlayerNetSpawner.hardwareController[playerIndex].pvpData.skinId);

        MasterAudio.FireCustomEvent(unselectPlayerSound, transform);

        if (SingletonMagic<GlobalGameplayManager>.singleton.GetCurrentModeData().UseControlled || PlayerNetSpawner.isOnline)
        {
            perPlayerData[playerIndex].choosingState = PerPlayerData.ChoosingState.ChoosingControlled;
        }
        else
        {
            perPlayerData[playerIndex].choosingState = PerPlayerData.ChoosingState.ChoosingPlayer;
        }

        if (perPlayerData[playerIndex].spawnedColorSelectionMenu)
        {
            MagicGameObject.Destroy(perPlayerData[playerIndex].spawnedColorSelectionMenu, false);
            perPlayerData[playerIndex].spawnedColorSelectionMenu = null;
        }
    }

    /// <summary>
    /// Returns from the creature step to character choice, announced online as event 7 with value
    /// 1, and removes the creature cursor, icon and arrows.
    /// </summary>
    public void GoBackFromChooseControlled(int playerIndex)
    {
        if (PlayerNetSpawner.isOnline)
        {
            int[] tabOnline = {playerIndex, 1};
            PhotonNetwork.RaiseEvent(7, tabOnline, true, null);
        }

        MasterAudio.FireCustomEvent(unselectPlayerSound, transform);

        perPlayerData[playerIndex].choosingState = PerPlayerData.ChoosingState.ChoosingPlayer;

        if (perPlayerData[playerIndex].spawnedControlledSelection)
        {
            MagicGameObject.Destroy(perPlayerData[playerIndex].spawnedControlledSelection, false);
            perPlayerData[playerIndex].spawnedControlledSelection = null;
        }

        if (perPlayerData[playerIndex].spawnedControlledIcon)
        {
            MagicGameObject.Destroy(perPlayerData[playerIndex].spawnedControlledIcon, false);
            perPlayerData[playerIndex].spawnedControlledIcon = null;
        }

        if (perPlayerData[playerIndex].controlledArrowData.arrowHandler)
        {
            perPlayerData[playerIndex].controlledArrowData.arrowHandler.SetActive(false);
        }
    }

    /// <summary>
    /// Online route back from ready. It announces ChoosingColor with event 7 and value 2, hides the
    /// ready icon and rebuilds the colour menu the same way ChoosePlayerColor does.
    /// </summary>
    public void GoBackFromReady(int playerIndex, Rewired.Player player)
    {
        if (PlayerNetSpawner.isOnline)
        {
            int[] tabOnline = {playerIndex, 2};
            PhotonNetwork.RaiseEvent(7, tabOnline, true, null);
        }

        perPlayerData[playerIndex].readyIcon.SetActive(false);
        MasterAudio.FireCustomEvent(unselectPlayerSound, transform);
            
        perPlayerData[playerIndex].choosingState = PerPlayerData.ChoosingState.ChoosingColor;
        perPlayerData[playerIndex].spawnedColorSelectionMenu = Instantiate(colorSelectionPrefab, perPlayerData[playerIndex].ColorChoosePosition);
        perPlayerData[playerIndex].spawnedColorSelectionMenu.transform.localPosition = Vector3.one;
        perPlayerData[playerIndex].spawnedColorSelectionMenu.transform.localScale = Vector3.one;
        perPlayerData[playerIndex].spawnedColorSelectionMenuAnimator = perPlayerData[playerIndex].spawnedColorSelectionMenu.GetComponent<Animator>();

        if (perPlayerData[playerIndex].controlledArrowData.arrowHandler)
        {
            perPlayerData[playerIndex].controlledArrowData.arrowHandler.SetActive(false);
        }

        PvP_PlayerChooser_ColorChoose colorChoose = perPlayerData[playerIndex].spawnedColorSelectionMenu.GetComponent<PvP_PlayerChooser_ColorChoose>();

        GameObject spawnedPrefab = PlayerNetSpawner.GetPlayerTypePrefab(PlayerNetSpawner.hardwareController[playerIndex].playerprefabIndex, PlayerNetSpawner.hardwareController[playerIndex].index, ForceModeGetPlayerPrefab.Hardware);
        if (spawnedPrefab)
        {
            Custom2DController controller = spawnedPrefab.GetComponent<Custom2DController>();
            if (controller)
            {
                colorChoose.Init(playerIndex, controller.allSkinData, player, PlayerNetSpawner.hardwareController[playerIndex].playerprefabIndex, PlayerNetSpawner.hardwareController[playerIndex].pvpData.skinId, this);
            }
        }
    }

    /// <summary>
    /// Shows the translated name of the highlighted character; a missing translation leaves the
    /// name empty.
    /// </summary>
    private void SetGoodPlayerName(int index)
    {
        if (perPlayerData[index].playerName)
        {
            perPlayerData[index].playerName.transform.parent.gameObject.SetActive(true);
            perPlayerData[index].playerName.text = GetTranslatedPlayerName(allPossiblePlayers[perPlayerData[index].CurrentlyChoosedIndex].playerName);
        }
    }

    /// <summary>
    /// The title takes the team colour unchanged. The background takes the same colour with its
    /// alpha replaced, 0.78 for the default teamBackgroundAlpha.
    /// </summary>
    private void SetGoodTitleColor(int index)
    {
        Color teamColor = SingletonMagic<GlobalGameplayManager>.singleton.pvpBehavior.GetTeamColourOfPlayer(index);
        perPlayerData[index].title.color = (teamColor);

        if (perPlayerData[index].teamBackgroundImage != null)
        {
            teamColor.a = teamBackgroundAlpha;
            perPlayerData[index].teamBackgroundImage.color = (teamColor);
        }
    }

    /// <summary>
    /// Returns the first Empty slot, or -1 if there is none. The index advances before each test,
    /// so with four slots the order is 1, 2, 3, then 0. Unlike FindNextEmptySlotIndex, it does not
    /// care whether a cursor rests on the slot.
    /// </summary>
    public int FindFirstEmptySlotIndex()
    {
        int returnIndex = -1;
        int index = 0;
        bool stop = false;

        int checkSlotIndex = 0;
        while (index < perPlayerData.Length && !stop)
        {
            checkSlotIndex = (checkSlotIndex + 1) % perPlayerData.Length;

            if (perPlayerData[checkSlotIndex].choosingState == PerPlayerData.ChoosingState.Empty)
            {
                stop = true;
                returnIndex = checkSlotIndex;
            }

            index++;
        }

        return returnIndex;
    }

    /// <summary>
    /// Returns the first slot after initialSlotIndex, wrapping around, that is Empty and has no
    /// cursor on it, or -1. With four slots and initialSlotIndex 3, the order is 0, 1, 2, 3.
    /// </summary>
    public int FindNextEmptySlotIndex(int initialSlotIndex)
    {
        int returnIndex = -1;
        int index = 0;
        bool stop = false;

        int checkSlotIndex = initialSlotIndex;
        while (index < perPlayerData.Length && !stop)
        {
            checkSlotIndex = (checkSlotIndex + 1) % perPlayerData.Length;

            if (perPlayerData[checkSlotIndex].choosingState == PerPlayerData.ChoosingState.Empty)
            {
                if (!perPlayerData.AnyCustom(data => data.currentSlotIndex == checkSlotIndex))
                {
                    stop = true;
                    returnIndex = checkSlotIndex;
                }
            }

            index++;
        }

        return returnIndex;
    }

    /// <summary>
    /// Ignores slot state and returns the first slot after initialSlotIndex that no cursor points
    /// at, or -1 when every slot has a cursor.
    /// </summary>
    public int FindNextSlotIndexWithNoRealPlayer(int initialSlotIndex)
    {
        int returnIndex = -1;
        int index = 0;
        bool stop = false;

        int checkSlotIndex = initialSlotIndex;
        while (index < perPlayerData.Length && !stop)
        {
            checkSlotIndex = (checkSlotIndex + 1) % perPlayerData.Length;

            if (!perPlayerData.AnyCustom(data => data.currentSlotIndex == checkSlotIndex))
            {
                stop = true;
                returnIndex = checkSlotIndex;
            }

            index++;
        }

        return returnIndex;
    }

    /// <summary>
    /// Backward mirror of FindNextSlotIndexWithNoRealPlayer; starting from 0, the order is 3, 2, 1,
    /// 0.
    /// </summary>
    public int FindPreviouSlotIndexWithNoRealPlayer(int initialSlotIndex)
    {
        int returnIndex = -1;
        int index = 0;
        bool stop = false;

        int checkSlotIndex = initialSlotIndex;
        while (index < perPlayerData.Length && !stop)
        {
            checkSlotIndex = checkSlotIndex - 1 < 0 ? perPlayerData.Length - 1 : checkSlotIndex - 1;

            if (!perPlayerData.AnyCustom(data => data.currentSlotIndex == checkSlotIndex))
            {
                stop = true;
                returnIndex = checkSlotIndex;
            }

            index++;
        }

        return returnIndex;
    }

    /// <summary>
    /// A slot is accepted when no cursor points at it and it is Empty or a CPU, or when it is this
    /// player's own human slot, even with a cursor on it. For player 0 at slot 0, slot 1 held by a
    /// human with a cursor is skipped, and slot 2, a CPU without a cursor, is taken.
    /// </summary>
    public int FindNextSlotIndexWithNoRealPlayerExceptMe(int initialSlotIndex, Rewired.Player player)
    {
        int returnIndex = -1;
        int index = 0;
        bool stop = false;

        int checkSlotIndex = initialSlotIndex;
        while (index < perPlayerData.Length && !stop)
        {
            checkSlotIndex = (checkSlotIndex + 1) % perPlayerData.Length;

            if (!perPlayerData.AnyCustom(data => data.currentSlotIndex == checkSlotIndex) &&
                (perPlayerData[checkSlotIndex].choosingState == PerPlayerData.ChoosingState.Empty || PlayerNetSpawner.hardwareController[checkSlotIndex].isAI) ||
                !PlayerNetSpawner.hardwareController[checkSlotIndex].isAI && PlayerNetSpawner.hardwareController[player.id].index == checkSlotIndex)
            {
                stop = true;
                returnIndex = checkSlotIndex;
            }

            index++;
        }

        return returnIndex;
    }

    /// <summary>
    /// Backward mirror of FindNextSlotIndexWithNoRealPlayerExceptMe, with the same acceptance rule.
    /// </summary>
    public int FindPreviouSlotIndexWithNoRealPlayerExceptMe(int initialSlotIndex, Rewired.Player player)
    {
        int returnIndex = -1;
        int index = 0;
        bool stop = false;

        int checkSlotIndex = initialSlotIndex;
        while (index < perPlayerData.Length && !stop)
        {
            checkSlotIndex = checkSlotIndex - 1 < 0 ? perPlayerData.Length - 1 : checkSlotIndex - 1;

            if (!perPlayerData.AnyCustom(data => data.currentSlotIndex == checkSlotIndex) &&
                (perPlayerData[checkSlotIndex].choosingState == PerPlayerData.ChoosingState.Empty || PlayerNetSpawner.hardwareController[checkSlotIndex].isAI) ||
                !PlayerNetSpawner.hardwareController[checkSlotIndex].isAI && PlayerNetSpawner.hardwareController[player.id].index == checkSlotIndex)
            {
                stop = true;
                returnIndex = checkSlotIndex;
            }

            index++;
        }

        return returnIndex;
    }

    /// <summary>
    /// Passes the slot's prefab index, subtype, the skin id and the slot index to
    /// PlayerNetSpawner.CheckAvailableSkin.
    /// </summary>
    public bool CanTakeThisSkin(int playerIndex, int skinID)
    {
        return PlayerNetSpawner.CheckAvailableSkin(PlayerNetSpawner.hardwareController[playerIndex].playerprefabIndex, (int) PlayerNetSpawner.hardwareController[playerIndex].playerSubTypeIndex, skinID,
            playerIndex);
    }

    /// <summary>
    /// Shows a skin on the preview only and leaves the committed skin in the hardware controller
    /// untouched locally. Online, event 6 sends it, and receivers whose copy of the slot is not
    /// ready store it as that slot's skin. Returns true in every case.
    /// </summary>
    public bool ChangeSkin(int playerIndex, int skinID)
    {
        if (PlayerNetSpawner.isOnline)
        {
            int[] tabOnline = {playerIndex, skinID};
            PhotonNetwork.RaiseEvent(6, tabOnline, true, null);
        }

        if (previsualisationPlayers)
        {
            ChangePrevisualisationSkin(PlayerNetSpawner.hardwareController[playerIndex], skinID);
        }

        MasterAudio.FireCustomEvent(switchSkinSound, transform);
        return true;
    }

    /// <summary>
    /// Stores a new team for the slot and recolours its title and character cursor to match the
    /// team colour.
    /// </summary>
    public void ChangeTeam(int playerIndex, int teamId)
    {
        PlayerNetSpawner.hardwareController[playerIndex].pvpData.team = teamId;

        SetGoodTitleColor(playerIndex);

        InitPlayerSelectionIcon(playerIndex, perPlayerData[playerIndex].spawnedPlayerSelection);
        MasterAudio.FireCustomEvent(switchTeamSound, transform);
    }

    /// <summary>
    /// Finds the entry whose index and subtype both equal the current pair and returns the next
    /// entry, wrapping from the last to the first. A pair that no entry lists yields index 0 with
    /// subtype 0.
    /// </summary>
    public PlayerIndexAndSubType GetNextPlayer(PlayerIndexAndSubType currentPlayer)
    {
        int currentIndex = allPossiblePlayers.Select(all => all.data).ToList().IndexOf(currentPlayer);
        if (currentIndex != -1)
        {
            if (currentIndex + 1 >= allPossiblePlayers.Count())
            {
                return allPossiblePlayers[0].data;
            }
            else
            {
                return allPossiblePlayers[currentIndex + 1].data;
            }
        }

        return new PlayerIndexAndSubType {index = 0, subType = 0};
    }

    /// <summary>
    /// Returns the previous entry, wrapping from the first to the last, with the same fallback as
    /// GetNextPlayer.
    /// </summary>
    public PlayerIndexAndSubType GetPreviousPlayer(PlayerIndexAndSubType currentPlayer)
    {
        int currentIndex = allPossiblePlayers.Select(all => all.data).ToList().IndexOf(currentPlayer);
        if (currentIndex != -1)
        {
            if (currentIndex - 1 < 0)
            {
                return allPossiblePlayers.LastCustom().data;
            }
            else
            {
                return allPossiblePlayers[currentIndex - 1].data;
            }
        }

        return new PlayerIndexAndSubType {index = 0, subType = 0};
    }

    /// <summary>
    /// This function define icon color related to playerSide and numbering iycons
    /// </summary>
    /// <param name="dataIndex">playerSelectionIcon's index</param>
    /// <param name="spawned">playerSelectionIcon's GameObject</param>
    private void InitPlayerSelectionIcon(int dataIndex, GameObject spawned)
    {
        // Both the first Text and the first Image under the icon are needed; without either,
        // nothing is recoloured. Slots 0 to 3 put the label in the four corners, and any other
        // index uses the upper-left corner.
        Text relatedPlayerText = spawned.GetComponentInChildren<Text>();
        Image relatedSpriteRenderer = spawned.GetComponentInChildren<Image>();
        Color playerColors = SingletonMagic<GlobalGameplayManager>.singleton.pvpBehavior.GetTeamColourOfPlayer(dataIndex);

        if (relatedPlayerText && relatedSpriteRenderer)
        {
            if (PlayerNetSpawner.hardwareController[dataIndex].isAI)
            {
                relatedPlayerText.text = "CPU" + (dataIndex + 1);
            }
            else
            {
                relatedPlayerText.text = "P" + (dataIndex + 1);
            }
            relatedPlayerText.color = (playerColors);

            switch (dataIndex)
            {
                case 0:
                default:
                    relatedPlayerText.alignment = TextAnchor.UpperLeft;
                    break;
                case 1:
                    relatedPlayerText.alignment = TextAnchor.UpperRight;
                    break;
                case 2:
                    relatedPlayerText.alignment = TextAnchor.LowerLeft;
                    break;
                case 3:
                    relatedPlayerText.alignment = TextAnchor.LowerRight;
                    break;
            }

            relatedSpriteRenderer.color = (playerColors);
        }
    }


    /// <summary>
    /// Uses I2's TryGetTermTranslation; an unknown term gives an empty string rather than the term
    /// itself.
    /// </summary>
    public string GetTranslatedPlayerName(string name)
    {
        string translated = string.Empty;
        if (LocalizationManager.TryGetTermTranslation(name, out translated))
        {
            return translated;
        }

        return string.Empty;
    }

    //=======================
    //PREVISUALISATION SELECTION
    //=======================

    private void RefreshPrevisualisation()
    {
        // Keeps each slot's 3D preview in step with its hardware controller. It spawns a preview
        // when one is missing and respawns it when the prefab or subtype no longer matches the
        // recorded data. It removes the preview once the controller is inactive, and skips a
        // prefab index of -1.
        foreach (HardwareControllerAndInfo hard in PlayerNetSpawner.hardwareController)
        {
            if (hard.activated)
            {
                if (hard.playerprefabIndex == -1)
                {
                    continue;
                }

                if (!perPlayerData[hard.index].spawnedPrevisualisationObject)
                {
                    SpawnPrevisualisationObject(hard);
                    // The skin is reset after spawning, so a newly chosen character starts on skin
                    // 0.
                    hard.pvpData.skinId = 0;
                }
                else if (hard.playerSubTypeIndex != perPlayerData[hard.index].previsualisationPlayerData.playerSubType ||
                         hard.playerprefabIndex != perPlayerData[hard.index].previsualisationPlayerData.prefabIndex)
                {
                    UnspawnPrevisualisationObject(hard);
                    SpawnPrevisualisationObject(hard);
                    hard.pvpData.skinId = 0;
                }
            }
            else
            {
                if (perPlayerData[hard.index].spawnedPrevisualisationObject)
                {
                    UnspawnPrevisualisationObject(hard);
                }
            }
        }
    }

    /// <summary>
    /// As well as the tracked previews, every child under each previsualisationPosition is
    /// destroyed, clearing objects the slot data does not record.
    /// </summary>
    public void UnspawnAllPrevisualisationObjects()
    {
        foreach (HardwareControllerAndInfo hard in PlayerNetSpawner.hardwareController)
        {
            UnspawnPrevisualisationObject(hard);
        }

        foreach (PerPlayerData data in perPlayerData)
        {
            if (data.previsualisationPosition)
            {
                MagicGameObject.DestroyAllChildren(data.previsualisationPosition);
            }
        }
    }

    /// <summary>
    /// Resets the recorded preview data to -1 so RefreshPrevisualisation treats the slot as having
    /// no preview.
    /// </summary>
    private void UnspawnPrevisualisationObject(HardwareControllerAndInfo hard)
    {
        MagicGameObject.Destroy(perPlayerData[hard.index].spawnedPrevisualisationObject, false);
        perPlayerData[hard.index].spawnedPrevisualisationObject = null;
        perPlayerData[hard.index].previsualisationPlayerData = new PrevisualisationPlayerData(-1, -1, PlayerSubType.Normal);
    }

    /// <summary>
    /// Starts a faded skin swap on a slot's preview. An overrideSkinID of -1 means the committed
    /// skin; any other value is shown without being committed. Running swap coroutines are stopped
    /// first so quick presses do not stack, and the preview's skinID is updated only when the
    /// preview has a CustomAnimator.
    /// </summary>
    private void ChangePrevisualisationSkin(HardwareControllerAndInfo hard, int overrideSkinID = -1)
    {
        if (perPlayerData[hard.index].spawnedPrevisualisationObject)
        {
            GameObject prefab = PlayerNetSpawner.GetPlayerTypePrefab(hard.playerprefabIndex, hard.index, ForceModeGetPlayerPrefab.Hardware);
            string skinName = "-1";
            int   skinId = overrideSkinID == -1 ? hard.pvpData.skinId : overrideSkinID;
            if (prefab)
            {
                Custom2DController controller = prefab.GetComponent<Custom2DController>();
                if (controller && skinId >= 0 && skinId < controller.allSkinData.Length)
                {
                    skinName = controller.allSkinData[skinId].Name;
                }
            }

            CustomAnimator skel = perPlayerData[hard.index].spawnedPrevisualisationObject.GetComponent<CustomAnimator>();
            
            if (perPlayerData[hard.index].previsualisationPlayerData.changeSkinRun != null)
            {
                StopCoroutine(perPlayerData[hard.index].previsualisationPlayerData.changeSkinRun);
            }
            if (perPlayerData[hard.index].previsualisationPlayerData.changeSkeletonColorRun != null)
            {
                StopCoroutine(perPlayerData[hard.index].previsualisationPlayerData.changeSkeletonColorRun);
            }


            perPlayerData[hard.index].previsualisationPlayerData.changeSkinRun = StartCoroutine(ChangeSkinDelayed(hard,skel,  perPlayerData[hard.index].previsualisationPlayerData, perPlayerData[hard.index].spawnedPrevisualisationObject, skinId));

            if (skel)
            {
                perPlayerData[hard.index].previsualisationPlayerData.skinID = skinId;
            }
        }
    }

    /// <summary>
    /// Fades the child renderers out over 0.2 s and hides the child objects, then waits 0.19 s of
    /// real time, so time scale does not matter. It hides the main renderer for a frame while the
    /// material changes, shows it again, fades back in and re-enables the children after another
    /// 0.19 s.
    /// </summary>
    IEnumerator ChangeSkinDelayed(HardwareControllerAndInfo hard, CustomAnimator skel, PrevisualisationPlayerData data, GameObject spawned, int skinID)
    {
        // Only renderers on child objects take part in the fade, not the root's own. The LINQ
        // query is evaluated when each fade enumerates it.
        var allRenderers = spawned.GetComponentsInChildren<Renderer>().Where(rendItem => rendItem.gameObject != spawned);
        StartCoroutine(MagicAnimation.FadeAlpha(allRenderers, 1, 0, 0.2f));
        foreach (Transform child in spawned.transform)
        {
            child.gameObject.SetActive(false);
        }
        
        yield return new WaitForSecondsRealtime(0.19f);
        
        if(!skel)
            yield break;
        
        Renderer rend = skel.GetComponent<Renderer>();
        GameObject playerPrefab = PlayerNetSpawner.GetPlayerTypePrefab(hard.playerprefabIndex, 0, ForceModeGetPlayerPrefab.Hardware);
        Custom2DController controller = playerPrefab != null ? playerPrefab.GetComponent<Custom2DController>(): null;
        
        rend.enabled = (false);
        yield return null;
        if (controller)
        {
            ChangeSkinMaterial(skinID, hard.index, spawned, controller.allSkinData);
        }

        yield return null;
        if(rend)
            rend.enabled = (true);
        
        StartCoroutine(MagicAnimation.FadeAlpha( allRenderers, 0, 1, 0.2f));

        yield return new WaitForSecondsRealtime(0.19f);
        foreach (Transform child in spawned.transform)
        {
            child.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Spawns a slot's preview under menuPrevisualisationPosition when that is set, otherwise under
    /// previsualisationPosition. Menu previews are centred, moved to the Default layer and scaled
    /// by overrideCharacterScale. The preview data records prefab, current skin and subtype for
    /// later comparison.
    /// </summary>
    public void SpawnPrevisualisationObject(HardwareControllerAndInfo hard, Transform parent = null, bool delayRendering = true)
    {
        Transform spawnParennt = null;
        if (perPlayerData[hard.index].menuPrevisualisationPosition == null)
        {
            spawnParennt = perPlayerData[hard.index].previsualisationPosition.transform;
        }
        else
        {
            spawnParennt = perPlayerData[hard.index].menuPrevisualisationPosition;
        }
        GameObject spawned = PvP_PlayerPrevisualisation.SpawnPrevisualisationObject(this, hard, spawnParennt, true, false, false);
        
        if (spawned && perPlayerData[hard.index].menuPrevisualisationPosition != null)
        {
            spawned.transform.localPosition = Vector3.zero;
            spawned.layer = LayerMask.NameToLayer("Default");
            spawned.transform.localScale = GetOverridePrevisualizationScale(hard.playerprefabIndex);
        }
        
        perPlayerData[hard.index].spawnedPrevisualisationObject = spawned;
        perPlayerData[hard.index].previsualisationPlayerData = new PrevisualisationPlayerData(hard.playerprefabIndex, hard.pvpData.skinId, hard.playerSubTypeIndex);
    }
    
    /// <summary>
    /// An entry of 1.2 gives a uniform scale of (1.2, 1.2, 1.2).
    /// </summary>
    private Vector3 GetOverridePrevisualizationScale(int playerPrefabIndex)
    {
        if (overrideCharacterScale == null || playerPrefabIndex < 0 || playerPrefabIndex >= overrideCharacterScale.Length)
        {
            return Vector3.one;
        }

        return new Vector3(overrideCharacterScale[playerPrefabIndex], overrideCharacterScale[playerPrefabIndex], overrideCharacterScale[playerPrefabIndex]);
    }

    /// <summary>
    /// When the new animation system is on, applies skin material id from skindata to a preview's
    /// CustomAnimator. An out-of-range id or a missing material changes nothing. A renderer
    /// material that differs from the animator's default is destroyed before it is replaced, so
    /// swapped instances do not pile up.
    /// </summary>
    public static void ChangeSkinMaterial(int id, int hardIndex, GameObject spawnedObject, SkinData[] skindata)
    {
        if (GlobalGameParam.singleton.newAnimSystem)
        {
            if (spawnedObject != null)
            {
                CustomAnimator anim = spawnedObject.GetComponent<CustomAnimator>();
                if (anim)
                {
                    if (id >= 0 && id < skindata.Length)
                    {
                        Material rm = LoadedSkins.GetSkin(skindata[id]);
                        if (rm)
                        {
                            if (anim.defaultMat != anim.MeshRenderer.material)
                            {
                                DestroyImmediate(anim.MeshRenderer.material);
                            }

                            anim.MeshRenderer.material = rm;
                        }
                    }
                }
            }
        }
    }

    //===================
    //HANDLE PVP EVENTS
    //===================

    private void OnReceiveRaiseEventPlayerChooser(byte eventcode, object content, int senderid)
    {
        // Handles the chooser's Photon events. Each int[] payload is checked for type, length and
        // slot range before use, and some fields are checked against the portrait arrays. Event 7
        // carries a ChoosingState as an int, while events 3, 4, 5 and 6 carry character, creature,
        // team and skin values.
        switch (eventcode)
        {
            // Event 13 is sent by a non-master client on enable. Every client moves its activated
            // Empty slots to ChoosingPlayer, and the master replies to the sender alone with a
            // four-entry snapshot, clamping a -1 character index to 0.
            case 13:
                MagicDebug.DebugLog("receive getPlayers");
                for (int i = 0; i < PlayerNetSpawner.hardwareController.Length; i++)
                {
                    if (PlayerNetSpawner.hardwareController[i].activated && perPlayerData[i].choosingState == PerPlayerData.ChoosingState.Empty)
                    {
                        perPlayerData[i].choosingState = PerPlayerData.ChoosingState.ChoosingPlayer;
                    }
                }
                if (PhotonNetwork.isMasterClient)
                {
                    OnlinePlayerChooseData[] tabPlayer = new OnlinePlayerChooseData[4];
                    for (int i = 0; i < tabPlayer.Length; i++)
                    {
                        if (tabPlayer[i] == null)
                        {
                            tabPlayer[i] = new OnlinePlayerChooseData();
                        }
                        if (PlayerNetSpawner.hardwareController[i].activated)
                        {

                            tabPlayer[i].choosingState = (int) perPlayerData[i].choosingState;
                            tabPlayer[i].currentlyChoosedIndex = (perPlayerData[i].CurrentlyChoosedIndex);
                            if (tabPlayer[i].currentlyChoosedIndex < 0)
                            {
                                tabPlayer[i].currentlyChoosedIndex = 0;
                            }

                            tabPlayer[i].currentlyChoosedControlledIndex = (perPlayerData[i].CurrentlyChoosedControlledIndex);
                            tabPlayer[i].currentlyChoosedSkinIndex = (PlayerNetSpawner.hardwareController[i].pvpData.skinId);
                        }
                    }

                    // TargetActors restricts the reply to the client that asked.
                    PhotonNetwork.RaiseEvent(14, tabPlayer, true, new RaiseEventOptions() {TargetActors = new[] {senderid}});
                }
                break;
            // Event 14 is the master's snapshot. For each activated slot with valid values, it
            // copies state, character, creature and skin, resets the subtype to Normal and spawns
            // the cursors that state implies. A ready slot is also marked ready locally.
            case 14:
                OnlinePlayerChooseData[] tabData = content as OnlinePlayerChooseData[];
                if (tabData == null)
                {
                    break;
                }
                for (int i = 0; i < tabData.Length; i++)
                {
                    if (!IsPlayerSlotIndex(i) || tabData[i] == null)
                    {
                        continue;
                    }
                    if (PlayerNetSpawner.hardwareController[i].activated)
                    {
                        if (!Enum.IsDefined(typeof(PerPlayerData.ChoosingState), tabData[i].choosingState) ||
                            !IsInRange(tabData[i].currentlyChoosedIndex, allPossiblePlayers.Length) ||
                            !IsInRange(tabData[i].currentlyChoosedControlledIndex, allPossibleControlled.Length))
                        {
                            continue;
                        }
                        perPlayerData[i].choosingState = (PerPlayerData.ChoosingState) tabData[i].choosingState;
                        perPlayerData[i].CurrentlyChoosedIndex = (tabData[i].currentlyChoosedIndex);
                        perPlayerData[i].CurrentlyChoosedControlledIndex = (tabData[i].currentlyChoosedControlledIndex);
                        PlayerNetSpawner.hardwareController[i].pvpData.skinId = (tabData[i].currentlyChoosedSkinIndex);
                        PlayerNetSpawner.hardwareController[i].playerSubTypeIndex = PlayerSubType.Normal;
                        PlayerNetSpawner.hardwareController[i].playerprefabIndex = perPlayerData[i].CurrentlyChoosedIndex;

                        // ChoosingControlled needs only the character cursor; ChoosingColor and
                        // ready also need the creature cursor.
                        if (perPlayerData[i].choosingState == PerPlayerData.ChoosingState.ChoosingControlled)
                        {
                            SpawnPlayerSelectIcon(i);
                        }
                        else if (perPlayerData[i].choosingState == PerPlayerData.ChoosingState.ChoosingColor)
                        {
                            SpawnControlledIcon(i);
                            SpawnPlayerSelectIcon(i);
                        }

                        else if (perPlayerData[i].choosingState == PerPlayerData.ChoosingState.ready)
                        {
                            SpawnControlledIcon(i);
                            SpawnPlayerSelectIcon(i);
                            SetPlayerReady(i);
                        }

                        if (previsualisationPlayers)
                        {
                            ChangePrevisualisationSkin(PlayerNetSpawner.hardwareController[i]);
                        }

                        SetGoodTitleColor(i);
                    }
                }
                break;
            // Event 7 carries [slot, state]. States without a case here, such as ChoosingTeam or
            // Empty, have no effect.
            case 7:
                int[] nextOrPreviousplayertab = content as int[];
                if (nextOrPreviousplayertab == null || nextOrPreviousplayertab.Length < 2 || !IsPlayerSlotIndex(nextOrPreviousplayertab[0]))
                {
                    break;
                }
                int dataIndex = nextOrPreviousplayertab[0];
                switch ((PerPlayerData.ChoosingState) nextOrPreviousplayertab[1])
                {
                    // Back to character choice: the creature cursor, icon and arrows are removed
                    // and the character name is shown again.
                    case PerPlayerData.ChoosingState.ChoosingPlayer:
                        MasterAudio.FireCustomEvent(unselectPlayerSound, transform);

                        perPlayerData[dataIndex].choosingState = PerPlayerData.ChoosingState.ChoosingPlayer;

                        if (perPlayerData[dataIndex].spawnedControlledSelection)
                        {
                            MagicGameObject.Destroy(perPlayerData[dataIndex].spawnedControlledSelection, false);
                            perPlayerData[dataIndex].spawnedControlledSelection = null;
                        }

                        if (perPlayerData[dataIndex].spawnedControlledIcon)
                        {
                            MagicGameObject.Destroy(perPlayerData[dataIndex].spawnedControlledIcon, false);
                            perPlayerData[dataIndex].spawnedControlledIcon = null;
                        }

                        if (perPlayerData[dataIndex].controlledArrowData.arrowHandler)
                        {
                            perPlayerData[dataIndex].controlledArrowData.arrowHandler.SetActive(false);
                        } 
                        
                        perPlayerData[dataIndex].playerName.transform.parent.gameObject.SetActive(true);
                        break;
                    // Enters the creature step, taking the bundle name from this client's copy of
                    // the slot's creature index.
                    case PerPlayerData.ChoosingState.ChoosingControlled:
                        perPlayerData[dataIndex].playerName.transform.parent.gameObject.SetActive(false);
                        MasterAudio.FireCustomEvent(validationSound, transform);
                        perPlayerData[dataIndex].choosingState = PerPlayerData.ChoosingState.ChoosingControlled;
                        PlayerNetSpawner.hardwareController[dataIndex].pvpData.controllableName =
                            allPossibleControlled[perPlayerData[dataIndex].CurrentlyChoosedControlledIndex].controlledAssetBundleName;
                        break;
                    case PerPlayerData.ChoosingState.ChoosingColor:
                        // The creature icon is updated only if it exists on this client, since
                        // modes without creatures never create it.
                        if (perPlayerData[dataIndex].spawnedControlledIcon)
                        {
                            Image image = perPlayerData[dataIndex].spawnedControlledIcon.GetComponent<Image>();
                            image.sprite = allPossibleControlled[perPlayerData[dataIndex].CurrentlyChoosedControlledIndex].controlledAssetSprite;
                        }

                        MasterAudio.FireCustomEvent(validationSound, transform);

                        perPlayerData[dataIndex].readyIcon.SetActive(false);
                        
                        perPlayerData[dataIndex].choosingState = PerPlayerData.ChoosingState.ChoosingColor;
                        if (perPlayerData[dataIndex].controlledArrowData.arrowHandler)
                        {
                            perPlayerData[dataIndex].controlledArrowData.arrowHandler.SetActive(false);
                        }

                        break;

                    // A remote ready: the ready UI is shown and the character name and creature
                    // arrows are hidden.
                    case PerPlayerData.ChoosingState.ready:
                        MasterAudio.FireCustomEvent(playerReadySound, transform);
                        SetPlayerReady(dataIndex);
                        perPlayerData[dataIndex].playerName.transform.parent.gameObject.SetActive(false);
                        if (perPlayerData[dataIndex].controlledArrowData.arrowHandler)
                        {
                            perPlayerData[dataIndex].controlledArrowData.arrowHandler.SetActive(false);
                        }
                        break;
                }

                break;
            // Event 3 carries [slot, prefab index, chosen index, skin id, subtype]. Both indices
            // must be valid positions in allPossiblePlayers, after which the preview and title
            // colour are refreshed.
            case 3:
            {
                int[] updateplayertab = content as int[];
                if (updateplayertab == null || updateplayertab.Length < 5 || !IsPlayerSlotIndex(updateplayertab[0]) ||
                    !IsInRange(updateplayertab[1], allPossiblePlayers.Length) || !IsInRange(updateplayertab[2], allPossiblePlayers.Length))
                {
                    break;
                }

                PlayerNetSpawner.hardwareController[updateplayertab[0]].playerprefabIndex = updateplayertab[1];
                perPlayerData[updateplayertab[0]].CurrentlyChoosedIndex = updateplayertab[2];
                PlayerNetSpawner.hardwareController[updateplayertab[0]].pvpData.skinId = updateplayertab[3];
                PlayerNetSpawner.hardwareController[updateplayertab[0]].playerSubTypeIndex = (PlayerSubType) updateplayertab[4];

                if (previsualisationPlayers)
                {
                    ChangePrevisualisationSkin(PlayerNetSpawner.hardwareController[updateplayertab[0]]);
                }

                SetGoodTitleColor(updateplayertab[0]);
                break;
            }
            // Event 4 carries [slot, creature index]. It stores the creature and its bundle name
            // and updates the sprite of the slot's creature icon.
            case 4:
            {
                int[] updatecontrolledplayertab = content as int[];
                if (updatecontrolledplayertab == null || updatecontrolledplayertab.Length < 2 || !IsPlayerSlotIndex(updatecontrolledplayertab[0]) ||
                    !IsInRange(updatecontrolledplayertab[1], allPossibleControlled.Length))
                {
                    break;
                }
                int index = updatecontrolledplayertab[0];
                int newControllerIndex = updatecontrolledplayertab[1];
                perPlayerData[index].CurrentlyChoosedControlledIndex = newControllerIndex;
                PlayerNetSpawner.hardwareController[index].pvpData.controllableName = allPossibleControlled[perPlayerData[index].CurrentlyChoosedControlledIndex].controlledAssetBundleName;
                Image image = perPlayerData[index].spawnedControlledIcon.GetComponent<Image>();
                image.sprite = allPossibleControlled[perPlayerData[index].CurrentlyChoosedControlledIndex].controlledAssetSprite;
                break;
            }
            // Event 5 carries [slot, team] and updates only the hardware controller's team.
            case 5:
            {
                int[] update_infoPlayerChoose = content as int[];
                if (update_infoPlayerChoose == null || update_infoPlayerChoose.Length < 2 || !IsPlayerSlotIndex(update_infoPlayerChoose[0]))
                {
                    break;
                }
                PlayerNetSpawner.hardwareController[update_infoPlayerChoose[0]].pvpData.team = update_infoPlayerChoose[1];
                break;
            }
            // Event 6 carries [slot, skin]. Once that slot is ready locally the event is ignored,
            // so a late preview change cannot replace a skin already locked in. Otherwise the
            // value is stored as both the committed and the preview skin, then previewed.
            case 6:
            {
                int[] update_infoPlayerChoose = content as int[];
                if (update_infoPlayerChoose == null || update_infoPlayerChoose.Length < 2 || !IsPlayerSlotIndex(update_infoPlayerChoose[0]))
                {
                    break;
                }
                if (perPlayerData[update_infoPlayerChoose[0]].choosingState == PerPlayerData.ChoosingState.ready)
                {
                    return;
                }

                PlayerNetSpawner.hardwareController[update_infoPlayerChoose[0]].pvpData.skinId = update_infoPlayerChoose[1];
                perPlayerData[update_infoPlayerChoose[0]].previsualisationPlayerData.skinID = update_infoPlayerChoose[1];

                MasterAudio.FireCustomEvent(switchSkinSound, transform);
                if (previsualisationPlayers)
                {
                    ChangePrevisualisationSkin(PlayerNetSpawner.hardwareController[update_infoPlayerChoose[0]], update_infoPlayerChoose[1]);
                }

                break;
            }
        }
    }

    /// <summary>
    /// A valid index fits both perPlayerData and the hardware controller array.
    /// </summary>
    private bool IsPlayerSlotIndex(int index)
    {
        return index >= 0 && index < perPlayerData.Length && index < PlayerNetSpawner.hardwareController.Length;
    }

    private static bool IsInRange(int index, int length)
    {
        return index >= 0 && index < length;
    }

    /// <summary>
    /// Places a slot's creature cursor, built from the same prefab as the character cursor, under
    /// the chosen creature's portrait. It flashes only while the slot is choosing a creature.
    /// </summary>
    private void SpawnControlledIcon(int ID)
    {
        if (!perPlayerData[ID].spawnedControlledSelection)
        {
            perPlayerData[ID].spawnedControlledSelection = Instantiate(playerSelectionPrefab, allPossibleControlled[perPlayerData[ID].CurrentlyChoosedControlledIndex].iconPos);
            perPlayerData[ID].spawnedControlledSelectionAnimator = perPlayerData[ID].spawnedControlledSelection.GetComponent<Animator>();
            InitPlayerSelectionIcon(ID, perPlayerData[ID].spawnedControlledSelection);
        }
        else
        {
            perPlayerData[ID].spawnedControlledSelection.transform.SetParent(allPossibleControlled[perPlayerData[ID].CurrentlyChoosedControlledIndex].iconPos);
        }
        
        perPlayerData[ID].spawnedControlledSelection.transform.localPosition = Vector3.zero;
        perPlayerData[ID].spawnedControlledSelection.transform.localScale = Vector3.one;
        if (perPlayerData[ID].spawnedControlledSelectionAnimator != null && perPlayerData[ID].choosingState == PerPlayerData.ChoosingState.ChoosingControlled)
        {
            perPlayerData[ID].spawnedControlledSelectionAnimator.Play("Flashing");
        }
        else if (perPlayerData[ID].spawnedControlledSelectionAnimator != null)
        {
            perPlayerData[ID].spawnedControlledSelectionAnimator.Play("Idle");
        }
    }

    /// <summary>
    /// Network counterpart of UpdateCharacterSelectionIcon. It places the character cursor without
    /// the extra visual child and flashes it only while the slot is in ChoosingPlayer.
    /// </summary>
    private void SpawnPlayerSelectIcon(int ID)
    {
        if (!perPlayerData[ID].spawnedPlayerSelection)
        {
            perPlayerData[ID].spawnedPlayerSelection = Instantiate(playerSelectionPrefab, allPossiblePlayers[perPlayerData[ID].CurrentlyChoosedIndex].iconPos);
            perPlayerData[ID].spawnedPlayerSelectionAnimator = perPlayerData[ID].spawnedPlayerSelection.GetComponentInChildren<Animator>();
            InitPlayerSelectionIcon(ID, perPlayerData[ID].spawnedPlayerSelection);
        }
        else
        {
            perPlayerData[ID].spawnedPlayerSelection.transform.SetParent(allPossiblePlayers[perPlayerData[ID].CurrentlyChoosedIndex].iconPos);
        }
        
        perPlayerData[ID].spawnedPlayerSelection.transform.localPosition = Vector3.zero;
        perPlayerData[ID].spawnedPlayerSelection.transform.localScale = Vector3.one;
        if (perPlayerData[ID].spawnedPlayerSelectionAnimator && perPlayerData[ID].choosingState == PerPlayerData.ChoosingState.ChoosingPlayer)
        {
            perPlayerData[ID].spawnedPlayerSelectionAnimator.Play("Flashing");
        }
        else if (perPlayerData[ID].spawnedPlayerSelectionAnimator)
        {
            perPlayerData[ID].spawnedPlayerSelectionAnimator.Play("Idle");
        }
    }

    /// <summary>
    /// Removes a player from its slot. A slot in ChoosingColor first goes through
    /// EndChoosePlayerColor, which commits an unlocked preview skin and destroys the colour menu.
    /// Every spawned object is then destroyed, the hardware controller deactivated and the slot set
    /// to Empty. RefreshPrevisualisation removes the 3D preview once the controller is inactive.
    /// </summary>
    public void CompleteKickPlayer(int playerIndex)
    {
        if (perPlayerData[playerIndex].choosingState == PerPlayerData.ChoosingState.ChoosingColor)
        {
            EndChoosePlayerColor(playerIndex);
        }

        if (perPlayerData[playerIndex].spawnedSlotSelectionIcon)
        {
            MagicGameObject.Destroy(perPlayerData[playerIndex].spawnedSlotSelectionIcon, false);
            perPlayerData[playerIndex].spawnedSlotSelectionIcon = null;
            perPlayerData[playerIndex].currentSlotIndex = -1;
        }

        if (perPlayerData[playerIndex].spawnedTeamSelectionMenu)
        {
            MagicGameObject.Destroy(perPlayerData[playerIndex].spawnedTeamSelectionMenu, false);
            perPlayerData[playerIndex].spawnedTeamSelectionMenu = null;
        }

        if (perPlayerData[playerIndex].spawnedPlayerSelection)
        {
            MagicGameObject.Destroy(perPlayerData[playerIndex].spawnedPlayerSelection, false);
            perPlayerData[playerIndex].spawnedPlayerSelection = null;
        }

        if (perPlayerData[playerIndex].spawnedControlledSelection)
        {
            MagicGameObject.Destroy(perPlayerData[playerIndex].spawnedControlledSelection, false);
            perPlayerData[playerIndex].spawnedControlledSelection = null;
        }

        if (perPlayerData[playerIndex].spawnedControlledIcon)
        {
            MagicGameObject.Destroy(perPlayerData[playerIndex].spawnedControlledIcon, false);
            perPlayerData[playerIndex].spawnedControlledIcon = null;
        }
              
        if (perPlayerData[playerIndex].teamBackgroundImage)
        {
            perPlayerData[playerIndex].teamBackgroundImage.gameObject.SetActive(false);
        }

        if (perPlayerData[playerIndex].controlledArrowData.arrowHandler)
        {
            perPlayerData[playerIndex].controlledArrowData.arrowHandler.SetActive(false);
        }

        if (perPlayerData[playerIndex].readyIcon)
        {
            perPlayerData[playerIndex].readyIcon.SetActive(false);
        }

        PlayerNetSpawner.hardwareController[playerIndex].SetActive(false);
        perPlayerData[playerIndex].CurrentlyChoosedIndex = -1;
        perPlayerData[playerIndex].playerName.text = string.Empty;
        perPlayerData[playerIndex].playerName.transform.parent.gameObject.SetActive(false);
        perPlayerData[playerIndex].choosingState = PerPlayerData.ChoosingState.Empty;
        perPlayerData[playerIndex].currentSlotIndex = -1;
        perPlayerData[playerIndex].title.gameObject.SetActive(false);
        CheckAddAIInfo();
    }

    /// <summary>
    /// Offline and before the match starts, the human slot whose index equals the disconnected
    /// controller's id is kicked.
    /// </summary>
    private void OnControllerDisconnected(ControllerStatusChangedEventArgs args)
    {
        if (PlayerNetSpawner.hardwareController[args.controllerId].activated && !PlayerNetSpawner.hardwareController[args.controllerId].isAI && !PlayerNetSpawner.isOnline && !gameStarted)
        {
            CompleteKickPlayer(args.controllerId);
        }
    }

    /// <summary>
    /// Counts how many active or CPU slots picked each creature bundle and passes the totals to
    /// ScenesLoader as the creatures to load. Two slots on bundle A and one on bundle B give (A, 2)
    /// and (B, 1). Only slots that some Rewired player id maps to are counted.
    /// </summary>
    private void GetAllControllableToLoad()
    {
        Dictionary<string, int> objectDatas = new Dictionary<string, int>();

        List<PooledObjectInfo> pooledObjects = new List<PooledObjectInfo>();
        foreach (Player ply in ReInput.players.AllPlayers)
        {
            if (ply.id < 0 || ply.id >= PlayerNetSpawner.hardwareController.Length)
            {
                continue;
            }
            if (PlayerNetSpawner.hardwareController[ply.id].activated || PlayerNetSpawner.hardwareController[ply.id].isAI)
            {
                var key = allPossibleControlled[perPlayerData[ply.id].CurrentlyChoosedControlledIndex].controlledAssetBundleName;

                if (objectDatas.ContainsKey(key))
                {
                    objectDatas[key] = objectDatas[key] + 1;
                }
                else
                {
                    objectDatas.Add(key, 1);
                }
            }
        }

        foreach (KeyValuePair<string, int> data in objectDatas)
        {
            pooledObjects.Add(new PooledObjectInfo(data.Key, data.Value));
        }

        ObjectsPerMap controlledForMap = new ObjectsPerMap();
        controlledForMap.objects = pooledObjects.Distinct().ToArray();
        SingletonNoEdit<ScenesLoader>.singleton.ControlledEnemiesToLoad = controlledForMap;
    }

    /// <summary>
    /// Starts one LoadControlledPrefab coroutine on routineCaller for each creature with a
    /// non-empty bundle name. Each finished coroutine adds one to loadedControlledCount, whether it
    /// succeeded or not, so once all are done the count equals the number started.
    /// </summary>
    public void LoadAllControlledPrefab(MonoBehaviour routineCaller)
    {
        loadedControlledCount = 0;

        for (int i = 0; i < allPossibleControlled.Length; i++)
        {
            if (allPossibleControlled[i].controlledAssetBundleName != string.Empty)
            {
                routineCaller.StartCoroutine(LoadControlledPrefab(allPossibleControlled[i].controlledAssetBundleName, i));
            }
        }
    }

    /// <summary>
    /// Drops the runtime prefab references filled by LoadControlledPrefab; OnDisable calls this.
    /// </summary>
    public void CleanAllControlledPrefab()
    {
        for (int i = 0; i < allPossibleControlled.Length; i++)
        {
            allPossibleControlled[i].controlledPrefab = null;
        }
    }

    /// <summary>
    /// Loads one creature prefab from the enemy bundles. Names starting with either of two prefixes
    /// first load the skin bundle of that prefix and its first asset. A bundle already loaded under
    /// the same path is reused; otherwise it loads asynchronously, and an exception when starting
    /// the request counts as a failed load.
    /// </summary>
    private IEnumerator LoadControlledPrefab(string name, int index)
    {
        string skinBundleName = string.Empty;

        if (name.StartsWith("wolf"))
        {
            skinBundleName = "wolf";
        }
        else if (name.StartsWith("hv"))
        {
            skinBundleName = "hv";
        }

        AssetBundle skinBundle = null;

        if (!string.IsNullOrEmpty(skinBundleName))
        {
            string pathSkin = AssetBundleCustomManager.GetAssetBundlePath(AssetBundleCustomManager.AssetBundleType.Skin, false);
            pathSkin = pathSkin + "/" + skinBundleName;

            skinBundle = AssetBundle.GetAllLoadedAssetBundles().FirstOrDefault(b => b.name == pathSkin);

            if (skinBundle == null)
            {
                AssetBundleCreateRequest requestSkin = null;
                bool catchException = false;

                try
                {
                    requestSkin = AssetBundle.LoadFromFileAsync(pathSkin);
                }
                catch
                {
                    catchException = true;
                }

                if (!catchException)
                {
                    yield return requestSkin;

                    skinBundle = requestSkin.assetBundle;
                }
            }

            if (skinBundle != null)
            {
                AssetBundleRequest assetRequest = skinBundle.LoadAssetAsync(skinBundle.GetAllAssetNames()[0]);
                yield return assetRequest;
            }
        }

        string path = AssetBundleCustomManager.GetAssetBundlePath(AssetBundleCustomManager.AssetBundleType.Enemy, false);
        path = path + "/" + name;

        AssetBundle controlledBundle = AssetBundle.GetAllLoadedAssetBundles().FirstOrDefault(b => b.name == path);

        if (controlledBundle == null)
        {
            AssetBundleCreateRequest request = null;
            bool catchException = false;

            try
            {
                request = AssetBundle.LoadFromFileAsync(path);
            }
            catch
            {
                catchException = true;
            }

            if (!catchException)
            {
                yield return request;

                controlledBundle = request.assetBundle;
            }
        }

        

        if (controlledBundle)
        {
            // The prefab is passed to CustomNetworkManager.CheckAndAddPrefabToInstantiablesList.
            // The bundle is then unloaded with false, which keeps the loaded prefab usable, before
            // its animation data is filled.
            AssetBundleRequest assetRequest = controlledBundle.LoadAssetAsync(controlledBundle.GetAllAssetNames()[0]);
            yield return assetRequest;
            allPossibleControlled[index].controlledPrefab = (GameObject) assetRequest.asset;
            CustomNetworkManager.CheckAndAddPrefabToInstantiablesList(allPossibleControlled[index].controlledPrefab);
            loadedControlledCount++;
            
            yield return null;
            controlledBundle.Unload(false);
	        var routine = CustomAnimator.FillAnimationDataRoutine(allPossibleControlled[index].controlledPrefab, false, true);
	        if (routine != null)
	        {
		        MagicDebug.DebugLog("#### Start load fillAnimData "+  allPossibleControlled[index].controlledPrefab.name + " ; "+ Time.unscaledTime);
		        yield return routine;
	        }
        }
        else
        {
            loadedControlledCount++;
        }

        yield return null;
        // The skin bundle stays loaded until the creature has finished loading and is released
        // only then, also with false.
        if (skinBundle != null)
        {
            skinBundle.Unload(false);
        }
    }

    /// <summary>
    /// Opens the exit confirmation under this object's parent. waitConfirmation then blocks input
    /// in Update until either callback runs.
    /// </summary>
    public void ExitOnlineGameSession()
    {
        confirmWndComp = InGameConfirmWindow.InstantiateConfirmWindow(confirmationWindowPrefab, transform.parent);
        if (confirmWndComp)
        {
            confirmWndComp.ConfirmAction += ConfirmExitOnlineGameSession;
            confirmWndComp.CancelAction += CancelExitOnlineGameSession;
            confirmWndComp.Init(confirmExitGameTitleTerm, confirmExitGameDescTerm, confirmExitGameYesButtonTerm, confirmExitGameNoButtonTerm, 200);
            waitConfirmation = true;
        }
    }

    /// <summary>
    /// Confirming leaves through GoBackOldMenu and unblocks input.
    /// </summary>
    private void ConfirmExitOnlineGameSession()
    {
        GoBackOldMenu();
        MagicDebug.DebugLogError("TO DO: PROPERLY QUIT ONLINE SESSION");
        waitConfirmation = false;
    }

    private void CancelExitOnlineGameSession()
    {
        waitConfirmation = false;
    }

    /// <summary>
    /// Compared by value in GetNextPlayer and GetPreviousPlayer: two values are equal only when
    /// both index and subtype match.
    /// </summary>
    [Serializable]
    public struct PlayerIndexAndSubType
    {
        public int index;
        public int subType;
    }
}

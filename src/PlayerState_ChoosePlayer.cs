/*
 * Runs a player's character-switch state. On entry it reserves a candidate slot in
 * PlayerNetSpawner's shared availablePlayers table. Each frame the player can then cycle that
 * candidate with buttons or the stick, or confirm it, which plays the call animation and asks
 * PlayerNetSpawner.ChangePlayerTo to swap the controller to the slot. GetTransitionParam must run
 * before Enter, because it picks the choosePlayerIndex that Enter pre-chooses. A pre-chosen but
 * unconfirmed slot is released when cycling away or on Exit. The static ChoosePlayerUpdate runs
 * the same cycling for a raw hardware controller and marks the slot confirmed on jump.
 */
using UnityEngine;



using Magic.Helpers;

using Magic.StateMachine;

using Rewired;

using Magic.Visual;




[System.Serializable]
public class PlayerState_ChoosePlayer : State 
{
    [Header("ChoosePlayer")]
    public float delayBeforeLeaveChoosePlayer = 3f;
    /// <summary>
    /// When false, the swap is attempted on the first update after selection. When true, the update
    /// waits for the CallNewPlayer-tagged animator state to pass 0.95 of its time, or for
    /// maxChangePlayerAnimDuration to elapse.
    /// </summary>
    public bool  waitEndOfChangePlayerAnim = false;
    /// <summary>
    /// Doubles as a debounce timer: a cycling step needs more than 0.2 s since the previous one.
    /// </summary>
    private float timeSinceLastChange = 0f;
    private bool startedChoosePlayer = false;
    /// <summary>
    /// Cap on waiting for the call animation. The timer only advances while a CallNewPlayer-tagged
    /// state is active.
    /// </summary>
    public float maxChangePlayerAnimDuration = 1f;
    private PlayerStateMachine_Generic playerStatemachine;
    /// <summary>
    /// When true, UpdateState skips the input branch and goes straight to the swap branch. Enter
    /// then also passes false as PreChooseThisPlayer's third argument.
    /// </summary>
    public bool skipPlayerInput = true;

    /// <summary>
    /// Index into PlayerNetSpawner.availablePlayers; -1 means no candidate, and UpdateState leaves
    /// the state when it sees it.
    /// </summary>
    private int choosePlayerIndex;
    private float timeSinceStartedAnim = 0f;
    public override void Init()
    {
        // Init must run before Enter or UpdateState, otherwise every playerStatemachine access
        // fails.
        playerStatemachine = (PlayerStateMachine_Generic)StateMachine;
        base.Init();
    }
    /// <summary>
    /// Captured on Enter so the solo enter and exit sounds pair up even if the hardware count
    /// changes mid-state.
    /// </summary>
    bool wasSolo;
    public override void Enter()
    {
        int idUI = playerStatemachine.controller.GetIdPlayerUI_ID();
        SingletonMagic<GlobalGameplayManager>.singleton.ResetCombo(idUI);

        wasSolo = PlayerNetSpawner.GetHardWarePlayerCount() <= 1;
        DarkTonic.MasterAudio.MasterAudio.FireCustomEventOnMasterAudio(PlayerUI.GetPlayerUI().UI_PlayerInfo_Enter);
        if (wasSolo)
        {
            DarkTonic.MasterAudio.MasterAudio.FireCustomEventOnMasterAudio(PlayerUI.GetPlayerUI().UI_PlayerInfo_Enter_Solo);
        }
        timeSinceStartedAnim = 0f;
        // Added on every Enter and removed in Exit, so a hit on this controller can abort the
        // choice through LeaveState.
        EventManager.AddListener(CustomMessage.PlayerReceiveHit, LeaveState);
        timeSinceLastChange = 0f;
        startedChoosePlayer = false;
        // Normal character inputs are disabled while choosing; Exit turns them back on.
        playerStatemachine.controller.EnableInputs = false;
        // Reserves the slot picked by GetTransitionParam so other controllers see it as taken.
        PlayerNetSpawner.PreChooseThisPlayer(choosePlayerIndex, playerStatemachine.controller.playerIdInputs, !skipPlayerInput);
        base.Enter();

    }

	/// <summary>
	/// External entry to the swap branch: it plays ChoosePlayer instead of CallNewPlayer and
	/// bypasses input cycling.
	/// </summary>
	public void PerformChoosePlayer(){
        startedChoosePlayer = true;
        playerStatemachine.controller.AnimatorCrossFade("ChoosePlayer");
	}
    public override void UpdateState()
    {
        // -1 appears when GetTransitionParam found no free slot; a running cinematic also cancels
        // the choice.
        if(choosePlayerIndex == -1 || CinematicManager.isInCinematic)
        {
            StateMachine.TransitionTo("NormalMovement");
            return;
        }
        if (startedChoosePlayer == false && skipPlayerInput == false)
        {
            if (PauseManager.IsTimePaused == false)
            {
                // The changePlayer button or a stick push beyond 0.9 to the right steps forward.
                if (playerStatemachine.controller.inputHandler.GetInputValue(InputType.changePlayer) || playerStatemachine.controller.inputHandler.data.horizontal > 0.9f)
                {
                    // Debounce example: at 60 fps the counter first exceeds 0.2 after 13 frames
                    // (13 × 1/60 ≈ 0.217 s), so a held stick advances about 4.6 slots per second.
                    if (timeSinceLastChange > 0.2f)
                    {
                        DarkTonic.MasterAudio.MasterAudio.FireCustomEventOnMasterAudio(PlayerUI.GetPlayerUI().UI_PlayerInfo_Switch);
                        // Releases the old candidate before moving on. It is skipped for the
                        // player's own slot and for slots already confirmed by someone.
                        if (choosePlayerIndex != playerStatemachine.controller.UniquePlayerPrefabID && PlayerNetSpawner.availablePlayers[choosePlayerIndex].choosed == false)
                        {
                            PlayerNetSpawner.ReleaseThisPlayer(choosePlayerIndex);
                        }
                        timeSinceLastChange = 0f;
                        choosePlayerIndex = PlayerNetSpawner.GetNextAvailable(choosePlayerIndex);
                        PlayerNetSpawner.PreChooseThisPlayer(choosePlayerIndex, playerStatemachine.controller.playerIdInputs);
                    }
                }
                // Both directions are tested in the same frame. If both fire, the left step fails
                // its debounce because the right step just reset the timer to 0.
                if (playerStatemachine.controller.inputHandler.GetInputValue(InputType.changePlayerLeft) || playerStatemachine.controller.inputHandler.data.horizontal < -0.9f)
                {
                    if (timeSinceLastChange > 0.2f)
                    {
                        DarkTonic.MasterAudio.MasterAudio.FireCustomEventOnMasterAudio(PlayerUI.GetPlayerUI().UI_PlayerInfo_Switch);
                        if (choosePlayerIndex != playerStatemachine.controller.UniquePlayerPrefabID && PlayerNetSpawner.availablePlayers[choosePlayerIndex].choosed == false)
                        {
                            PlayerNetSpawner.ReleaseThisPlayer(choosePlayerIndex);
                        }
                        timeSinceLastChange = 0f;
                        choosePlayerIndex = PlayerNetSpawner.GetPreviousAvailable(choosePlayerIndex);
                        PlayerNetSpawner.PreChooseThisPlayer(choosePlayerIndex, playerStatemachine.controller.playerIdInputs);
                    }
                }
                // Grab cancels the choice; Exit then releases the pending reservation.
                if (playerStatemachine.controller.inputHandler.GetInputValue(InputType.grab))
                {
                    StateMachine.TransitionTo("NormalMovement");
                    return;
                }
                // Jump confirms the candidate: the next update enters the swap branch, since
                // startedChoosePlayer is now true.
                if (skipPlayerInput || playerStatemachine.controller.inputHandler.GetInputValue(InputType.jump))
                {
                    DarkTonic.MasterAudio.MasterAudio.FireCustomEventOnMasterAudio(PlayerUI.GetPlayerUI().UI_PlayerInfo_Select);
                    startedChoosePlayer = true;
                    playerStatemachine.controller.AnimatorCrossFade("CallNewPlayer");
                }
            }
            // With the default of 3 s, a player who does nothing for 3 s after Enter or after the
            // last switch is sent back to NormalMovement.
            timeSinceLastChange += Time.deltaTime;
            if (timeSinceLastChange > delayBeforeLeaveChoosePlayer)
            {
                StateMachine.TransitionTo("NormalMovement");
                return;
            }
        }
        else
        {
            // With waitEndOfChangePlayerAnim false, both conditions short-circuit and the swap is
            // tried immediately.
            if (!waitEndOfChangePlayerAnim || playerStatemachine.controller.IsAnimatorStateWithTagActive("CallNewPlayer"))
            {
                timeSinceStartedAnim += Time.deltaTime;
                if (!waitEndOfChangePlayerAnim || playerStatemachine.controller.GetAnimatorStateTime() > 0.95f || timeSinceStartedAnim > maxChangePlayerAnimDuration)
                {
                    if (wasSolo)
                    {
                        DarkTonic.MasterAudio.MasterAudio.FireCustomEventOnMasterAudio(PlayerUI.GetPlayerUI().UI_PlayerInfo_Exit_Solo);
                    }
                    // If the swap is refused, the character returns to Idle and normal movement.
                    // On success this method makes no transition itself.
                    if (PlayerNetSpawner.ChangePlayerTo(playerStatemachine.controller, choosePlayerIndex, false, false) == false)
                    {
                        playerStatemachine.controller.AnimatorCrossFade("Idle");
                        StateMachine.TransitionTo("NormalMovement");
                        return;
                    }
                }
            }
        }
        base.UpdateState();
    }
    /// <summary>
    /// Walks forward with wraparound through unavailable slots. It returns true if it reaches this
    /// player's own slot first, and false at the first available slot.
    /// </summary>
    private bool IsNextAvailableMe()
    {
        int indexTmp = choosePlayerIndex;
        bool getOut = false;
        bool foundMe = false;
        while (getOut == false)
        {
            indexTmp = (indexTmp + 1) % PlayerNetSpawner.availablePlayers.Length;
            if (PlayerNetSpawner.availablePlayers[indexTmp].Available == false)
            {
                if (indexTmp == playerStatemachine.controller.UniquePlayerPrefabID)
                {
                    getOut = true;
                    foundMe = true;
                }
            }
            else
                getOut = true;
        }
        return foundMe;
    }
    /// <summary>
    /// Mirror of IsNextAvailableMe going backwards; the explicit wrap to Length - 1 is needed
    /// because C# % can return a negative result.
    /// </summary>
    private bool IsPreviousAvailableMe()
    {
        int indexTmp = choosePlayerIndex;
        bool getOut = false;
        bool foundMe = false;
        while (getOut == false)
        {
            indexTmp--;
            if (indexTmp < 0)
                indexTmp = PlayerNetSpawner.availablePlayers.Length - 1;
            if (PlayerNetSpawner.availablePlayers[indexTmp].Available == false)
            {
                if (indexTmp == playerStatemachine.controller.UniquePlayerPrefabID)
                {
                    getOut = true;
                    foundMe = true;
                }
            }
            else
                getOut = true;
        }
        return foundMe;
    }
    public override void FixedUpdateState()
    {
        base.FixedUpdateState();
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        // Also removed here so a state destroyed while active leaves no listener behind.
        EventManager.RemoveListener(CustomMessage.PlayerReceiveHit, LeaveState);
    }



    /// <summary>
    /// Releases the pre-chosen index unless it is this player's own or a confirmed slot; the solo exit
    /// sound can fire here a second time after UpdateState.
    /// </summary>
    public override void Exit()
    {
        if ( wasSolo)
        {
            DarkTonic.MasterAudio.MasterAudio.FireCustomEventOnMasterAudio(PlayerUI.GetPlayerUI().UI_PlayerInfo_Exit_Solo);
        }
        playerStatemachine.controller.EnableInputs = true;
        EventManager.RemoveListener(CustomMessage.PlayerReceiveHit, LeaveState);
        // The -1 test guards the array access. The player's own slot and confirmed slots are kept
        // reserved.
        if (choosePlayerIndex != -1 && choosePlayerIndex != playerStatemachine.controller.UniquePlayerPrefabID && PlayerNetSpawner.availablePlayers[choosePlayerIndex].choosed == false)
        {
            PlayerNetSpawner.ReleaseThisPlayer(choosePlayerIndex);
        }
        base.Exit();

    }
    public override void ReceiveMessage(System.Enum enumValue, object value = null)
    {
        base.ReceiveMessage(enumValue);

    }

    private void LeaveState(object obj)
    {
        // Reacts only to hits on this player's own controller, and only while ChangePlayer is
        // active and FlyMode is not.
        if(playerStatemachine && ((Custom2DController)obj) == playerStatemachine.controller&& StateMachine.IsStateActive("ChangePlayer") && StateMachine.IsStateActive("FlyMode") == false)
        {
            StateMachine.TransitionTo("NormalMovement");
            return;
        }
    }
    public override void GetTransitionParam(object param)
    {
        if(param is int)
        {
            int value = (int)param;
            // The sign of the parameter sets the direction relative to the player's current
            // prefab: for example, 1 picks the next free slot, while 0 or -1 picks the previous
            // one.
            if(value > 0)
            {
                choosePlayerIndex = PlayerNetSpawner.GetNextAvailable(playerStatemachine.controller.UniquePlayerPrefabID);
            }
            else
            {
                choosePlayerIndex = PlayerNetSpawner.GetPreviousAvailable(playerStatemachine.controller.UniquePlayerPrefabID);
            }
        }
        base.GetTransitionParam(param);
    }

    public override bool TransitionOverride(string tag)
    {
        // The result is used only as a check: entry is refused when no slot is free, the
        // controller has no hardware info, or the hardware is locked.
        int choosePlayerIndexNew = PlayerNetSpawner.ChooseAvailablePlayerId() ;

        HardwareControllerAndInfo hardInfo = PlayerNetSpawner.GetHardWareFromPlayer(playerStatemachine.controller) ;
        if (choosePlayerIndexNew == -1 || hardInfo == null || hardInfo.additiveLockedPlayer)
            return false;

        return base.TransitionOverride(tag);

    }

    //return false if nothing, true if pressed
    public static bool ChoosePlayerUpdate(HardwareControllerAndInfo hardInfo , ref int choosePlayerIndex, ref float timeSinceLastMove)
    {
        // The caller keeps choosePlayerIndex and timeSinceLastMove across frames through the ref
        // parameters. An index of -1 starts over from the first available slot.
        Player player = ReInput.players.GetPlayer(hardInfo.index);
        if(choosePlayerIndex == -1)
        {
            choosePlayerIndex = PlayerNetSpawner.GetNextAvailable(-1);
            if (choosePlayerIndex != -1  && PlayerNetSpawner.availablePlayers[choosePlayerIndex].choosed == false && PlayerNetSpawner.availablePlayers[choosePlayerIndex].Available == true)
            {
                PlayerNetSpawner.PreChooseThisPlayer(choosePlayerIndex, hardInfo.index, true);
            }
            else return false;
        }
        else if (PlayerNetSpawner.availablePlayers[choosePlayerIndex].choosed)
        {
            choosePlayerIndex = -1;
            return false;
        }
        if (PauseManager.IsTimePaused == false)
        {
            timeSinceLastMove += Time.deltaTime;
            // Cycling is allowed only if some other slot is free. When GetNextAvailable returns
            // the current index, it is the only choice.
            int indexTmp = PlayerNetSpawner.GetNextAvailable(choosePlayerIndex);

            if (indexTmp != -1 && choosePlayerIndex!= indexTmp)
            {
                if (player.GetButtonShortPressUp((int)InputType.changePlayer) || player.GetAxis(PlayerAction.HorizontalRaw) > 0.9f)
                {
                    if (timeSinceLastMove > 0.2f)
                    {
                        DarkTonic.MasterAudio.MasterAudio.FireCustomEventOnMasterAudio(PlayerUI.GetPlayerUI().UI_PlayerInfo_Switch);
                        timeSinceLastMove = 0f;
                        // Unlike the state methods, this release checks only the confirmed flag.
                        if (PlayerNetSpawner.availablePlayers[choosePlayerIndex].choosed == false)
                        {
                            PlayerNetSpawner.ReleaseThisPlayer(choosePlayerIndex);
                        }
                        choosePlayerIndex = indexTmp;
                        PlayerNetSpawner.PreChooseThisPlayer(choosePlayerIndex, hardInfo.index, true);
                    }
                }
                if (player.GetButtonShortPressUp((int)InputType.changePlayerLeft) || player.GetAxis(PlayerAction.HorizontalRaw) < -0.9f)
                {
                    if (timeSinceLastMove > 0.2f)
                    {
                        DarkTonic.MasterAudio.MasterAudio.FireCustomEventOnMasterAudio(PlayerUI.GetPlayerUI().UI_PlayerInfo_Switch);
                        timeSinceLastMove = 0f;
                        if (PlayerNetSpawner.availablePlayers[choosePlayerIndex].choosed == false)
                        {
                            PlayerNetSpawner.ReleaseThisPlayer(choosePlayerIndex);
                        }
                        choosePlayerIndex = PlayerNetSpawner.GetPreviousAvailable(choosePlayerIndex);
                        PlayerNetSpawner.PreChooseThisPlayer(choosePlayerIndex, hardInfo.index, true);
                    }
                }
            }

            // Jump returns true even when the candidate equals the hardware's current prefab. In
            // that case the slot table is left unchanged.
            if (player.GetButtonDown((int)InputType.jump))
            {
                if (choosePlayerIndex != -1 && choosePlayerIndex != hardInfo.playerprefabIndex)
                {
                    PlayerNetSpawner.ReleaseThisPlayer(choosePlayerIndex);

                    // Marks the slot as confirmed, unavailable and owned by this hardware index,
                    // so other choosers skip it.
                    PlayerNetSpawner.availablePlayers[choosePlayerIndex].choosed = true;
                    PlayerNetSpawner.availablePlayers[choosePlayerIndex].Available = false;
                    PlayerNetSpawner.availablePlayers[choosePlayerIndex].controllerIndex = hardInfo.index;
                    PlayerNetSpawner.MyInstance.nextBugCheck = 1.5f;
                }

                return true;
            }
            else
                PlayerUI.GetPlayerUI().SetPlayerPreChoosed(choosePlayerIndex, hardInfo.index);
        }
        return false;
    }

}

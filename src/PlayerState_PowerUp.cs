/*
 * Runs a player's power-up move as one state-machine state whose behaviour is chosen by
 * powerUp_Type. Each lifecycle override (Enter, UpdateState, FixedUpdateState, Exit,
 * ReceiveMessage) switches on that field and calls the matching per-type method. Enter does the
 * per-type setup and then EnterAllType, which stops the player from being grabbed. Exit does the
 * per-type cleanup and then ExitAllType, which allows grabbing again and fires the cancel sound
 * event. The per-type update methods watch animator tags, input and the power-up meter, and end
 * the move by transitioning to NormalMovement. Flags such as fxPowerUpAnimStarted, leavingPowerUp
 * and startedAnimLeave are shared by several types and are reset in the Enter methods that rely on
 * them.
 */
using System;
using System.Collections.Generic;
using Magic.Helpers;
using Magic.StateMachine;
using UnityEngine;

[System.Serializable]
public partial class PlayerState_PowerUp : State
{
    #region Default
    /// <summary>
    /// Picks which Enter/Update/Exit methods the state runs. Only Classic and SpawnAvatars handle
    /// messages, and Classic has no fixed-step work.
    /// </summary>
    public enum PowerUp_Type
    {
        Classic, HealZone, TouchEveryOne, SpawnAvatars
    }

    /// <summary>
    /// True only for the two types whose Enter copies damages into Fight.CurrentAttackValue. The
    /// Enter methods for HealZone and TouchEveryOne do not touch damages.
    /// </summary>
    [HideInInspector]
    public bool showDamageVariable { get { return (powerUp_Type == PowerUp_Type.SpawnAvatars 
                || powerUp_Type == PowerUp_Type.Classic); } }

    /// <summary>
    /// This field is read again on every lifecycle call. If it changes while the state is active,
    /// Exit runs the cleanup of a different type than the one Enter set up.
    /// </summary>
    public PowerUp_Type powerUp_Type;

    private PlayerStateMachine_Generic playerStatemachine;
    /// <summary>
    /// Copied into Fight.CurrentAttackValue when Classic or SpawnAvatars is entered.
    /// </summary>
    public float damages = 10f;

    /// <summary>
    /// Pushed to the transformation manager in both Init and Enter. For HealZone, the move ends
    /// when the hold input is released instead of on a new power-up press. For SpawnAvatars, it
    /// selects the looping version that drains the meter. The AI fixed update also keeps the hold
    /// input pressed while this is set.
    /// </summary>
    public bool holdButton;
    /// <summary>
    /// For SpawnAvatars, runs the looping hold version but ends it on a fresh power-up press
    /// instead of on release. Like holdButton, it skips the one-off meter cost on entry.
    /// </summary>
    public bool fakeNoHold;

    /// <summary>
    /// Set once the animator has reached a PowerUp-tagged state. The Classic, TouchEveryOne and
    /// one-shot SpawnAvatars updates only end the move after this, so a crossfade still in progress
    /// cannot end it early.
    /// </summary>
    private bool fxPowerUpAnimStarted;

    /// <summary>
    /// MasterAudio custom event fired by ExitAllType on each exit, whichever type ran and however
    /// the move ended.
    /// </summary>
    public const string powerupCancelSound = "PC_Gen_PowerUp_Cancel";

    #endregion

    #region Power Up Classic

    /// <summary>
    /// Classic only. While true, velocity is zeroed every Update. Leaving while airborne also
    /// removes the remaining jumps and air dashes.
    /// </summary>
    public bool noGravity = true;

    #endregion

    #region PowerUp HealZone

    [ShowOnCondition("powerUp_Type", typeof(PowerUp_Type), PowerUp_Type.HealZone, false)]
    public HealZonePowerUp healZone;

    /// <summary>
    /// Bit mask built in Init from the controller's ground layer and the OnlyPlayerGround layer,
    /// then passed to SemiFlyingMovement. Example: layers 8 and 9 give (1&lt;&lt;8)|(1&lt;&lt;9) =
    /// 768.
    /// </summary>
    private int layerGround;
    /// <summary>
    /// Passed by ref to SemiFlyingMovement. It is refilled to maxTimeInAir on entry, when the zone
    /// starts, every frame before the zone starts, and every frame the player is grounded. At zero
    /// or below, gravity is switched back on.
    /// </summary>
    private float currentTimeInAirRemaning;
    [ShowOnCondition("powerUp_Type", typeof(PowerUp_Type), PowerUp_Type.HealZone, false)]
    public float maxTimeInAir = 3f;
    [ShowOnCondition("powerUp_Type", typeof(PowerUp_Type), PowerUp_Type.HealZone, false)]
    public float ySpeedFactorDuringHealZonePowerUp = 3f;
    /// <summary>
    /// Swapped into CustomGravity on HealZone entry. The previous value is kept in lastGrav and
    /// restored by Exit_HealZone and by TransitionOverride.
    /// </summary>
    [ShowOnCondition("powerUp_Type", typeof(PowerUp_Type), PowerUp_Type.HealZone, false)]
    public float gravityDuringHealZonePowerUp = 2.5f;
    [ShowOnCondition("powerUp_Type", typeof(PowerUp_Type), PowerUp_Type.HealZone, false)]
    public float maxSpeedRatio_GravityInertiaDuringHealZonePowerUp = 0.25f;
    /// <summary>
    /// Meter points drained per second once the zone has started, scaled by frame time. At 3 per
    /// second, a meter of 30 lasts 10 seconds, and reaching 0 forces the leave.
    /// </summary>
    [ShowOnCondition("powerUp_Type", typeof(PowerUp_Type), PowerUp_Type.HealZone, false)]
    public float powerUpRessourceConsumption = 3f;
    /// <summary>
    /// Controller values saved before the HealZone swap, so both exit paths can put the originals
    /// back.
    /// </summary>
    private float lastGrav;
    private float lastMaxSpeedRatio_GravityInertia;
    /// <summary>
    /// Becomes true on the first frame the PowerUp tag is active while not leaving. It gates the
    /// meter drain, stick input and whether FadeOut is called.
    /// </summary>
    private bool healzoneStarted;
    /// <summary>
    /// Once true, HealZone and hold SpawnAvatars stop reading input and only wait for the leave
    /// animation to finish.
    /// </summary>
    private bool leavingPowerUp;
    /// <summary>
    /// Set during leaving when neither the PowerUp nor the PowerUpOn tag is active. This lets the
    /// state exit even if no PowerUpOff-tagged state is ever reached.
    /// </summary>
    private bool startedAnimLeave;

    #endregion

    #region Achievements
    private const string ultraAchievemnt = "Full Throttle";
    private const string allUltraAchievement = "Go go Unruly Rangers";
    #endregion


    // Classic

    #region PowerUp Classic

    private int powerUpIndex;
    private bool fxStarted;

    #endregion

    #region PowerUp

    /// <summary>
    /// While HealZone is active, restores gravity and the gravity-inertia ratio first. The tag
    /// argument is not forwarded: the base call always receives an empty string.
    /// </summary>
    public override bool TransitionOverride(string tag)
    {
        if (isActive && powerUp_Type == PowerUp_Type.HealZone)
        {
            playerStatemachine.controller.CustomGravity = lastGrav;
            playerStatemachine.controller.maxSpeedRatio_GravityInertia = lastMaxSpeedRatio_GravityInertia;
        }
        return base.TransitionOverride(string.Empty);
    }

    /// <summary>
    /// Caches the typed state machine, builds the ground mask and creates AvatarList if it is null.
    /// This must run before Enter, which dereferences playerStatemachine and clears AvatarList.
    /// </summary>
    public override void Init()
    {
        playerStatemachine = (PlayerStateMachine_Generic)(StateMachine);
        layerGround = 1 << playerStatemachine.controller.groundLayer | 1 << LayerMask.NameToLayer("OnlyPlayerGround");
        
        if (AvatarList == null)
        {
            AvatarList = new List<GameObject>();
        }
        PlayerControllerCustom playerCustom = StateMachine.controller as PlayerControllerCustom;
        if (playerCustom != null && playerCustom.transformationManager != null)
        {
            playerCustom.transformationManager.holdButton = this.holdButton;
        }
        base.Init();
    }

    /// <summary>
    /// Per-type setup runs before EnterAllType and base.Enter. Achievement checks run last and only
    /// for players not driven by the AI.
    /// </summary>
    public override void Enter()
    {
        PlayerControllerCustom playerCustom = StateMachine.controller as PlayerControllerCustom;
        if (playerCustom != null && playerCustom.transformationManager != null)
        {
            playerCustom.transformationManager.holdButton = this.holdButton;
        }

        UnrulyAnalytics.OnStartPowerUp(playerCustom);

        switch (powerUp_Type)
        {
            case PowerUp_Type.Classic:
                Enter_Classic();
                break;
            case PowerUp_Type.HealZone:
                Enter_Healzone();
                break;
            case PowerUp_Type.TouchEveryOne:
                Enter_TouchEveryOne();
                break;
            case PowerUp_Type.SpawnAvatars:
                Enter_SpawnAvatars();
                break;
        }

        EnterAllType();
        base.Enter();
        if (!playerCustom.GetIsPlayerIA())
        {
            AchievementManager.singleton.CheckAchievementsStatusByName(AchievementName.AnyPowerUp, playerCustom);
            AchievementManager.singleton.CheckAchievementsStatusByName(AchievementName.AllPowerUp, playerCustom);
        }
    }

    public void EnterAllType()
    {
        // Grabbing is blocked for every power-up type while the state is active.
        playerStatemachine.controller.FightP.canBeGrabbed = false;
    }
    public void ExitAllType()
    {
        playerStatemachine.controller.FightP.canBeGrabbed = true;
        // The cancel event fires on the animation event handler's sound object, on a normal finish
        // as well as on an interrupt.
        DarkTonic.MasterAudio.MasterAudio.FireCustomEvent(powerupCancelSound, playerStatemachine.controller.AnimationEventHandler.eventSound.gameObject, "Stop powerup");

    }

    /// <summary>
    /// The value argument is ignored, and TouchEveryOne and HealZone drop every message. The
    /// handlers cast enumValue to PlayerStateMachineMessage, which is an unboxing, so a value of
    /// another enum type throws InvalidCastException.
    /// </summary>
    public override void ReceiveMessage(Enum enumValue, object value)
    {
        switch (powerUp_Type)
        {
            case PowerUp_Type.Classic:
                ReceiveMessage_Classic(enumValue);
                break;
            case PowerUp_Type.SpawnAvatars:
                ReceiveMessage_SpawnAvatars(enumValue);
                break;
        }
    }

    /// <summary>
    /// The per-type update runs before base.UpdateState, including on frames where it has just
    /// requested a transition.
    /// </summary>
    public override void UpdateState()
    {
        switch (powerUp_Type)
        {
            case PowerUp_Type.Classic:
                Update_Classic();
                break;
            case PowerUp_Type.HealZone:
                Update_HealZone();
                break;
            case PowerUp_Type.TouchEveryOne:
                Update_TouchEveryOne();
                break;
            case PowerUp_Type.SpawnAvatars:
                Update_SpawnAvatars();
                break;
        }
        base.UpdateState();
    }

    public override void FixedUpdateState()
    {
        switch (powerUp_Type)
        {
            case PowerUp_Type.Classic:
                break;
            case PowerUp_Type.HealZone:
                FixedUpdate_HealZone();
                break;
            case PowerUp_Type.TouchEveryOne:
                FixedUpdate_TouchEveryOne();
                break;
            case PowerUp_Type.SpawnAvatars:
                FixedUpdate_SpawnAvatars();
                break;
        }
        base.FixedUpdateState();
    }

    /// <summary>
    /// Per-type cleanup runs before ExitAllType and base.Exit.
    /// </summary>
    public override void Exit()
    {
        switch (powerUp_Type)
        {
            case PowerUp_Type.Classic:
                Exit_Classic();
                break;
            case PowerUp_Type.HealZone:
                Exit_HealZone();
                break;
            case PowerUp_Type.TouchEveryOne:
                Exit_TouchEveryOne();
                break;
            case PowerUp_Type.SpawnAvatars:
                Exit_SpawnAvatars();
                break;
        }

        ExitAllType();
        base.Exit();
    }

    /// <summary>
    /// Only a move to Stun is refused; every other tag goes to the base rule.
    /// </summary>
    public override bool CanExitState(string nextStateTag)
    {
        if (nextStateTag == "Stun")
        {
            return false;
        }
        return base.CanExitState(nextStateTag);
    }

    #region Playerstate IA update
    /// <summary>
    /// For an AI player, keeps the hold input pressed until the AI's maxTimeInPowerup has elapsed
    /// in this state. Example: with a limit of 4, the hold is fed for the first 4 seconds, and
    /// after that this method stops setting it.
    /// </summary>
    public override void FixedUpdatePlayerIAState()
    {
        if (holdButton && timeSinceInState < playerStatemachine.controller.playerAI.maxTimeInPowerup)
        {
            playerStatemachine.controller.inputHandler.SetInputValue(InputType.powerUpHold, true);
        }
        base.FixedUpdatePlayerIAState();
    }
    #endregion
    #endregion

    #region Classic Powerup

    /// <summary>
    /// Pays the meter cost once, sets the animator index and starts the crossfade. It then locks
    /// inputs, turning, flipping and damage reception until Exit_Classic.
    /// </summary>
    private void Enter_Classic()
    {
        fxStarted = false;
        fxPowerUpAnimStarted = false;
        playerStatemachine.controller.FightP.CurrentPowerUpRessource -= playerStatemachine.controller.FightP.powerUpUseRessource;

        powerUpIndex = playerStatemachine.controller.CurrentPowerUpIndex;
        playerStatemachine.controller.Animator.SetFloat("PowerUpIndex", powerUpIndex);
        playerStatemachine.controller.AnimatorCrossFade("PowerUp", .15f);
        playerStatemachine.controller.Animator.SetBool("PowerUp", true);
        playerStatemachine.controller.EnableInputs = false;
        playerStatemachine.controller.DesactivateDamageReceiver(true);
        playerStatemachine.controller.Fight.CurrentAttackValue = damages;
        playerStatemachine.controller.CanPerformUturn = false;
        playerStatemachine.controller.CanFlipCharacter = false;
        fxStarted = true;
        playerStatemachine.controller.FightP.StartPowerUpFx();
        // Keeps the custom animator updating while off-screen, because Update_Classic's end checks
        // read animator state. Exit_Classic clears the flag.
        playerStatemachine.controller.customAnimator.forceUpdateEvenNotVisible = true;
    }

    private void Update_Classic()
    {
        // This uses the flag from an earlier frame, so the end check starts one frame after the
        // tag is first seen.
        if (fxPowerUpAnimStarted)
        {
            // Example: a state time of 0.92 ends the move even though the clip has not finished.
            if (!playerStatemachine.controller.IsAnimatorStateWithTagActive("PowerUp") || playerStatemachine.controller.GetAnimatorStateTime() >= .9f)
            {
                playerStatemachine.controller.FightP.TurnOffAllPowerUpFx();
                StateMachine.TransitionTo("NormalMovement");
            }
        }

        // A new power-up press after 1 s cuts the move. Online, only the owning view reacts; it
        // sends InterruptPowerupClassicRPC to the other clients and interrupts locally.
        if(timeSinceInState > 1f && playerStatemachine.controller.inputHandler.GetInputPowerUp())
        {
            if (PlayerNetSpawner.isOnline)
            {
                if (playerStatemachine.controller.MyPhotonView.isMine)
                {
                    playerStatemachine.controller.MyPhotonView.RPC("InterruptPowerupClassicRPC", PhotonTargets.Others);
                    InterruptClassic();
                }
            }
            else
            {
                InterruptClassic();
            }
            // Returning here skips setting the flag and the freeze on the interrupting frame.
            return;
        }

        if (!fxPowerUpAnimStarted && playerStatemachine.controller.IsAnimatorStateWithTagActive("PowerUp"))
        {
            fxPowerUpAnimStarted = true;
        }

        // Repeated every Update, so the player is held in place for the whole move.
        if (noGravity)
        {
            playerStatemachine.controller.RigidB2D.velocity = Vector2.zero;
            playerStatemachine.controller.NoGravityNextFrame = true;
        }
    }

    /// <summary>
    /// Shared by the input cut and the StartCinematic message. It drops the last attack fx, spawns
    /// the cut fx, turns off the power-up fx and plays NoPowerUp before returning to
    /// NormalMovement.
    /// </summary>
    private void InterruptClassic()
    {
        playerStatemachine.controller.FightP.ClearLastAttackFXs();
        FxSpawner.SpawnFx(GlobalParam.FxList.fxReferences.cutPowerUp, playerStatemachine.controller);
        playerStatemachine.controller.FightP.TurnOffAllPowerUpFx();
        playerStatemachine.controller.AnimatorPlay("NoPowerUp");
        StateMachine.TransitionTo("NormalMovement");
    }

    /// <summary>
    /// Undoes the locks set by Enter_Classic, also switches off the attack collider and adds a stop
    /// force.
    /// </summary>
    private void Exit_Classic()
    {
        playerStatemachine.controller.Animator.SetBool("PowerUp", false);
        playerStatemachine.controller.Fight.AttackColliderOff();
        playerStatemachine.controller.ActivateDamageReceiver();
        playerStatemachine.controller.EnableInputs = true;
        playerStatemachine.controller.Animator.SetFloat("Horizontal", playerStatemachine.controller.inputHandler.data.horizontal);
        playerStatemachine.controller.AddForceStop();
        playerStatemachine.controller.CanPerformUturn = true;
        playerStatemachine.controller.CanFlipCharacter = true;
        playerStatemachine.controller.FightP.TurnOffAllPowerUpFx();
        playerStatemachine.controller.customAnimator.forceUpdateEvenNotVisible = false;
        // Leaving mid-air after a gravity-free move sets the remaining jumps and air dashes to 0.
        if (noGravity && !playerStatemachine.controller.IsGrounded)
        {
            playerStatemachine.controller.AvailableJumps = 0;
            playerStatemachine.controller.AvailableAirDash = 0;
        }
    }

    private void ReceiveMessage_Classic(Enum enumValue)
    {
        switch ((PlayerStateMachineMessage)enumValue)
        {
            // Restarts the power-up fx and clears the animator's PowerUp bool. The state keeps
            // running until Update_Classic's end checks fire.
            case PlayerStateMachineMessage.PowerUpFxStarted:
                fxStarted = true;
                playerStatemachine.controller.FightP.StartPowerUpFx();
                playerStatemachine.controller.Animator.SetBool("PowerUp", false);
                break;
            case PlayerStateMachineMessage.StartCinematic:
                InterruptClassic();
                break;
        }
    }

    #endregion

    #region HealZone Powerup
    /// <summary>
    /// Saves the gravity settings and swaps in the HealZone values, then turns off damage, gravity
    /// and the corner check. The zone object itself is only activated once Update_HealZone sees the
    /// PowerUp tag.
    /// </summary>
    private void Enter_Healzone()
    {
        healzoneStarted = false;
        leavingPowerUp = false;
        startedAnimLeave = false;
        playerStatemachine.controller.Fight.SetCanReceiveDamages(false);
        playerStatemachine.controller.Animator.SetBool("PowerUp", true);
        playerStatemachine.controller.AnimatorPlay("PowerUpOn");
        playerStatemachine.controller.CanPerformUturn = false;
        playerStatemachine.controller.CanFlipCharacter = false;

        lastGrav = playerStatemachine.controller.CustomGravity;
        lastMaxSpeedRatio_GravityInertia = playerStatemachine.controller.maxSpeedRatio_GravityInertia;
        playerStatemachine.controller.CustomGravity = gravityDuringHealZonePowerUp;
        playerStatemachine.controller.maxSpeedRatio_GravityInertia = maxSpeedRatio_GravityInertiaDuringHealZonePowerUp;
        playerStatemachine.controller.DesactivateDamageReceiver(true);
        playerStatemachine.controller.DisabledGravity = true;
        playerStatemachine.controller.cornerTriggerCheck.SetActive(false);
        currentTimeInAirRemaning = maxTimeInAir;

    }

    private void Update_HealZone()
    {
        // The zone starts on the first frame the PowerUp tag is active, and the air timer is
        // refilled at that moment.
        if (!healzoneStarted && !leavingPowerUp && playerStatemachine.controller.IsAnimatorStateWithTagActive("PowerUp"))
        {
            healzoneStarted = true;
            healZone.gameObject.SetActive(true);
            currentTimeInAirRemaning = maxTimeInAir;
        }

        if (healzoneStarted)
        {
            // The drain per frame is consumption times frame time: at 3 per second and a 0.02 s
            // frame, 0.06 points.
            playerStatemachine.controller.FightP.AddPowerUpPoint(-powerUpRessourceConsumption * Time.deltaTime);
        }

        // In the leaving phase input is ignored. The state exits when a PowerUpOff-tagged clip on
        // layer 0 reaches normalizedTime 1. If the animator is in none of the PowerUp, PowerUpOn
        // or PowerUpOff tags, it exits at once.
        if (leavingPowerUp)
        {
            if (!playerStatemachine.controller.IsAnimatorStateWithTagActive("PowerUp") && !playerStatemachine.controller.IsAnimatorStateWithTagActive("PowerUpOn"))
            {
                startedAnimLeave = true;
            }

            if (playerStatemachine.controller.IsAnimatorStateWithTagActive("PowerUpOff"))
            {
                if (playerStatemachine.controller.Animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f)
                {
                    StateMachine.TransitionTo("NormalMovement");
                }
            }
            else if (startedAnimLeave)
            {
                StateMachine.TransitionTo("NormalMovement");
            }
        }
        else
        {
            // Stick input is zeroed while time is paused and before the zone starts; horizontal
            // input is also zeroed while inputs are disabled. SemiFlyingMovement still runs every
            // frame.
            float horizontal = !PauseManager.IsTimePaused ? playerStatemachine.controller.inputHandler.data.horizontal : 0f;
            float vertical = !PauseManager.IsTimePaused ? playerStatemachine.controller.inputHandler.data.vertical : 0f;

            if (!healzoneStarted)
            {
                horizontal = vertical = 0f;
                // The air timer is held full until the zone starts, so the start-up animation does
                // not use up flight time.
                currentTimeInAirRemaning = maxTimeInAir;
            }

            if (!playerStatemachine.controller.EnableInputs)
            {
                horizontal = 0f;
            }

            if (playerStatemachine.controller.IsGrounded)
            {
                currentTimeInAirRemaning = maxTimeInAir;
            }

            // This method never sets DisabledGravity back to true. After the timer runs out,
            // gravity stays on even though landing refills the timer.
            if (currentTimeInAirRemaning <= 0f)
            {
                playerStatemachine.controller.DisabledGravity = false;
            }

            playerStatemachine.controller.SemiFlyingMovement(ref currentTimeInAirRemaning, horizontal, vertical, layerGround, ySpeedFactorDuringHealZonePowerUp);

            // Leaving requires time not paused, time in state above zero, and either the hold
            // being released (holdButton) or a new power-up press (otherwise). An empty meter
            // forces the leave even while paused.
            bool leaveHealZone = (!PauseManager.IsTimePaused && (timeSinceInState > 0f));
            InputHandler inputHandler = playerStatemachine.controller.inputHandler;
            leaveHealZone &= holdButton ? !inputHandler.GetInputPowerUpHold() : inputHandler.GetInputPowerUp();
            leaveHealZone |= playerStatemachine.controller.FightP.CurrentPowerUpRessource <= 0f;

            if (leaveHealZone && !leavingPowerUp)
            {
                leavingPowerUp = true;
                playerStatemachine.controller.EnableInputs = false;
                playerStatemachine.controller.Animator.SetBool("PowerUp", false);
                // FadeOut is skipped when the zone never started. Any exception it throws is
                // swallowed, so the leave still goes ahead.
                try
                {
                    if (healzoneStarted)
                    {
                        healZone.FadeOut();
                    }
                }
                catch { }
            }

            // Also enters the leaving phase when the animator reaches PowerUpOff on its own. This
            // path leaves inputs and the PowerUp bool untouched.
            if (!leavingPowerUp && playerStatemachine.controller.IsAnimatorStateWithTagActive("PowerUpOff"))
            {
                leavingPowerUp = true;
                try
                {
                    if (healzoneStarted)
                    {
                        healZone.FadeOut();
                    }
                }
                catch (Exception)
                {

                }
            }
        }

    }

    private void FixedUpdate_HealZone()
    {

    }

    /// <summary>
    /// Reverses Enter_Healzone, and also zeroes DesiredSpeedX before restoring the saved gravity
    /// values.
    /// </summary>
    private void Exit_HealZone()
    {
        playerStatemachine.controller.ActivateDamageReceiver();
        playerStatemachine.controller.Fight.SetCanReceiveDamages(true);
        playerStatemachine.controller.EnableInputs = true;
        playerStatemachine.controller.DesiredSpeedX = 0f;
        playerStatemachine.controller.CanPerformUturn = true;
        playerStatemachine.controller.CanFlipCharacter = true;
        playerStatemachine.controller.DisabledGravity = false;

        playerStatemachine.controller.cornerTriggerCheck.SetActive(true);

        playerStatemachine.controller.CustomGravity = lastGrav;
        playerStatemachine.controller.maxSpeedRatio_GravityInertia = lastMaxSpeedRatio_GravityInertia;
    }

    #endregion

    #region TouchEveryOne Powerup

    /// <summary>
    /// Played like the classic move but writes no damages of its own: the meter cost is paid once,
    /// and inputs and damage stay off while the PowerUp animation runs.
    /// </summary>
    private void Enter_TouchEveryOne()
    {
        fxPowerUpAnimStarted = false;
        playerStatemachine.controller.FightP.CurrentPowerUpRessource -= playerStatemachine.controller.FightP.powerUpUseRessource;
        playerStatemachine.controller.AnimatorCrossFade("PowerUp", .15f);
        playerStatemachine.controller.Animator.SetBool("PowerUp", true);
        playerStatemachine.controller.EnableInputs = false;
        playerStatemachine.controller.DesactivateDamageReceiver(true);
        playerStatemachine.controller.CanPerformUturn = false;
        playerStatemachine.controller.CanFlipCharacter = false;
        playerStatemachine.controller.FightP.StartPowerUpFx();
    }

    private void Update_TouchEveryOne()
    {
        // Same end rule as the classic move: once the PowerUp-tagged animation has been seen, the
        // state leaves at 90% of the clip or when the animator has moved off it.
        if (!fxPowerUpAnimStarted)
        {
            fxPowerUpAnimStarted = playerStatemachine.controller.IsAnimatorStateWithTagActive("PowerUp");
        }
        else if (!playerStatemachine.controller.IsAnimatorStateWithTagActive("PowerUp") || playerStatemachine.controller.GetAnimatorStateTime() >= .9f)
        {
            playerStatemachine.controller.FightP.TurnOffAllPowerUpFx();
            StateMachine.TransitionTo("NormalMovement");
        }
    }

    private void FixedUpdate_TouchEveryOne()
    {

    }

    /// <summary>
    /// Undoes the locks set by Enter_TouchEveryOne. Unlike Exit_Classic, it switches off no attack
    /// collider and adds no stop force.
    /// </summary>
    private void Exit_TouchEveryOne()
    {
        playerStatemachine.controller.Animator.SetBool("PowerUp", false);
        playerStatemachine.controller.ActivateDamageReceiver();
        playerStatemachine.controller.EnableInputs = true;
        playerStatemachine.controller.CanPerformUturn = true;
        playerStatemachine.controller.CanFlipCharacter = true;
        playerStatemachine.controller.FightP.TurnOffAllPowerUpFx();
    }

    #endregion

    #region SpawnAvatars Powerup

    /// <summary>
    /// Hold version only: instantiated from the pool at the player's position and parented to the
    /// player, one every spawnOneEvery seconds.
    /// </summary>
    [ShowOnCondition("powerUp_Type", typeof(PowerUp_Type), PowerUp_Type.SpawnAvatars, false)]
    public GameObject toSpawn;

    /// <summary>
    /// The one-shot version spreads spawnCount avatars over spawningDuration. With 10 avatars over
    /// 0.5 s, one is due every 0.05 s.
    /// </summary>
    [ShowOnCondition("powerUp_Type", typeof(PowerUp_Type), PowerUp_Type.SpawnAvatars, false)]
    public int spawnCount = 10;

    [ShowOnCondition("powerUp_Type", typeof(PowerUp_Type), PowerUp_Type.SpawnAvatars, false)]
    public float spawningDuration = .5f;

    /// <summary>
    /// When true, one-shot spawning waits for the PowerUpFxStarted message. When false, it begins
    /// on entry.
    /// </summary>
    [ShowOnCondition("powerUp_Type", typeof(PowerUp_Type), PowerUp_Type.SpawnAvatars, false)]
    public bool waitForAnimEvent = true;


    /// <summary>
    /// Hold version: meter points drained per second, only while the animator state named
    /// PowerUpLoop is active.
    /// </summary>
    [ShowOnCondition("powerUp_Type", typeof(PowerUp_Type), PowerUp_Type.SpawnAvatars, false)]
    public float avatarPowerUpRessourceConsumption = 3f;

    /// <summary>
    /// Hold interval. The timer resets to 0 after each spawn, so leftover time is dropped. Example:
    /// at 0.2 with 0.03 s frames, a spawn lands at 0.21 s and the next count starts from zero.
    /// </summary>
    [ShowOnCondition("powerUp_Type", typeof(PowerUp_Type), PowerUp_Type.SpawnAvatars, false)]
    public float spawnOneEvery = 0.2f;

    /// <summary>
    /// Loop fx spawned on hold-version entry with emission on. Exit_SpawnAvatars turns its emission
    /// off, releases it to the pool and spawns fxAvatarEnd.
    /// </summary>
    [ShowOnCondition("powerUp_Type", typeof(PowerUp_Type), PowerUp_Type.SpawnAvatars, false), FxNameAttribute]
    public string fxAvatarLoop = string.Empty;

    [ShowOnCondition("powerUp_Type", typeof(PowerUp_Type), PowerUp_Type.SpawnAvatars, false), FxNameAttribute]
    public string fxAvatarEnd = string.Empty;

    /// <summary>
    /// Fx spawned once per avatar in the one-shot version; each spawned object is added to
    /// AvatarList.
    /// </summary>
    [ShowOnCondition("powerUp_Type", typeof(PowerUp_Type), PowerUp_Type.SpawnAvatars, false), FxNameAttribute]
    public string avatarFxName;

    private bool startSpawning;
    /// <summary>
    /// Number of avatars spawned in this activation. It caps the one-shot version at spawnCount,
    /// while the hold version counts without a cap.
    /// </summary>
    private int alreadySpawnedCount;
    private float spawningStartedSince;
    /// <summary>
    /// Loop fx from the hold-version entry, or null when FxSpawner returned none.
    /// </summary>
    private GameObject spawnedAvatarFx;

    /// <summary>
    /// Avatars spawned by the one-shot version. The list is cleared on each SpawnAvatars entry, and
    /// InterruptAvatar releases its entries to the pool.
    /// </summary>
    public List<GameObject> AvatarList { get; set; }

    /// <summary>
    /// The hold and fakeNoHold versions play PowerUpOn and start the loop fx. The one-shot version
    /// crossfades into the indexed PowerUp animation and pays the meter cost once. All versions
    /// then lock inputs, damage, the body collider, turning and the corner check, and reset the
    /// spawn counters.
    /// </summary>
    private void Enter_SpawnAvatars()
    {
        if (fakeNoHold || holdButton)
        {
            leavingPowerUp = false;
            startedAnimLeave = false;
            playerStatemachine.controller.Animator.SetBool("PowerUp", true);
            playerStatemachine.controller.AnimatorPlay("PowerUpOn");
            spawnedAvatarFx = FxSpawner.SpawnFx(fxAvatarLoop, playerStatemachine.controller);
            if (spawnedAvatarFx != null)
            {
                // Exit_SpawnAvatars turns emission off before releasing this fx to the pool, so it
                // is turned back on here for each new loop.
                foreach (ParticleSystem particle in spawnedAvatarFx.GetComponentsInChildren<ParticleSystem>())
                {
                    var emission = particle.emission;
                    emission.enabled = true;
                }
            }
        }
        else
        {
            powerUpIndex = playerStatemachine.controller.CurrentPowerUpIndex;
            playerStatemachine.controller.Animator.SetFloat("PowerUpIndex", powerUpIndex);
            playerStatemachine.controller.AnimatorCrossFade("PowerUp", .15f);
            playerStatemachine.controller.Animator.SetBool("PowerUp", true);
        }
        if (!holdButton && !fakeNoHold)
        {
            playerStatemachine.controller.FightP.CurrentPowerUpRessource -= playerStatemachine.controller.FightP.powerUpUseRessource;
        }

        // powerUpIndex is read here for every version; the one-shot version already read it before
        // its crossfade above.
        powerUpIndex = playerStatemachine.controller.CurrentPowerUpIndex;

        playerStatemachine.controller.EnableInputs = false;
        playerStatemachine.controller.DesactivateDamageReceiver(true);
        playerStatemachine.controller.EnableCharacterCollider(false);

        playerStatemachine.controller.Fight.CurrentAttackValue = damages;

        playerStatemachine.controller.CanPerformUturn = false;
        playerStatemachine.controller.CanFlipCharacter = false;
        if (playerStatemachine.controller.cornerTriggerCheck)
        {
            playerStatemachine.controller.cornerTriggerCheck.SetActive(false);
        }
        fxPowerUpAnimStarted = false;
        spawningStartedSince = 0f;
        alreadySpawnedCount = 0;
        startSpawning = !waitForAnimEvent;
        AvatarList.Clear();
        playerStatemachine.controller.customAnimator.forceUpdateEvenNotVisible = true;
    }

    private void Update_SpawnAvatars()
    {
        if (!holdButton && !fakeNoHold)
        {
            Update_SpawnAvatar_NoHold();
        }
        else
        {
            Update_SpawnAvatar_Hold();
        }

    }

    private void Update_SpawnAvatar_NoHold()
    {
        if (startSpawning && alreadySpawnedCount < spawnCount)
        {
            // Avatar k (counting from 0) spawns on the first frame where elapsed time divided by
            // the interval exceeds k, so at most one spawns per frame. Example: with an interval
            // of 0.05, at 0.12 s the ratio 2.4 is above the count 2, so the third avatar spawns. A
            // spawnCount of 0 skips this block, so the division never runs.
            spawningStartedSince += Time.deltaTime;
            float timeBetweenEachSpawn = spawningDuration / spawnCount;
            if (spawningStartedSince / timeBetweenEachSpawn > alreadySpawnedCount)
            {
                GameObject go = FxSpawner.SpawnFx(avatarFxName, playerStatemachine.controller);
                AvatarList.Add(go);
                // When the avatar has a fight collider, it is tied to the player's object and
                // moved onto the layer of the player's attack collider.
                FightCollider fightCollider = go.GetComponentInChildren<FightCollider>();
                if (fightCollider)
                {
                    fightCollider.attachedGameObject = playerStatemachine.gameObject;
                    if (playerStatemachine.controller.Fight2D.attackColliders.attackCol)
                    {
                        fightCollider.gameObject.layer = playerStatemachine.controller.Fight2D.attackColliders.attackCol.gameObject.layer;
                    }
                }
                alreadySpawnedCount++;
            }
        }

        if (!fxPowerUpAnimStarted && playerStatemachine.controller.IsAnimatorStateWithTagActive("PowerUp"))
        {
            fxPowerUpAnimStarted = true;
        }

        // Same cut rule as Classic: a press after 1 s, and online only the owner acts, sending
        // InterruptPowerupAvatarRPC to the others.
        if (timeSinceInState > 1f && playerStatemachine.controller.inputHandler.GetInputPowerUp())
        {
            if (PlayerNetSpawner.isOnline)
            {
                if (playerStatemachine.controller.MyPhotonView.isMine)
                {
                    playerStatemachine.controller.MyPhotonView.RPC("InterruptPowerupAvatarRPC", PhotonTargets.Others);
                    InterruptAvatar();
                }
            }
            else
            {
                InterruptAvatar();
            }
            return;
        }

        // Ends once the PowerUp tag has been seen and then left; there is no 90% cutoff here. A
        // non-owned online copy clears its own PowerUp bool.
        if (fxPowerUpAnimStarted && !playerStatemachine.controller.IsAnimatorStateWithTagActive("PowerUp"))
        {
            if (PlayerNetSpawner.isOnline && !playerStatemachine.controller.MyPhotonView.isMine)
            {
                playerStatemachine.controller.Animator.SetBool("PowerUp", false);
            }
            playerStatemachine.controller.FightP.TurnOffAllPowerUpFx();
            StateMachine.TransitionTo("NormalMovement");
        }
    }

    /// <summary>
    /// Releases the avatars in AvatarList to the pool, plays Idle, spawns the cut fx and returns to
    /// NormalMovement. StartCinematic also uses this path.
    /// </summary>
    private void InterruptAvatar()
    {
        for (int i = 0; i < AvatarList.Count; i++)
        {
            PrefabPool.Release(AvatarList[i]);
        }
        playerStatemachine.controller.Animator.SetBool("PowerUp", false);
        playerStatemachine.controller.FightP.ClearLastAttackFXs();
        playerStatemachine.controller.AnimatorPlay("Idle");
        FxSpawner.SpawnFx(GlobalParam.FxList.fxReferences.cutPowerUp, playerStatemachine.controller);
        playerStatemachine.controller.FightP.TurnOffAllPowerUpFx();
        StateMachine.TransitionTo("NormalMovement");
    }

    private void Update_SpawnAvatar_Hold()
    {
        // Spawning and meter drain run only while the animator state named PowerUpLoop is active.
        // Time spent in other states neither spawns avatars nor drains the meter.
        if (playerStatemachine.controller.IsAnimatorStateWithNameActive("PowerUpLoop"))
        {
            spawningStartedSince += Time.deltaTime;
            playerStatemachine.controller.FightP.AddPowerUpPoint(-avatarPowerUpRessourceConsumption * Time.deltaTime);
            if (spawningStartedSince > spawnOneEvery)
            {
                var spawnedAvatar = PrefabPool.Instantiate(toSpawn, playerStatemachine.transform.position, Quaternion.identity, false);
                FightCollider fightCollider = spawnedAvatar.GetComponentInChildren<FightCollider>();
                spawnedAvatar.transform.parent = playerStatemachine.transform;
                if (fightCollider)
                {
                    fightCollider.attachedGameObject = playerStatemachine.gameObject;
                    if (playerStatemachine.controller.Fight2D.attackColliders.attackCol)
                    {
                        fightCollider.gameObject.layer = playerStatemachine.controller.Fight2D.attackColliders.attackCol.gameObject.layer;
                    }
                }
                alreadySpawnedCount++;
                spawningStartedSince = 0f;
            }
        }


        if (!leavingPowerUp)
        {
            // Same test as HealZone: fakeNoHold ends on a new press, otherwise the move ends on
            // releasing the hold. An empty meter forces the leave even while paused.
            bool leaveHealZone = (!PauseManager.IsTimePaused && (timeSinceInState > 0f));
            leaveHealZone &= fakeNoHold ? playerStatemachine.controller.inputHandler.GetInputPowerUp() : !playerStatemachine.controller.inputHandler.GetInputPowerUpHold();
            leaveHealZone |= playerStatemachine.controller.FightP.CurrentPowerUpRessource <= 0f;
            if (leaveHealZone)
            {
                leavingPowerUp = true;
                playerStatemachine.controller.EnableInputs = false;
                playerStatemachine.controller.Animator.SetBool("PowerUp", false);
            }
        }
        else
        {

            // Same finish rule as HealZone's leaving phase: wait for PowerUpOff to complete, or
            // exit once outside all three power-up tags.
            if (!playerStatemachine.controller.IsAnimatorStateWithTagActive("PowerUp") && !playerStatemachine.controller.IsAnimatorStateWithTagActive("PowerUpOn"))
            {
                startedAnimLeave = true;
            }

            if (playerStatemachine.controller.IsAnimatorStateWithTagActive("PowerUpOff"))
            {
                if (playerStatemachine.controller.Animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f)
                {
                    StateMachine.TransitionTo("NormalMovement");
                }
            }
            else if (startedAnimLeave)
            {
                StateMachine.TransitionTo("NormalMovement");
            }
        }
    }

    private void FixedUpdate_SpawnAvatars()
    {

    }

    /// <summary>
    /// Undoes the locks set in Enter_SpawnAvatars, including the character collider and the corner
    /// check, and finishes the loop fx when there is one.
    /// </summary>
    private void Exit_SpawnAvatars()
    {
        playerStatemachine.controller.customAnimator.forceUpdateEvenNotVisible = false;
        if (spawnedAvatarFx != null)
        {
            foreach (ParticleSystem particle in spawnedAvatarFx.GetComponentsInChildren<ParticleSystem>())
            {
                var emission = particle.emission;
                emission.enabled = false;
            }
            PrefabPool.Release(spawnedAvatarFx);
            FxSpawner.SpawnFx(fxAvatarEnd, playerStatemachine.controller);
        }
        playerStatemachine.controller.Animator.SetBool("PowerUp", false);
        playerStatemachine.controller.Fight.AttackColliderOff();
        playerStatemachine.controller.ActivateDamageReceiver();
        playerStatemachine.controller.EnableCharacterCollider(true);
        playerStatemachine.controller.EnableInputs = true;
        playerStatemachine.controller.Animator.SetFloat("Horizontal", playerStatemachine.controller.inputHandler.data.horizontal);
        playerStatemachine.controller.AddForceStop();
        playerStatemachine.controller.CanPerformUturn = true;
        playerStatemachine.controller.CanFlipCharacter = true;
        if (playerStatemachine.controller.cornerTriggerCheck)
        {
            playerStatemachine.controller.cornerTriggerCheck.SetActive(true);
        }
    }

    private void ReceiveMessage_SpawnAvatars(Enum enumValue)
    {
        switch ((PlayerStateMachineMessage)enumValue)
        {
            // Starts one-shot spawning. The hold version does not read startSpawning, so this
            // message has no effect there.
            case PlayerStateMachineMessage.PowerUpFxStarted:
                startSpawning = true;
                break;
            case PlayerStateMachineMessage.StartCinematic:
                InterruptAvatar();
                break;
        }
    }

    #endregion

}

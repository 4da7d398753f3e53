/*
 * Runs a debug free-flight state shared by player and controlled enemy machines. Entering turns
 * off collisions, gravity, damage, shadows and FX, loosens camera follow and plays the GodMode
 * animation, and Exit turns them back on. While unpaused, UpdateState reads button combinations
 * that toggle invincibility, settings, UI and film mode, kill or heal the player, change skins,
 * destroy nearby uncontrolled enemies and tune fly and camera speeds. FixedUpdateState turns stick
 * input, scaled by those speeds, into forces.
 */
using System.Linq;
using Magic.StateMachine;
using UnityEngine;

public class PlayerState_GodMode : State
{
    /// <summary>
    /// Shared by all instances. Init sets it to 0, Enter stores the number of spawned players
    /// reporting GodMode active plus one, and Exit stores that count minus one.
    /// </summary>
    public static int playersInGodMode = 0;

    /// <summary>
    /// Fly speed multiplier, stepped by 0.1 within 0 to 10 and reset to 1 on Enter.
    /// speedRatioModifier is a held-button boost of 5, 2.5 or 1 applied on top of it.
    /// </summary>
    private float speedRatio = 1.0f;
    private float speedRatioModifier = 1.0f;
    /// <summary>
    /// Multiplier on camera zoom speed, stepped by the cross buttons the same way as speedRatio.
    /// </summary>
    private float cameraSpeedRatio = 1.0f;

    /// <summary>
    /// Stays true from Enter until the exit combo is no longer fully held, so a combo still held on
    /// entry cannot exit with the same press.
    /// </summary>
    private bool wasPushingGodModeButtons;
    private PlayerCamera cam;
    private bool cameraColWereActive;
    /// <summary>
    /// Current kill radius in units, or 0 while the kill combo is not held.
    /// </summary>
    private float lastDistanceKillCheat = 0.0f;
    private const float minimumDistanceKill = 10.0f;
    private const float killzoneExpendSpeed = 50.0f;
    private Custom2DController controller;
    private bool fullRes;
    // ReSharper disable once InconsistentNaming

    public override void Init()
    {
        // Takes the controller from whichever of the three known machine types owns this state.
        // Enter uses controller directly, so the state needs one of these machines.
        if (StateMachine is PlayerStateMachine_Generic)
        {
            controller = (StateMachine as PlayerStateMachine_Generic).controller;
        }
        else if (StateMachine is EnemyGroundControlledStateMachine)
        {
            controller = (StateMachine as EnemyGroundControlledStateMachine).controller;
        }
        else if (StateMachine is EnemyFlyControlledStateMachine)
        {
            controller = (StateMachine as EnemyFlyControlledStateMachine).controller;
        }

        cam = SingletonNoEdit<PlayerCamera>.singleton;
        playersInGodMode = 0;

		base.Init();
    }

    public override void Enter()
    {
        speedRatio = 1.0f;
        speedRatioModifier = 1.0f;
        cameraSpeedRatio = 1.0f;

        controller.DisableAllPhysCol();
        controller.DisabledGravity = true;
        controller.DesactivateDamageReceiver(true);
        controller.DisableShadowInstant();
        controller.SetFXEmitterActive(false);
        controller.EnableCharacterCollider(false);
        controller.AnimatorCrossFade("GodMode", 0.25f);

        wasPushingGodModeButtons = true;

        // Lower follow values apply while flying; Exit lerps both back to full.
        cam.FollowX = 3.0f;
        cam.FollowY = 10.0f;

        if (controller is PlayerControllerCustom && (controller as PlayerControllerCustom).cornerTriggerCheck)
            (controller as PlayerControllerCustom).cornerTriggerCheck.SetActive(false);

        if(GlobalEditorParam.instance.godModeInvisible)
        {
            controller.graphics.GetComponent<MeshRenderer>().enabled = false;
        }

        // The fight zoom offset is only changed with at most one active hardware controller, and
        // Exit resets it under the same condition.
        if(PlayerNetSpawner.ActiveHardwareCount <= 1)
        {
            SingletonMagic<FightZoom>.singleton.fightCameraEffectHandler.transform.localPosition = Vector3.zero;
        }

        playersInGodMode = PlayerNetSpawner.SpawnedPlayers.Where(play => play.stateMachine.IsStateActive("GodMode")).Count() + 1;

		base.Enter();
    }

    public override void UpdateState()
    {
        // Paused frames skip every combo, so toggles and the kill radius stay as they are.
        if (!PauseManager.IsPaused)
        {
            // Exit
            if (wasPushingGodModeButtons)
            {
                wasPushingGodModeButtons = controller.PlayerInput.GetButton("RightStickClick") && controller.PlayerInput.GetButton("Select");
            }

            // Exiting needs RightStickClick and Select held together after both were released at
            // least once since Enter. The early return skips this frame's remaining combos and
            // base.UpdateState.
            if (!wasPushingGodModeButtons && controller.PlayerInput.GetButton("RightStickClick") && controller.PlayerInput.GetButton("Select"))
            {
                StateMachine.TransitionTo("NormalMovement");
                return;
            }

            // Toggle Invincible
            if ((controller.PlayerInput.GetButtonDown("Attack") && controller.PlayerInput.GetButton("Grab")) || (controller.PlayerInput.GetButton("Attack") && controller.PlayerInput.GetButtonDown("Grab")))
            {
                // Either button may be the one just pressed, so the toggle fires once, on
                // whichever button is pressed second.
                controller.HealthManager.ChangeInvincible();
            }

            if (controller.PlayerInput.GetButtonLongPress("Heavy Attack"))
            {
                controller.ApplyIDColor(true);
            }

            // Toggle Smoke Test
            if (controller.PlayerInput.GetButtonLongPressDown("Attack"))
            {
                GlobalGameParam.singleton.smokeTest = !GlobalGameParam.singleton.smokeTest;
            }

            // Toggle Resolution
            if (controller.PlayerInput.GetButtonLongPressDown("Jump"))
            {
                GlobalGameParam.singleton.ToggleSwitchResolution();
            }

            // Toggle Quality
            if (controller.PlayerInput.GetButtonLongPressDown("Grab"))
            {
                GlobalGameParam.singleton.ToggleSwitchQuality();
            }

            // Kill Player
            if ((controller.PlayerInput.GetButtonDown("Jump") && controller.PlayerInput.GetButton("Grab")) || (controller.PlayerInput.GetButton("Jump") && controller.PlayerInput.GetButtonDown("Grab")))
            {
                // In game modes with lives, offline play sets this player's slot to 1 life before
                // the 999 damage is applied.
                if(SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyLifes() && !PlayerNetSpawner.isOnline)
                {
                    PlayerNetSpawner.hardwareController[controller.playerIdInputs].pvpData.lives = 1;
                }

                controller.HealthManager.ApplyDamage(999, StateMachine.gameObject);
            }

            // Heal Player
            if ((controller.PlayerInput.GetButtonDown("Heavy Attack") && controller.PlayerInput.GetButton("Attack")) || (controller.PlayerInput.GetButton("Heavy Attack") && controller.PlayerInput.GetButtonDown("Attack")))
            {
                controller.HealthManager.ApplyHeal(999);
                controller.FightP.AddPowerUpPoint(999f);

                // The checkpoint bonus is only added when adventureBehavior is set.
                if(SingletonMagic<GlobalGameplayManager>.singleton.adventureBehavior != null)
                {
                    SingletonMagic<GlobalGameplayManager>.singleton.adventureBehavior.AddCheckpointBonus(999);
                }
            }

            if(controller.PlayerInput.GetButtonDown("Heavy Attack") && controller.PlayerInput.GetButton("Grab"))
            {
                controller.ChangeSkinToNextOne();
            }

            if (controller.PlayerInput.GetButton("Jump") && controller.PlayerInput.GetButton("Attack"))
            {
                // The radius starts at 10 on the first held frame and grows by 50 units per
                // second; after 0.4 seconds it is 10 + 0.4 × 50 = 30.
                if (lastDistanceKillCheat <= 0.0f)
                {
                    lastDistanceKillCheat = 10.0f;
                }
                else
                {
                    lastDistanceKillCheat += Time.deltaTime * killzoneExpendSpeed;
                }

                // Two passes: enemy fight components first, then every HealthManager in the scene.
                // Each pass compares squared distance with the squared radius, avoiding a square
                // root, and skips targets with no controller or a controlled one.
                foreach (var enemy in EnemiesManager.MyInstance.GetAllEnemyFightComponents())
                {
                    // Compare sqr magnitude instead
                    if ((enemy.transform.position - StateMachine.transform.position).sqrMagnitude < lastDistanceKillCheat * lastDistanceKillCheat)
                    {
                        if(enemy.controller != null && !enemy.controller.GetIsControlled())
                        {
                            enemy.controller.HealthManager.ApplyDamage(999, StateMachine.gameObject);
                        }
                    }
                }

                foreach(HealthManager manager in GameObject.FindObjectsOfType<HealthManager>())
                {
                    // Compare sqr magnitude instead
                    if ((manager.transform.position - StateMachine.transform.position).sqrMagnitude < lastDistanceKillCheat * lastDistanceKillCheat)
                    {
                        if(manager.controller != null && !manager.controller.GetIsControlled())
                        {
                            manager.ApplyDamage(999, StateMachine.gameObject);
                        }
                    }
                }
            }
            else
            {
                // Releasing either button resets the radius, so the next hold starts again from
                // 10.
                lastDistanceKillCheat = 0.0f;
            }


            // Toggle 3D model visibility
            if (controller.PlayerInput.GetButtonDown("Jump") && controller.PlayerInput.GetButtonDown("Heavy Attack"))
            {
                // Jump and Heavy Attack must both be pressed in the same frame.
                MeshRenderer meshRenderer = controller.graphics.GetComponent<MeshRenderer>();
                meshRenderer.enabled = !meshRenderer.enabled;
            }

            //Toggle Film Mode GUI
            if (controller.PlayerInput.GetButton(29) && controller.PlayerInput.GetButtonDown(4))
            {
                // Button 29 held with button 4 pressed flips UI hiding and refreshes the player
                // UI; the combo with button 22 below also flips PlayerCamera.FilmMode.
                PlayerUI.GetPlayerUI().alwaysHideUI = !PlayerUI.GetPlayerUI().alwaysHideUI;
                PlayerUI.GetPlayerUI().interfaceGO.SetActive(!PlayerUI.GetPlayerUI().alwaysHideUI);
                PlayerUI.GetPlayerUI().PlayerUIUpdate(true, true);
            }

            if (controller.PlayerInput.GetButton(29) && controller.PlayerInput.GetButtonDown(22))
            {
                PlayerUI.GetPlayerUI().alwaysHideUI = !PlayerUI.GetPlayerUI().alwaysHideUI;
                PlayerUI.GetPlayerUI().interfaceGO.SetActive(!PlayerUI.GetPlayerUI().alwaysHideUI);
                PlayerUI.GetPlayerUI().PlayerUIUpdate(true, true);
                PlayerCamera.FilmMode = !PlayerCamera.FilmMode;
            }

            // Speed changer
            if (controller.PlayerInput.GetButtonDown("PowerUp"))
            {
                // Each press steps by 0.1 within 0 to 10; at 0 the flight force is zero.
                speedRatio = Mathf.Clamp(speedRatio + 0.1f, 0, 10);
            }
            else if(controller.PlayerInput.GetButtonDown("Special Attack"))
            {
                speedRatio = Mathf.Clamp(speedRatio - 0.1f, 0, 10);
            }

            if(controller.PlayerInput.GetButton("PowerUp Double Input 1"))
            {
                // The first held modifier button sets 5 and the second sets 2.5; holding neither
                // returns the boost to 1.
                speedRatioModifier = 5;
            }
            else if (controller.PlayerInput.GetButton("PowerUp Double Input 2"))
            {
                speedRatioModifier = 2.5f;
            }
            else
            {
                speedRatioModifier = 1;
            }

            // Normal Camera Zoom
            if (controller.PlayerInput.GetButtonDown("CrossUp"))
            {
                cameraSpeedRatio = Mathf.Clamp(cameraSpeedRatio + 0.1f, 0, 10);
            }
            else if(controller.PlayerInput.GetButtonDown("CrossDown"))
            {
                cameraSpeedRatio = Mathf.Clamp(cameraSpeedRatio - 0.1f, 0, 10);
            }

            // Use vertical dash axis for cam zoom
            float cameraInput = controller.PlayerInput.GetAxis("VerticalDash");

            if(Mathf.Abs(cameraInput) > 0.0f && PlayerNetSpawner.ActiveHardwareCount <= 1)
            {
                // Moves the fight camera effect along its local forward axis, reusing
                // killzoneExpendSpeed as a factor of 50. A full axis with ratio 1 moves it 50
                // units per second.
                SingletonMagic<FightZoom>.singleton.fightCameraEffectHandler.transform.localPosition += Vector3.forward * cameraSpeedRatio * Time.deltaTime * cameraInput * killzoneExpendSpeed;
            }
        }

		base.UpdateState();
    }

    public override void FixedUpdateState()
    {
        // Paused frames feed zero input, so no flight force is added.
        var hori = !PauseManager.IsPaused ? controller.inputHandler.data.horizontal : 0;
        var verti = !PauseManager.IsPaused ? controller.inputHandler.data.vertical : 0;
        GodModeMovement(speedRatio * speedRatioModifier * hori, speedRatio * speedRatioModifier * verti);
        
        base.FixedUpdateState();
    }

    void GodModeMovement(float horizontal, float vertical)
    {
        // Force per axis is 3 × input × RunSpeed. With speedRatio 1.2, modifier 5 and full right
        // input, the x term is 3 × 6 × RunSpeed = 18 × RunSpeed.
        controller.AddForceToRigidBody(new Vector2(3.0f * horizontal * controller.RunSpeed, 3.0f * vertical * controller.RunSpeed));
    }

    public override void Exit()
    {
        if (PlayerNetSpawner.ActiveHardwareCount <= 1)
        {
            SingletonMagic<FightZoom>.singleton.fightCameraEffectHandler.transform.localPosition = Vector3.zero;
        }

        controller.EnableAllPhysCol();
        controller.DisabledGravity = false;
        controller.ActivateDamageReceiver();
        controller.AnimatorCrossFade("Idle", 0.25f);
        cam.LerpFollowXToFull();
        cam.LerpFollowYToFull();
        controller.EnableShadow();
        controller.SetFXEmitterActive(true);
        // The mesh renderer is switched back on whether it was hidden by godModeInvisible or by
        // the Jump and Heavy Attack toggle.
        controller.graphics.GetComponent<MeshRenderer>().enabled = true;

        if (controller is PlayerControllerCustom && (controller as PlayerControllerCustom).cornerTriggerCheck)
            (controller as PlayerControllerCustom).cornerTriggerCheck.SetActive(true);

        // The character collider is restored through EnableCharacterColliderWhenPossible rather
        // than at once.
        controller.EnableCharacterColliderWhenPossible();

        // Remove state god mode
        playersInGodMode = PlayerNetSpawner.SpawnedPlayers.Where(play => play.stateMachine.IsStateActive("GodMode")).Count() - 1;

        base.Exit();
    }

    public override void ReceiveMessage(System.Enum enumValue, object value = null)
    {
        // Only the message enum is forwarded; value is not passed to base.
        base.ReceiveMessage(enumValue);
    }

    public override bool TransitionOverride(string tag)
    {
        return base.TransitionOverride(tag);
    }

    public override void GetTransitionParam(object param)
    {
        base.GetTransitionParam(param);
    }
}

/*
 * Lets only one player character type activate a gameplay element with a chosen Rewired action.
 * Players on mask layers who enter the collider are tracked in currentPlayersInZone, and that
 * action's input is given a disabled type that depends on whether they are the matching character.
 * Once the collider's reactivation countdown ends, Update watches for an on-camera, untransformed
 * player pressing the action. The matching character is run to a spot beside the element, snapped
 * there and passed to ActivateTrigger, while anyone else gets FailedActivateTrigger. ResetTrigger
 * undoes the lock, and subclasses extend ActivateTrigger, OnReset and IsGPEInUse.
 */
using Magic.Helpers;
using Magic.Visual;
using Rewired;
using System.Collections.Generic;
using UnityEngine;
using DarkTonic.MasterAudio;

public abstract class CharacterSpecificTrigger : UpdateOnVisible
{
    [Header("Global GPE Params")]
    [ActionIdProperty(typeof(RewiredActions))]
    public int actionNeeded;
    public Vector3 deadSoulTargetOffset = new Vector3(0, 20, 0);
    /// <summary>
    /// animHorizontalOffset is the X offset from this transform where the character is placed. The
    /// sign of directionAtAnimBegin is the facing required there, and 0 means any facing.
    /// </summary>
    public float animHorizontalOffset;
    public float directionAtAnimBegin;
    public float runToTargetSpeedRatio = 0.5f;
    /// <summary>
    /// How many seconds the character may stay in FastRunTransition before the activation is
    /// abandoned and reset.
    /// </summary>
    public float maxTimeGoToTarget = 2;
    public DestructibleGPE toDestroyOnActivate;
    public LayerMask mask;

    [Header("Socle")]
    public Animation socleAnimation;
    public AnimationClip toPlayOnAvailable;
    public AnimationClip toPlayOnNotAvailable;

    public enum TriggerType
    {
        MonkeyKing,
        Shifu,
        Kihong
    }
    /// <summary>
    /// Selects which PlayerPrefabType IsCorrectCharacter accepts.
    /// </summary>
    public TriggerType triggerType { get; set; }

    /// <summary>
    /// nextReactivate counts down from this after every press or reset. OnEnable starts it at a
    /// quarter of it, 0.125 s by default.
    /// </summary>
    protected float cooldown = 0.5f;
    protected Collider2D myCol;
    protected List<PlayerControllerCustom> currentPlayersInZone;
    protected bool triggerActivated;
    protected float nextReactivate;
    protected bool goToAnimPosition;
    private float beginAnimTimer;
    protected bool disableForAllPlayer;
    private InputType inputType;
    private Rewired.InputAction action;
    private float timeGoToTarget;
    protected PlayerControllerCustom controllerTrigger;

    /// <summary>
    /// Shared list of instances currently visible, filled and emptied by the visibility callbacks
    /// and by OnDisable.
    /// </summary>
    public static List<CharacterSpecificTrigger> inCameraCharacterGPE = new List<CharacterSpecificTrigger>();
    /// <summary>
    /// Connects the visibility callbacks. A component that starts disabled gets no Start call from
    /// Unity, so Start is called here to set up the collider, the player list and the input type
    /// anyway.
    /// </summary>
    public virtual void Awake()
    {
        _OnBecameVisible = OnBecameVisible;
        _OnBecameInvisible = OnBecameInvisible;

        if (!enabled)
            Start();
    }

    public override void Start()
    {
        base.Start();
        if (myCol == null)
            myCol = GetComponent<Collider2D>();
        currentPlayersInZone = new List<PlayerControllerCustom>();

        if (enabled)
            if (socleAnimation)
                socleAnimation.Play(toPlayOnAvailable.name);

        // Resolves actionNeeded once into the InputType used for every input query and disable on
        // players in the zone.
        action = ReInput.mapping.GetAction(actionNeeded);
        inputType = InputHandler.RewiredActionToInputType(action);
    }

    public override void OnEnable()
    {
        base.OnEnable();

        if (myCol == null)
            myCol = GetComponent<Collider2D>();
        // The collider stays off until Update's countdown of nextReactivate reaches zero.
        if (myCol)
            myCol.enabled = false;
        nextReactivate = cooldown * 0.25f;

        EventManager.AddListener(CustomMessage.UnPauseUI, OnUnPauseUI);
    }

    public override void OnDisable()
    {
        base.OnDisable();

        EventManager.RemoveListener(CustomMessage.UnPauseUI, OnUnPauseUI);

        // Releases the action for players still in the zone, resets the trigger and leaves the
        // visible list.
        ReEnableInputForAllPlayers();
        ResetTrigger();
        OnBecameInvisible();
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        // Passes only when the bit for the collider's layer is set in mask, so layer 8 tests 1 <<
        // 8 = 256.
        if (!enabled || ((1 << collision.gameObject.layer) & (int)mask) == 0)
            return;

        PlayerControllerCustom pControlGo = collision.transform.GetComponentInParent<PlayerControllerCustom>();
        if (pControlGo && pControlGo.isPlayer && !currentPlayersInZone.Contains(pControlGo))
        {
            // The disabled type set here is the same one Update passes to GetInputValue for that
            // player.
            pControlGo.inputHandler.SetDisabledInputValue(inputType, InputPriorityType(pControlGo));
            currentPlayersInZone.Add(pControlGo);
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        if (!enabled || ((1 << collision.gameObject.layer) & (int)mask) == 0)
            return;

        PlayerControllerCustom pControlGo = collision.transform.GetComponentInParent<PlayerControllerCustom>();
        if (pControlGo && pControlGo.isPlayer && currentPlayersInZone.Contains(pControlGo))
        {
            // Exiting restores DisabledType.none for the action before the player is dropped from
            // the list.
            pControlGo.inputHandler.SetDisabledInputValue(inputType, DisabledType.none);
            currentPlayersInZone.Remove(pControlGo);
        }
    }

    private void OnBecameVisible()
    {
        MagicGameObject.AddUniqueList(inCameraCharacterGPE, this);
    }

    private void OnBecameInvisible()
    {
        inCameraCharacterGPE.Remove(this);
    }

    public override void StartVisible()
    { }

    public override void UpdateVisible()
    { }


    /// <summary>
    /// Gives MultipleInput for the matching character and none for everyone else.
    /// </summary>
    DisabledType InputPriorityType(Custom2DController contr)
    {
        return IsCorrectCharacter(contr) ? DisabledType.MultipleInput : DisabledType.none;
    }


    protected virtual void Update()
    {
        if (PauseManager.IsTimePaused)
            return;

        // While not activated and still counting down, nothing else runs. At zero the collider is
        // enabled and the available clip plays.
        if (!triggerActivated && nextReactivate > 0)
        {
            nextReactivate -= Time.deltaTime;
            if (nextReactivate <= 0)
            {
                myCol.enabled = true;

                if (socleAnimation)
                    socleAnimation.Play(toPlayOnAvailable.name);
            }
            return;
        }

        if (!triggerActivated)
        {
            foreach (PlayerControllerCustom pControlGo in currentPlayersInZone)
            {
                //Une condition en plus qui vérifie que le joueur soit dans l'écran
                if (SingletonNoEdit<PlayerCamera>.singleton.IsInCamera(pControlGo.GetTransformPosition()) && pControlGo.inputHandler.GetInputValue(inputType, InputPriorityType(pControlGo)) &&
                    !pControlGo.transformationManager.IsTransformed && !pControlGo.transformationManager.IsInTransitionTransform_In && !pControlGo.transformationManager.IsInTransitionTransform_Out)
                {
                    // Any qualifying press, right or wrong character, restarts the countdown,
                    // which blocks further presses for cooldown seconds.
                    nextReactivate = cooldown;
                    if (IsCorrectCharacter(pControlGo))
                    {
                        triggerActivated = true;

                        if (socleAnimation)
                            socleAnimation.Play(toPlayOnNotAvailable.name);

                        controllerTrigger = pControlGo;
                        GotoAnimationTarget();
                        beginAnimTimer = 0;
                    }
                    else
                    {
                        FailedActivateTrigger(pControlGo);
                    }
                }
            }
        }
        else
        {
            // Resets when the triggering character is gone, or is inactive or dead while
            // IsGPEInUse reports false.
            if (!controllerTrigger || ((!controllerTrigger.gameObject.activeInHierarchy || controllerTrigger.IsDead) && !IsGPEInUse()))
            {
                ResetTrigger();
            }

            // While FastRunTransition is active, this only counts toward maxTimeGoToTarget. Once
            // it ends, the facing is forced first, and the character is snapped and activated only
            // when the facing matches and no U-turn is pending. Until then its rigidbody is moved
            // toward the target.
            if (goToAnimPosition)
            {
                if (!controllerTrigger.stateMachine.IsStateActive("FastRunTransition"))
                {
                    if (directionAtAnimBegin != 0 &&
                        controllerTrigger.GetSpriteDirection() != Mathf.Sign(directionAtAnimBegin))
                    {
                        controllerTrigger.MeshDirectionChoose(Mathf.Sign(directionAtAnimBegin), true, false, 1, true);
                    }

                    // Keeps the character's own Y, so only X is corrected. The X matches the run
                    // target set in GotoAnimationTarget.
                    Vector3 target = new Vector3(transform.position.x + animHorizontalOffset, controllerTrigger.transform.position.y);
                    beginAnimTimer += Time.deltaTime;
                    if (directionAtAnimBegin == 0 ||
                        (controllerTrigger.GetSpriteDirection() == Mathf.Sign(directionAtAnimBegin) &&
                        controllerTrigger.PerformUturn <= 0))
                    {
                        controllerTrigger.transform.position = target;
                        goToAnimPosition = false;
                        ActivateTrigger();
                    }
                    else
                    {
                        controllerTrigger.RigidB2D.MovePosition(target);
                    }
                }
                else
                {
                    timeGoToTarget += Time.deltaTime;
                    if (timeGoToTarget > maxTimeGoToTarget)
                    {
                        controllerTrigger.ResetBehavior(false);
                        ResetTrigger();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Locks the character for the approach by turning off inputs, the damage receiver and
    /// grabbing. ResetTrigger turns damage and grabbing back on.
    /// </summary>
    private void GotoAnimationTarget()
    {
        goToAnimPosition = true;
        controllerTrigger.EnableInputs = false;
        controllerTrigger.DesactivateDamageReceiver(true);
        controllerTrigger.FightP.canBeGrabbed = false;
        timeGoToTarget = 0;

        FastRunTransitionParam runParam = new FastRunTransitionParam();
        runParam.speedRatio = runToTargetSpeedRatio;
        runParam.tolerance = 1;
        runParam.directionAtEnd = directionAtAnimBegin;
        runParam.target = transform.position + Vector3.right * animHorizontalOffset;
        controllerTrigger.stateMachine.TransitionTo("FastRunTransition", runParam);
    }


    #region Tool

    /// <summary>
    /// Returns true as soon as one player in the zone matches, and false for an empty list or while
    /// the element is disabled for every player.
    /// </summary>
    protected bool AtLeastOneCorrectCharacter()
    {
        bool valid = false;
        for (int i = 0; i < currentPlayersInZone.Count; i++)
        {
            if (IsCorrectCharacter(currentPlayersInZone[i]))
            {
                valid = true;
                break;
            }
        }
        return valid;
    }

    private bool IsCorrectCharacter(Custom2DController controller)
    {
        // disableForAllPlayer overrides the type check and is toggled by ActivateGPE and
        // DeactivateGPE.
        if (disableForAllPlayer)
            return false;

        switch (triggerType)
        {
            case TriggerType.MonkeyKing:
                return controller.IsPlayerPrefabType(PlayerPrefabType.Monkey);
            case TriggerType.Shifu:
                return controller.IsPlayerPrefabType(PlayerPrefabType.Chifu);
            case TriggerType.Kihong:
                return controller.IsPlayerPrefabType(PlayerPrefabType.Kihong);
        }
        return false;
    }

    protected virtual void ActivateTrigger()
    {
        if (toDestroyOnActivate)
        {
            toDestroyOnActivate.DirectExplosion(Vector2.up);
        }
    }

    /// <summary>
    /// Uncontrolled players outside FlyMode are put in Puppet with the "NoAction" animation. The
    /// wait coroutine runs on the global manager, so it keeps running if this component is
    /// disabled.
    /// </summary>
    protected virtual void FailedActivateTrigger(PlayerControllerCustom controller)
    {
        MasterAudio.FireCustomEventOnMasterAudio(PlayerUI.GetPlayerUI().UI_PlayerInfo_NotUsable);
        PlayerUI.GetPlayerUI().SetCheckpointNotUsable();

        if (!controller.GetIsControlled() && !controller.stateMachine.IsStateActive("FlyMode"))
        {
            controller.stateMachine.TransitionTo("Puppet");
            controller.Animator.Play("NoAction");
            SingletonMagic<GlobalGameplayManager>.singleton.StartCoroutine(CheckPoint.WaitOutOfNoAction(controller));
        }
    }

    /// <summary>
    /// Resolves the action again instead of using inputType, so it also works when Start has not
    /// run. It returns early while the Rewired mapping or the list is unset.
    /// </summary>
    public void ReEnableInputForAllPlayers()
    {
        if (ReInput.mapping == null || currentPlayersInZone == null)
            return;

        Rewired.InputAction action = ReInput.mapping.GetAction(actionNeeded);
        foreach (PlayerControllerCustom pControlGo in currentPlayersInZone)
        {
            pControlGo.inputHandler.SetDisabledInputValue(InputHandler.RewiredActionToInputType(action), DisabledType.none);
            pControlGo.inputHandler.SetInputValue(InputHandler.RewiredActionToInputType(action), false);
        }

        currentPlayersInZone.Clear();
    }

    public void OnUnPauseUI(object param)
    {
        if (!triggerActivated)
        {
            // A trigger that is not activated restarts its countdown at 0.25 s after the UI
            // unpauses.
            nextReactivate = 0.25f;
        }
    }


    public void ActivateGPE()
    {
        disableForAllPlayer = false;
    }

    public void DeactivateGPE()
    {
        disableForAllPlayer = true;
    }

    public virtual bool IsActivated()
    {
        return triggerActivated;
    }

    /// <summary>
    /// OnReset runs before the state is cleared, so subclasses still see triggerActivated and
    /// controllerTrigger. Turning the collider off for one fixed frame lets players still inside
    /// re-enter and rejoin the cleared list.
    /// </summary>
    protected void ResetTrigger()
    {
        if (socleAnimation)
            socleAnimation.Play(toPlayOnNotAvailable.name);

        OnReset();
        triggerActivated = false;
        nextReactivate = cooldown;
        goToAnimPosition = false;
        beginAnimTimer = 0;
        ReEnableInputForAllPlayers();

        if (currentPlayersInZone != null)
            currentPlayersInZone.Clear();

        if (controllerTrigger)
        {
            controllerTrigger.ActivateDamageReceiver();
            controllerTrigger.FightP.canBeGrabbed = true;
        }

        ActivateGPE();
        if (myCol)
        {
            myCol.enabled = false;
            MagicUtility.RunAfterOneFixedFrame(this, () =>
            {
                if (gameObject.activeInHierarchy)
                    myCol.enabled = true;
            });
        }
    }

    protected virtual void ListenSpecGPEActivation(CharacterSpecificTrigger otherGPE)
    { }


    protected virtual void OnReset()
    { }

    /// <summary>
    /// Returning true keeps an activation alive when the triggering character dies or is
    /// deactivated. It is false by default.
    /// </summary>
    protected virtual bool IsGPEInUse()
    {
        return false;
    }
    #endregion
}

/*
 * Switches a player between a normal form and a transformed form, each a separate controller in
 * the same set: controller 0 is the normal form and controller transformationIndex + 1 is the
 * transformed one. Update runs a small state machine over IsTransformed and the two in-transition
 * flags. It reads the power-up input to start an IN or OUT transition, watches the animator to end
 * it, and drains the power-up resource while transformed. EndTransition hands position, physics,
 * UI and camera from one controller to the other, and Photon RPCs mirror starts and exits on other
 * clients.
 */
using System.Collections;
using System.Collections.Generic;
using Magic.Helpers;
using UnityEngine;

public class TransformationManager : MonoBehaviour
{
    [Header("Links")]
    public List <GameObject>            gameObjects = new List <GameObject> ();

    [Header("Ressource values")]
    public float                        ressourceUsePerSecond   = 10;
    /// <summary>
    /// Controller 0 needs at least this much power-up resource to start IN. Below it, the attempt
    /// plays the NoPowerUp animation and the UI no-mana cue instead.
    /// </summary>
    public float                        minResourcesToTrigger   = 100.0f;
    /// <summary>
    /// When false, the working resource is neither drained nor pushed to the transformed form and
    /// the UI while transformed.
    /// </summary>
    public bool                         consumeRessource        = true;
    /// <summary>
    /// Working copy of the resource for one transformation. It is copied from controller 0 when IN
    /// starts, drained by RessourceUse and written back to controller 0 when OUT ends.
    /// </summary>
    private float                       currentPowerUpRessource;
    /// <summary>
    /// Optional parameter stored by EffectiveStartTransitionOUT. If set, the end of OUT sends the
    /// normal form into FastRunTransition with it and then clears it.
    /// </summary>
    private FastRunTransitionParam      fastRun;
    /// <summary>
    /// Set once the watched form has entered an animator state tagged Transformation. After that,
    /// leaving the tag ends the transition even before 90% of the clip has played.
    /// </summary>
    private bool                        startedAnimTransition   = false;
    /// <summary>
    /// Edge guard on the power-up input. A press starts at most one attempt, and the button must be
    /// seen released before the next attempt counts, so holding it does not retrigger.
    /// </summary>
    private bool                        powerupReleasedSinceLastOne = false;

    /// <summary>
    /// Online, a voluntary exit by button is only accepted below this resource level, while an
    /// empty resource or a death still forces an exit. A form started with exactly 100 at 10 per
    /// second can be left by button after 3 seconds.
    /// </summary>
    private const float MAX_ONLINE_RESSOURCE_INTERRUPT          = 70;
    [Header("Transitions")]
    public Transformation_Type[] transitionTypes;

    [Header("Behavior")]
    public bool                         skipTransitionAnimForPlayerWhenOut = false;
    /// <summary>
    /// For forms whose transformation uses a Spine slot. The transformed form starts TransformIn
    /// frozen at speed 0, gets alpha 0 on all slots at the swap, and later shows every slot except
    /// the transformation slot.
    /// </summary>
    public bool                         transformationSpineSlot = false;
    /// <summary>
    /// Pre-plays TransformIn on the transformed form, frozen at speed 0, when IN starts; the speed
    /// goes back to 1 once IN completes.
    /// </summary>
    public bool                         earlyStartTransitionIN = false;
    /// <summary>
    /// Overwritten from the PlayerStateMachine's powerUp.holdButton each time an exit is checked.
    /// </summary>
    public bool                         holdButton;
    /// <summary>
    /// Switches every button-driven start and exit on or off. Exits forced by an empty resource or
    /// a death still run.
    /// </summary>
    public bool                         inputTransformationControl = true;
    /// <summary>
    /// Unless both this and inputTransformationControl are set, a transformed player only leaves
    /// the form when the resource runs out (with goOutOfTransformWhenNoRessource) or the form dies.
    /// </summary>
    public bool                         inputTransformationControlOut = false;
    /// <summary>
    /// Together with the two in-transition flags, this picks the Update branch. With none set the
    /// player is idle in normal form, with only this one it is idle transformed, and with either
    /// transition flag set a transition is being watched.
    /// </summary>
    private bool                        isTransformed = false;
    private bool                        isInTransitionTransform_In = false;
    private bool                        isInTransitionTransform_Out = false;

    private PlayerControllerCustom[]    controllers;
    private PhotonView                  photonView;
    private int                         transformationIndex = 0;
    private int                         transitionIndex = 0;
    private TransformationTransition[]  transitions;
    private PlayerUI                    playerUI = null;

    public bool IsTransformed
    {
        get { return isTransformed; }
        set { isTransformed = value; }
    }

    public bool IsInTransitionTransform_In
    {
        get
        {
            return isInTransitionTransform_In;
        }
        set
        {
            // The animator bool is pushed only on an actual change, and to every controller,
            // including the hidden form.
            if (isInTransitionTransform_In != value)
            {
                for (int i = 0; i < controllers.Length; i++)
                {
                    controllers[i].Animator.SetBool(AnimToHashCode.transitionTransformIn, value);
                }
            }
            isInTransitionTransform_In = value;
        }
    }

    public bool IsInTransitionTransform_Out
    {
        get
        {
            return isInTransitionTransform_Out;
        }
        set
        {
            if (isInTransitionTransform_Out != value)
            {
                for (int i = 0; i < controllers.Length; i++)
                {
                    controllers[i].Animator.SetBool(AnimToHashCode.transitionTransformOut, value);
                }
            }
            isInTransitionTransform_Out = value;
        }
    }

    public PlayerControllerCustom[] Controllers
    {
        get { return controllers; }
        set { controllers = value; }
    }

    public PhotonView MyPhotonView
    {
        // Fetched from this object the first time it is needed.
        get { if (!photonView) { photonView = GetComponent <PhotonView> (); } return photonView; }
        set { photonView = value; }
    }

    public int TransformationIndex
    {
        get { return transformationIndex; }
        set { transformationIndex = value; }
    }

    /// <summary>
    /// Maps transformationIndex to its controller slot, skipping slot 0, which is the normal form.
    /// Index 0 gives controller 1.
    /// </summary>
    private int TransformationControllerIndex
    {
        get
        {
            return transformationIndex + 1;
        }
    }

    public void Start()
    {
        // Each transitionTypes entry is resolved to the component of the matching class on this
        // GameObject. Array order is kept so the IN/OUT pairing holds, and an entry that matches
        // no case stays null.
        transitions = new TransformationTransition[transitionTypes.Length];

        for (int i = 0; i < transitionTypes.Length; i++)
        {
            switch (transitionTypes[i])
            {
                case Transformation_Type.Eagle_IN:
                    transitions[i] = GetComponent <TransformationTransitionEagle_IN> ();
                    break;
                case Transformation_Type.Eagle_OUT:
                    transitions[i] = GetComponent <TransformationTransitionEagle_OUT> ();
                    break;
                case Transformation_Type.Tiger_IN:
                    transitions[i] = GetComponent <TransformationTransitionTiger_IN> ();
                    break;
                case Transformation_Type.Tiger_OUT:
                    transitions[i] = GetComponent <TransformationTransitionTiger_OUT> ();
                    break;
                case Transformation_Type.BigPig_IN:
                    transitions[i] = GetComponent <TransformationTransitionBigPig_IN> ();
                    break;
                case Transformation_Type.BigPig_OUT:
                    transitions[i] = GetComponent <TransformationTransitionBigPig_OUT> ();
                    break;
                case Transformation_Type.InflatePig_IN:
                    transitions[i] = GetComponent <TransformationTransitionInflatePig_IN> ();
                    break;
                case Transformation_Type.InflatePig_OUT:
                    transitions[i] = GetComponent <TransformationTransitionInflatePig_OUT> ();
                    break;
            }
        }

        // Update controller if not online (online controller are added after start)
        if (!PlayerNetSpawner.isOnline)
        {
            UpdateControllers();
        }
            
        // Cached for the power-up bar and portrait updates made while transformed and at each
        // swap.
        playerUI = PlayerUI.GetPlayerUI();
    }

    public void UpdateControllers()
    {
		// Rebuilds the array in gameObjects order. Until this runs, Controllers is null and Update
		// returns at once.
		Controllers = new PlayerControllerCustom[gameObjects.Count];
        for (int i = 0; i < gameObjects.Count; i++)
        {
            Controllers[i] = gameObjects[i].GetComponent <PlayerControllerCustom> ();
        }
    }

    public void Update()
    {
        // Nothing runs unless both forms are present, so at least two controllers are needed.
        // Nothing runs during a demo cut either.
        if (Controllers == null || Controllers.Length < 2 || !Controllers[0] || !Controllers[TransformationControllerIndex] || GlobalParam.GlobalGameParam.demoCut)
        {
            return;
        }

        // EndTransition flags the hidden form Invisible. If every form is hidden, the player is
        // taken as absent and nothing is updated, unless a cinematic is running.
        bool anyActive = false;
        for (int i = 0; i < Controllers.Length; ++i)
        {
            if (!Controllers[i].Invisible)
            {
                anyActive = true;
                break;
            }
        }

        if (!anyActive && !CinematicManager.isInCinematic)
        {
            return;
        }

        if (!IsInTransitionTransform_Out && !IsTransformed && !IsInTransitionTransform_In)// Transform button pressed  and !IsTransformed)
        {
            if(Controllers[0].enabled)
            {
                // Seeing the button up arms the next attempt. The attempt below disarms it again
                // whether or not it succeeds.
                if(inputTransformationControl && !Controllers[0].inputHandler.GetInputPowerUpHold())
                {
                    powerupReleasedSinceLastOne = true;
                }
                startedAnimTransition = false;
                // A start needs all of these: time not paused, IsOnSafePlace(false) true, no
                // GrabCorner state, the PowerUp ability available, inputs enabled or an Attack
                // state, the button held after a release, and controller 0 alive.
                if (inputTransformationControl && !PauseManager.IsTimePaused && Controllers[0].IsOnSafePlace(false) && !Controllers[0].stateMachine.IsStateActive("GrabCorner") && Controllers[0].IsAbilityAvailable(AbilityType.PowerUp) && (Controllers[0].EnableInputs || (Controllers[0].stateMachine.IsStateActive("Attack"))) && Controllers[0].inputHandler.GetInputPowerUpHold() && powerupReleasedSinceLastOne && !Controllers[0].IsDead)
                {
                    if (Controllers[0].Fight.CurrentPowerUpRessource >= minResourcesToTrigger)
                    {
                        // Online, only the owning client starts IN, and it tells the others
                        // through TransformTransitionInRPC.
                        if (!PlayerNetSpawner.isOnline || MyPhotonView.isMine)
                        {
                            UnrulyAnalytics.OnStartPowerUp(Controllers[0]);
                            EffectiveStartTransitionIN();
                            if (PlayerNetSpawner.isOnline)
                            {
                                MyPhotonView.RPC("TransformTransitionInRPC", PhotonTargets.Others);
                            }  
                        }
                    }
                    else
                    {
                        // Not enough resource: the attempt is still used up, and only the refusal
                        // animation and UI cue play.
                        Controllers[0].AnimatorCrossFade("NoPowerUp", 0.1f);
                        PlayerUI.GetPlayerUI().PlayNoMana(Controllers[0].GetIdPlayerUI_ID());
                    }
                    powerupReleasedSinceLastOne = false;
                }
            }
        }
        else if (IsTransformed && !IsInTransitionTransform_Out && !IsInTransitionTransform_In)
        {
            // Idle transformed: this checks for a voluntary exit, or for a forced one on an empty
            // resource or a death.
            if(Controllers[TransformationControllerIndex].enabled)
            {
                startedAnimTransition = false;
                if ((inputTransformationControl && inputTransformationControlOut) || ((Controllers[TransformationControllerIndex].goOutOfTransformWhenNoRessource && currentPowerUpRessource <= 0) || Controllers[TransformationControllerIndex].IsDead))// Transform button pressed
                {
                    // Refreshed here because the exit check below reads controller 0's input
                    // handler while the transformed form is the controller in use.
                    Controllers[0].inputHandler.UpdateInputs();
                    if((Controllers[0].stateMachine as PlayerStateMachine) != null)
                    {
                        holdButton = ((PlayerStateMachine)Controllers[0].stateMachine).powerUp.holdButton;
                    }
                    // In hold mode, the button released on both forms gives true. Otherwise a new
                    // power-up press on controller 0 gives true.
                    bool btnGotReleased = inputTransformationControl && (holdButton ? (!Controllers[0].inputHandler.GetInputPowerUpHold() && !Controllers[TransformationControllerIndex].inputHandler.GetInputPowerUpHold()) : (Controllers[0].inputHandler.GetInputPowerUp()));
                    // If we press transform while in an other state, will do nothing
                    if ((!PauseManager.IsTimePaused && Controllers[0].EnableInputs && btnGotReleased && (!PlayerNetSpawner.isOnline || currentPowerUpRessource < MAX_ONLINE_RESSOURCE_INTERRUPT))
                        || ((Controllers[TransformationControllerIndex].goOutOfTransformWhenNoRessource && currentPowerUpRessource <= 0) || Controllers[TransformationControllerIndex].IsDead))
                    {
                        // Online, the owner runs the animated OUT, or an instant exit if the form
                        // died. In both cases it sends the instant-exit RPC, so other clients
                        // leave the form instantly. A non-owner acts on its own only on the form's
                        // death.
                        if (PlayerNetSpawner.isOnline)
                        {
                            if (MyPhotonView.isMine)
                            {
                                if(Controllers[TransformationControllerIndex].IsDead)
                                {
                                    Controllers[TransformationControllerIndex].GoOutOfTransformationInstant();
                                    MyPhotonView.RPC("TransformTransitionOutInstantRPC", PhotonTargets.Others);
                                }
                                else
                                {
                                    EffectiveStartTransitionOUT();
                                    MyPhotonView.RPC("TransformTransitionOutInstantRPC", PhotonTargets.Others);
                                }
                            }
                            else
                            {
                                if (Controllers[TransformationControllerIndex].IsDead)
                                {
                                    Controllers[TransformationControllerIndex].GoOutOfTransformationInstant();
                                }
                            }
                        }
                        else
                        {
                            EffectiveStartTransitionOUT();
                        }
                    }
                }
            }
        }
        else if (IsInTransitionTransform_In || IsInTransitionTransform_Out)
        {
            // Not yet swapped, so the normal form is shown and its animator is followed. For IN
            // this is the first phase; for OUT it only happens when OUT was forced before IN
            // swapped the forms.
            if (!IsTransformed)
            {
                if (IsInTransitionTransform_In)
                {
                    if (Controllers[0].IsAnimatorStateWithTagActive("Transformation"))
                    {
                        startedAnimTransition = true;
                        // Ends at 90% of the Transformation-tagged clip on layer 0, or once the
                        // animator has left that tag after entering it.
                        if (Controllers[0].Animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 0.9f)
                        {
                            EndTransitionTransformIN();
                        }  
                    }
                    else if (startedAnimTransition)
                    {
                        EndTransitionTransformIN();
                    }
                }
                else if (IsInTransitionTransform_Out)
                {
                    if (Controllers[0].IsAnimatorStateWithTagActive("Transformation"))
                    {
                        startedAnimTransition = true;
                        if (Controllers[0].Animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 0.9f)
                        {
                            EndTransitionTransformOUT();
                        }
                    }
                    else if (startedAnimTransition)
                    {
                        EndTransitionTransformOUT();
                    }
                }
            }
            else
            {
                // Already swapped, so the transformed form is followed. OUT also waits on a
                // Death-tagged state. When the form is in neither tagged state, the transition
                // also ends if the form is outside the camera.
                if (IsInTransitionTransform_Out)
                {
                    if (Controllers[TransformationControllerIndex].IsAnimatorStateWithTagActive("Transformation") || Controllers[TransformationControllerIndex].IsAnimatorStateWithTagActive("Death"))
                    {
                        startedAnimTransition = true;
                        if (Controllers[TransformationControllerIndex].Animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 0.9f)
                        {
                            EndTransitionTransformOUT();
                        }
                    }
                    else if(startedAnimTransition || !PlayerCamera.singleton.IsInCamera(Controllers[TransformationControllerIndex].GetPosition()))
                    {
                        EndTransitionTransformOUT();
                    }
                }
                else if (IsInTransitionTransform_In)
                {
                    // Second phase of IN: EffectiveEndTransitionIN has swapped the forms but kept
                    // the IN flag so this animation is followed.
                    if (Controllers[TransformationControllerIndex].IsAnimatorStateWithTagActive("Transformation"))
                    {
                        startedAnimTransition = true;
                        if (Controllers[TransformationControllerIndex].Animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 0.9f)
                        {
                            EndTransitionTransformIN();
                        }
                    }
                    else if(startedAnimTransition || !PlayerCamera.singleton.IsInCamera(Controllers[TransformationControllerIndex].GetPosition()))
                    {
                        EndTransitionTransformIN();
                    }
                }
            }
        }

        // The resource is shown as a fraction of controller 0's maximum, so 45 of 100 gives a 0.45
        // bar. Draining pauses during either transition.
        if (IsTransformed && consumeRessource)
        {
            if (playerUI && Controllers[TransformationControllerIndex].ShouldUpdateUI () && Controllers[0].ShouldUpdateUI ())
            {
                Controllers[TransformationControllerIndex].Fight.CurrentPowerUpRessource = currentPowerUpRessource;
                playerUI.UpdatePowerUpBar(currentPowerUpRessource / Controllers[0].FightP.maxPowerUpRessource, Controllers[0].GetIdPlayerUI_ID());
            }

            if (!isInTransitionTransform_In && !isInTransitionTransform_Out)
            {
                RessourceUse();
            }
        }
    }

    [PunRPC]
    void TransformTransitionInRPC()
    {
        currentPowerUpRessource = Controllers[0].Fight.CurrentPowerUpRessource;
        EffectiveStartTransitionIN();
    }

    [PunRPC]
    void TransformTransitionOutInstantRPC()
    {
        if (IsTransformed)
        {
            Controllers[TransformationControllerIndex].GoOutOfTransformationInstant();
        }
    }

    [PunRPC]
    void TransformTransitionOutRPC()
    {
        EffectiveStartTransitionOUT();
    }

    /// <summary>
    /// Starts OUT from the transformed form. Without force, it only runs while transformed and not
    /// already in a transition; force skips that check, which is how OUT can begin before IN
    /// swapped the forms. The normal form is placed at the transformed form's position, with its
    /// mesh hidden until EffectiveEndTransitionOUT shows it again.
    /// </summary>
    public void EffectiveStartTransitionOUT(FastRunTransitionParam fastRun = null, bool force = false)
    {
        if (force || (IsTransformed && !IsInTransitionTransform_Out && !IsInTransitionTransform_In))
        {
            this.fastRun = fastRun;
            IsInTransitionTransform_Out = true;
            IsInTransitionTransform_In = false;
            transitionIndex = transformationIndex * 2 + 1;
            // The transition clock restarts here, and ApplyTransitionMovement adds to it from this
            // point.
            transitions[transitionIndex].transitionSince = 0;

            Controllers[0].Animator.enabled = true;
            controllers[0].Animator.gameObject.SetActive(true); // In case of a dispawn

            if (!skipTransitionAnimForPlayerWhenOut)
            {
                Controllers[0].AnimatorPlay("TransformOut");
            }
            else
            {
                // Picks the clip that matches whether the transformed form is grounded, so the
                // normal form appears in a fitting pose.
                if(Controllers[TransformationControllerIndex].GetIsGrounded())
                {
                    Controllers[0].AnimatorPlay("Idle");
                }
                else
                {
                    Controllers[0].Animator.SetBool("IsGrounded", false); // Prevent the first frame of falling to be goodfalling instead of normalfalling
                    Controllers[0].AnimatorPlay("Falling");
                }
            }

            Controllers[0].customAnimator.MeshRenderer.enabled = false;
            Controllers[0].FreezeAnimation (false);
            
            Controllers[TransformationControllerIndex].CanPerformUturn = false;
            Controllers[TransformationControllerIndex].EnableInputs = false;
            Controllers[TransformationControllerIndex].RigidB2D.velocity = Vector2.zero;
            
            // A dead form keeps its death animation, which Update also accepts as the state to
            // wait on.
            if (!Controllers[TransformationControllerIndex].IsDead)
            {
                Controllers[TransformationControllerIndex].AnimatorPlay("TransformOut");
            }

            // The OUT transition acts on the transformed form, the same controller that
            // EndTransition later passes as from to StopTransition.
            transitions[transitionIndex].StartTransition(Controllers[TransformationControllerIndex]);
            Controllers[0].ResetSkeletonSlotToSetupPose();
            Controllers[0].ResetSkeletonPose();
            Controllers[0].customAnimator.ClearMesh();

            // From here the normal form is the controller in use, although the visibility swap
            // happens only when OUT ends.
            Controllers[TransformationControllerIndex].isControllerInUse = false;
            Controllers[0].isControllerInUse = true;

            controllers[0].transform.position = controllers[TransformationControllerIndex].transform.position;
        }
    }

    /// <summary>
    /// Starts IN from the normal form. Unlike OUT, there is no state check here: Update checks the
    /// state before calling it, while the RPC calls it directly. The transformed form is moved to
    /// the normal form's position and marked in use, but stays hidden until
    /// EffectiveEndTransitionIN swaps the forms.
    /// </summary>
    public void EffectiveStartTransitionIN()
    {
        IsInTransitionTransform_In = true;
        IsInTransitionTransform_Out = false;
        // For transformationIndex 1 this uses transition slot 2.
        transitionIndex = transformationIndex * 2;
        transitions [transitionIndex].transitionSince = 0;
        
        Controllers[0].CanPerformUturn = false;
        Controllers[0].EnableInputs = false;
        
        transitions[transitionIndex].StartTransition(Controllers[0]);

        Controllers[0].AnimatorPlay("TransformIn");

        // The cape comes back in LeaveTransitionOUT, and the shadow is un-hidden again in
        // EffectiveEndTransitionOUT.
        Controllers[0].ActivateCape(false);
        Controllers[0].ForceShadowHidden(true);
        Controllers[TransformationControllerIndex].Animator.enabled = true;
        Controllers[TransformationControllerIndex].customAnimator.ClearMesh();
        // Snapshot used for the whole transformation. RessourceUse drains this copy, not
        // controller 0's value.
        currentPowerUpRessource = Controllers[0].Fight.CurrentPowerUpRessource;

        if (transformationSpineSlot || earlyStartTransitionIN)
        {
            Controllers[TransformationControllerIndex].AnimatorPlay("TransformIn");
            Controllers[TransformationControllerIndex].SetAnimatorSpeed(0);
        }
        // Keeps the skeleton updating while the form is hidden. The flag is cleared when IN
        // completes.
        if (Controllers[TransformationControllerIndex].Skeleton != null)
        {
            Controllers[TransformationControllerIndex].Skeleton.forceUpdateEvenNotVisible = true;
        }

        Controllers[TransformationControllerIndex].isControllerInUse = true;
        Controllers[0].isControllerInUse = false;

        controllers[TransformationControllerIndex].transform.position = controllers[0].transform.position;

        // An AI-driven player hands its input id to the transformed form, whose AI is then started
        // through MagicUtility.RunAfter with a delay of 1.
        if(controllers[0].playerAI.active)
        {
            if(controllers[TransformationControllerIndex].playerAI == null || !controllers[TransformationControllerIndex].playerAI.active)
            {
                controllers[TransformationControllerIndex].playerIdInputs = controllers[0].playerIdInputs;
                MagicUtility.RunAfter(this, () =>
                {
                    controllers[TransformationControllerIndex].playerAI.InitAI(controllers[TransformationControllerIndex]);
                }, 1);
            }
        }
    }

    void RessourceUse()
	{
        if (!CinematicManager.isInCinematic)
        {
            // Clamped at 0. At 10 per second and 60 frames per second, about 0.17 is taken each
            // frame.
            currentPowerUpRessource = Mathf.Max (0, currentPowerUpRessource - ressourceUsePerSecond * Time.deltaTime);
        }
	}

    public void EndTransitionTransformIN()
    {
        EffectiveEndTransitionIN();
	}

    /// <summary>
    /// Called twice for one transformation. The first call, with IN set and not yet transformed,
    /// swaps the forms, sets IsTransformed, keeps IN set and replays TransformIn on the transformed
    /// form so Update follows that animation. The second call, with both set, clears the flags and
    /// puts the form into movement. The tail after both blocks runs on each call, and runs alone if
    /// IN was cleared in between.
    /// </summary>
    void EffectiveEndTransitionIN()
    {
        ChangeController ChangeController = new ChangeController();
        ChangeController.from = Controllers[0];
        ChangeController.to = Controllers[TransformationControllerIndex];

        if (IsInTransitionTransform_In && IsTransformed)
        {
            IsInTransitionTransform_Out = false;
            IsInTransitionTransform_In = false;
            if (ChangeController.to.Skeleton != null)
            {
                ChangeController.to.Skeleton.forceUpdateEvenNotVisible = false;
            }

            if (earlyStartTransitionIN)
            {
                ChangeController.to.SetAnimatorSpeed(1);
            }

            // Slide and NormalMovement are left as they are, and any other state is moved to
            // NormalMovement.
            if (!ChangeController.to.stateMachine.IsStateActive("Slide") && !ChangeController.to.stateMachine.IsStateActive("NormalMovement"))
            {
                ChangeController.to.stateMachine.TransitionTo("NormalMovement");
            }

            if (transformationSpineSlot)
            {
                ChangeController.to.SetAllButTransformationVisible();
            }
        }
        else if (IsInTransitionTransform_In && !IsTransformed)
        {
            if (transformationSpineSlot)
            {
                // Slots start invisible and the frozen TransformIn resumes.
                ChangeController.to.SetAlphaToAllSlots(0);
                ChangeController.to.SetAnimatorSpeed(1);
            }

            // The skin is copied one frame later, through a coroutine run on the
            // GlobalGameplayManager singleton.
            MagicUtility.RunAfterOneFrame(SingletonMagic<GlobalGameplayManager>.singleton, ()=>
            {
                ChangeController.to.ChangeSkin(ChangeController.from.GetCurrentSkinID());
            });
            EndTransition(ChangeController);
            IsTransformed = true;
            playerUI.UpdatePortraitSprite(ChangeController.to.UIspritePortrait, ChangeController.to.GetIdPlayerUI_ID());
            IsInTransitionTransform_Out = false;
            IsInTransitionTransform_In = true;
            ChangeController.to.AnimatorPlay("TransformIn");
        }

        ChangeController.to.RigidB2D.angularVelocity = 0;
        ChangeController.to.RigidB2D.velocity = Vector2.zero;
        ChangeController.to.transform.rotation = ChangeController.from.transform.rotation;
        ChangeController.from.SetFXEmitterActive(false);
        ChangeController.to.ForceShadowHidden(false);

        // Skipped when GetIsPlayerIA is true. Because it sits in the tail, it runs on both calls
        // of a transformation.
        if (!ChangeController.from.GetIsPlayerIA())
        {
            SingletonNoEdit<AchievementManager>.singleton.CheckAchievementsStatusByName(AchievementName.AnyPowerUp, ChangeController.from);
            SingletonNoEdit<AchievementManager>.singleton.CheckAchievementsStatusByName(AchievementName.AllPowerUp, ChangeController.from);
        }
    }

    public void EndTransitionTransformOUT()
    {
        EffectiveEndTransitionOUT();
	}

    /// <summary>
    /// Unlike IN, one call does it all: with IsTransformed still set it swaps the controllers,
    /// clears the flags and leaves the transition on the normal form; the lines after that block
    /// then run. The first block only runs for an OUT forced before IN swapped the forms.
    /// </summary>
    public void EffectiveEndTransitionOUT()
    {
        ChangeController ChangeController = new ChangeController();
        ChangeController.from = Controllers[TransformationControllerIndex];
        ChangeController.to = Controllers[0];

        if (IsInTransitionTransform_Out && !IsTransformed)
        {
            if (ChangeController.to.Skeleton != null)
            {
                ChangeController.to.Skeleton.forceUpdateEvenNotVisible = false;
            }

            IsInTransitionTransform_Out = false;
            IsInTransitionTransform_In = false;
            LeaveTransitionOUT(ChangeController);
        }

        // Because the first block clears the OUT flag, a forced early OUT skips both blocks below
        // and only gets the common tail.
        bool centerStateAlreadySet = false;

        if (IsInTransitionTransform_Out)
        {
            // A pending fastRun takes priority over NormalMovement and is used only once.
            if(fastRun != null)
            {
                ChangeController.to.stateMachine.TransitionTo("FastRunTransition", fastRun);
                fastRun = null;
                centerStateAlreadySet = true;
            }
            else if (!ChangeController.to.stateMachine.IsStateActive("Slide"))
            {
                centerStateAlreadySet = true;
                ChangeController.to.stateMachine.TransitionTo("NormalMovement");
            }

            ChangeController.from.ForceShadowHidden(true);
            ChangeController.to.ForceShadowHidden(false);
            ChangeController.to.EnableShadow();
        }

        if (IsInTransitionTransform_Out && IsTransformed)
        {
            EndTransition(ChangeController);
            IsTransformed = false;
            playerUI.UpdatePortraitSprite(ChangeController.to.UIspritePortrait, ChangeController.to.GetIdPlayerUI_ID());
            if (!skipTransitionAnimForPlayerWhenOut && !ChangeController.from.IsDead)
            {
                ChangeController.to.AnimatorPlay("TransformOut");
            }
            Controllers[0].UnFreezeAnimation ();
            // Reached only when the normal form was in Slide, which is replaced by NormalMovement
            // after the swap.
            if (!centerStateAlreadySet)
            {
                ChangeController.to.stateMachine.TransitionTo("NormalMovement");
            }
            
            IsInTransitionTransform_Out = false;
            IsInTransitionTransform_In = false;
            LeaveTransitionOUT(ChangeController);
        }

        // Runs whichever block ran. It skips the next landing animation and clears leftover Uturn
        // and PerformJump triggers on the restored form.
        ChangeController.to.SkipNextLandingAnim = true;
        ChangeController.to.Animator.ResetTrigger("Uturn");

        ChangeController.from.SetFXEmitterActive(false);

        ChangeController.to.Animator.ResetTrigger("PerformJump");
        ChangeController.to.customAnimator.Update ();
        ChangeController.to.nearCliffCheck.Clear ();

        // Shows the mesh that was hidden in EffectiveStartTransitionOUT.
        Controllers[0].customAnimator.MeshRenderer.enabled = true;
        
        InfiniteSoundLoopExceptionOff(controllers[TransformationControllerIndex]);
        InfiniteSoundLoopExceptionOff(controllers[0]);
        
        // The drained working copy becomes controller 0's resource. For example, 100 at IN minus 6
        // seconds at 10 per second leaves 40.
        Controllers[0].Fight.CurrentPowerUpRessource = currentPowerUpRessource;

        // A death in the transformed form carries over: the normal form is hidden and killed with
        // a null killer.
        if (ChangeController.from.IsDead)
        {
            ChangeController.to.HideAll();
            ChangeController.to.Death(null);
        }
	}

    /// <summary>
    /// Sends the normal form to idle (unless the other form died), shows its slots again with the
    /// setup pose, and turns its cape back on after EffectiveStartTransitionIN turned it off.
    /// </summary>
    void LeaveTransitionOUT(ChangeController ChangeController)
    {
        if(!ChangeController.from.IsDead)
        {
            // A dead transformed form skips the GoToIdle trigger.
            ChangeController.to.Animator.SetTrigger("GoToIdle");        // Leave the animation out transform
        }

        if (transformationSpineSlot)
        {
            ChangeController.to.SetAllButTransformationVisible();
            StartCoroutine(ResetSetupPose(ChangeController.to, 0.1f));
        }
        ChangeController.to.ActivateCape(true);
    }

    /// <summary>
    /// Core hand-over from the shown form to the hidden one, used by both IN and OUT. It covers
    /// bonuses, scale, the current transition's StopTransition, position and facing, grounding,
    /// velocity, icons, saved ratios and the camera. The incoming form gets its inputs only after
    /// 0.1 seconds, while the outgoing one is hidden with Invisible set, which Update and OnDeath
    /// rely on.
    /// </summary>
    void EndTransition(ChangeController ChangeController)
    {
        ChangeController.from.TransferBonusToOtherController(ChangeController.to);
        ChangeController.to.UpdateScale();

        // Partie Spécifique à chaque transition
        transitions [transitionIndex].StopTransition(ChangeController.from, ChangeController.to);

        // Transitioning angles
        ChangeController.to.transform.position = ChangeController.from.transform.position;
        // Flips only on a facing mismatch, so both forms face the same way.
        if (ChangeController.from.GetSpriteDirection() != ChangeController.to.GetSpriteDirection())
        {
	        ChangeController.to.FlipCharacter (true);
        }

        ChangeController.to.ActivateAllForShowingTransformOrControl();
        ChangeController.to.ReinitSkin();

        // Change grounded or not
        if (ChangeController.from.GetIsGrounded())
        {
            ChangeController.to.SetIsGrounded(true);
            ChangeController.to.transform.rotation = ChangeController.from.transform.rotation;
        }
        // Ground contacts are copied over. An incoming form that is not grounded gets 0 available
        // jumps.
        ChangeController.to.GroundCheckComp.Clear();
        ChangeController.to.GroundCheckComp.AddGrounds(ChangeController.from.GroundCheckComp, true);
        ChangeController.to.Animator.ResetTrigger("Landing");
        if (!ChangeController.to.GetIsGrounded())
        {
            ChangeController.to.AvailableJumps = 0;
        }
        ChangeController.to.Invisible = false;
        ChangeController.to.EnableInputs = false;

        // Change speed vector
        ChangeController.to.RigidB2D.velocity = ChangeController.from.RigidB2D.velocity;

        ChangeController.from.DesactivateAllForHidingTransformOrControl();
        ChangeController.from.Invisible = true;

        if (ChangeController.from.ArrowIcon)
        {
            ChangeController.to.ArrowIcon = ChangeController.from.ArrowIcon;
            ChangeController.from.ArrowIcon.transform.SetParent(ChangeController.to.transform, false);
            // The local offset is divided by the new parent's world scale so the icon sits
            // TeamIconOffset away in world units. For example, an offset y of 2 on a form scaled 2
            // gives a local y of 1.
            ChangeController.to.ArrowIcon.transform.localPosition = new Vector3(
            ChangeController.to.TeamIconOffset.x / ChangeController.to.transform.lossyScale.x,
            ChangeController.to.TeamIconOffset.y / ChangeController.to.transform.lossyScale.y,
            ChangeController.to.TeamIconOffset.z / ChangeController.to.transform.lossyScale.z);
            ChangeController.to.ArrowIcon.GetComponent<AutoScaleSprite>().ResizeNow();
            ChangeController.to.ArrowIcon.SetActive(true);
            ChangeController.to.CheckArrowIcon();
        }
        
        if (ChangeController.from.LifeBar)
        {
            ChangeController.to.LifeBar = ChangeController.from.LifeBar;
            // Same scaling as the arrow icon, but relative to the form's graphics transform.
            ChangeController.to.LifeBar.transform.parent = ChangeController.to.graphics.transform;
            ChangeController.to.LifeBar.transform.localPosition = new Vector3(
            ChangeController.to.lifeBarIconOffset.x / ChangeController.to.graphics.transform.lossyScale.x,
            ChangeController.to.lifeBarIconOffset.y / ChangeController.to.graphics.transform.lossyScale.y,
            ChangeController.to.lifeBarIconOffset.z / ChangeController.to.graphics.transform.lossyScale.z);
            ChangeController.to.LifeBar.GetComponent<AutoScaleSprite>().ResizeNow();
            ChangeController.to.LifeBar.SetActive(true);
        }

        // Forms with a prefab id of 0 or more store their life and power-up ratios in their
        // spawner entry. For example, 30 of 120 power-up gives 0.25.
        if(ChangeController.from.UniquePlayerPrefabID >= 0)
        {
            PlayerNetSpawner.availablePlayers[ChangeController.from.UniquePlayerPrefabID].spawningInfo.lastLifeRatio = ChangeController.from.HealthManager.CurrentLifeRatio;
            PlayerNetSpawner.availablePlayers[ChangeController.from.UniquePlayerPrefabID].spawningInfo.lastPowerUpRatio = (ChangeController.from.FightP.CurrentPowerUpRessource / ChangeController.from.FightP.maxPowerUpRessource);
        }
        
        EventManager.SendMessage(ChangeController, CustomMessage.PlayerTransform);

        // The outgoing form is left with inputs on and U-turns allowed, and both forms'
        // PerformUturn is reset to 0.
        ChangeController.from.EnableInputs = true;
        StartCoroutine(EnableInputDelayed(ChangeController.to, 0.1f));
        ChangeController.from.CanPerformUturn = true;
        ChangeController.to.CanPerformUturn = true;
        ChangeController.from.PerformUturn = 0;
        ChangeController.to.PerformUturn = 0;
        // During a cinematic the camera target is left as it is.
        if(!CinematicManager.isInCinematic)
        {
            PlayerCamera.singleton.UpdatePlayerTarget(ChangeController.from, ChangeController.to);
        }
    }

    public IEnumerator EnableInputDelayed(Custom2DController controller, float delay)
    {
        // WaitForSeconds uses scaled time, so the delay stretches when the time scale is lowered.
        yield return new WaitForSeconds(delay);
        controller.EnableInputs = true;
    }

    public TransformationTransition[] GetTransitions()
    {
        return transitions;
    }

    public int GetTransitionIndex()
    {
        return transitionIndex;
    }

    public void InteruptTransitionIn()
    {
        // Clears only the IN flag, and through the setter the animator bool. IsTransformed is
        // kept, so Update falls back to the idle branch for that state.
        IsInTransitionTransform_In = false;
    }

    public IEnumerator ResetSetupPose(PlayerControllerCustom controllerParam, float delayTime)
    {
        yield return new WaitForSeconds(delayTime);
        controllerParam.ResetSkeletonPose();
    }

    public void OnDeath(GameObject killer)
    {
        // Kills every controller not flagged Invisible, passing the killer along.
        for (int i = 0; i < Controllers.Length; i++)
        {
            if (!Controllers[i].Invisible)
            {
                Controllers[i].Death(killer);
            }
        }
    }

    /// <summary>
    /// Kill the player 1 when we're using the transformation.
    /// </summary>
    /// <param name="killer"></param>
    public void KillMainPlayer(GameObject killer)
    {
        if (Controllers.Length > 0)
        {
            Controllers[0].Death(killer);
        }
    }

    void InfiniteSoundLoopExceptionOff(Custom2DController target)
    {
        // Fires the MasterAudio custom event that cuts the power-up loop sound, and only for the
        // Kihong prefab type. EffectiveEndTransitionOUT calls it for both forms.
        if(target.GetPlayerPrefabType() == PlayerPrefabType.Kihong)
        {
            DarkTonic.MasterAudio.MasterAudio.FireCustomEvent("PC_PowerUp01_Off_Lp", target.AnimationEventHandler.eventSound.gameObject, "Cut loop powerup kihong");
        }
    }
}

/*
 * Runs a hierarchical state machine as a Unity component: a tree of State objects under rootState,
 * where ActiveChildState links form the active path and the deepest link is the current state.
 * Awake resolves the controller components, a subclass's StartStateMachine enters the first state,
 * and Update, FixedUpdate and LateUpdate forward each frame to the root. A transition climbs from
 * the deepest active state toward the root until an ancestor activates the requested tag, exits
 * the states it passed and enters the new branch. Online, TransitionTo applies transitions on the
 * owning client and relays most of them through the PunRPC methods, which also carry grab, throw
 * and power-up events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Magic.Helpers;
using Magic.StateMachine;
using UnityEngine;

namespace Magic.StateMachine
{
    /// <summary>
    /// Only one state machine is allowed per GameObject, and GlobalInit resolves its controllers
    /// with GetComponent on that same object.
    /// </summary>
    [Serializable]
    [DisallowMultipleComponent]
    public class StateMachine : MonoBehaviour, IFxReferences, IBundleReferences
    {
        /// <summary>
        /// Root of the state tree; GlobalInit recreates it when null, clears its parent and points
        /// its StateMachine back at this component.
        /// </summary>
        public State rootState = new State();
        /// <summary>
        /// Maps each state tag to an active flag. FillTags adds missing tags as false, ClearTags
        /// resets every value to false, and IsStateActive adds an unknown tag on first query.
        /// </summary>
        public Dictionary<string, bool> activeTags = new Dictionary<string, bool>();

        public string currentStateName;
        /// <summary>
        /// Deepest active state as it was just before the last completed transition;
        /// TransitionToPreviousState returns to it.
        /// </summary>
        public State previousState;
        /// <summary>
        /// When true, GlobalInit skips every GetComponent lookup, so controller and customBehavior
        /// keep whatever was assigned elsewhere, and hasController is false if controller was never
        /// set.
        /// </summary>
        public bool cheapStateMachine;
        /// <summary>
        /// Controller whose PhotonView and input handler TransitionTo uses for ownership checks and
        /// relayed RPCs; GlobalInit fills it when left empty.
        /// </summary>
        [SerializeField] private Custom2DController rootStateMachineController;
        /// <summary>
        /// Cached in GlobalInit from controller; FixedUpdate reads this flag, so a controller
        /// assigned later goes unseen until GlobalInit runs again.
        /// </summary>
        private bool hasController;

        /// <summary>
        /// Shared by every EffectiveTransitionTo call and cleared at the start of each one.
        /// </summary>
        private List<State> statesToExit = new List<State>();

        public AI2DController controllerAI { get; set; }

        public PlayerControllerCustom controllerPlayer { get; set; }
        
        /// <summary>
        /// Set by GlobalInit to the player controller when one exists, otherwise to the AI
        /// controller.
        /// </summary>
        public Custom2DController controller { get; set; }

        /// <summary>
        /// Light controller when present, otherwise the same object as controller; Awake skips
        /// ResetStateMachine when this is set.
        /// </summary>
        public CustomBehavior customBehavior { get; set; }

        public CustomLightController controllerLight { get; set; }

        public Dictionary<string, bool> ActiveTags
        {
            get { return activeTags; }
            set { activeTags = value; }
        }
        
        public State currentState { get; set; }
        public bool globalInit { get; set; }

        /// <summary>
        /// These two properties return a new empty list on each get; subclasses override them to
        /// report the references they need.
        /// </summary>
        public virtual List<string> FxReferences
        {
            get { return new List<string>(); }
        }

        public virtual List<BundleReference> BundleReferences
        {
            get { return new List<BundleReference>(); }
        }

        /// <summary>
        /// When non-empty, it replaces the first-state tag or type chosen by either
        /// InitStateMachine overload; ForceStart sets it.
        /// </summary>
        public string overrideFirstState { get; set; }
        /// <summary>
        /// Guards both InitStateMachine overloads so that the first state is entered once;
        /// ResetStateMachine clears it to allow another start.
        /// </summary>
        public bool initStateMachineAlreadyCalled { get; set; }

        /// <summary>
        /// Set once the AdditionalStates step has run; nothing here clears it, so that step runs at
        /// most once per component.
        /// </summary>
        public bool alreadyDoneResetStateMachine { get; set; }

        
        public void Awake()
        {
            // Clears globalInit first, so the controller lookups rerun even if they already ran.
            DoItOnlyOnce();
            // GlobalInit sets customBehavior only when it finds a controller or a light
            // controller, so this reset runs only on objects with neither.
            if (!customBehavior)
            {
                ResetStateMachine();
            }
        }

        public void Start()
        {

            // Unity calls Start after Awake, so the controllers resolved there are in place. The
            // base StartStateMachine does nothing, and subclasses enter their first state from it.
            StartStateMachine();
        }

        
        /// <summary>
        /// Resolves controllers only if GlobalInit has not run, then reopens the InitStateMachine
        /// guard and marks every known tag inactive. Active states are left untouched; only the
        /// flags and the guard change.
        /// </summary>
        public virtual void ResetStateMachine()
        {
            if (!globalInit)
            {
                DoItOnlyOnce();
            }

            initStateMachineAlreadyCalled = false;
            ClearTags();
        }
        
        public virtual void StartStateMachine()
        {
        }

        public virtual void DoItOnlyOnce()
        {
            // Clearing the flag defeats GlobalInit's own guard, so each call here reruns the
            // lookups.
            globalInit = false;
            GlobalInit();
        }



        /// <summary>
        /// Walks the whole tree depth-first, inactive branches included, and registers each unknown
        /// tag as false. Existing entries keep their value, so a tag used by several states shares
        /// one entry.
        /// </summary>
        public void FillTags(State state)
        {
            for (int i = 0; i < state.tags.Count; i++)
            {
                if (!ActiveTags.ContainsKey(state.tags[i]))
                {
                    ActiveTags[state.tags[i]] = false;
                }
            }

            for (int i = 0; i < state.Childstates.Count; i++)
            {
                FillTags(state.Childstates[i]);
            }
        }

        public void ClearTags()
        {
            // Keys are copied to a list first, because assigning through the indexer while
            // enumerating Keys would invalidate the enumerator.
            var tags = ActiveTags.Keys.ToList();
            for (int i = 0; i < tags.Count; i++)
            {
                ActiveTags[tags[i]] = false;
            }
        }

        public virtual void GlobalInit()
        {
            if (!globalInit)
            { 
                if (!cheapStateMachine)
                {
                    // Only empty references are looked up, so values assigned before Awake are
                    // kept.
                    if (!controllerAI)
                    {
                         controllerAI = GetComponent<AI2DController>();
                    }
                    if (!controllerPlayer)
                    {
                        controllerPlayer = GetComponent<PlayerControllerCustom>();
                    }
                    
                    if (!controllerLight)
                    {
                        controllerLight = GetComponent<CustomLightController>();
                    }
                    // Order sets precedence: a player controller overwrites an AI controller on
                    // the same object, and further down a light controller overwrites controller
                    // as customBehavior.
                    if (controllerAI)
                    {
                        controller = controllerAI;
                    }
                    if (controllerPlayer)
                    {
                        controller = controllerPlayer;
                    }

                    if (controller)
                    {
                        customBehavior = controller;
                    }
                
                    if (controllerLight)
                    {
                        customBehavior = controllerLight;
                    }
                    
                    if (!rootStateMachineController)
                    {
                        rootStateMachineController = GetComponent<Custom2DController>();
                    }
                }

                // Set before the root is prepared, so any later call skips this whole block.
                globalInit = true;
        
                if (rootState == null)
                {
                    rootState = new State();
                }
        
                rootState.ParentState = null;
                rootState.StateMachine = this; 
                // Uses Unity's bool conversion of the component, which is false for an unassigned
                // or destroyed controller.
                hasController = controller;

            }
        }

   
        public void ForceStart(string overrideFirstState = "")
        {
            // In CustomizableStateMachine this reaches InitStateMachine, which uses the override
            // only while its guard is open, for example after ResetStateMachine.
            this.overrideFirstState = overrideFirstState;
            StartStateMachine();
        }
        
        /// <summary>
        /// Chooses the first state by the type StateType unless overrideFirstState names a tag.
        /// Unlike the tag overload, it runs neither the AdditionalStates step nor FillTags.
        /// </summary>
        protected virtual void InitStateMachine<StateType>(object param = null)
        {
            if (!initStateMachineAlreadyCalled)
            {

                string firstStateTag = null;
                if (!string.IsNullOrEmpty(overrideFirstState))
                {
                    firstStateTag = overrideFirstState;
                }

                initStateMachineAlreadyCalled = true;
                bool interrupt = false;

                // Every state in the tree is initialised before the first one is activated and
                // entered.
                InitAll();

                if (firstStateTag != null)
                {
                    rootState.ActivateStateType(firstStateTag, ref interrupt, param);
                }
                else
                {
                    rootState.ActivateStateType<StateType>(ref interrupt, param);
                }
                rootState.Enter();

            }
        }

        /// <summary>
        /// Tag-based start used by CustomizableStateMachine. Once per component, an
        /// AdditionalStates component on the same object adds its states. Then, once per reset, it
        /// activates the tag or overrideFirstState, enters from the root and registers every tag.
        /// </summary>
        protected virtual void InitStateMachine(string tag, object param = null)
        {
            if (!alreadyDoneResetStateMachine)
            {
                AdditionalStates additionalStates = GetComponent<AdditionalStates>();
                if (additionalStates)
                {
                    additionalStates.AddNewStates(this);
                }

                alreadyDoneResetStateMachine = true;
            }

            if (!initStateMachineAlreadyCalled)
            {
                if (!string.IsNullOrEmpty(overrideFirstState))
                {
                   tag = overrideFirstState;
                }

                initStateMachineAlreadyCalled = true;
                bool interrupt = false;

                InitAll();
           
                rootState.ActivateStateType(tag, ref interrupt, param);
                rootState.Enter();
                // Runs after the tree is complete, so states added by AdditionalStates also have
                // their tags registered.
                FillTags(rootState);

            }
        }
        

        protected virtual void Update()
        {
            

            rootState.UpdateState();
        }

        protected virtual void FixedUpdate()
        {
            // For a controller driven as an AI player, input is cleared and the AI pass runs
            // first, so the regular fixed update reads only input written during this step.
            if (hasController && controller.GetIsPlayerIA())
            {
                controller.inputHandler.ResetAllInput();
                rootState.FixedUpdatePlayerIAState();
            }

            rootState.FixedUpdateState();
        }

        protected virtual void LateUpdate()
        {
            rootState.LateUpdateState();
        }

        void OnDestroy()
        {
            rootState.OnDestroy();
        }

        /// <summary>
        /// Receiving side of the GrabCorner relay in TransitionTo. In place of the parameter
        /// object, param arrives as the int view ID of the corner's PhotonView. The receiver finds
        /// that object, rebuilds the parameter from its CornerTrigger and transitions unforced; any
        /// other tag passes through unchanged.
        /// </summary>
        [PunRPC]
        public virtual void EffectiveTransitionToCustomParamPunRPC(string tagParam, object param = null, bool forceTransition = false)
        {
            if (tagParam == "GrabCorner")
            {
                GameObject serializedTrigger = PhotonView.Find((int)param).gameObject;
                
                
                CornerTrigger cornerTrigger = serializedTrigger.GetComponent<CornerTrigger>();
                CornerTrigger.CornerTriggerParam cornerTriggerParam = new CornerTrigger.CornerTriggerParam(cornerTrigger.cornerTarget,cornerTrigger.isCliffHanger,
                    cornerTrigger.overrideNoStickOnWallAfterClimb,cornerTrigger.flipPlayerToCornerDirection,cornerTrigger.canFlipDuringGrabState,cornerTrigger.applyPlayerForceToRigidbody,
                    cornerTrigger.forceDuringGrabCornerStateRatio,cornerTrigger.transform, cornerTrigger.maxRigidbodyAnglePlayerCanApplyForces, cornerTrigger.applyForceType);
                
                EffectiveTransitionTo(tagParam, cornerTriggerParam, false);
            }
            else
            {
                EffectiveTransitionTo(tagParam, param, forceTransition);
            }
            
        }

        [PunRPC]
        public void InterruptCrushAttackRPC()
        {
            // Changes the animation only while the crush idle animation is playing; otherwise the
            // call does nothing.
            if (controller.IsAnimatorStateWithNameActive("CrushIdle"))
            {
                controller.AnimatorPlay("Falling");
            }
           
        }

        [PunRPC]
        public void InterruptPowerupClassicRPC()
        {
            // Cancels a power-up on this client: clears the last attack effects, spawns the
            // cut-power-up effect, switches power-up effects off and plays NoPowerUp.
            controller.FightP.ClearLastAttackFXs();
            FxSpawner.SpawnFx(GlobalParam.FxList.fxReferences.cutPowerUp, controller, true);
            controller.FightP.TurnOffAllPowerUpFx();
            controller.AnimatorPlay("NoPowerUp");

        }
            
        [PunRPC]
        public void InterruptPowerupAvatarRPC()
        {
            // Same steps as the classic interrupt, plus clearing the animator's PowerUp flag,
            // playing Idle and returning each avatar of the PowerUp state to the pool.
            controller.Animator.SetBool("PowerUp", false);
            controller.FightP.ClearLastAttackFXs();
            controller.AnimatorPlay("Idle");
            FxSpawner.SpawnFx(GlobalParam.FxList.fxReferences.cutPowerUp, controller, true);
            controller.FightP.TurnOffAllPowerUpFx();
            
            // This cast throws if the state under PowerUp has another type; a null result skips
            // the release loop.
            PlayerState_PowerUp powerupState = (PlayerState_PowerUp)GetState("PowerUp");
            
            if (powerupState != null)
            {
                for (int i = 0; i < powerupState.AvatarList.Count; i++)
                {
                    PrefabPool.Release(powerupState.AvatarList[i], false);
                }
            }

        }

        
        [PunRPC]
        public virtual void EffectiveTransitionToPunRPC(string tagParam, object param = null, bool forceTransition = false)
        {
            // Calls EffectiveTransitionTo directly, so a client receiving the relay does not relay
            // it again.
            EffectiveTransitionTo(tagParam, param, forceTransition);
        }
        
        [PunRPC]
        public void ReleaseSpecialAttackRPC(float chargedSinceValue)
        {
            // Acts only if the ToString() text of the lowest active state equals
            // PlayerState_Attack; in any other state the RPC is dropped. The climb, throw,
            // end-grab and loop-attack RPCs below use the same test.
            State currentState = GetLowestActiveState(rootState);
            string tag = currentState.ToString();
            if (tag == "PlayerState_Attack")
            {
                (currentState as PlayerState_Attack).OnlineReleaseSpecialAttacks(chargedSinceValue);
            }
        }

        [PunRPC]
        public void ClimbCornerRPC()
        {
            State currentState = GetLowestActiveState(rootState);
            string tag = currentState.ToString();
            if (tag == "PlayerState_GrabCorner")
            {
                (currentState as PlayerState_GrabCorner).NetworkGoClimbCorner();
            }
        }
        
        [PunRPC]
        public void GrabTargetRPC(int viewID)
        {
            PlayerState_Grab playerState = (PlayerState_Grab)GetState("Grab");
            if (playerState != null)
            {
                // If Grab is already active, it only takes the target; otherwise it moves to
                // GrabIdle only when GrabTargetOnline reports success.
                if (playerState.isActive)
                {
                    playerState.GrabTargetOnline(viewID);
                }
                else
                {
                    if (playerState.GrabTargetOnline(viewID))
                    {
                        TransitionTo("GrabIdle");
                    }
                }
            }
        }

        

        [PunRPC]
        public void IsGrabAvailableTargetRPC(int viewID, double time)
        {
            PlayerState_Grab playerState = (PlayerState_Grab)GetState("Grab");
            if (playerState.isActive)
            {
                MagicDebug.DebugLogError("IsGrabAvailableTargetRPC , time : " + time + "   my time : " + playerState.onlineTimeEnter+ "    controller.Fight2D.canBeGrabbed "+ controller.Fight2D.canBeGrabbed);
                // While this object can still be grabbed, its next grab is made to fail. If its
                // own Grab state is active, it also tells every client, itself included, to drop
                // what it holds.
                if (controller.Fight2D.canBeGrabbed)
                {
                    playerState.FailNextGrab();
                    controller.MyPhotonView.RPC("ReleaseEnnemyFromGrabRPC", PhotonTargets.All);
                    MagicDebug.DebugLogError("IsGrabAvailableTargetRPC , release");
                    
                    
                }
                
            }
            else
            {
                MagicDebug.DebugLogError("IsGrabAvailableTargetRPC grab not active for me");
                if (controller.Fight2D.canBeGrabbed)
                {
                    playerState.FailNextGrab();
                }
            }
        }

        
        [PunRPC]
        public void ReleaseEnnemyFromGrabRPC()
        {
            PlayerState_Grab playerState = (PlayerState_Grab)GetState("Grab");
            // Only a client whose Grab state is active returns to NormalMovement and plays
            // Grab_Loose.
            if (playerState != null && playerState.isActive)
            {
                TransitionTo("NormalMovement");
                controller.Animator.Play("Grab_Loose");
            }
        }

        [PunRPC]
        public void ThrowEnnemyRPC(float horizontal)
        {

            State currentState = GetLowestActiveState(rootState);
            string tag = currentState.ToString();
            if (tag == "PlayerState_GrabIdle")
            {
                (currentState as PlayerState_GrabIdle).ThrowEnnemyFromNetwork(horizontal);
            }
        }

        [PunRPC]
        public void EndGrabFromInputRPC()
        {

            State currentState = GetLowestActiveState(rootState);
            string tag = currentState.ToString();
            if (tag == "PlayerState_Grabbed")
            {
                (currentState as PlayerState_Grabbed).EndGrabFromInput();
            }
        }

        System.Collections.IEnumerator DelayedThrowEnemy(float horizontal)
        {
            // Waits 0.07 s of real time, unaffected by Time.timeScale, then throws only if
            // GrabIdle is still the lowest active state.
            yield return new WaitForSecondsRealtime(0.07f);
            State grabState = GetLowestActiveState(rootState);
            string tag = grabState.ToString();
            if (tag == "PlayerState_GrabIdle")
            {
                (grabState as PlayerState_GrabIdle).ThrowEnnemyFromNetwork(horizontal);
            }
        }

        [PunRPC]
        public  virtual void PreHitRPC(double hitTime, int[] hitControllersID)
        {
            // These base versions only log an error; subclasses that take part in the hit exchange
            // override them.
            MagicDebug.DebugLogError("calling PreHitRPC from wrong type of statemachine, please implement PreHitRPC for this StateMachine :" + ToString());
        }

        [PunRPC]
        public  virtual void PreHitReplyRPC(float hitLag, int[] hitControllersID)
        {
            MagicDebug.DebugLogError("calling PreHitReplyRPC from wrong type of statemachine, please implement PreHitReplyRPC for this StateMachine :" + ToString());
        }

       

        [PunRPC]
        public void FallFromOneWayPlatformRPC()
        {
            controllerPlayer.FallFromOnWayPlatform();
        }

        [PunRPC]
        public void ExitLoopAttackRPC()
        {
            State currentState = GetLowestActiveState(rootState);
            string tag = currentState.ToString();
            if (tag == "EnemyGroundLoopAttackState")
            {
                (currentState as EnemyGroundLoopAttackState).OnlineEndLoop();
            }
        }
        
        
        /// <summary>
        /// Network-aware entry point for transitions. Offline, or when positions are synced by a
        /// transform view, it just applies the transition. Online, the owner of
        /// rootStateMachineController's PhotonView applies the transition and relays it to others.
        /// A non-owner applies only Attack, Grabbed, Thrown, Transform and Control and drops every
        /// other tag.
        /// </summary>
        public void TransitionTo(string tagParam, object param = null, bool forceTransition = false)
        {
            if (PhotonNetwork.connected && !CustomNetworkManager.singleton.useTransformViewForPosSync)
            {
                if (rootStateMachineController.MyPhotonView.isMine )
                { 
                    EffectiveTransitionTo(tagParam, param, forceTransition); 
                    // Attack is relayed only when controller.isControlled is true. Grabbed,
                    // Thrown, Transform and Control are never relayed; each client applies those
                    // itself in the non-owner branch.
                    if (tagParam != "Attack" || controller.isControlled)
                    {
                        if (tagParam != "Grabbed" && tagParam != "Thrown" && tagParam != "Transform" && tagParam != "Control")
                        {

                            if (tagParam == "GrabCorner")
                            {
                                // The corner parameter is replaced by the view ID of the
                                // PhotonView above its transform;
                                // EffectiveTransitionToCustomParamPunRPC turns it back into a
                                // CornerTriggerParam.
                                rootStateMachineController.MyPhotonView.RPC("EffectiveTransitionToCustomParamPunRPC", PhotonTargets.Others, tagParam, (((CornerTrigger.CornerTriggerParam)param).transform).GetComponentInParent<PhotonView>().viewID, forceTransition);
                            }
                            else if (tagParam == "Dead")
                            {
                                // The killer's hardware index is sent in place of the GameObject.
                                // It stays -1 when param is not a GameObject with a fight
                                // component or when no hardware entry is found.
                                int hardwareID = -1;
                                if (param != null && param is GameObject)
                                {
                                    Controller2DFightComponent controllerInParam =
                                        (param as GameObject).GetComponent<Controller2DFightComponent>();
                                    if (controllerInParam)
                                    {
                                        HardwareControllerAndInfo hardware = PlayerNetSpawner.GetHardWareFromPlayer(controllerInParam.Controller2D);
                                        if (hardware != null)
                                        {
                                            hardwareID = hardware.index;
                                        }
                                    }
                                }

                                // The owner marks the controller dead locally before relaying.
                                rootStateMachineController.IsDead = true;
                                MagicDebug.DebugLog("NETWORK: not sending param of type gameobject, because it's not used");
                                rootStateMachineController.MyPhotonView.RPC("EffectiveTransitionToPunRPC", PhotonTargets.Others, tagParam, hardwareID, forceTransition);
                            }
                            else if (tagParam == "Dash")
                            {
                                // Direction sent to others: with the dash button held it is the
                                // movement axes, otherwise the dash axes. For example, horizontal
                                // 1 and vertical 0 with the button held sends (1, 0).
                                Vector2 _dashDirection;
                                if (rootStateMachineController.inputHandler.GetInputValue(InputType.dashButton))
                                {
                                    _dashDirection = new Vector2(rootStateMachineController.inputHandler.data.horizontal, rootStateMachineController.inputHandler.data.vertical);
                                }
                                else
                                {
                                    _dashDirection = new Vector2(rootStateMachineController.inputHandler.data.dash, rootStateMachineController.inputHandler.data.verticalDash);
                                }

                                rootStateMachineController.MyPhotonView.RPC("EffectiveTransitionToPunRPC",
                                    PhotonTargets.Others, tagParam,
                                    _dashDirection, forceTransition);
                            }
                            else
                            {

                                rootStateMachineController.MyPhotonView.RPC("EffectiveTransitionToPunRPC", PhotonTargets.Others, tagParam, param, forceTransition);
                            }
                        }
                    }
                }
                else
                {
                    // On a non-owner these tags apply locally; every other tag waits for the
                    // owner's relay RPC.
                    if (tagParam == "Attack" || tagParam == "Grabbed" || tagParam == "Thrown" || tagParam == "Transform" || tagParam == "Control")
                    {
                        EffectiveTransitionTo(tagParam, param, forceTransition);
                    }
                }
            }
            else
            {
                EffectiveTransitionTo(tagParam, param, forceTransition);
            }
            
        }

        /// <summary>
        /// Applies a transition locally. From the deepest active state it asks each state in turn,
        /// moving up through parents, to activate the tag, and the first to succeed becomes the
        /// common ancestor. Without forceTransition, any state passed that refuses to exit ends the
        /// call with nothing exited. Example: with active path A &gt; B &gt; C and tag X a child of
        /// A, C and B fail and are collected, A succeeds, C then B exit, and X is entered.
        /// </summary>
        protected void EffectiveTransitionTo(string tag, object param, bool forceTransition = false)
        {
            State lowestLevelState = GetLowestActiveState(rootState);

            // The deepest state is checked before the loop too, so a state that refuses the tag
            // blocks the transition before any ActivateStateType call.
            if (lowestLevelState.CanExitState(tag) || forceTransition)
            {
                State oldState = lowestLevelState;
                State parent = lowestLevelState;

                statesToExit.Clear();
                bool interrupt = false;
                while (parent != null)
                {
                    bool found = parent.ActivateStateType(tag, ref interrupt, param);
                    // An interrupt raised by a state stops the climb, and the check below then
                    // cancels the transition.
                    if (found || interrupt) break;
                    State state = parent;
                    if (!state.CanExitState(tag) && !forceTransition) return;
                    statesToExit.Add(state);
                    parent = parent.ParentState;
                }

                // A null parent means no ancestor activated the tag, so no state is exited or
                // entered.
                if (parent == null || interrupt) return;

                ExitOldStates(parent, statesToExit);
                EnterNewStates(lowestLevelState, parent, param);
                // Recorded only after a completed transition, so a refused or failed one keeps the
                // earlier previousState.
                previousState = oldState;


            }
        }


        // Transitions to the previously recorded state.
        public void TransitionToPreviousState(object param = null, bool forceTransition = false)
        {
            EffectiveTransitionToPreviousState(param, forceTransition);
        }

        /// <summary>
        /// Same climb as EffectiveTransitionTo, but it targets the stored previousState object.
        /// Exit permission is checked only on the deepest state, using previousState's first tag,
        /// or null when there is none. It collects into its own list, not the shared field.
        /// </summary>
        private void EffectiveTransitionToPreviousState(object param, bool forceTransition = false)
        {
            State currentState = GetLowestActiveState(rootState);

            if (currentState.CanExitState(previousState != null ? previousState.tags.FirstOrDefault() : null) || forceTransition)
            {
                State oldState = currentState;
                State parent = currentState;

                List<State> statesToExit = new List<State>();
                bool interrupt = false;
                while (parent != null)
                {
                    bool found = parent.ActivateStateType(previousState, ref interrupt, param);
                    if (found || interrupt) break;
                    statesToExit.Add(parent);
                    parent = parent.ParentState;
                }

                if (parent == null || interrupt) return;

                ExitOldStates(parent, statesToExit);
                EnterNewStates(currentState, parent, param);
                // The state just left becomes previousState, so two successful calls in a row swap
                // between the same two states.
                previousState = oldState;
            }
        }


        /// <summary>
        /// Exits the collected states from the deepest upward. Each parent drops its exiting child
        /// as active child, except nextState, whose active child must stay on the new branch.
        /// Exceptions from Exit are logged, so the remaining states still exit.
        /// </summary>
        private static void ExitOldStates(State nextState, List<State> statesToExit)
        {
            for (int i = 0; i < statesToExit.Count; ++i)
            {
                if(statesToExit[i].ParentState != null && statesToExit[i].ParentState != nextState)
                    statesToExit[i].ParentState.ActiveChildState = null;
                statesToExit[i].isActive = false;
                try
                {
                    statesToExit[i].Exit();
                }
                catch (Exception e)
                {
                    MagicDebug.DebugLogError("Error occured when we try to exit state : " + e.Message + " | " + e.StackTrace);
                }
            }
        }

        /// <summary>
        /// Handles three cases. If nextState now has an active child, that child gets the parameter
        /// and is entered. If the tag resolved to the deepest state itself, that state is exited
        /// and entered again as a restart without the parameter. Otherwise nextState gets the
        /// parameter and is entered.
        /// </summary>
        private static void EnterNewStates(State lowestState, State nextState, object param = null)
        {
            if (nextState != null && nextState.ActiveChildState != null)
            {
                nextState.ActiveChildState.GetTransitionParam(param);
                nextState.ActiveChildState.Enter();
            }
            else
            {
                if (nextState == lowestState)
                {
                    nextState.Exit();
                    nextState.Enter();
                    
                }
                else
                {
                    if (nextState != null)
                    {
                        nextState.GetTransitionParam(param);
                        nextState.Enter();    
                    }
                }
               
            }
        }

        public State GetLowestActiveState(State state)
        {
            // Follows ActiveChildState links down and returns the state that has no active child,
            // which is the input itself when it has none.
            if (state.ActiveChildState == null)
            {
                return state;
            }
            else
            {
                return GetLowestActiveState(state.ActiveChildState);
            }
        }

        public string GetLowestActiveStateTag()
        {
            // Null when the deepest state has no tags.
            return GetLowestActiveState(rootState).tags.FirstOrDefault();
        }
            
        public List<string> GetLowestActiveStateTags()
        {
            // Returns the state's own list, so changes to it change that state's tags.
            return GetLowestActiveState(rootState).tags;
        }

        public void SendMessageToStateMachine(Enum enumValue, object value = null)
        {
            // Messages travel from the root down the active path only, each state handling a
            // message before its active child, so inactive branches never see it.
            SendMessageToState(rootState, enumValue, value);
        }

        public void SendMessageToStateMachineRef(Enum enumValue, ref object value)
        {
            // With the ref overloads every state may change value, the next state down sees that
            // change, and the caller reads the final result.
            SendMessageToState(rootState, enumValue, ref value);
        }

        public void SendMessageToStateMachineRef(Enum enumValue, ref bool value)
        {
            SendMessageToState(rootState, enumValue, ref value);
        }

        protected void SendMessageToState(State state, Enum enumValue, ref bool value)
        {
            if (state.ActiveChildState == null)
            {
                state.ReceiveMessage(enumValue, ref value);
            }
            else
            {
                state.ReceiveMessage(enumValue, ref value);
                SendMessageToState(state.ActiveChildState, enumValue, ref value);
            }
        }

        protected void SendMessageToState(State state, Enum enumValue, ref object value)
        {
            if (state != null)
            {
                if (state.ActiveChildState == null)
                {
                    state.ReceiveMessage(enumValue, ref value);
                }
                else
                {
                    state.ReceiveMessage(enumValue, ref value);
                    SendMessageToState(state.ActiveChildState, enumValue, ref value);
                }  
            }
        }

        protected void SendMessageToState(State state, Enum enumValue, object value = null)
        {
            if (state != null)
            {
                if (state.ActiveChildState == null)
                {
                    state.ReceiveMessage(enumValue, value);
                }
                else
                {
                    state.ReceiveMessage(enumValue, value);
                    SendMessageToState(state.ActiveChildState, enumValue, value);
                }
            }
        }
        
        
        
        public bool IsStateActive(string tag)
        {
            bool result = false;
            try
            {
                // Reading an unknown tag throws; the catch registers the tag as inactive and the
                // method returns false.
                result= ActiveTags[tag];
            }
            catch
            {
                ActiveTags[tag] = false;
            }
            return result;
        }

        private void InitAll()
        {
            rootState.InitAll();
        }

        public State GetState(string state)
        {
            return rootState.GetState(state);
        }

        public string GetCurrentStateName()
        {
            return currentStateName;
        }

        public string GetPreviousStateName()
        {
            // Empty string when previousState is null.
            return previousState != null ? previousState.ToString() : string.Empty;
        }
    }
}

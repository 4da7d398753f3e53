/*
 * Implements the player's grab: on entry it resets the grab bookkeeping and raises the "Grabbing"
 * animator flag. Offline, a target is chosen when the grabON message arrives. Online, the owning
 * client picks the nearest grabbable player on entry and asks that player's owner over RPC. Each
 * update checks the grab animation and grounding, moves the held transform toward and then onto
 * the "GrabAttacher" bone, and keeps the target in its "Grabbed" state with this player's
 * transform as the parameter. The grabOFF, endOfGrab and Interrupt messages, and Exit, let go of
 * the target through ReleaseEnemy.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Magic.Helpers;
using UnityEngine.Events;
using VelveTec;

[System.Serializable]
public class PlayerState_Grab : Magic.StateMachine.State {

    /// <summary>
    /// While true, GrabbedPlacement stops moving the target and the endOfGrab and Interrupt
    /// messages are ignored; Enter resets it to false.
    /// </summary>
    public bool isThrowing                                 { get; set; }
    public bool readyToChoose                              { get; set; }

    /// <summary>
    /// The held transform: either a controller's transform or a plain Grabbable object's. Enter,
    /// ReleaseEnemy and a failed GrabTargetOnline set it back to null.
    /// </summary>
    public Transform target						           { get; set; }
    public Transform grabBoneTransform;
    /// <summary>
    /// When set, GrabNearestEnemy grabs this object before any search and then clears it.
    /// </summary>
    public Grabbable overrideNextObjectToGrab              { get; set; }
    /// <summary>
    /// Null when a plain Grabbable is held; ReleaseEnemy and GrabbedPlacement choose their branch
    /// on this.
    /// </summary>
    public Custom2DController targetController             { get; set; }
    /// <summary>
    /// PhotonNetwork.time taken by the owner on entry and sent with the availability RPC.
    /// </summary>
    public double onlineTimeEnter                          { get; set; }
    /// <summary>
    /// Time stamp set by FailNextGrab; grabON ignores nextTargetController until more than one
    /// second of PhotonNetwork.time has passed since it.
    /// </summary>
    public double failNextGrab                             { get; set; }
    /// <summary>
    /// Online candidate found on entry; it only becomes target and targetController when grabON
    /// arrives.
    /// </summary>
    public Custom2DController nextTargetController         { get; set; }
    PlayerStateMachine_Generic playerStatemachine;
    EnemiesManager enemiesManager = null;
    /// <summary>
    /// Filled by TryGetBoneData on each GrabbedPlacement pass.
    /// </summary>
    private CustomAnimator.CustomBoneFloat grabBone;
    /// <summary>
    /// False while the target is still being pulled toward the bone, true once it snaps onto it.
    /// </summary>
    private bool targetAttached = false;
    private bool grabAnimStarted;
    /// <summary>
    /// Accumulates only while a target is held and shouldHoldTarget is true; placement waits until
    /// it exceeds one frame's deltaTime.
    /// </summary>
    private float timeSinceGrabbed;

    /// <summary>
    /// Set on entry on copies this client does not own; while true, grabOFF and endOfGrab do not
    /// call ReleaseEnemy locally.
    /// </summary>
    private bool waitForGrabOnline = false;

    /// <summary>
    /// Multiplied by fixedDeltaTime to give the Lerp factor: with 2 and a step of 0.02, the target
    /// covers 4% of the remaining gap per pass.
    /// </summary>
    public float moveEnemyToGrabBoneSpeed = 2f;

    /// <summary>
    /// Cleared by grabOFF while "GrabIdle" is active; GrabbedPlacement then detaches the target and
    /// stops pulling it.
    /// </summary>
    private bool shouldHoldTarget = true;

    /// <summary>
    /// The state should update a frame when it get entered
    /// </summary>
	public override void Init()
    {
        enemiesManager = SingletonMagic<EnemiesManager>.singleton;
        if (!enemiesManager)
        {
            MagicDebug.DebugLog("Cannot find enemiesManager in PlayerState_Grab");
        }
        // The cast requires the owning state machine to be a PlayerStateMachine_Generic; any other
        // type throws here.
        playerStatemachine = (PlayerStateMachine_Generic)StateMachine;
        
        base.Init();
    }

    /// <summary>
    /// The state enters 
    /// </summary>
    public override void Enter()
    {
        // Every field from the previous grab is cleared, because the state object is reused on
        // each entry.
        shouldHoldTarget = true;
        target = null;
        targetController = null;
        targetAttached = false;
        grabAnimStarted = false;
        isThrowing = false;
        nextTargetController = null;

        playerStatemachine.controller.Animator.SetBool("GrabTarget", false);
        // Clears any Grab_Loose trigger left over from the last grab, so the new grab animation is
        // not cut short at once.
        playerStatemachine.controller.Animator.ResetTrigger("Grab_Loose");
        timeSinceGrabbed = 0;
        
        if (PlayerNetSpawner.isOnline)
        {
            if (playerStatemachine.controller.MyPhotonView.isMine)
            {
                onlineTimeEnter = PhotonNetwork.time;
                // Sets nextTargetController only when a candidate exists; otherwise it stays null
                // from the reset above.
                GetNearestEnemyOnline();
                if (nextTargetController)
                {
                    MagicDebug.DebugLogError("targetController OK");
                    // Asks the candidate's owning client whether the grab is possible, sending
                    // this player's view id and entry time.
                    nextTargetController.MyPhotonView.RPC("IsGrabAvailableTargetRPC", nextTargetController.MyPhotonView.owner, playerStatemachine.controller.MyPhotonView.viewID, onlineTimeEnter);
                }
                playerStatemachine.controller.Animator.SetBool("Grabbing", true);
            }
            else
            {
                // Remote copy: this client waits for the owner's RPCs instead of choosing a
                // target.
                waitForGrabOnline = true;
                playerStatemachine.controller.Animator.SetBool("Grabbing", true);
            }
        }
        else
        {
            playerStatemachine.controller.Animator.SetBool("Grabbing", true);
            // Offline only: the grab is counted in analytics on entry.
            UnrulyAnalytics.OnPlayerGrab(playerStatemachine.controller);
        }

        base.Enter();
    }



    /// <summary>
    /// The loop of the state - updating
    /// </summary>
	public override void UpdateState()
    {
        // Runs when offline or on the owning client; remote copies take the else branch.
        if (!PlayerNetSpawner.isOnline || playerStatemachine.controller.MyPhotonView.isMine) {
            // During the first second, polls until the animator reaches a "Grab"-tagged state.
            // After that, or once a second has passed without it, leaving the tag ends the state.
            if (!grabAnimStarted && timeSinceInState < 1f) {
                grabAnimStarted = playerStatemachine.controller.IsAnimatorStateWithTagActive("Grab");
            }
            else if (!playerStatemachine.controller.IsAnimatorStateWithTagActive("Grab")) {
                ReleaseEnemy();
                StateMachine.TransitionTo("NormalMovement");
                return;
            }

            // A held target is dropped as soon as the player leaves the ground.
            if (target && !playerStatemachine.controller.IsGrounded) {
                ReleaseEnemy();
                StateMachine.TransitionTo("NormalMovement");
                return;
            }

            // If the target's graphics go inactive, the references are dropped without
            // ReleaseEnemy, so no loose trigger or state change is sent to it.
            if (targetController && targetController.graphics && !targetController.graphics.activeInHierarchy)
            {
                target = null;
                targetController = null;
                StateMachine.TransitionTo("NormalMovement");
                return;
            }
        }
        else {
            // Waits 0.1 seconds before forcing the remote copy's animator back into the grab loop.
            if (targetController && timeSinceInState > 0.1f && !playerStatemachine.controller.IsAnimatorStateWithTagActive("Grab"))
            {
                //Dans le cas ou l'animation player est pas le owner et le grab activé par le owner par erreur
                playerStatemachine.controller.AnimatorPlay("Grab_Idle");
                playerStatemachine.controller.Animator.SetBool("Grabbing", true);
            }
        }
        // Online, placement runs only on the client that owns the target, since it writes the
        // target's transform.
        if (!PlayerNetSpawner.isOnline || (targetController && targetController.MyPhotonView.isMine))
        {
            GrabbedPlacement();
        }
        // Runs on every copy so the target re-enters "Grabbed" whenever it drops out of it.
        SetTargetGrabbed();

        base.UpdateState();
    }

    /// <summary>
    /// Forces the target into "Grabbed" only when it is alive and not already in Grabbed, Thrown or
    /// WaitForControl. It passes this player's transform, which
    /// PlayerState_Grabbed.GetTransitionParam stores as the attacker.
    /// </summary>
    void SetTargetGrabbed()
    {
        if (target && targetController && !targetController.IsDead && !targetController.stateMachine.IsStateActive("Grabbed") && !targetController.stateMachine.IsStateActive("Thrown") && !targetController.stateMachine.IsStateActive("WaitForControl"))
        {
            targetController.stateMachine.TransitionTo("Grabbed", playerStatemachine.controller.transform);
        }
    }
    /// <summary>
    /// Pulls the target toward the grab bone until it is close enough, then keeps it locked to the
    /// bone each frame.
    /// </summary>
    void GrabbedPlacement()
    {
        if (shouldHoldTarget && target)
        {
            timeSinceGrabbed += Time.deltaTime;
        }
        // On the first counted frame timeSinceGrabbed equals deltaTime, so placement skips one
        // frame after the grab.
        if (isThrowing || timeSinceGrabbed <= Time.deltaTime)
            return;
        // If the bone is missing, the attached branch below falls back to the controller position
        // plus VisualCenterOffset.
        bool grabBoneExists = playerStatemachine.controller.customAnimator.TryGetBoneData("GrabAttacher", out grabBone);
        float moveSpeed = Time.fixedDeltaTime * moveEnemyToGrabBoneSpeed;
        // Online, the target is attached at once with no pulling phase.
        if (PlayerNetSpawner.isOnline && !targetAttached)
        {
            AttachEnemy();
        }
        if (target && shouldHoldTarget && !targetAttached)
        {
            // The target's own grab point: its grabbed bone for controllers, or its position for
            // plain objects.
            Vector2 targetPositionToAttach = targetController != null ? targetController.GetGrabbedBonePosition() : (Vector2)target.position;
            Vector2 bonePosition = (Vector2)playerStatemachine.controller.graphics.transform.TransformPoint(new Vector3(grabBone.x, grabBone.y, 0));
            float distanceMaxToAttach = 0.05f;
            // Attaches when the grab point is within 0.05 units of the bone; squared lengths are
            // compared, so the limit is 0.0025.
            if (Vector2.SqrMagnitude(targetPositionToAttach - bonePosition) < distanceMaxToAttach * distanceMaxToAttach && !targetAttached)
            {
                AttachEnemy();
            }
            Vector2 newpos = bonePosition + ((Vector2)target.position - targetPositionToAttach) - (Vector2)target.position;
            Vector2 toVictim = playerStatemachine.controller.RigidB2D.position - (Vector2)target.position;
            // Lerps toward the position that puts the grab point on the bone. Example: bone at
            // (1,0), grab point 0.5 above a target at (0,0), destination (1,-0.5); with factor
            // 0.04 the target moves to (0.04,-0.02).
            Vector3 finalPosition = Vector2.Lerp(target.position, bonePosition + ((Vector2)target.position - targetPositionToAttach), moveSpeed);
            // z is set 0.1 below the player's; PlayerState_Grabbed restores its own z on exit.
            finalPosition.z = this.playerStatemachine.controller.transform.position.z - 0.1f;
            target.position = finalPosition;
        }
        ///Hold au sol

        if (target && targetAttached && !shouldHoldTarget)
        {
            // After grabOFF in GrabIdle, the target is detached and no longer snapped.
            targetAttached = false;
        }
        ///attach a grab bone
        else if (targetAttached && target)
        {
            // For a controller in a "Grabbed"-tagged animation the grabbed bone is used; otherwise
            // its position plus VisualCenterOffset.
            Vector2 targetPositionToAttach = (targetController != null) ? (targetController.IsAnimatorStateWithTagActive("Grabbed")  ? targetController.GetGrabbedBonePosition() :  (Vector2) targetController.GetTransformPosition() + targetController.VisualCenterOffset) : (Vector2)target.transform.position;
            Vector2 bonePosition = grabBoneExists ? (Vector2)playerStatemachine.controller.GetBonePosition(grabBone, 1) : ((Vector2) playerStatemachine.controller.GetTransformPosition() + playerStatemachine.controller.VisualCenterOffset);
            // Adding the target's offset from its grab point puts that point exactly on the bone.
            Vector3 finalPosition = bonePosition + ((Vector2)target.position - targetPositionToAttach);
            finalPosition.z = this.playerStatemachine.controller.transform.position.z - 0.1f;
            target.position = finalPosition;
        }
    }

    /// <summary>
    /// Has no effect when no target is held.
    /// </summary>
    public void AttachEnemy()
    {
        if (target) {
            targetAttached = true;}
    }

    /// <summary>
    /// Sends the loose triggers, returns the target to its normal state, then always clears both
    /// references.
    /// </summary>
    public void ReleaseEnemy()
    {
        if (targetAttached)
        {
            // Grabbed_Loose is only sent to an attached, living target.
            if (targetController && !targetController.IsDead) {
                targetController.Animator.SetTrigger("Grabbed_Loose"); }
            targetAttached = false;
        }
        // The player's own Grab_Loose trigger is skipped while jumping.
        if (!playerStatemachine.controller.IsJumping)
        {
            playerStatemachine.controller.Animator.SetTrigger("Grab_Loose");
            
        }
        if (targetController)
        {
            // A target already in Thrown or Control, or invisible, keeps its state.
            if (!targetController.stateMachine.IsStateActive("Thrown") && !targetController.stateMachine.IsStateActive("Control") && !targetController.Invisible)
            {
                targetController.stateMachine.TransitionTo("NormalMovement");
            }  
        }
        else if (target)
        {
            // A plain object is let go through its Grabbable.Release.
            Grabbable grab = target.GetComponent<Grabbable>();
            if (grab) {
                grab.Release();
            }
        }

        this.target = null;
        this.targetController = null;
    }

    /// <summary>
    /// Resolves the view id only when no controller is held yet. It returns true after starting the
    /// grab animation and the target's "Grabbed" transition, and clears both references when it
    /// returns false.
    /// </summary>
    public bool GrabTargetOnline(int viewID)
    {
        if (targetController == null)
        {
            target = PhotonView.Find(viewID).transform;
            targetController = target.GetComponent<Custom2DController>();
        }
        if (targetController && !targetController.stateMachine.IsStateActive("Grabbed") && !targetController.stateMachine.IsStateActive("Control") && !targetController.Invisible)
        {
            MagicDebug.DebugLogError("2: Online GrabON " + PhotonNetwork.ServerTimestamp);
            playerStatemachine.controller.Animator.SetBool("GrabTarget", true);
            playerStatemachine.controller.AnimatorCrossFade("GrabSuccess", 0.1f);
            playerStatemachine.controller.Animator.SetBool("Grabbing", true);
            targetController.stateMachine.TransitionTo("Grabbed", playerStatemachine.controller.transform);
            return true;
        }
        else
        {
            target = null;
            targetController = null;
            return false;
        }

    }
    /// <summary>
    /// grabON compares this stamp against the current time minus one second, so a grab in the next
    /// second is skipped.
    /// </summary>
    public void FailNextGrab()
    {
        failNextGrab = PhotonNetwork.time;
    }

    /// <summary>
    /// Shared candidate list for both searches, cleared at the start of each one.
    /// </summary>
    List<Custom2DController> grabbable = new List<Custom2DController>();
    /// <summary>
    /// Considers only spawned players other than this one, leaving out any already grabbed, under
    /// Control, invisible, with inactive graphics, or not PvP-hittable by the owner.
    /// </summary>
    private void GetNearestEnemyOnline()
    {
        grabbable.Clear();
        var ownerController = playerStatemachine.controller;
        Transform ownerTransform = ownerController.Transform;
        //verif playeurs
        for (int i = 0; i < PlayerNetSpawner.SpawnedPlayers.Count; i++)
        {
            if (PlayerNetSpawner.SpawnedPlayers[i] == ownerController)
            {
                continue;
            }
            if (PlayerNetSpawner.SpawnedPlayers[i].Fight2D.canBeGrabbed && !PlayerNetSpawner.SpawnedPlayers[i].stateMachine.IsStateActive("Grabbed") && ownerController.CanPVPHitThisController(PlayerNetSpawner.SpawnedPlayers[i])
                && PlayerNetSpawner.SpawnedPlayers[i].graphics.activeSelf && !PlayerNetSpawner.SpawnedPlayers[i].stateMachine.IsStateActive("Control") && !PlayerNetSpawner.SpawnedPlayers[i].Invisible)
            {
                grabbable.Add(PlayerNetSpawner.SpawnedPlayers[i]);
            }
        }

        // TordeLinGeometry.GetClosestControllerPrioEnemy picks from the candidates; a null result
        // leaves nextTargetController unchanged.
        Custom2DController enemy = TordeLinGeometry.GetClosestControllerPrioEnemy(grabbable, playerStatemachine.controller);
        if (enemy != null)
        {
            nextTargetController = enemy;
        }
    }

    /// <summary>
    /// Offline selection order: the override object first, then the nearest controller among
    /// enemies and players, then a Grabbable object in front and in range. If none is found, both
    /// animator flags are cleared.
    /// </summary>
    private void GrabNearestEnemy()
    {
        grabbable.Clear();
        var ownerController = playerStatemachine.controller;
        Transform ownerTransform = ownerController.Transform;
        if (overrideNextObjectToGrab != null)
        {
            target = overrideNextObjectToGrab.transform;
            targetController = null;
            playerStatemachine.controller.Animator.SetBool("GrabTarget", true);
            playerStatemachine.controller.AnimatorCrossFade("GrabSuccess", 0.1f);
            overrideNextObjectToGrab.Grab(playerStatemachine.controller);
            overrideNextObjectToGrab = null;
            return;
        }
        var enemyByCat = enemiesManager.GetAllEnemiesPerCategory();
        for (int i = 0; i < enemyByCat.Count; i++)
        {
            var fightingLine = enemyByCat[i].fightCompList;
            for (int j = 0; j < enemyByCat[i].fightCompList.Count; j++)
            {
                // Enemies from every category qualify if they can be grabbed, are not already
                // grabbed and are not on secondary ground.
                if (enemyByCat[i].fightCompList[j].canBeGrabbed && !enemyByCat[i].fightCompList[j].Controller2D.stateMachine.IsStateActive("Grabbed") && !enemyByCat[i].fightCompList[j].controller.UseSecondaryGround)
                {
                    grabbable.Add(enemyByCat[i].fightCompList[j].Controller2D);
                }
            }
        }

        //detection des controllers a grab
        if (SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyPvp())
        {
            // In PvP modes, other players must be grabbable, not already grabbed, PvP-hittable and
            // have active graphics.
            for (int i = 0; i < PlayerNetSpawner.SpawnedPlayers.Count; i++)
            {
                if (PlayerNetSpawner.SpawnedPlayers[i] == ownerController)
                {
                    continue;
                }
                if (PlayerNetSpawner.SpawnedPlayers[i].Fight2D.canBeGrabbed && !PlayerNetSpawner.SpawnedPlayers[i].stateMachine.IsStateActive("Grabbed") && ownerController.CanPVPHitThisController(PlayerNetSpawner.SpawnedPlayers[i])
                    && PlayerNetSpawner.SpawnedPlayers[i].graphics.activeSelf)
                {
                    grabbable.Add(PlayerNetSpawner.SpawnedPlayers[i]);
                }
            }
        }
        else
        {
            for(int i = 0; i < PlayerNetSpawner.SpawnedPlayers.Count; i++)
            {
                // Outside PvP, only other PlayerControllerCustom players are considered, and only
                // when GlobalGameParam allows grabbing players in adventure.
                if (PlayerNetSpawner.SpawnedPlayers[i] == ownerController || ! (PlayerNetSpawner.SpawnedPlayers[i] is PlayerControllerCustom))
                {
                    continue;
                }
                if (GlobalGameParam.singleton.canGrabOtherPlayersInAdventure && PlayerNetSpawner.SpawnedPlayers[i].Fight2D.canBeGrabbed)
                {
                    grabbable.Add(PlayerNetSpawner.SpawnedPlayers[i]);
                }
            }
        }

        bool grabbed = false;

        Custom2DController temp = TordeLinGeometry.GetClosestControllerPrioEnemy(grabbable, playerStatemachine.controller);
        if (temp != null)
        {
            // The target is taken only when offline or on the owning client.
            if (!PlayerNetSpawner.isOnline || playerStatemachine.controller.MyPhotonView.isMine) {
                target = temp.transform;
                targetController = temp;
                playerStatemachine.controller.Animator.SetBool("GrabTarget", true);
                playerStatemachine.controller.AnimatorCrossFade("GrabSuccess", 0.1f);
                // The player's transform is passed as the transition parameter so the target knows
                // its grabber.
                target.GetComponent<Magic.StateMachine.StateMachine>().TransitionTo("Grabbed", playerStatemachine.controller.transform);
                grabbed = true;
            }
        }

        //detections des grabbables
        if (!grabbed)
        {
            // Only objects on the side the player faces are kept: at x=3 with the player at x=1
            // facing +1, Sign(2)=1 matches. Mathf.Sign(0) is 1, so an object at the same x counts
            // as facing right.
            List<Grabbable> grabbables = new List<Grabbable>();
            foreach (var g in GrabbableManager.allGrabable)
            {
                if (g && g.canBeGrabbed)
                {
                    if (Mathf.Sign(g.transform.position.x - ownerController.transform.position.x) == ownerController.GetSpriteDirection())
                    {
                        grabbables.Add(g);
                    }
                }
            }
            // Returns -1 when no object remained.
            int indexClosestEnemy = Magic.Helpers.MagicGeometry.GetIndexOfClosestPoint2D(ownerController.GetRigidPosition(), grabbables.Select(gra => (Vector2)gra.transform.position).ToList());
            Vector3 ownerPosition = ownerTransform.position + (Vector3)ownerController.VisualCenterOffset;
            if (indexClosestEnemy != -1)
            {
                var distanceBtwCharacters = grabbables[indexClosestEnemy].transform.position - ownerPosition;

                // A box test from the visual center: both |dx| < grabXMaxDistance and |dy| <
                // grabYMaxDistance must hold.
                if (Mathf.Abs(distanceBtwCharacters.x) < ownerController.grabXMaxDistance && Mathf.Abs(distanceBtwCharacters.y) < ownerController.grabYMaxDistance)
                {

                    target = grabbables[indexClosestEnemy].transform;
                    targetController = null;
                    playerStatemachine.controller.Animator.SetBool("GrabTarget", true);
                    playerStatemachine.controller.AnimatorCrossFade("GrabSuccess", 0.1f);
                    grabbables[indexClosestEnemy].Grab(playerStatemachine.controller);
                    grabbed = true;
                }
            }
        }

        //sinon on grab rien
        if (!grabbed)
        {
            // With nothing grabbed, both flags drop and the grab animation does not continue.
            playerStatemachine.controller.Animator.SetBool("GrabTarget", false);
            playerStatemachine.controller.Animator.SetBool("Grabbing", false);
        }

        //achievement
        if (!StateMachine.controller.GetIsPlayerIA() && grabbed && temp != null)
        {
            // Si je suis dans un mode pvp je ne valide pas l'achievement si la cible etait un joueur
            if (SingletonMagic<GlobalGameplayManager>.singleton.GetCurrentGameMode() == GlobalGameplayManager.GameMode.PvP && temp.isPlayer)
            {

            }
            else
            {
                // Counted for a non-AI player whose grab succeeded while a controller candidate
                // existed; in PvP mode a player target does not count.
                SingletonNoEdit<AchievementManager>.singleton.CheckAchievementsStatusByName(AchievementName.GrabEnemy, StateMachine.controller);
            }
        }
    }
    /// <summary>
    /// Only the logic of the state, update physics related stuffs here. 
    /// </summary>
    public override void FixedUpdateState()
    {
        float computedImpetus = PauseManager.IsTimePaused ? 0 : playerStatemachine.controller.inputHandler.data.horizontal;
       
        base.FixedUpdateState();
    }

    /// <summary>
    /// The state exits
    /// </summary>
	public override void Exit()
    {
        // The target is released before the animator flags are cleared.
        ReleaseEnemy();
        playerStatemachine.controller.Fight.SpecialAttackColliderOff();
        playerStatemachine.controller.Animator.SetBool("GrabTarget", false);
        playerStatemachine.controller.Animator.SetBool("Grabbing", false);
        base.Exit();
    }

    /// <summary>
    /// Receive a message
    /// </summary>
    /// <param name="enumValue"></param>
    /// <param name="value"></param>
    public override void ReceiveMessage(System.Enum enumValue, object value = null)
    {
        switch ((PlayerStateMachineMessage)enumValue)
        {
            // Owner: commits the candidate chosen on entry. Remote copy: cancels if no target has
            // arrived. Offline: searches now.
            case PlayerStateMachineMessage.grabON:
                if (PlayerNetSpawner.isOnline) {

                    if (StateMachine.controller.MyPhotonView.isMine) {
                        MagicDebug.DebugLogError("grabON");
                        playerStatemachine.controller.SetAnimatorSpeed(1);
                        // Example: failNextGrab=10.0 and time=10.6 gives 10.0 < 9.6, which is
                        // false, so the grab is cancelled; the default 0 allows grabs once time
                        // passes 1.
                        if (nextTargetController && failNextGrab < (PhotonNetwork.time - 1))
                        {
                            target = nextTargetController.Transform;
                            targetController = nextTargetController;
                            // target is set even when the candidate is invisible or under Control,
                            // but then no RPC or success animation follows.
                            if (!targetController.Invisible && !targetController.stateMachine.IsStateActive("Control"))
                            {
                                // Sends the target's view id to the other clients.
                                playerStatemachine.controller.MyPhotonView.RPC("GrabTargetRPC", PhotonTargets.Others, targetController.MyPhotonView.viewID);
                                playerStatemachine.controller.Animator.SetBool("GrabTarget", true);
                                playerStatemachine.controller.AnimatorCrossFade("GrabSuccess", 0.1f);
                            }
                        }
                        else
                        {
                            playerStatemachine.controller.Animator.SetBool("GrabTarget", false);
                            playerStatemachine.controller.Animator.SetBool("Grabbing", false);
                        }
                    }
                    else if (!targetController)
                    {
                        playerStatemachine.controller.Animator.SetBool("GrabTarget", false);
                        playerStatemachine.controller.Animator.SetBool("Grabbing", false);
                    }
                }
                else {
                    // Offline, a repeated grabON while something is held is ignored.
                    if (!target)
                    {
                        GrabNearestEnemy();
                    }
                }
                break;
            case PlayerStateMachineMessage.grabOFF:
                if (target) {
                    // In GrabIdle, stops holding the target so placement detaches it.
                    if (StateMachine.IsStateActive("GrabIdle")) {
                        shouldHoldTarget = false;
                    }
                    // Remote copies waiting on the network do not release locally.
                    if (!PlayerNetSpawner.isOnline || !waitForGrabOnline) {
                        ReleaseEnemy();
                    }
                }
                    
                break;
            case PlayerStateMachineMessage.endOfGrabAnim:
                // end of one grab animation
                if (!target)
                {
                    // When a grab animation cycle ends with nothing held, the state ends.
                    StateMachine.TransitionTo("NormalMovement");
                }
                
                break;
            // endOfGrab and Interrupt are handled the same way and are ignored while throwing.
            case PlayerStateMachineMessage.endOfGrab:
            case PlayerStateMachineMessage.Interrupt:
                // end of three cycle of grab
                if (!isThrowing) {
                    playerStatemachine.controller.Animator.SetBool("GrabTarget", false);
                    playerStatemachine.controller.Animator.SetBool("Grabbing", false);
                    if (PlayerNetSpawner.isOnline && playerStatemachine.controller.MyPhotonView.isMine) {
                        // The owner tells the other clients to release the target.
                        playerStatemachine.controller.MyPhotonView.RPC("ReleaseEnnemyFromGrabRPC", PhotonTargets.Others);
                    }
                    if (!PlayerNetSpawner.isOnline || !waitForGrabOnline) {
                        ReleaseEnemy();
                        MagicDebug.DebugLog("endOfGrab release");
                        StateMachine.TransitionTo("NormalMovement");
                    }
                        
                }
                break;
        }
        base.ReceiveMessage(enumValue);
    }

    /// <summary>
    /// Try transition to next State
    /// </summary>
    /// <param name="tag">the tag of the state to transition to</param>
    /// <returns>can transition to the state matching this tag</returns>
    public override bool TransitionOverride(string tag)
    {
        return base.TransitionOverride(tag);
    }

    /// <summary>
    /// Get a parameter at transition, mostly a damage or an animationName
    /// </summary>
    /// <param name="param">parameter</param>
    public override void GetTransitionParam(object param)
    {
        base.GetTransitionParam(param);
    }



    /// <summary>
    /// A grab cannot be interrupted into "Stun"; every other tag defers to the base state.
    /// </summary>
    public override bool CanExitState(string nextStateTag)
    {
        if (nextStateTag == "Stun")
        {
            return false;
        }
        return base.CanExitState(nextStateTag);
    }

}

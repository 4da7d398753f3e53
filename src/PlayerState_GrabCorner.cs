/*
 * Holds the player at a ledge corner or a hanging handle and eases them onto a target point beside
 * it. From there the player either plays a climb animation that carries the body over the edge, or
 * returns to "NormalMovement". GetTransitionParam has to supply the corner data before Enter runs.
 * Enter then resets the controller's jump, gravity and animator state, orients the player and
 * registers them with any moving platform. UpdateState moves the player during the grab and reads
 * input to start a climb, jump off a handle, turn or let go. FixedUpdateState drives the climb
 * displacement, follows a moving corner and pushes attached rigidbodies. The startedClimb flag,
 * shared by both loops, separates the grab phase from the climb phase.
 */
using UnityEngine;
using Magic.StateMachine;
using VelveTec;
using Magic.Helpers;
using MagicAnimation = Magic.Helpers.MagicAnimation;
using MagicMath = Magic.Helpers.MagicMath;

		[System.Serializable]
		public class PlayerState_GrabCorner : State
		{
        /// <summary>
        /// Upper limit in seconds on the climb phase. Once timeSinceStartedClimb passes it,
        /// UpdateState sends the player back to normal movement even if the climb animation has not
        /// ended.
        /// </summary>
        const float MAX_CLIMB_DURATION = 3f;

				/// <summary>
				/// The x sign of both offsets is overwritten in Enter and on every UpdateState to
				/// -wallDirection. Only the magnitude set in the inspector matters for x.
				/// </summary>
				public Vector2 offsetFromCorner;
        public Vector2 offsetFromHandle;
        /// <summary>
        /// Multiplies the stored offset component-wise by the controller scale after
        /// MagicMath.SetSign has made that scale positive. Example: offset (-0.4, -1.2) with scale
        /// (-1.5, 1.5) gives (-0.6, -1.8), so a flipped scale does not flip the offset again.
        /// </summary>
        public Vector2 OffsetFromCorner
        {
            get
            {
                Vector2 check = MagicMath.Multiply(offsetFromCorner,(Vector2)MagicMath.SetSign(playerStatemachine.controller.GetScale(),1));
                return check;
            }
            set { offsetFromCorner = value; }
        }
        public Vector2 OffsetFromHandle
        {
            get
            {
                Vector2 check = MagicMath.Multiply(offsetFromHandle, (Vector2)MagicMath.SetSign(playerStatemachine.controller.GetScale(), 1));
                return check;
            }
            set { offsetFromHandle = value; }
        }

        /// <summary>
        /// Handle grabs use the handle offsets and corner grabs use the corner offsets. The result
        /// feeds both the easing target during the grab and the climb target in GoClimCorner.
        /// </summary>
        public Vector2 CurrentOffset
        {
            get
            {
                return isCliffHanger ? OffsetFromHandle : OffsetFromCorner;
            }
        }

        /// <summary>
        /// Sampled with the animator's normalized state time during the climb and scaled by the
        /// movement multipliers. An empty curve leaves the value that GoClimCorner set.
        /// </summary>
        public AnimationCurve xDisplacementCurve;
        public AnimationCurve yDisplacementCurve;
        /// <summary>
        /// Easing ratio = timeSinceInState / this value, clamped to [0, 1]. Example: after 0.1 s
        /// with 0.25 the ratio is 0.4, and it reaches 1 at 0.25 s.
        /// </summary>
        public float maxGoToTargetDuration = 0.25f;
        public float toCornerForce = 7;
        /// <summary>
        /// Multiplied by the player's localScale.y in GoClimCorner. Example: 1.5 at scale 2 gives
        /// an x multiplier of 3.
        /// </summary>
        public float xDisplacementFactor = 1.5f;
        public float yDisplacementFactor = 1f;
        /// <summary>
        /// Normalized animator time after which the climb turns gravity and colliders back on. At
        /// 0.8 they return for the last fifth of the climb animation.
        /// </summary>
        [Range(0, 1)]
        public float ratioAnimBeforeReactivatingGravityAndCol = 0.8f;
        /// <summary>
        /// Normalized climb time after which horizontal input above 0.5 in magnitude cuts the climb
        /// short into normal movement.
        /// </summary>
        [Range(0, 1)]
				public float minimumRatioOfAnimWhenCanBlendToWalk = 0.6f;
        /// <summary>
        /// NoStickOnWall duration handed to the controller on the exits that set it. A positive
        /// per-corner override replaces it.
        /// </summary>
        public float noStickOnWallAfterClimb = 0.15f;

        float overrideNoStickOnWallAfterClimb;
        /// <summary>
        /// A zero or negative override falls back to the serialized field. Example: override 0
        /// gives 0.15.
        /// </summary>
        float EffectiveNoStickOnWallAfterClimb
        {
            get
            {
                return overrideNoStickOnWallAfterClimb > 0f ? overrideNoStickOnWallAfterClimb : noStickOnWallAfterClimb;
            }
        }
        /// <summary>
        /// Only accumulates after the climb has started, and is compared against
        /// MAX_CLIMB_DURATION.
        /// </summary>
        float timeSinceStartedClimb = 0f;

        private PlayerStateMachine_Generic playerStatemachine;
        /// <summary>
        /// Sign of the sprite direction, taken before the flip check in UpdateState. A flip made by
        /// that check in the same frame therefore shows up as a mismatch in the exit test.
        /// </summary>
        float wallDirection;
        /// <summary>
        /// Set only by GetTransitionParam. UpdateState leaves the state when it is null.
        /// </summary>
        Transform cornerTransform;
        bool isCliffHanger = false, wasCentered;
        /// <summary>
        /// Set by GoClimCorner and never cleared until the next Enter.
        /// </summary>
        bool startedClimb;
        /// <summary>
        /// Latches once the animator reports "GrabCornerClimb". Climb checks require it so the
        /// crossfade delay is not mistaken for the animation having ended.
        /// </summary>
        bool startedClimbAnim;
        /// <summary>
        /// Saved in Enter and restored in Exit, because the grab forces alignToGround off.
        /// </summary>
        bool wasAligningToGround;
        bool canFlipDuringGrabState;
        bool flipPlayerToCornerDirection;
        CornerTrigger cornerComponent;
        /// <summary>
        /// Looked up lazily in FixedUpdateState and cleared in Enter, so a new corner triggers a
        /// fresh lookup.
        /// </summary>
        Rigidbody2D unstablePlatformRigid;
        UnstablePlatform unstablePlatform;
        /// <summary>
        /// Found on the corner's parent if it has one, otherwise on the corner itself.
        /// </summary>
        RegisterControllers platformMov;
        float xMovementMultiplier, yMovementMultiplier;
				/// <summary>
				/// Last known world position of the corner target. The difference from the current
				/// position tells FixedUpdateState how far the corner moved.
				/// </summary>
				private Vector2 lastTargetPosition;
        float lastSpeed;
        /// <summary>
        /// Remaining displacement to the climb target. FixedUpdateState removes a SmoothStep share
        /// of it on each step.
        /// </summary>
        Vector2 toTarget;
        /// <summary>
        /// Optional body the hanging player can push. Its velocity is handed to the player when
        /// they jump off a handle.
        /// </summary>
        Rigidbody2D applyForceToThis;
        float forceDuringGrabCornerStateRatio;
        CornerTrigger.PlayerApplyForceToCornerTriggerType playerApplyForceToCornerTriggerType;

				public override void Init()
				{
						// Cast once here; every later method reaches the controller through this
						// field.
						playerStatemachine = (PlayerStateMachine_Generic)StateMachine;
						base.Init();
				}

				public override void Enter()
				{
            // Without corner data the state is left at once. The return also skips listener
            // registration and base.Enter.
            if (cornerComponent == null)
            {
                LeaveState();
                return;
            }
            // Seeds the tracked corner position so the first corner-motion difference in
            // FixedUpdateState is zero.
            lastTargetPosition = cornerComponent.cornerTarget.position;
            wasAligningToGround = playerStatemachine.controller.alignToGround;

						// Clears velocity and jump and glide state, and refills one jump plus the
						// full air dash count, so leaving the ledge starts a fresh aerial set.
						playerStatemachine.controller.RigidB2D.velocity = Vector2.zero;
            playerStatemachine.controller.alignToGround = false;
						playerStatemachine.controller.Animator.SetBool("ClimbCorner", false);
            playerStatemachine.controller.IsJumping = false;
						playerStatemachine.controller.Jumped = false;
            playerStatemachine.controller.AvailableJumps = 1;
            playerStatemachine.controller.SetGlinding(false);
						playerStatemachine.controller.CurrentXAnimMovementRatio = 1;
						playerStatemachine.controller.CurrentYAnimMovementRatio = 1;
						playerStatemachine.controller.AvailableAirDash = playerStatemachine.controller.maxAirDashPerJump;

            // Handle grabs rotate upright over 0.5 s through a coroutine. Corner grabs snap to the
            // corner's rotation.
            if (isCliffHanger)
            {
                playerStatemachine.controller.StartCoroutine(MagicAnimation.ChangeRotationTo(playerStatemachine.controller.transform, Quaternion.identity, 0.5f));
            }
            else
            {
                playerStatemachine.controller.SetRotation(cornerComponent.cornerTarget.rotation);
            }

            // Turns the sprite to face the sign of the corner's directionSign when the corner
            // requests it.
            if (flipPlayerToCornerDirection)
            {
                if(Mathf.Sign(cornerComponent.directionSign) != playerStatemachine.controller.GetSpriteDirection())
                    playerStatemachine.controller.FlipCharacter();
            }

            // Read after any flip so the offsets point away from the wall being faced. Example:
            // facing right (1) forces both offset x values negative.
            wallDirection = playerStatemachine.controller.GetSpriteDirection();

            MagicMath.SetSignRef(ref offsetFromCorner.x, -wallDirection);
            MagicMath.SetSignRef(ref offsetFromHandle.x, -wallDirection);

            wasCentered = false;
						playerStatemachine.controller.Animator.SetBool("GrabCorner", true);
            if (isCliffHanger) playerStatemachine.controller.AnimatorCrossFade("GrabHandle", 0.1f);
            else playerStatemachine.controller.AnimatorCrossFade("GrabCornerClimb", 0.1f);

            startedClimb = false;
            // Gravity stays off until the climb reactivates it or Exit clears DisabledGravity.
            playerStatemachine.controller.HollywoodMode = true;
            playerStatemachine.controller.DisabledGravity = true;
            startedClimbAnim = false;
            unstablePlatformRigid = null; unstablePlatform = null;
            timeSinceStartedClimb = 0f;
            playerStatemachine.controller.SetFXEmitterActive(false);
            playerStatemachine.controller.SetIkCannotBeActivated();
            lastSpeed = 0;
            playerStatemachine.controller.DesiredSpeedX = 0;

            // A RegisterControllers on the parent takes priority over one on the corner object
            // itself.
            if (cornerComponent.transform.parent)
				        platformMov = cornerComponent.transform.parent.GetComponent<RegisterControllers>();
            else
                platformMov = cornerComponent.GetComponent<RegisterControllers>();

            if(platformMov!= null)
						    platformMov.AddControllerOnPlatform(playerStatemachine.controller);
						// Any PlayerHit event reaches LeaveState. The listener is removed again in
						// Exit and OnDestroy.
						EventManager.AddListener(CustomMessage.PlayerHit, LeaveState);
            base.Enter();
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            // Covers the state being destroyed while still active, when Exit would not run.
            EventManager.RemoveListener(CustomMessage.PlayerHit, LeaveState);
        }

				public override void UpdateState()
				{
            // Leaves if the corner was destroyed, disabled or deactivated while the player held
            // it.
            if (cornerTransform == null || cornerComponent == null || !cornerComponent.enabled || !cornerComponent.gameObject.activeInHierarchy)
            {
                LeaveState();
                return;
            }

            // Recomputed every frame because FlipCharacter or EffectivePerformUturn can turn the
            // sprite during the state.
            wallDirection = playerStatemachine.controller.GetSpriteDirection();

            MagicMath.SetSignRef(ref offsetFromCorner.x, -wallDirection);
            MagicMath.SetSignRef(ref offsetFromHandle.x, -wallDirection);

            // The target is CurrentOffset rotated by the player's rotation, plus the corner
            // position. SmoothStep always starts from the current position, and its ratio reaches
            // 1 after maxGoToTargetDuration. From then on the player sits exactly on a moving
            // target. Example: ratio 0.4 moves 0.352 of the remaining gap this frame.
            if (!startedClimb)
            {
                Vector2 pos = playerStatemachine.controller.GetTransformPosition();
                Vector2 targetPos = playerStatemachine.controller.GetRotation() * CurrentOffset + cornerComponent.cornerTarget.position;
                lastSpeed = Mathf.Clamp(timeSinceInState / maxGoToTargetDuration, 0f, 1f);
                playerStatemachine.controller.SetTransformPosition(new Vector2(Mathf.SmoothStep(pos.x , targetPos.x, lastSpeed), Mathf.SmoothStep(pos.y , targetPos.y, lastSpeed)));
            }

            if (flipPlayerToCornerDirection)
            {
                if (Mathf.Sign(cornerComponent.directionSign) != playerStatemachine.controller.GetSpriteDirection())
                    playerStatemachine.controller.FlipCharacter();
            }
		            
            // Input reads as zero while paused, so no input-driven exit or action triggers.
            float inputVertical = PauseManager.IsTimePaused ? 0 : playerStatemachine.controller.inputHandler.data.vertical;
            float inputHorizontal = PauseManager.IsTimePaused ? 0 : playerStatemachine.controller.inputHandler.data.horizontal;

            if (!wasCentered && inputVertical < 0.25f)
            {
                wasCentered = true;
            }

            // Latches once so the climb checks can tell whether the climb animation has been
            // entered.
            if (!startedClimbAnim)
            {
                if(playerStatemachine.controller.IsAnimatorStateWithNameActive("GrabCornerClimb"))
                    startedClimbAnim = true;
            }

            if (startedClimb)
            {
                timeSinceStartedClimb += Time.deltaTime;
                // The DisabledGravity check makes the reactivation run only once, on the first
                // frame past the ratio.
                if (playerStatemachine.controller.DisabledGravity && startedClimbAnim)
                {
                    if (playerStatemachine.controller.GetAnimatorStateTime() > ratioAnimBeforeReactivatingGravityAndCol)
                    {
                        playerStatemachine.controller.ReactivateGravityAndColliders();
                    }
                }
            }

            // Leaves to normal movement in any of these cases. A "Hit"-tagged animator state is
            // active. The climb animation was entered and has finished. The climb is past
            // minimumRatioOfAnimWhenCanBlendToWalk with horizontal input above 0.5. Before a
            // climb, with turning disallowed and a forced facing, the facing changed, vertical
            // input is -0.9 or lower, or grab is pressed. The climb has lasted longer than
            // MAX_CLIMB_DURATION.
            if (playerStatemachine.controller.IsAnimatorStateWithTagActive("Hit") || (startedClimb && startedClimbAnim && !playerStatemachine.controller.IsAnimatorStateWithNameActive("GrabCornerClimb")) || 
                startedClimb && startedClimbAnim && playerStatemachine.controller.IsAnimatorStateWithNameActive("GrabCornerClimb") && playerStatemachine.controller.GetAnimatorStateTime() > minimumRatioOfAnimWhenCanBlendToWalk && Mathf.Abs(inputHorizontal) > 0.5f
                || (!startedClimb &&
                (!canFlipDuringGrabState && flipPlayerToCornerDirection && (wallDirection != playerStatemachine.controller.GetSpriteDirection() || (!PauseManager.IsTimePaused && playerStatemachine.controller.inputHandler.data.vertical <= -0.9f) || (!PauseManager.IsTimePaused && playerStatemachine.controller.inputHandler.GetInputValue(InputType.grab)))))
                || (startedClimb && timeSinceStartedClimb > MAX_CLIMB_DURATION)
                )
            {
                playerStatemachine.controller.NoStickOnWall = EffectiveNoStickOnWallAfterClimb;
                StateMachine.TransitionTo("NormalMovement");
                return;
            }

            // Grab-phase input is handled only while unpaused and before the climb starts.
            if (!PauseManager.IsTimePaused && !startedClimb)
            {
                if (playerStatemachine.controller.EnableInputs && !PauseManager.IsTimePaused && playerStatemachine.controller.inputHandler.GetInputValue(InputType.jump))
                {
                    // capacity of climbing
                    if (isCliffHanger)
                    {
                        // Jumps off a handle. The player inherits the attached body's velocity
                        // plus an impulse of forceOnLeaveCliffHangerRatio times that velocity,
                        // with downward y zeroed. Example: velocity (4, -2) at ratio 0.5 gives (2,
                        // 0). A coroutine then applies the impulse times drag for 0.5 s.
                        playerStatemachine.controller.NoStickOnWall = EffectiveNoStickOnWallAfterClimb;
                        playerStatemachine.controller.IsJumping = true;
                        playerStatemachine.controller.Animator.SetBool("IsJumping", true);
                        playerStatemachine.controller.PerformJump(3, 3);
                        playerStatemachine.controller.NoGravityNextFrame = true;
                        playerStatemachine.controller.DisabledGravity = false;
                        StateMachine.TransitionTo("NormalMovement");
                        if (applyForceToThis)
                        {
                            playerStatemachine.controller.RigidB2D.velocity = applyForceToThis.velocity;
                            Vector2 endForce = ((GlobalGameParam.singleton.forceOnLeaveCliffHangerRatio * applyForceToThis.velocity));
                            if(endForce.y < 0f)
                                endForce.y = 0f;
                            playerStatemachine.controller.AddForceToRigidBodyImpulse(endForce);
                            playerStatemachine.controller.StartCoroutine(TordeLinAnimation.ApplyForce(playerStatemachine.controller, (endForce * playerStatemachine.controller.RigidB2D.drag), 0.5f, null,false));
                        }
                        return;
                    }
                    else
                    {
                        // Only the owning online client sends "ClimbCornerRPC" to the other
                        // clients.
                        if (PlayerNetSpawner.isOnline && playerStatemachine.controller.MyPhotonView.isMine)
                        {
                            playerStatemachine.controller.MyPhotonView.RPC("ClimbCornerRPC", PhotonTargets.Others);
                        }
                        GoClimCorner();
                    }
                }
                else if (!isCliffHanger)
                {
                    if (PlayerNetSpawner.isOnline && playerStatemachine.controller.MyPhotonView.isMine)
                    {
                        playerStatemachine.controller.MyPhotonView.RPC("ClimbCornerRPC", PhotonTargets.Others);
                    }
                    GoClimCorner();
                }
                else if (playerStatemachine.controller.inputHandler.GetInputValue(InputType.grab))
                {
                    playerStatemachine.controller.NoStickOnWall = EffectiveNoStickOnWallAfterClimb;
                    StateMachine.TransitionTo("NormalMovement");
                    return;
                }

                // FLIP
                if (!PauseManager.IsTimePaused && canFlipDuringGrabState && playerStatemachine.controller.CanPerformUturn && playerStatemachine.controller.PerformUturn <= 0 && (isCliffHanger && Mathf.Abs(inputHorizontal) > 0.75f))
                {
                    if ((!applyForceToThis && Mathf.Sign(inputHorizontal) == playerStatemachine.controller.GetSpriteDirection())
                        || (applyForceToThis && Mathf.Sign(inputHorizontal) != playerStatemachine.controller.GetSpriteDirection()))
                    {
                        playerStatemachine.controller.EffectivePerformUturn();
                    }
                }
            }

            base.UpdateState();
				}

        /// <summary>
        /// Serves both as the PlayerHit callback and as a direct call. With no state machine yet,
        /// it only unsubscribes. For HitInfo it leaves only if this player is the victim. Null or
        /// any other parameter leaves unconditionally.
        /// </summary>
        void LeaveState(object param = null)
        {
            if (playerStatemachine == null || StateMachine == null)
            {
                EventManager.RemoveListener(CustomMessage.PlayerHit, LeaveState);
                return;
            }
            if (param != null && param is FightComponent.HitInfo)
            {
                FightComponent.HitInfo check = (FightComponent.HitInfo)param;

                if (playerStatemachine && check.victim == playerStatemachine.controller.gameObject)
                {
                    StateMachine.TransitionTo("NormalMovement");
                }
            }
            else if (StateMachine)
                StateMachine.TransitionTo("NormalMovement");
        }

        /// <summary>
        /// Public entry that starts the climb without sending the RPC.
        /// </summary>
        public void NetworkGoClimbCorner()
        {
            GoClimCorner();
        }

        /// <summary>
        /// Marks the climb as started. Handle grabs first snap to the target, so toTarget is
        /// measured from the snapped position. The multipliers also become the initial animation
        /// force values before the climb animator flag is raised.
        /// </summary>
        void GoClimCorner()
        {
            startedClimb = true;

            if (isCliffHanger)
            {
                playerStatemachine.controller.SetPosition(CurrentOffset + lastTargetPosition);
            }

            toTarget = CurrentOffset + lastTargetPosition - (Vector2)playerStatemachine.controller.GetPosition();

            playerStatemachine.controller.RigidB2D.velocity = Vector2.zero;
            playerStatemachine.controller.AnimationEventHandler.ResetMagicBox();
            playerStatemachine.controller.AnimationEventHandler.SetCanMoveMagicBox();
            xMovementMultiplier = xDisplacementFactor * playerStatemachine.controller.transform.localScale.y;
            yMovementMultiplier = yDisplacementFactor * playerStatemachine.controller.transform.localScale.y;
            playerStatemachine.controller.animationForceXValue = xMovementMultiplier;
            playerStatemachine.controller.animationForceYValue = yMovementMultiplier;
            playerStatemachine.controller.Animator.SetBool("ClimbCorner", true);
        }

				public override void FixedUpdateState()
				{
            float inputHorizontal = PauseManager.IsTimePaused ? 0 : playerStatemachine.controller.inputHandler.data.horizontal;
            float inputVertical = PauseManager.IsTimePaused ? 0 : playerStatemachine.controller.inputHandler.data.vertical;

            if (!startedClimb)
            {
                // Before the climb, on an "AngularGround" parent and while not jumping, pushes an
                // UnstablePlatform down at the corner. Force = fixedDeltaTime × 50 × rotationSpeed
                // × player mass, so at a 0.02 s step the time factor is 1.
                if (MagicGameObject.FindParentWithTag(cornerComponent.gameObject, "AngularGround") != null && !playerStatemachine.controller.IsJumping)
                {
                    if (!unstablePlatformRigid)
                    {
                        unstablePlatformRigid = cornerComponent.GetComponentInParent<Rigidbody2D>();
                    }
                    if (!unstablePlatform)
                    {
                        unstablePlatform = cornerComponent.GetComponentInParent<UnstablePlatform>();
                    }
                    if (unstablePlatformRigid && unstablePlatform)
                    {
                        unstablePlatform.AddForceAtPosition(Vector2.down * (Time.fixedDeltaTime * 50) * unstablePlatform.rotationSpeed * playerStatemachine.controller.RigidB2D.mass, cornerComponent.cornerTarget.position);
                    }
                }
            }

            // During the climb the player is reported as grounded, and the curves reshape the
            // animation force values every step.
            if (startedClimb)
            {
                playerStatemachine.controller.Animator.SetBool("IsGrounded", true);
                playerStatemachine.controller.IsGrounded = true;
                if (xDisplacementCurve.length > 0)
                {
                    playerStatemachine.controller.animationForceXValue = xMovementMultiplier * xDisplacementCurve.Evaluate(playerStatemachine.controller.GetAnimatorStateTime());
                }
                if (yDisplacementCurve.length > 0)
                {
                    playerStatemachine.controller.animationForceYValue = yMovementMultiplier * yDisplacementCurve.Evaluate(playerStatemachine.controller.GetAnimatorStateTime());
                }

                // Unparented players follow the corner by its motion since the last step. Downward
                // motion is dropped so a sinking corner cannot pull the climber down. When the
                // animation handler overrides forces, the offset goes through it instead of moving
                // the transform.
                if (playerStatemachine.controller.transform.parent == null)
                {
                    Vector2 newPositionDifference = (Vector2)cornerComponent.cornerTarget.position - lastTargetPosition;
                    if (startedClimb && newPositionDifference.y < 0)
                        newPositionDifference.y = 0;

                    if (playerStatemachine.controller.AnimationEventHandler.OverrideForces())
                    {
                        playerStatemachine.controller.AnimationEventHandler.AddOffsetToNextMagicBoxPos(newPositionDifference);
                    }
                    else
                    {
                        playerStatemachine.controller.SetPosition(playerStatemachine.controller.GetPosition() + (Vector3)newPositionDifference);
                    }
                    lastTargetPosition = cornerComponent.cornerTarget.position;
                }
                // Rotation and gravity direction follow the corner, so a tilted corner gives
                // tilted local gravity.
                playerStatemachine.controller.SetRotation(cornerComponent.cornerTarget.rotation);

                playerStatemachine.controller.GravityDirection = -playerStatemachine.controller.transform.up;

                // Corner climbs remove a SmoothStep share of toTarget using the same time ratio as
                // the grab. If the climb starts after maxGoToTargetDuration, the ratio is 1 and
                // the whole remaining toTarget is applied in one step, leaving it zero.
                if (!isCliffHanger)
                {
                    lastSpeed = Mathf.Clamp(timeSinceInState / maxGoToTargetDuration, 0f, 1f);
                    Vector2 addToPosCorrect = new Vector2(Mathf.SmoothStep(0, toTarget.x, lastSpeed), Mathf.SmoothStep(0, toTarget.y, lastSpeed));
                    toTarget -= addToPosCorrect;
                    if (playerStatemachine.controller.AnimationEventHandler.OverrideForces())
                    {
                        playerStatemachine.controller.AnimationEventHandler.AddOffsetToNextMagicBoxPos(addToPosCorrect);
                    }
                    else
                    {
                        playerStatemachine.controller.SetPosition(playerStatemachine.controller.GetPosition() + (Vector3)addToPosCorrect);
                    }
                }
            }

            // Before the climb, input pushes the attached body at the corner point, scaled by
            // forceDuringGrabCornerStateRatio.
            if (!startedClimb && applyForceToThis && !PauseManager.IsTimePaused && playerStatemachine.controller.EnableInputs)
            {
                lastTargetPosition = cornerComponent.cornerTarget.position;
                if (playerApplyForceToCornerTriggerType == CornerTrigger.PlayerApplyForceToCornerTriggerType.Both || playerApplyForceToCornerTriggerType == CornerTrigger.PlayerApplyForceToCornerTriggerType.Horizontal)
                {
                    bool isMaxUp = cornerTransform.rotation.eulerAngles.z > 180;
                    bool isLeftInput = inputHorizontal < 0;
                    // The reduction applies when the input's left/right side matches the tilt
                    // side, where z above 180 counts as the other side. It equals 1 minus the tilt
                    // in degrees, clamped to [0, 1]. Example: z = 359.5 with left input gives 0.5;
                    // any tilt of 1 degree or more gives 0.
                    float forceSlitheringReduction = isMaxUp == isLeftInput ? Mathf.Clamp(1 - (isMaxUp ? (360f - cornerTransform.rotation.eulerAngles.z) : cornerTransform.rotation.eulerAngles.z), 0, 1) : 1;
                    applyForceToThis.AddForceAtPosition(forceSlitheringReduction * Vector2.right * inputHorizontal * forceDuringGrabCornerStateRatio, lastTargetPosition);
                }
                if (playerApplyForceToCornerTriggerType == CornerTrigger.PlayerApplyForceToCornerTriggerType.Vertical || playerApplyForceToCornerTriggerType == CornerTrigger.PlayerApplyForceToCornerTriggerType.OnlyDown || playerApplyForceToCornerTriggerType == CornerTrigger.PlayerApplyForceToCornerTriggerType.Both)
                {
                    // OnlyDown ignores upward input.
                    if(playerApplyForceToCornerTriggerType == CornerTrigger.PlayerApplyForceToCornerTriggerType.OnlyDown && inputVertical > 0)
                        inputVertical = 0;
                    applyForceToThis.AddForceAtPosition(Vector2.up * inputVertical * forceDuringGrabCornerStateRatio, lastTargetPosition);
                }
            }

            // Eases DesiredSpeedX toward the input magnitude, by about 0.2 of the gap per step at
            // a 0.02 s step. OnlyDown corners use vertical input instead of horizontal.
            playerStatemachine.controller.DesiredSpeedX = Mathf.Lerp(playerStatemachine.controller.DesiredSpeedX, playerApplyForceToCornerTriggerType == CornerTrigger.PlayerApplyForceToCornerTriggerType.OnlyDown ? Mathf.Abs(inputVertical) : Mathf.Abs(inputHorizontal), Time.fixedDeltaTime * 10f);
            base.FixedUpdateState();
				}

				public override void Exit()
				{
						playerStatemachine.controller.HollywoodMode = false;
            // Climb-only cleanup: gravity back to world down, animation force values back to 1,
            // and the Landing trigger cleared.
            if (startedClimb)
            {
                playerStatemachine.controller.GravityDirection = -Vector2.up;

                playerStatemachine.controller.animationForceXValue = 1;
                playerStatemachine.controller.animationForceYValue = 1;
                playerStatemachine.controller.Animator.ResetTrigger("Landing");

								float hor = PauseManager.IsTimePaused ? 0 : playerStatemachine.controller.inputHandler.data.horizontal;

                // A grounded underworldSoul switches to the grounded gravity and mass from
                // UnderworldSoulParam.
                if (playerStatemachine.controller.underworldSoul != null && playerStatemachine.controller.GetIsGrounded())
                {
                    playerStatemachine.controller.underworldSoul.rigid.gravityScale = UnderworldSoulParam.singleton.groundedGravity;
                    playerStatemachine.controller.underworldSoul.rigid.mass = UnderworldSoulParam.singleton.groundedSoulMass;
                }

                // Mathf.Sign returns 1 for zero, so zero input counts as a match when facing
                // right. Matching input sets full desired speed and adds a run-speed push one
                // fixed frame later.
                if (Mathf.Sign(hor) == playerStatemachine.controller.GetSpriteDirection())
                {
                    playerStatemachine.controller.DesiredSpeedX = 1f;
                    playerStatemachine.controller.ForceXInertia(hor);
                    MagicUtility.RunAfterOneFixedFrame(playerStatemachine.controller, () =>
                        {
                            playerStatemachine.controller.AddForceToRigidBody(playerStatemachine.controller.RunSpeed * hor * Vector2.right);
                        }
                    );
                }

                // Resets the ground-check collider, then turns all physics colliders off and on
                // again.
                playerStatemachine.controller.GroundCheckComp.ResetMyCol();
                playerStatemachine.controller.DisableAllPhysCol();
                playerStatemachine.controller.EnableAllPhysCol();
            }

            playerStatemachine.controller.Animator.SetBool("GrabCorner", false);
            playerStatemachine.controller.Animator.SetBool("ClimbCorner", false);
            playerStatemachine.controller.EnableShadow();

            // Removes this player's entries from the corner's list. Clearing cornerComponent means
            // re-entering without new data leaves at once in Enter.
            if (cornerComponent && cornerComponent.controllerDataList != null)
            {
                cornerComponent.controllerDataList.RemoveAll(data => data.player == playerStatemachine.controller);
            }
            cornerComponent = null;

            playerStatemachine.controller.alignToGround = wasAligningToGround;
            playerStatemachine.controller.SetFXEmitterActive(true);
            // IK becomes possible again only after a 1 s delay.
            playerStatemachine.controller.Invoke("SetIkCanBeActivated", 1f);
            playerStatemachine.controller.DisabledGravity = false;
						playerStatemachine.controller.ResetGravityInertia();

            // A player who ends grounded stays registered with the platform.
            if (platformMov != null && !playerStatemachine.controller.GetIsGrounded())
								platformMov.RemoveControllerOnPlatform(playerStatemachine.controller);
						EventManager.RemoveListener(CustomMessage.PlayerHit, LeaveState);
						base.Exit();
				}

				/// <summary>
				/// Both messages leave to normal movement. The base call always receives null
				/// instead of the value.
				/// </summary>
				public override void ReceiveMessage(System.Enum enumValue, object value)
				{
						switch ((PlayerStateMachineMessage)enumValue)
						{
                case PlayerStateMachineMessage.ExitGrabCorner:
                    StateMachine.TransitionTo("NormalMovement");
                    break;
                case PlayerStateMachineMessage.Teleported:
                    StateMachine.TransitionTo("NormalMovement");
                    break;
						}
						base.ReceiveMessage(enumValue, null);
				}

                public override bool TransitionOverride(string tag)
                {
                    return base.TransitionOverride(tag);
                }

                /// <summary>
                /// Matches the exact CornerTriggerParam type only, and must run before Enter. The
                /// CornerTrigger is looked up among the children of cornerCompTransform.
                /// </summary>
                public override void GetTransitionParam(object param)
                {
                    base.GetTransitionParam(param);

                    if(param != null && param.GetType() == (typeof(CornerTrigger.CornerTriggerParam)))
                    {
                        CornerTrigger.CornerTriggerParam check = (CornerTrigger.CornerTriggerParam)param;
                        cornerTransform = check.transform;
                        isCliffHanger = check.isCliffHanger;
                        overrideNoStickOnWallAfterClimb = check.overrideNoStickOnWallAfterClimb;
                        cornerComponent = check.cornerCompTransform.GetComponentInChildren<CornerTrigger>();
                        canFlipDuringGrabState = check.canFlipDuringGrabState;
                        flipPlayerToCornerDirection = check.flipPlayerToCornerDirection;
                        applyForceToThis = check.applyPlayerForceToRigidbody;
                        forceDuringGrabCornerStateRatio = check.forceDuringGrabCornerStateRatio;
                        playerApplyForceToCornerTriggerType = check.applyForceType;
                    }
                }

                /// <summary>
                /// Registers another player's corner-trigger collider on this corner. It needs
                /// cornerComponent, which is set only between GetTransitionParam and Exit.
                /// </summary>
                public void SetOtherPlayerAttachedToSameCorner(PlayerControllerCustom controller)
                {
                    cornerComponent.AddPlayer(controller.cornerTriggerCheck.GetComponent<Collider2D>());
                }

                public CornerTrigger GetCornerComponentToAdd()
                {
                    return cornerComponent;
                }

                /// <summary>
                /// Stun cannot interrupt the grab; every other tag defers to the base rule.
                /// </summary>
                public override bool CanExitState(string nextStateTag)
                {
                    if (nextStateTag == "Stun") return false;

                    return base.CanExitState(nextStateTag);
                }

                public override void FixedUpdatePlayerIAState()
                {
                    PlayerControllerCustom controller = playerStatemachine.controller;
                    InputHandler inputHandler = controller.inputHandler;

                    // The listed AI types press jump every fixed step until the climb starts. On
                    // corners they climb; on handles they jump off.
                    switch (controller.playerAI.type)
                    {
                        case PlayerIA.IAType.Fight:
                        case PlayerIA.IAType.Runner:
                        case PlayerIA.IAType.Follow:
                        case PlayerIA.IAType.AttackEnemies:
                        case PlayerIA.IAType.GatherBonuses:
                            if (!startedClimb)
                            {
                                inputHandler.SetInputValue(InputType.jump, true);
                            }
                            break;
                        default:
                            break;
                    }
                    base.FixedUpdatePlayerIAState();
                }
            }

/*
 * Static movement helpers for physics-driven 2D controllers. They step an aim angle from input,
 * apply per-frame forces for ground, rolling and flying movement, sense slopes, walls and cliffs,
 * offset foot graphics, re-enable ground collisions and swap two controllers' positions. The
 * ground paths, AddForceX and AddForceXRoll, first let HandleSlopes or HandleSlopesNoRaycast bend
 * a unit direction along the ground. They then scale it by stick input and walk or run speed, push
 * it through AddForceToRigidBody and clamp the rigidbody velocity to the configured limits.
 * HandleSlopes and GetOneWayColliderHit share the static handleSlopeHit field:
 * GetOneWayColliderHit writes it and HandleSlopes reads it right after.
 */
using Magic.Helpers;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Move moveParam.controller methods out of Custom2dController class.
/// If other controllers (not eh player) need theses methods, move them here
/// </summary>
public static class MovementUtility
{
	#region Structs & UsefullVariable
	/// <summary>
	/// Use for aiming or shiding
	/// </summary>
	public static float Aiming(float vert, float hor, float angle, Custom2DController controller, bool slow = false)
	{
		// Keyboard input steps the angle at a fixed rate inside a -75..255 window. Any other
		// controller rotates the angle toward the stick direction instead.
		if (InputVisual.GetLastActiveControllerType(controller.PlayerInput) == Rewired.ControllerType.Keyboard)
		{
            // An axis counts as pressed past 0.55. When both axes are pressed, horizontal wins and
            // vertical is ignored.
            bool horBigger55 = Mathf.Abs(hor) > 0.55f;
            bool vertBiggerThan55 = Mathf.Abs(vert) > 0.55f;
            if (horBigger55){
                if (hor < 0)
                {
                    // Left raises the angle (counterclockwise) and right lowers it. The bound is
                    // tested before the step, so the angle can pass 255 or -75 by at most one
                    // frame's step.
                    if (angle < 255)
                    {
                        angle += Time.deltaTime * GlobalGameParam.singleton.GetAimingSpeed(slow);
                    }
                }else{
                    if (angle > -75)
                    {
                        angle -= Time.deltaTime * GlobalGameParam.singleton.GetAimingSpeed(slow);
                    }
                }
            } else if (vertBiggerThan55){
                // With horizontal near zero, the x of the current aim direction picks the side.
                // Example: at angle 30, x is positive, so holding up takes the else branch and
                // raises the angle toward 90.
                float horValue = Mathf.Abs(hor) < 0.35f ? Magic.Helpers.MagicGeometry.Vector2FromAngle(angle).x : hor;
                // Up while facing left, or down while facing right, turns clockwise (angle
                // decreases). The other two combinations turn counterclockwise.
                if ((vert > 0f && horValue < 0f) || (vert < 0f && horValue > 0f))
                {
                    float prevAngle = angle;
                    angle -= Time.deltaTime * GlobalGameParam.singleton.GetAimingSpeed(slow);
                    if (vert > 0f && horValue < 0f)
                    {
                        // Crossing 90 from the left side stops at 90.1, so aiming straight up
                        // never flips the aim to the right side. The aim x stays negative, so the
                        // next frame takes this branch again.
                        if (prevAngle >= 90f && angle < 90f)
                        {
                            angle = 90.1f;
                        }
                    }else if(prevAngle >= -75f && angle < -75f)
                    {
                        // Down while facing right stops just above the lower bound of -75.
                        angle = -74.9f;
                    }
                }
                else
                {
                    float prevAngle = angle;
                    angle += Time.deltaTime * GlobalGameParam.singleton.GetAimingSpeed(slow);
                    if (vert > 0f && horValue > 0f)
                    {
                        // Up from the right side stops at 89.9, mirroring the 90.1 stop.
                        if (prevAngle <= 90f && angle > 90f)
                        {
                            angle = 89.9f;
                        }
                    }else if(prevAngle <= 255 && angle > 255)
                    {
                        // Down while facing left stops just below the upper bound of 255.
                        angle = 254.9f;
                    }
                }
            }
            // C# % keeps the sign of the dividend, so -40 stays -40 instead of becoming 320, which
            // keeps the angle inside the signed window.
            angle %= 360f;
        }
        else
        {
            Vector2 aimmingValues = new Vector2(hor, vert);
            float magnitude = aimmingValues.magnitude;
            // Stick dead zone: below 0.1 magnitude the angle is returned unchanged.
            if(magnitude > 0.1f)
            {
                Quaternion newAngle;
                // A straight-left target is set explicitly as 180 degrees about z, because
                // FromToRotation between exactly opposite vectors does not fix its rotation axis.
                if (aimmingValues == Vector2.left)
                    newAngle = Quaternion.Euler(0,0,180f);
                else
                    newAngle = Quaternion.FromToRotation(Vector3.right, aimmingValues);
                // The curve, evaluated at stick magnitude, scales turn speed, so how far the stick
                // is tilted sets how fast the aim turns.
                float rotSpeed = Time.deltaTime * GlobalGameParam.singleton.GetAimingSpeed(slow) * GlobalGameParam.singleton.aimingSpeedDependingOnStickMagnitude.Evaluate(magnitude);
                // RotateTowards moves at most rotSpeed degrees per call. eulerAngles.z is always
                // in [0,360), unlike the signed angles of the keyboard branch.
                angle = Quaternion.RotateTowards(Quaternion.Euler(0, 0, angle), newAngle, rotSpeed).eulerAngles.z;
            }
        }
        return angle;
    }

    /// <summary>
    /// Applies horizontal ground movement for one frame and returns the x of the force it computed.
    /// The value is returned even when shouldNotMove kept the force from being applied.
    /// </summary>
    public static float AddForceX(ref MouvementParameters moveParam, bool debugDraws, int layerGround, bool isGrounded)
    {
        Vector2 directionForce = Vector2.right;
        float multiplyXChangedDirectionForce = 1f;

        Vector2 force = Vector2.zero;

        // Direction source: slope-following with raycast data. Otherwise the sprite facing is
        // rotated by the controller rotation, and a wall in front leaves Vector2.right.
        if (moveParam.useRaycast)
            HandleSlopes(ref directionForce, layerGround, ref moveParam);
        else if(!moveParam.controller.WallFront)
        {
            directionForce = (moveParam.controller.GetSpriteDirection() < 0) ? Vector2.left : Vector2.right;
            directionForce = moveParam.controller.GetRotation() * directionForce;
        }

        // A non-zero overrideDir replaces whatever direction the slope or facing logic chose.
        if (moveParam.overrideDir != Vector2.zero)
            directionForce = moveParam.overrideDir;

        // Elastic jumping by the player's underworld soul is exempt from the in-air
        // direction-change malus below.
        bool isElasticJumping = moveParam.controller.GetIsPlayer() && moveParam.controller.PlayerController && moveParam.controller.PlayerController.underworldSoul && moveParam.controller.PlayerController.underworldSoul.isElasticJumping;

        if (!isGrounded && !isElasticJumping && !SingletonNoEdit<SpecialRules>.singleton.IsRuleActive(SpecialRules.RuleType.ReverseGravitySpecialRule))
        {
            // In the air, input opposing the current x velocity scales the force by
            // xDirectionChangeMalusRatioInJump. Mathf.Sign(0) is 1, so zero velocity counts as
            // moving right. Example: horizontal -1 and velocity.x 3 give -1 against 1, so the
            // malus applies.
            if ((SingletonNoEdit<SpecialRules>.singleton.IsRuleActive(SpecialRules.RuleType.ReverseGravitySpecialRule) ? -1f * Mathf.Sign(moveParam.horizontal) : Mathf.Sign(moveParam.horizontal)) != Mathf.Sign(moveParam.rigidB2D.velocity.x))
            {
                multiplyXChangedDirectionForce = moveParam.xDirectionChangeMalusRatioInJump;
            }
        }

        if (moveParam.run)
        {
                if (moveParam.horizontal != 0)
                {
                    // Force is only added while under the speed limit. The clamp after the branch
                    // still bounds the velocity either way.
                    if (Mathf.Abs(moveParam.rigidB2D.velocity.x) < Mathf.Abs(moveParam.maxRunSpeedX))
                    {
                        // Size comes from the absolute input and sign from the input itself.
                        // Example: horizontal -0.5, runSpeed 40, direction right and no malus give
                        // (20,0), which is flipped to (-20,0).
                        force = directionForce * Mathf.Abs(moveParam.horizontal) * moveParam.runSpeed * multiplyXChangedDirectionForce;

                        if (Mathf.Sign(force.x) != Mathf.Sign(moveParam.horizontal))
                        {
                            force.x *= -1;
                        }
                        // On a roof the x sign is inverted once more, after the input-sign
                        // correction.
                        if (moveParam.controller.WalkOnRoof())
                        {
                            force.x *= -1;
                        }
                        // In the air the vertical part of a slope direction is dropped, so only
                        // horizontal force is pushed.
                        if (!moveParam.controller.IsGrounded)
                        {
                            force.y = 0f;
                        }
                    // Only the run branch adds the moving-platform boost. The walk branch below
                    // has no such step.
                    CompensateGroundMovement(moveParam.controller, ref force);
                        // With shouldNotMove the force is still computed and returned, and the
                        // velocity is still clamped.
                        if (!moveParam.shouldNotMove)
                        moveParam.controller.AddForceToRigidBody(force);
                    }
                }

            // Both axes are clamped every call, even without input, so outside pushes above the
            // limits are cut back here.
            moveParam.rigidB2D.velocity = new Vector2(Mathf.Clamp(moveParam.rigidB2D.velocity.x, -moveParam.maxRunSpeedX, moveParam.maxRunSpeedX), Mathf.Clamp(moveParam.rigidB2D.velocity.y, -moveParam.maxSpeedY, moveParam.maxSpeedY));
        }
        else
        {
            if (moveParam.horizontal != 0)
            {
                if (Mathf.Abs(moveParam.rigidB2D.velocity.x) < Mathf.Abs(moveParam.maxWalkSpeedX))
                {
                    // Same steps as the run branch, using walkSpeed and maxWalkSpeedX.
                    force = directionForce * Mathf.Abs(moveParam.horizontal) * moveParam.walkSpeed * multiplyXChangedDirectionForce;

                    if (Mathf.Sign(force.x) != Mathf.Sign(moveParam.horizontal))
                    {
                        force.x *= -1;
                    }
                    if (moveParam.controller.WalkOnRoof())
                    {
                        force.x *= -1;
                    }
                    if (!moveParam.controller.IsGrounded)
                    {
                        force.y = 0f;
                    }

                    if (!moveParam.shouldNotMove)
                    moveParam.controller.AddForceToRigidBody(force);
                }
            }

            moveParam.rigidB2D.velocity = new Vector2(Mathf.Clamp(moveParam.rigidB2D.velocity.x, -moveParam.maxWalkSpeedX, moveParam.maxWalkSpeedX), Mathf.Clamp(moveParam.rigidB2D.velocity.y, -moveParam.maxSpeedY, moveParam.maxSpeedY));
        }

        return force.x;
    }

    /// <summary>
    /// Rolling variant of AddForceX. It uses HandleSlopesNoRaycast when raycasts are off, applies
    /// the air malus only while isJumping, has no override, wall or roof handling, ignores
    /// shouldNotMove and also spins the body.
    /// </summary>
    public static float AddForceXRoll(ref MouvementParameters moveParam, bool debugDraws, int layerGround, bool isGrounded)
    {
        Vector2 directionForce = Vector2.right;
        float multiplyXChangedDirectionForce = 1f;

        Vector2 force = Vector2.zero;

        if (moveParam.useRaycast)
            HandleSlopes(ref directionForce, layerGround, ref moveParam);
        else
            HandleSlopesNoRaycast(ref directionForce, layerGround, ref moveParam);

        // The malus needs both airborne and isJumping, so falling without a jump never gets it.
        if (!isGrounded && moveParam.isJumping)
        {
            if (Mathf.Sign(moveParam.horizontal) != Mathf.Sign(moveParam.rigidB2D.velocity.x))
            {
                multiplyXChangedDirectionForce = moveParam.xDirectionChangeMalusRatioInJump;
            }
        }

        if (moveParam.run)
        {
            if (moveParam.horizontal != 0)
            {
                if (Mathf.Abs(moveParam.rigidB2D.velocity.x) < Mathf.Abs(moveParam.maxRunSpeedX))
                {
                    force = directionForce * Mathf.Abs(moveParam.horizontal) * moveParam.runSpeed * multiplyXChangedDirectionForce;

                    if (Mathf.Sign((directionForce * Mathf.Abs(moveParam.horizontal) * moveParam.runSpeed * multiplyXChangedDirectionForce).x) != Mathf.Sign(moveParam.horizontal))
                    {
                        force.x *= -1;
                    }
                    if (!moveParam.controller.IsGrounded)
                    {
                        force.y = 0f;
                    }

                    // Torque magnitude equals the force magnitude. Its sign is opposite the input,
                    // so rightward input gives negative, clockwise torque, which rolls a round
                    // body to the right.
                    moveParam.controller.RigidB2D.AddTorque(force.magnitude * -Mathf.Sign(moveParam.horizontal));
                    moveParam.controller.AddForceToRigidBody(force);
                }
            }

            moveParam.rigidB2D.velocity = new Vector2(Mathf.Clamp(moveParam.rigidB2D.velocity.x, -moveParam.maxRunSpeedX, moveParam.maxRunSpeedX), Mathf.Clamp(moveParam.rigidB2D.velocity.y, -moveParam.maxSpeedY, moveParam.maxSpeedY));
        }
        else
        {
            if (moveParam.horizontal != 0)
            {
                if (Mathf.Abs(moveParam.rigidB2D.velocity.x) < Mathf.Abs(moveParam.maxWalkSpeedX))
                {
                    force = directionForce * Mathf.Abs(moveParam.horizontal) * moveParam.walkSpeed * multiplyXChangedDirectionForce;

                    if (Mathf.Sign((directionForce * Mathf.Abs(moveParam.horizontal) * moveParam.runSpeed * multiplyXChangedDirectionForce).x) != Mathf.Sign(moveParam.horizontal))
                    {
                        force.x *= -1;
                    }
                    if (!moveParam.controller.IsGrounded)
                    {
                        force.y = 0f;
                    }
                    moveParam.controller.RigidB2D.AddTorque(force.magnitude * -Mathf.Sign(moveParam.horizontal));
                    moveParam.controller.AddForceToRigidBody(force);
                }
            }

            moveParam.rigidB2D.velocity = new Vector2(Mathf.Clamp(moveParam.rigidB2D.velocity.x, -moveParam.maxWalkSpeedX, moveParam.maxWalkSpeedX), Mathf.Clamp(moveParam.rigidB2D.velocity.y, -moveParam.maxSpeedY, moveParam.maxSpeedY));
        }

        return force.x;
    }

    /// <summary>
    /// Flying movement: each axis is scaled by its own input. Diagonals are not normalized, so
    /// input (1,1) at runSpeed 10 gives (10,10), about 14.1 in magnitude. Force is added regardless
    /// of current speed, and only the clamp limits it.
    /// </summary>
    public static Vector2 AddForceXY(ref FlyingMovementParameters moveParam, bool debugDraws)
    {
        Vector2 directionForce = Vector2.right + Vector2.up;

        Vector2 force = Vector2.zero;

        if (moveParam.run)
        {
            if (moveParam.horizontal != 0 || moveParam.vertical != 0)
            {
                force.x = directionForce.x * Mathf.Abs(moveParam.horizontal) * moveParam.runSpeed;
                force.y = directionForce.y * Mathf.Abs(moveParam.vertical) * moveParam.runSpeed;

                if (Mathf.Sign(force.x) != Mathf.Sign(moveParam.horizontal)){
                    force.x *= -1;
                }
                if(Mathf.Sign(force.y) != Mathf.Sign(moveParam.vertical)){
                    force.y *= -1;
                }

                moveParam.controller.AddForceToRigidBody(force);
            }

            // Vertical speed uses maxSpeedY for both run and walk. Only the x limit changes
            // between the modes.
            moveParam.rigidB2D.velocity = new Vector2(Mathf.Clamp(moveParam.rigidB2D.velocity.x, -moveParam.maxRunSpeedX, moveParam.maxRunSpeedX), Mathf.Clamp(moveParam.rigidB2D.velocity.y, -moveParam.maxSpeedY, moveParam.maxSpeedY));
        }
        else
        {
            if (moveParam.horizontal != 0 || moveParam.vertical != 0)
            {
                force.x = directionForce.x * Mathf.Abs(moveParam.horizontal) * moveParam.walkSpeed;
                force.y = directionForce.y * Mathf.Abs(moveParam.vertical) * moveParam.walkSpeed;

                if (Mathf.Sign(force.x) != Mathf.Sign(moveParam.horizontal))
                {
                    force.x *= -1;
                }
                if(Mathf.Sign(force.y) != Mathf.Sign(moveParam.vertical))
                {
                    force.y *= -1;
                }

                moveParam.controller.AddForceToRigidBody(force);
            }

            moveParam.rigidB2D.velocity = new Vector2(Mathf.Clamp(moveParam.rigidB2D.velocity.x, -moveParam.maxWalkSpeedX, moveParam.maxWalkSpeedX), Mathf.Clamp(moveParam.rigidB2D.velocity.y, -moveParam.maxSpeedY, moveParam.maxSpeedY));
        }

        return force;
    }

    /// <summary>
    /// Pushes a pure horizontal force only while |velocity.x| is under maxSpeedX, then clamps both
    /// axes.
    /// </summary>
    public static void AddForceX(float forceX, Custom2DController controller, float maxSpeedX, float maxSpeedY)
    {
        if (forceX != 0)
        {
            if (Mathf.Abs(controller.RigidB2D.velocity.x) < Mathf.Abs(maxSpeedX))
            {
                controller.AddForceToRigidBody(new Vector2(forceX, 0));
            }
        }

        controller.RigidB2D.velocity = new Vector2(Mathf.Clamp(controller.RigidB2D.velocity.x, -maxSpeedX, maxSpeedX), Mathf.Clamp(controller.RigidB2D.velocity.y, -maxSpeedY, maxSpeedY));
    }

    /// <summary>
    /// Unlike the overload above, there is no speed gate: any non-zero force is applied, and the
    /// clamp alone limits speed.
    /// </summary>
    public static void AddForceXY(Vector2 force, Custom2DController controller, float maxSpeedX, float maxSpeedY)
    {
        if (force != Vector2.zero)
        {
            controller.AddForceToRigidBody(force);
        }

        controller.RigidB2D.velocity = new Vector2(Mathf.Clamp(controller.RigidB2D.velocity.x, -maxSpeedX, maxSpeedX), Mathf.Clamp(controller.RigidB2D.velocity.y, -maxSpeedY, maxSpeedY));
    }

    public static bool CliffDetection(Vector2 Origin, float distanceToCheck, int groundLayer, Quaternion rot)
    {
        // The line runs "down" in the rotated frame, so a controller on a wall or roof checks
        // toward its own floor. It returns true (cliff) when no groundLayer collider lies within
        // distanceToCheck.
        return !(Physics2D.Linecast(Origin, Origin + (Vector2)(rot * Vector2.down) * distanceToCheck, groundLayer));
    }

    /// <summary>
    /// Recalculates distance to ground (controller.LastDistanceToGround),
    /// then rotates movement direction to match ground angle and moveParam.slopeRatioPerAngle
    /// </summary>
    public static void HandleSlopes(ref Vector2 directionForce, int layerGround, ref MouvementParameters moveParam)
    {
        // upHill starts true and stays true for no hit or a too-steep hit, so it means "no
        // walkable slope" rather than uphill.
        Vector2 currentForce = Vector2.zero;
        bool upHill = true;
        float wallDir = 0f;
        Vector2 slopeDir = Vector2.right;
        float slopeCurentAngle = 0f;
        Vector2 normal = Vector2.up;

        bool isHit = false;


        // Slope data needs the controller grounded with at least one ground contact. Otherwise the
        // defaults keep directionForce unchanged.
        if (moveParam.controller.GetIsGrounded() && moveParam.controller.GroundCheckComp.ColCount() > 0)
        {
            if (!moveParam.controller.GroundCheckComp.isOnOneWay)
            {
                // On ordinary ground the best GroundCheck contact goes into the shared
                // handleSlopeHit. On one-way ground GetOneWayColliderHit picks the highest valid
                // contact instead.
                handleSlopeHit = moveParam.controller.GroundCheckComp.GetBestCol(false);
                isHit = true;
            }
            else
            {
                isHit = GetOneWayColliderHit(moveParam.controller.GetPosition(), moveParam.controller, moveParam.raycastDist, layerGround);
            }
            if (isHit)
            {
                normal = handleSlopeHit.normal;
                slopeCurentAngle = -handleSlopeHit.angle;

                // The tangent is the normal crossed with forward, so normal (0,1) gives (1,0). It
                // is scaled by the ratio and by the curve at angle/maxSlopeAngle (range -1..1), y
                // is rescaled, and direction sets the side. Example: flat ground, ratios 1 and
                // direction -1 give (-1,0).
                if (Mathf.Abs(slopeCurentAngle) < moveParam.maxSlopeAngle)
                {
                    upHill = false;

                    slopeDir = Vector3.Cross(normal, Vector3.forward) * moveParam.compensateSlopeRatio * moveParam.slopeRatioPerAngle.Evaluate(slopeCurentAngle / moveParam.maxSlopeAngle);
                    slopeDir.y *= moveParam.compensateSlopeYRatio;
                    slopeDir *= moveParam.direction;
                }
                else if (normal != Vector2.zero)
                {
                    // A too-steep surface counts as a wall on the side opposite its normal. A
                    // normal with negative x means a wall on the right, so wallDir is 1.
                    wallDir = -Mathf.Sign(normal.x);
                }
            }
        }

        if (!upHill)
            currentForce = slopeDir;

        float averageAngle = 0f;
        if (!upHill)
        {
            float average = slopeCurentAngle;
            if (Mathf.Abs(average) <= moveParam.maxSlopeAngle)
            {
                averageAngle = average;
            }
        }

        // -1 marks that no walkable slope was found this call.
        moveParam.controller.LastAverageAngle = (upHill ? -1f : averageAngle);

        // Without a walkable hit, the distance falls back to the full raycastDist.
        float distToGround = upHill || handleSlopeHit == null ? moveParam.raycastDist : handleSlopeHit.distanceToController;

        moveParam.controller.LastAvrgDistanceToGround = distToGround;
        // LastDistanceToGround is left alone when the controller measures it with its own
        // stick-to-ground raycast.
        if (!moveParam.controller.raycastForStickToGround)
            moveParam.controller.LastDistanceToGround = distToGround;


        // Replaces the slope tangent with a unit vector at averageAngle. When no slope was found,
        // averageAngle is 0.
        if (moveParam.controller.slopeForceIsAverageAngle)
        {
            currentForce = MagicGeometry.Vector2FromAngle(averageAngle) * moveParam.direction;
        }

        // Grounded against a steep wall, motion toward it is cancelled and directionForce is
        // zeroed, so AddForceX pushes nothing. wallDir is only set on steep hits, where slopeDir
        // is unused, so currentForce can only be non-zero here through the average-angle option.
        if (moveParam.controller.IsGrounded)
        {
            if (wallDir == 1)
            {
                if (currentForce.x > 0f)
                {
                    currentForce = Vector3.zero;
                    directionForce = Vector2.zero;
                }
            }
            else if (wallDir == -1)
            {
                if (currentForce.x < 0f)
                {
                    currentForce = Vector3.zero;
                    directionForce = Vector2.zero;
                }
            }
        }
        // A zero currentForce leaves directionForce as the caller's Vector2.right, or zero if a
        // wall cancelled it above.
        if (currentForce != Vector2.zero)
        {
            directionForce = currentForce.normalized;
        }
    }

    public static void CompensateGroundMovement(Custom2DController controller, ref Vector2 currentforce)
    {
        // The early return on zero x also keeps the division by currentforce.x below from ever
        // seeing zero.
        if (currentforce.x == 0)
        {
            return;
        }

        // Only the first collider with a similarForceComp adds the boost, then the method returns,
        // so several platform contacts never stack.
        if (controller.GroundCheckComp && controller.GroundCheckComp.isOnPlatformMover)
        {
            foreach (GroundCheck.ColliderInfo info in controller.GroundCheckComp.GetAllColliders())
            {
                if (info.similarForceComp != null)
                {
                    // 40% of the platform's vertical movement is always added, in whichever
                    // direction the force already points.
                    float supValue = Mathf.Abs(controller.GroundMovement.y) * 0.4f;

                    float extraMvtValue = 0f;
                    if (controller.GroundMovement.x != 0)
                    {
                        //normal != ground force's direction => normalforce reduce
                        if (Mathf.Sign(currentforce.x) != Mathf.Sign(controller.GroundMovement.x))
                        {
                            // The next two lines work out to 0.4 × min(|platform x|, |force x|).
                            // Example: platform 6 and force -2 give alt 2, then (6-4)×0.4=0.8.
                            // Platform 1 and force -4 give alt clamped to 0, then 0.4.
                            float altMvtValue = Mathf.Abs(controller.GroundMovement.x) / Mathf.Abs(currentforce.x) - 1f;
                            if (altMvtValue <= 0)
                                altMvtValue = 0;

                            extraMvtValue = (Mathf.Abs(controller.GroundMovement.x) - altMvtValue * Mathf.Abs(currentforce.x)) * 0.4f;

                        }
                    }

                    // The boost goes along the force's own direction, so only its size grows. A
                    // platform moving the same way as the force adds just the vertical part.
                    currentforce = currentforce + currentforce.normalized * (supValue + extraMvtValue);

                    return;
                }
            }
        }
    }

    public static void HandleSlopesNoRaycast(ref Vector2 directionForce, int layerGround, ref MouvementParameters moveParam)
    {
        // One entry per ground collider. With no colliders the loops do nothing, directionForce
        // stays unchanged and LastAverageAngle becomes 0.
        Vector2[] directionTab = new Vector2[moveParam.controller.GroundCheckComp.ColCount()];
        float[] stairsAngleTab = new float[moveParam.controller.GroundCheckComp.ColCount()];

        for (int i = 0; i < directionTab.Length; i++)
        {
            stairsAngleTab[i] = 0;
            directionTab[i] = Vector3.right;

            stairsAngleTab[i] = moveParam.controller.GroundCheckComp.GetColAt(i).col.transform.eulerAngles.z;

            float tmpX = stairsAngleTab[i];

            // eulerAngles.z is in [0,360). Values over 180 become negative for the steepness test,
            // so 350 is tested as -10.
            if (stairsAngleTab[i] > 180)
                tmpX -= 360;

            // Walkable colliders give their own rotated right axis, scaled like the raycast path.
            // Steeper ones keep a flat Vector3.right.
            if (Mathf.Abs(tmpX) < moveParam.maxSlopeAngle)
            {
                directionTab[i] = moveParam.controller.GroundCheckComp.GetColAt(i).col.transform.rotation * Vector3.right * moveParam.compensateSlopeRatio * moveParam.slopeRatioPerAngle.Evaluate(Mathf.Abs(tmpX) / moveParam.maxSlopeAngle);
                directionTab[i].y *= moveParam.compensateSlopeYRatio;
                directionTab[i] *= moveParam.direction;
            }
        }

        Vector2 currentDir = Vector2.zero;

        bool allY = AllYPos(directionTab);
        bool allYNegative = AllYNeg(directionTab);

        // Choice rule: all y ≤ 0 picks the lowest y. All y ≥ 0 takes the last entry. A mix picks
        // the highest y when alwaysMaxYAngle is set, otherwise the lowest. All-flat sets satisfy
        // both tests, and all-negative is checked first.
        if (allYNegative)
        {
            //resulting direction vector : min y value
            for (int i = 0; i < stairsAngleTab.Length; i++)
            {
                if (currentDir == Vector2.zero || directionTab[i].y < currentDir.y)
                {
                    currentDir = directionTab[i];
                }
            }
        }
        else if (allY)
        {
            for (int i = 0; i < stairsAngleTab.Length; i++)
            {
                currentDir = directionTab[i];
            }
        }
        else
        {
            for (int i = 0; i < stairsAngleTab.Length; i++)
            {
                if (moveParam.controller.alwaysMaxYAngle)
                {
                    if (currentDir == Vector2.zero || directionTab[i].y > currentDir.y)
                    {
                        currentDir = directionTab[i];
                    }
                }
                else
                {
                    if (currentDir == Vector2.zero || directionTab[i].y < currentDir.y)
                    {
                        currentDir = directionTab[i];
                    }
                }
            }
        }

        // Each collider moves the running angle halfway toward itself along the shorter arc, so
        // later colliders weigh more. Example: 350 then 10 gives diff -20 and average
        // (360+10-10)%360 = 0.
        float averageAngle = 0.0f;
        int count = 0;
        //resulting angle : average angle return [0 ; 360]
        for (int i = 0; i < stairsAngleTab.Length; i++)
        {
            float angle = stairsAngleTab[i];
            float temp = angle;

            if (stairsAngleTab[i] > 180)
                temp -= 360;

            count++;
            if (averageAngle == 0)
            {
                averageAngle += angle;
            }
            else
            {
                float diff = (averageAngle - angle + 180 + 360) % 360 - 180;
                averageAngle = (360 + angle + diff / 2) % 360;
            }
        }

        // Always in [0,360) here, since the first angle comes from eulerAngles and later steps add
        // at most ±90 before the modulo.
        moveParam.controller.LastAverageAngle = averageAngle;

        if (currentDir != Vector2.zero)
        {
            directionForce = currentDir.normalized;
        }
    }

    static bool AllYPos(Vector2[] dirTab)
    {
        foreach (Vector2 dir in dirTab)
        {
            // Zero y counts as both non-negative and non-positive, and an empty array returns true
            // from both helpers.
            if (dir.y < 0)
                return false;
        }

        return true;
    }

    static bool AllYNeg(Vector2[] dirTab)
    {
        foreach (Vector2 dir in dirTab)
        {
            if (dir.y > 0)
                return false;
        }

        return true;
    }

    public static void WallDetection(ref int wallDirection, Vector2 raycastsOrigin, float wallDetectionDistance, float maxAngle, int direction, int layerGround)
    {
        // A zero direction clears the wall flag without casting.
        if (direction == 0)
        {
            wallDirection = 0;
            return;
        }

        RaycastHit2D hit = new RaycastHit2D();
        // A wall is "detected" when the target point along direction is not visible. hit receives
        // the blocking contact.
        bool wallDetected = !VisibilityUtility.IsTargetVisible(raycastsOrigin, raycastsOrigin + (Vector2.right * wallDetectionDistance * direction), wallDetectionDistance, layerGround, ref hit);
        // A hit that is not steep enough sets nothing, so wallDirection keeps its previous value
        // in that case.
        if (wallDetected && hit && hit.transform)
        {
            // The angle between the normal and up; an upright wall gives 90, so only hits
            // steeper than maxAngle count.
            float angle = Vector2.Angle(hit.normal, Vector2.up);
            if (angle > maxAngle)
            {
                wallDirection = direction;
            }
        }
        else
        {
            wallDirection = 0;
        }
    }

    public static void FootRecalibration(Custom2DController controller, float speedX, float maxAngle, float maxOffset, Transform graphics, float normalgraphicsOffset, float lastSlopeAngle)
    {
        // Only positive slope angles lower the graphics. Zero, negative and NaN angles leave the
        // position as it is.
        if (lastSlopeAngle <= 0f || float.IsNaN(lastSlopeAngle))
            return;

        float speedClibration = 5;
        float graphicsOffset = 0f;

        // Fade is 1 at rest and reaches 0 at |speedX| ≥ 100.
        float speedFade = Mathf.Clamp(1 - Mathf.Clamp(Mathf.Min(Mathf.Abs(speedX) / 100, 1), 0, 1), 0, 1);
        // Example: speedX 50 and angle 10 give fade 0.5 and offset 0.5×(0.1+0.5)=0.3, capped at
        // maxOffset.
        graphicsOffset = Mathf.Clamp(speedFade * (0.1f + (Mathf.Abs(lastSlopeAngle) / 20)), 0, maxOffset);

        // Each call closes fixedDeltaTime×5 of the remaining gap toward the target y, so the
        // graphics ease down instead of snapping.
        graphics.localPosition = Vector2.Lerp(
                    graphics.localPosition,
                    new Vector2(graphics.localPosition.x, normalgraphicsOffset - graphicsOffset),
                    Time.fixedDeltaTime * speedClibration);

    }

    public static void StickToGroundTiger(int layerGround, PlayerStateMachine_Generic playerStatemachine, CircleCollider2D[] physCollidersCircle, BoxCollider2D boxCol)
    {
        // A layer of -1 turns the whole check off.
        if (layerGround != -1)
        {
            RaycastHit2D hit;
            Vector2 temp = playerStatemachine.FootPos + Vector2.up;

            // The ray starts one unit above the foot and reaches twice the raycast distance. On a
            // miss it retries from the transform's height.
            hit = Physics2D.Raycast(temp, Vector2.down, playerStatemachine.GetRaycastDist() * 2f, layerGround);

            if (!hit)
            {
                temp.y = playerStatemachine.transform.position.y;
                hit = Physics2D.Raycast(temp, Vector2.down, playerStatemachine.GetRaycastDist() * 2f, layerGround);
            }

            // hit.collider is checked first because a miss has no collider to search.
            var effector = hit.collider ? hit.collider.GetComponentInChildren<IRotatable>() : null;

            // Ordinary ground always qualifies. A one-way surface qualifies only when the hit
            // point lies above the ray origin.
            if (hit && (effector == null || !effector.UseOneWay() || hit.point.y > temp.y))
            {
                for (int i = 0; i < physCollidersCircle.Length; i++)
                {
                    // Collisions with the ground collider are re-enabled only for circle colliders
                    // that are active and enabled, plus the box collider if one is given.
                    if (physCollidersCircle[i].gameObject.activeInHierarchy && physCollidersCircle[i].enabled)
                    {
                        Physics2D.IgnoreCollision(physCollidersCircle[i], hit.collider, false);
                    }
                }

                if (boxCol)
                    Physics2D.IgnoreCollision(boxCol, hit.collider, false);
            }
        }
    }

    public static void ExchangeTwoControllersPosition(Custom2DController controller1, Custom2DController controller2)
    {
        // Swaps only when both controllers exist and are alive. Otherwise nothing changes.
        if (!controller1 || controller1.IsDead || !controller2 || controller2.IsDead)
        {
            return;
        }
        // controller2's position is copied first because the next assignment overwrites it.
        Vector3 tmpC2Pos = controller2.transform.position;

        //ResetBehavior() was necessary to make projectiles and CC satus disappear
        controller1.ResetBehavior(false);
        controller2.ResetBehavior(false);
        
        controller2.transform.position = controller1.transform.position;
        
        controller1.transform.position = tmpC2Pos;
        // Each effect spawns at a controller's new position, tinted with that controller's player
        // color.
        GameObject fxTele = FxSpawner.SpawnFx(SingletonNoEdit<PlayerCamera>.singleton.onTeleportPlayer, controller2.transform.position, Quaternion.identity);

        if (fxTele)
        {
            Magic.Visual.IColorHelper.ApplyColorToGameObject(PlayerUI.GetPlayerUI().GetColorOfPlayer(controller2.playerIdInputs), fxTele);
        }

        fxTele = FxSpawner.SpawnFx(SingletonNoEdit<PlayerCamera>.singleton.onTeleportPlayer, controller1.transform.position, Quaternion.identity);

        if (fxTele)
        {
            Magic.Visual.IColorHelper.ApplyColorToGameObject(PlayerUI.GetPlayerUI().GetColorOfPlayer(controller1.playerIdInputs), fxTele);
        }

        // Both controllers get Teleported only after both have moved.
        controller1.SendMessageToStateMachine(PlayerStateMachineMessage.Teleported);
        controller2.SendMessageToStateMachine(PlayerStateMachineMessage.Teleported);
    }

    //Dirty hack
    static GroundCheck.ColliderInfo handleSlopeHit = new GroundCheck.ColliderInfo();

    /// <summary>
    /// Picks the contact with the highest pointB.y and stores it in handleSlopeHit for
    /// HandleSlopes. One-way colliders are skipped unless AllCollidersAboveIt holds for them. With
    /// no usable collider it returns false and leaves handleSlopeHit as it was.
    /// </summary>
    static bool GetOneWayColliderHit(Vector3 position, Custom2DController controller, float raycastDistance, int groundLayer)
    {
        bool found = false;
        float highestY = float.MinValue;

        foreach (GroundCheck.ColliderInfo info in controller.GroundCheckComp.GetAllColliders())
        {
            if (!OneWayColliderHandler.AllCollidersAboveIt(controller, info.col, info.colDist.pointB, info.effector != null ? info.effector.rotationalOffset : 0) && info.effector != null && info.effector.useOneWay)
                continue;

            if (info.colDist.pointB.y > highestY)
            {
                highestY = info.colDist.pointB.y;
                handleSlopeHit = info;
                found = true;
            }
        }

        return found;
    }

    public struct MouvementParameters
    {
        public float horizontal;
        public bool run;
        public Custom2DController controller;
        public Rigidbody2D rigidB2D;
        public List<Transform> slopeChecks;
        public float maxSlopeAngle;
        /// <summary>
        /// Multiplies every slope direction, so its sign chooses which way along the slope the
        /// force goes.
        /// </summary>
        public float direction;
        public float compensateSlopeRatio;
        public AnimationCurve slopeRatioPerAngle;
        public float compensateSlopeYRatio;
        public bool isJumping;
        /// <summary>
        /// Factor applied to the force when airborne input opposes the current x velocity.
        /// </summary>
        public float xDirectionChangeMalusRatioInJump;
        public float runSpeed;
        public float maxRunSpeedX;
        public float maxSpeedY;
        public float maxWalkSpeedX;
        public float walkSpeed;
        public bool useRaycast;
        public float raycastDist;
        public bool shouldNotMove;
        /// <summary>
        /// Vector2.zero means no override. Any other value replaces the computed direction in
        /// AddForceX.
        /// </summary>
        public Vector2 overrideDir;
    }
    public struct WallDetectionValues
    {
        public bool wallAtLeft;
        public bool wallAtRight;
    }
    /// <summary>
    /// Input and limits for AddForceXY. maxSpeedY bounds vertical speed in both run and walk modes.
    /// </summary>
    public struct FlyingMovementParameters
    {
        public float horizontal;
        public float vertical;
        public bool run;
        public Custom2DController controller;
        public Rigidbody2D rigidB2D;
        public float runSpeed;
        public float maxRunSpeedX;
        public float maxSpeedY;
        public float maxWalkSpeedX;
        public float walkSpeed;
    }
    #endregion
}

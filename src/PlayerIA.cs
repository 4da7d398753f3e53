/*
 * Drives a character by writing values into its controller's input handler each time
 * NormalAIBehavior runs, with one of five steering behaviors picked by `type`. Each behavior first
 * picks a world target: an opponent, a bonus, a camera-path point or a graph point. GetNextTarget
 * then snaps that target to a tagged Graph2D and returns the next waypoint, plus flags for
 * jumping, dropping through one-way ground, dashing and whether attacking is allowed. The behavior
 * turns those flags into jump, dash and axis inputs, or into attack inputs from GetNextAttack's
 * weighted random pick. Trigger callbacks set forced-jump and attack zone state that overrides
 * normal steering until the zone is left or disabled. InitAI must run first to bind the
 * controller, and Update advances the attack timers GetNextAttack reads.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Magic.Helpers;
using VelveTec;
using System.Linq;

[HelpURLAttribute("http://studio-wiki.example/w/page/116864805/HOW%20TO%20-%20Player%20AI")]
public class PlayerIA:MonoBehaviour {

	/// <summary>
	/// Gates NormalAIBehavior and both trigger callbacks; Activate sets it and InitAI turns it on.
	/// </summary>
	public bool active { get; set; }

	/// <summary>
	/// The inspector button calls InitIADebug, which initialises the AI with the Custom2DController
	/// on this same GameObject.
	/// </summary>
	[Magic.Helpers.InspectorButton("InitIADebug")]
	public bool initButton;

	#region General
	[Header("General")]
	public IADifficulty difficulty;
	public IAType type;

	/// <summary>
	/// Reach radius: GetNextTarget compares its square against the squared distance to the target
	/// (7.5 gives 56.25, so a target 6 units away, 36, counts as reached), and the behaviors only
	/// attack when the next waypoint is within this distance.
	/// </summary>
	public float distanceHit = 7.5f;

	/// <summary>
	/// The powerup weight only takes part in the random attack pick when the player fight
	/// component's power-up resource ratio is at least this value.
	/// </summary>
	public float minRatioGoPowerUp = 0.99f;

	/// <summary>
	/// Probability, checked on every call while the "Hit" animator tag is active, of requesting a
	/// dash in the facing direction.
	/// </summary>
	public float dashOnHitChanceRatio = 0.5f;
	public float maxTimeInPowerup = 4f;
	#endregion

	#region Movement
	[Header("Movement")]
	public float minDistanceToDashRunner = 25f;
	/// <summary>
	/// Horizontal dead zone: full horizontal input is only given when the x gap to the next
	/// waypoint is larger than this (FightAIBehavior doubles it when there is no target).
	/// </summary>
	public float minDistToMoveX = 3f;
	/// <summary>
	/// In the air-dash rule of GetNextTarget for non-Runner, non-Follow types, the next waypoint
	/// must be farther than this distance (compared squared) before a dash is allowed.
	/// </summary>
	public float minDistanceToGroundToDash = 5f;
	public float minDistanceToDash = 10f;

	public float distYConsideredNearPoint = 3f;
	#endregion

	private Magic.Visual.Graph2D currentGraph;
	/// <summary>
	/// Looks up the object tagged "IAGraph" on every access while the cache is null, and logs an
	/// error on each such access when none is found; assigning a value replaces the cached graph.
	/// </summary>
	public Magic.Visual.Graph2D CurrentGraph {
		get {
			if (currentGraph == null) {
				var temp = GameObject.FindGameObjectWithTag("IAGraph");
				if (temp) {
					currentGraph = temp.GetComponent<Magic.Visual.Graph2D>();
				}
			}
			if(currentGraph == null) {
				Magic.Helpers.MagicDebug.DebugLogError("Cannot find Graph2D in scene. IA " + gameObject.name + " cannot work");
			}
			return currentGraph;
		}
		set {
			currentGraph = value;
		}
	}

	public int currentWallJumpZoneDirection {get; set;}
	/// <summary>
	/// Written at the end of every GetNextTarget call with the waypoint it returned.
	/// </summary>
	public Vector2 lastTarget { get; set; }

	#region Fight
	[Header("Fight")]
	public AttackChoices attackChoices;

	private Custom2DController controller;

	/// <summary>
	/// Seconds since GetNextAttack last ran: Update adds frame time and each GetNextAttack call
	/// zeroes it, so it bounds how long a combo may keep going.
	/// </summary>
	private float lastAttackChoosingWas = 0;
	/// <summary>
	/// Seconds since an attack was last chosen; the moving branches of the Fight and GatherBonuses
	/// behaviors also zero it, so the pause before a new pick starts counting once the AI is in
	/// range.
	/// </summary>
	private float lastAttackWas = 0;
	/// <summary>
	/// Result of the previous GetNextAttack call; normal, heavy and up results let the next call
	/// continue the combo instead of picking randomly.
	/// </summary>
	private NextAttack lastAttackType = NextAttack.none;
	/// <summary>
	/// Minimum value of lastAttackWas before GetNextAttack makes a fresh random pick.
	/// </summary>
	public float timeBetweenCombos = 0f;

	/// <summary>
	/// True while inside a ForceJumpIAZone; Fight, Runner and Follow then run only
	/// JumpZoneBehaviorUpdate.
	/// </summary>
	private bool inJumpZoneBehavior = false;
	private Collider2D lastJumpZone;

	/// <summary>
	/// Countdown set to 2 by ExitJumpZone and decreased in ZonesCheck; while positive,
	/// FightAIBehavior ignores bonuses.
	/// </summary>
	private float noBonusTime = 0f;
	#endregion

	#region Gather Bonus Specific
	/// <summary>
	/// Divides the weighted squared distance to the bonus, so at 5 a bonus wins over a player
	/// unless the player's weighted squared distance is more than five times smaller.
	/// </summary>
	[Header("Gather Bonus Specific")]
	[Range(1, 50)]
	public float bonusImportanceRatio = 5f;
	#endregion

	#region IAZone
	private bool inAttackAIZone = false;
	/// <summary>
	/// Kept so ZonesCheck can leave the attack zone when its collider or component is disabled or
	/// deactivated, since no trigger exit arrives then.
	/// </summary>
	private BoxCollider2D lastAttackZone;
	private AttackAIZone lastAttackZoneComp;
	#endregion

	/// <summary>
	/// Single instance reused by GetNextTarget: every call resets and returns this same object, so
	/// a caller's reference is overwritten by the next call.
	/// </summary>
	private NextBehavior next = new NextBehavior();
	/// <summary>
	/// Waypoint locked in after the graph returns a point whose data needs ground; GetNextTarget
	/// keeps heading for it until the character is grounded.
	/// </summary>
	public Magic.Visual.Graph2DPoint overrideNextPoint = null;
	/// <summary>
	/// Working copy of attackChoices that carries the per-pick permission flags.
	/// </summary>
	private AttackChoices nextAtkChoices = new AttackChoices();
	/// <summary>
	/// Fruit count at or above which FullBabyPeach reports the basket as full (9 or more).
	/// </summary>
	private const int MAX_PEACH = 9;

	public void InitIADebug() {
		InitAI(GetComponent<Custom2DController>());
	}

	/// <summary>
	/// Binds the controller, clears its PlayerInput and resets the zone state and bonus cooldown
	/// before activating; the attack timers and lastAttackType are left as they were.
	/// </summary>
	public void InitAI(Custom2DController controller) {
		this.controller = controller;
		controller.PlayerInput = null;
		inJumpZoneBehavior = false;
		inAttackAIZone = false;
		noBonusTime = 0;

		Activate();
	}

	public void Activate(bool active = true) {
		this.active = active;
	}



	/// <summary>
	/// Snaps the target and the character to their closest graph points. If both snap to the same
	/// point, or the target is within distanceHit, it heads straight for the target and allows
	/// attacking. Otherwise it takes the next graph point (or the locked override) and clears the
	/// attack flag. With no graph, the result is the character's own position with every flag
	/// false.
	/// </summary>
	public NextBehavior GetNextTarget(Vector2 target) {
		next.Init();
		next.newTarget = controller.transform.position;

		if(CurrentGraph) {
			bool justTookOverride = false;
			var allPoints = CurrentGraph.GetPointsWorldSpace2D();
			var graphPointTarget = CurrentGraph.points[MagicPath.GetIndexOfClosest(allPoints, target)];
			var myGraphPoint = CurrentGraph.points[MagicPath.GetIndexOfClosest(allPoints, controller.transform.position)];
			var distToTarget = target - (Vector2)controller.transform.position;

			// A Runner whose target snaps to its own graph point is retargeted to the camera path
			// point after its position, with attacking cleared; if the new target also lands in
			// the direct branch below, canAttack is set true again.
			if(type == IAType.Runner  && graphPointTarget == myGraphPoint ) {
				// Too far of target, get back
				target = MagicPath.ClosestPointAfter(CameraPath.CurrentCameraPath.pathPoints, controller.transform.position);
				graphPointTarget = CurrentGraph.points[MagicPath.GetIndexOfClosest(allPoints, target)];
				distToTarget = target - (Vector2)controller.transform.position;
				next.canAttack = false;
			}

			// Example: distanceHit 7.5 and a target 6 units away gives 56.25 > 36, so the target
			// is used directly even when it snaps to a different graph point.
			if(graphPointTarget == myGraphPoint || distanceHit * distanceHit > ((Vector2)controller.transform.position - target).sqrMagnitude) {
				// Prefect position
				next.newTarget = target;
				// Jumps when the target is higher than twice the visual center offset's y, or
				// whenever the controller reports being near a cliff.
				next.shouldJump = distToTarget.y > controller.VisualCenterOffset.y * 2 || (controller.NearCliff);
				// Dropping through needs the character grounded on one-way ground with the target
				// lower than 1.5 times the visual center offset's y.
				next.shouldGoThrougGround = controller.GetIsGrounded() && controller.GroundCheckComp.isOnOneWay && distToTarget.y < -controller.VisualCenterOffset.y *1.5f;
				next.canAttack = true;
			}
			else {
				// Get next point
				Magic.Visual.Graph2DPoint targettedPoint = null;

				// The locked waypoint is released once the character is grounded, or when its
				// local position is exactly zero.
				if(overrideNextPoint != null && (controller.GetIsGrounded() || (overrideNextPoint != null && overrideNextPoint.localPosition == Vector2.zero))) {
					overrideNextPoint = null;
				}

				if(overrideNextPoint != null) {
					targettedPoint = overrideNextPoint;
					next.canAttack = false;
					justTookOverride = true;
				}
				else {
					targettedPoint = CurrentGraph.GetNextPoint(myGraphPoint, graphPointTarget, controller.transform.position);
					// A graph point flagged needGround becomes the override, so later calls keep
					// aiming at it until grounding releases it; justTookOverride blocks the dash
					// for this call.
					if(targettedPoint.data is IAGraph.IAGraphPointData && (targettedPoint.data as IAGraph.IAGraphPointData).needGround )
                    {
						justTookOverride = true;
						overrideNextPoint = targettedPoint;
					}
				}

				// Graph points are stored in the graph's local space, so they are converted to
				// world space before the distance is measured.
				next.newTarget = CurrentGraph.transform.TransformPoint(targettedPoint.localPosition);
				distToTarget = next.newTarget - (Vector2)controller.transform.position;

				// Unlike the direct branch, the near-cliff jump here needs the PlayerController
				// and only fires when the waypoint is no more than 20 units below.
				next.shouldJump = distToTarget.y > controller.VisualCenterOffset.y * 2 || (controller.PlayerController && controller.PlayerController.NearCliff && distToTarget.y > -20);
				next.shouldGoThrougGround = controller.GetIsGrounded() && controller.GroundCheckComp.isOnOneWay && distToTarget.y < -controller.VisualCenterOffset.y *1.5f;
			}

			// Runner and Follow dash on a large horizontal gap alone, except near a cliff or right
			// after locking an override point.
			if(type == IAType.Runner || type == IAType.Follow) {
				next.shouldDash = (Mathf.Abs(distToTarget.x) > minDistanceToDashRunner && (!controller.PlayerController || !controller.PlayerController.NearCliff) && !justTookOverride);
			}
			else {
				// Other types only air-dash when not jumping, with an air dash left and no jumps
				// left, when the waypoint is far enough and above, and not near a cliff. Right
				// after an override, it also needs to be airborne, past the grounded-time check
				// and not rising.
				next.shouldDash = (!controller.IsJumping && (!controller.PlayerController || controller.PlayerController.AvailableAirDash > 0)
					&& controller.AvailableJumps <= 0 && distToTarget.sqrMagnitude > minDistanceToGroundToDash*minDistanceToGroundToDash
					&& (!controller.PlayerController || !controller.PlayerController.NearCliff) && distToTarget.y > 0 && (!justTookOverride || (!controller.GetIsGrounded() && controller.TimeSinceGrounded() < -0.5f && controller.RigidB2D.velocity.y <= 0)));

				// A 10-unit downward ray that hits the ground layer cancels the dash.
				if(next.shouldDash && Physics2D.Raycast(controller.GetPosition(), Vector2.down, 10, 1 << controller.groundLayer)) {
					// Do not dash if falling
					next.shouldDash = false;
				}
			}
		}

		lastTarget = next.newTarget;

		return next;
	}

	/// <summary>
	/// Either continues the current combo or, once timeBetweenCombos has passed, makes a weighted
	/// random pick from the attack choices; the result becomes lastAttackType.
	/// </summary>
	public NextAttack GetNextAttack(float distToTarget, Custom2DController closestController) {
		var nextAttack = NextAttack.none;

		// Only normal, heavy and up attacks form combo chains; charged, powerup, grab, controlled
		// and none always go to a fresh pick.
		if(lastAttackType == NextAttack.normalAttack || lastAttackType == NextAttack.heavyAttack || lastAttackType == NextAttack.upAttack) {
			// Player ennemy is in combo chain for now
			bool lastAttackOver = false;
			if(controller.GetIsPlayer()) {
				// The combo counts as finished when the current attack is the last one of the
				// active attack set; a missing fight component or set also counts as not finished.
				lastAttackOver = controller.FightP && controller.FightP.currentAttackSet != null ? controller.FightP.currentAttackSet.GetAttacks(controller).LastCustom() == controller.FightP.CurrentAttack : false;
			}
			else {
				lastAttackOver = controller.FightE
					&& controller.FightE.attackSets != null && controller.FightE.attackSets.Length > controller.FightE.CurrentAnimAttackSetIndex && controller.FightE.attackSets[controller.FightE.CurrentAnimAttackSetIndex] != null 
					? controller.FightE.attackSets[controller.FightE.CurrentAnimAttackSetIndex].attacks.LastCustom() == controller.FightE.CurrentAttack : false;
			}

			// Continues the chain while the set is not done and less than timeBeforeResetCombo
			// plus the current attack's duration has passed since the last call. An up attack is
			// followed by normal attacks, and the timer is zeroed so no fresh pick happens this
			// call.
			if(!lastAttackOver && lastAttackChoosingWas < GlobalParam.GlobalGameParam.timeBeforeResetCombo + controller.Fight.CurrentAttack.duration) {
				if(lastAttackType == NextAttack.normalAttack || lastAttackType == NextAttack.upAttack) {
					nextAttack = NextAttack.normalAttack;
				}
				else if(lastAttackType == NextAttack.heavyAttack) {
					nextAttack = NextAttack.heavyAttack;
				}
				lastAttackWas = 0;
			}
		}

		// Example: with timeBetweenCombos 0 a fresh pick happens whenever no combo continues; with
		// 1, the AI waits a second after its last chosen attack.
		if(nextAttack == NextAttack.none && lastAttackWas >= timeBetweenCombos) {
			attackChoices.Copy(nextAtkChoices);

			// The powerup weight counts only for characters with a player fight component whose
			// resource ratio has reached minRatioGoPowerUp.
			if(!controller.FightP || controller.FightP.CurrentPowerUpRessourceRatio < minRatioGoPowerUp) {  // Should not have powerups
				nextAtkChoices.canUsePowerup = false;
			}
			else {  // Can use powerups
				nextAtkChoices.canUsePowerup = true;
			}
            
			// The charged weight counts only while the controller is controlled.
			nextAtkChoices.canUseCharged = controller.isControlled;

			nextAttack = nextAtkChoices.GetNext(UnityEngine.Random.value, closestController);
			lastAttackWas = 0;
		}

		// Zeroed on every call, and a none result is stored too, which ends any combo chain on the
		// next call.
		lastAttackChoosingWas = 0;
		lastAttackType = nextAttack;

		return nextAttack;
	}

	/// <summary>
	/// Advances both attack timers by frame time; GetNextAttack relies on these being updated every
	/// frame.
	/// </summary>
	public void Update() {
		lastAttackWas += Time.deltaTime;
		lastAttackChoosingWas += Time.deltaTime;
	}

	/// <summary>
	/// Main per-tick entry: it does nothing without a graph, while inactive or before InitAI, and
	/// runs ZonesCheck first so a disabled attack zone is dropped before the behavior reads it.
	/// </summary>
	public void NormalAIBehavior(bool attacks = true) {
		if (CurrentGraph == null || !active || !controller) {
			return;
		}

		ZonesCheck();
		
		var inputH = controller.inputHandler;

		switch (type) {
			// Calcul typechanging inputs in function of behavior
			case IAType.Fight:
				// Find character to fight
				FightAIBehavior(inputH);
				break;
			case IAType.Runner:
				RunnerBehavior(inputH);
				break;
			case IAType.Follow:
				// Find character to fight
				FollowBehavior(inputH);
				break;
			case IAType.AttackEnemies:
				AttackEnemies(inputH);
				break;
			case IAType.GatherBonuses:
				GatherBonusesBehavior(inputH);
				break;
			default:
				break;
		}
	}

	/// <summary>
	/// Targets the closest live enemy. It flees to the graph point farthest from the enemy when
	/// this player's subtype is Child or the enemy's damage receiver is off, and with no enemy it
	/// settles on its nearest graph point.
	/// </summary>
	void AttackEnemies(InputHandler inputH) {
		bool shouldFight;
		Custom2DController closestController =
			EnemiesManager.MyInstance.GetAllEnemyFightComponents ().Where (fight => fight != null)
				.Select (fight => fight.Controller2D)
				.ToList().GetClosestController((Vector2)controller.GetPosition());

		Vector3 target = controller.GetPosition();
		if(closestController != null) {
			if(PlayerNetSpawner.GetHardWareFromPlayer(controller).playerSubTypeIndex == PlayerSubType.Child || !closestController.GetDamageReceiverActivated()) {
				var allPoints = CurrentGraph.GetPointsWorldSpace2D();
				target = allPoints[MagicPath.GetIndexOfFarthest(allPoints, closestController.transform.position)];
				shouldFight = false;
			}
			else {
				shouldFight = true;
				target = closestController.transform.position;
			}
		}
		else {
			var allPoints = CurrentGraph.GetPointsWorldSpace2D();
			target = allPoints[MagicPath.GetIndexOfClosest(allPoints, controller.transform.position)];
			shouldFight = false;
		}

		NextBehavior nextStep = GetNextTarget(target);

		var distToTarget = (Vector3)(nextStep.newTarget - (Vector2)controller.transform.position);
		float distTargetMagnitude = distToTarget.magnitude;

		float xInput = 0;
		// When facing away from the waypoint, a small 0.1 push in its direction turns the
		// character without moving it; the full push below overwrites it when the gap exceeds
		// minDistToMoveX.
		bool dislocatedTargetCondition = Mathf.Sign(distToTarget.x) != controller.GetSpriteDirection();

		if(dislocatedTargetCondition) {
			xInput = 0.1f*Mathf.Sign(distToTarget.x);

		}
		float yInput = 0;

		// Steers instead of attacking when there is nothing to fight, the waypoint is beyond
		// distanceHit or GetNextTarget disallowed attacks, unless inside an attack zone.
		if((!shouldFight || distTargetMagnitude > distanceHit || !nextStep.canAttack) && !inAttackAIZone) {
			// Dislocated condition
			if((!controller.IsJumping || controller.RigidB2D.velocity.y < 0f) && controller.AvailableJumps > 0 && nextStep.shouldJump) {
				inputH.SetInputValue(InputType.jump, true);
			}
			else if (nextStep.shouldGoThrougGround) {
				if(!controller.PlayerController || controller.PlayerController.NoStickOnWall <= 0) {
					inputH.SetInputValue(InputType.jumpHold, true);
					yInput = -1;
				}
			}

			// Glides when airborne and not jumping, with double jump available, a gliding jump
			// value and more than 5 units to the ground, if the target is above or mostly sideways
			// (dx 10, dy -4 gives 10 > 8, so it glides).
			if(!controller.GetIsGrounded() && !controller.IsJumping && controller.IsAbilityAvailable(AbilityType.DoubleJump)) {
				if(controller.jumpValues.AnyCustom(jumpV => jumpV.canGlide) && controller.LastAvrgDistanceToGround > 5f) {
					if(distToTarget.y > 0 || Mathf.Abs(distToTarget.x) > 2f * Mathf.Abs(distToTarget.y)) {
						inputH.SetInputValue(InputType.jumpHold, true);
					}
				}
			}

			// Holding jump for the whole ascent and on the frame a jump is requested keeps the
			// jump at full height.
			if(controller.IsJumping || inputH.GetInputValue(InputType.jump, DisabledType.none)) {     // Act as if it was jumping
				inputH.SetInputValue(InputType.jumpHold, true);
			}

			if (Mathf.Abs(distToTarget.x) > minDistToMoveX){
				xInput = Mathf.Sign(distToTarget.x);
			}
		}
		else if (closestController != null || inAttackAIZone) {
			// Inside an attack zone it always presses a normal attack without calling
			// GetNextAttack, so the combo state is not updated there.
			switch (inAttackAIZone ? NextAttack.normalAttack : GetNextAttack(distTargetMagnitude, closestController)) {
				// Calcul Attack inputs in function of behavior
				case NextAttack.none:
					break;
				case NextAttack.normalAttack:
					inputH.SetInputValue(InputType.attack, true);
					break;
				case NextAttack.heavyAttack:
					inputH.SetInputValue(InputType.heavyAttack, true);
					break;
                case NextAttack.upAttack:
					inputH.SetInputValue(InputType.attack, true);
					yInput = 1;
					break;
				case NextAttack.charged:
					inputH.SetInputValue(InputType.controlledAction, true);
					inputH.SetInputValue(InputType.controlledActionHold, true);
					break;
				case NextAttack.powerup:
					inputH.SetInputValue(InputType.powerUp, true);
					break;
				case NextAttack.grab:
					inputH.SetInputValue(InputType.grab, true);
					break;
				default:
					break;
			}
		}

		// While being hit, it randomly dashes in its facing direction when there is no opponent or
		// the opponent faces the other way.
		if(controller.IsAnimatorStateWithTagActive("Hit")) {
			if((!closestController || closestController.GetSpriteDirection() != controller.GetSpriteDirection()) && UnityEngine.Random.value < dashOnHitChanceRatio) {
				inputH.SetInputValue(InputType.dash, controller.GetSpriteDirection());
			}
		}


		// Dashes along the unit direction to the waypoint; this writes the same dash input as the
		// hit dash above and replaces it.
		if(nextStep.shouldDash) {
			inputH.SetInputValue(InputType.dash, distToTarget.normalized.x);
			inputH.SetInputValue(InputType.verticalDash, distToTarget.normalized.y);
		}

		// Both axes are written on every call, so a value left at 0 clears the previous movement.
		inputH.SetInputValue(InputType.horizontal, xInput);
		inputH.SetInputValue(InputType.vertical, yInput);
	}

	/// <summary>
	/// Follows the closest spawned player along the graph. A zero position means no target, so
	/// nothing is written to the inputs that call, and a player standing exactly at the origin is
	/// not followed.
	/// </summary>
	void FollowBehavior(InputHandler inputH) {
		NextBehavior nextStep = null;
		float xInput = 0;
		float yInput = 0;


		if(inJumpZoneBehavior) {
			JumpZoneBehaviorUpdate(inputH);
		}
		else {
			xInput = 0;
			yInput = 0;

			Vector2 closestWPTarget  = Vector2.zero;
			Custom2DController closestController = PlayerNetSpawner.SpawnedPlayers.GetClosestController((Vector2)controller.GetPosition());

			if (closestController != null)
			{
				closestWPTarget = (Vector2)closestController.GetPosition();
			}


			if(closestWPTarget != Vector2.zero) {
				nextStep = GetNextTarget(closestWPTarget);

				var distToTarget = (Vector3)(nextStep.newTarget - (Vector2)controller.transform.position);

				// Turning here uses a 0.01 push rather than 0.1.
				if (Mathf.Sign(distToTarget.x) != controller.GetSpriteDirection()) {
					xInput = 0.01f*Mathf.Sign(distToTarget.x);

				}

				if((!controller.IsJumping || controller.RigidB2D.velocity.y < 0f) && controller.AvailableJumps > 0 && nextStep.shouldJump) {
					inputH.SetInputValue(InputType.jump, true);
				}
				else if (nextStep.shouldGoThrougGround) {
					if(!controller.PlayerController || controller.PlayerController.NoStickOnWall <= 0) {
						inputH.SetInputValue(InputType.jumpHold, true);
						yInput = -1;
					}
				}

				if(!controller.GetIsGrounded() && !controller.IsJumping && controller.IsAbilityAvailable(AbilityType.DoubleJump)) {
					if(controller.jumpValues.AnyCustom(jumpV => jumpV.canGlide) && controller.LastAvrgDistanceToGround > 5f) {
						if(distToTarget.y > 0 || Mathf.Abs(distToTarget.x) > 2f * Mathf.Abs(distToTarget.y)) {
							inputH.SetInputValue(InputType.jumpHold, true);
						}
					}
				}

				if(controller.IsJumping || inputH.GetInputValue(InputType.jump, DisabledType.none)) {     // Act as if it was jumping
					inputH.SetInputValue(InputType.jumpHold, true);
				}

				if (nextStep.shouldDash) {
					inputH.SetInputValue(InputType.dash, distToTarget.normalized.x);
					inputH.SetInputValue(InputType.verticalDash, distToTarget.normalized.y);
				}

				if (Mathf.Abs(distToTarget.x) > minDistToMoveX){
					xInput = Mathf.Sign(distToTarget.x);
				}

				inputH.SetInputValue(InputType.horizontal, xInput);
				inputH.SetInputValue(InputType.vertical, yInput);
			}
		}
	}

	/// <summary>
	/// A zero overrideTarget means follow the camera path from the current position; GoToTarget
	/// passes an explicit point instead.
	/// </summary>
	void RunnerBehavior(InputHandler inputH, Vector2 overrideTarget = default(Vector2)) {
		NextBehavior nextStep = null;
		float xInput = 0;
		float yInput = 0;


		if(inJumpZoneBehavior) {
			JumpZoneBehaviorUpdate(inputH);
		}
		else if (inAttackAIZone) {
			// In an attack zone only attack is pressed, and the axes are not written this call.
			inputH.SetInputValue(InputType.attack, true);
		}
		else {
			xInput = 0;
			yInput = 0;
			var closestWPTarget = (overrideTarget != new Vector2()) ?
				overrideTarget : MagicPath.ClosestPointAfter(CameraPath.CurrentCameraPath.pathPoints,
					controller.transform.position);

			if(closestWPTarget != Vector2.zero) {
				nextStep = GetNextTarget(closestWPTarget);

				var distToTarget = (Vector3)(nextStep.newTarget - (Vector2)controller.transform.position);

				if (Mathf.Sign(distToTarget.x) != controller.GetSpriteDirection()) {
					xInput = 0.1f*Mathf.Sign(distToTarget.x);

				}

				if ((!controller.IsJumping || controller.RigidB2D.velocity.y < 0f) && controller.AvailableJumps > 0 && nextStep.shouldJump) {
					inputH.SetInputValue(InputType.jump, true);
				}
				else if (nextStep.shouldGoThrougGround) {
					if(!controller.PlayerController || controller.PlayerController.NoStickOnWall <= 0) {
						inputH.SetInputValue(InputType.jumpHold, true);
						yInput = -1;
					}
				}

				if(!controller.GetIsGrounded() && !controller.IsJumping && controller.IsAbilityAvailable(AbilityType.DoubleJump)) {
					if(controller.jumpValues.AnyCustom(jumpV => jumpV.canGlide) && controller.LastAvrgDistanceToGround > 5f) {
						if(distToTarget.y > 0 || Mathf.Abs(distToTarget.x) > 2f * Mathf.Abs(distToTarget.y)) {
							inputH.SetInputValue(InputType.jumpHold, true);
						}
					}
				}

				if(controller.IsJumping || inputH.GetInputValue(InputType.jump, DisabledType.none)) {     // Act as if it was jumping
					inputH.SetInputValue(InputType.jumpHold, true);
				}

				if (nextStep.shouldDash) {
					inputH.SetInputValue(InputType.dash, distToTarget.normalized.x);
					inputH.SetInputValue(InputType.verticalDash, distToTarget.normalized.y);
				}
				// Runners always push fully toward the waypoint, with no dead zone, replacing the
				// turning push.
				xInput = Mathf.Sign(distToTarget.x);
				inputH.SetInputValue(InputType.horizontal, xInput);
				inputH.SetInputValue(InputType.vertical, yInput);
			}
		}
	}

	#region Gather Bonuses
	/// <summary>
	/// False when there is no fruit basket manager; otherwise true once this player's fruit count
	/// reaches MAX_PEACH.
	/// </summary>
	bool FullBabyPeach() {
		if(FruitBasketManager.CurrentFruitBasketManager) {
			var fruitCount = FruitBasketManager.CurrentFruitBasketManager.GetFruitCount(controller.gameObject);
			return fruitCount >= MAX_PEACH;
		}
		return false;
	}

	/// <summary>
	/// Picks a target from the closest bonus and the opponents, using importance-weighted squared
	/// distances. It returns the chosen opponent (null when none) and sets the attack flag and
	/// target through the out parameters. The incoming closestController is overwritten before use.
	/// </summary>
	Custom2DController GatherBonusesChooseTarget(out bool attacks, Custom2DController closestController, out Vector3 target) {
		// What will be the AI's target ?
		var closestBonus = SingletonNoEdit<BonusManager>.singleton.GetClosestBonus(controller.transform.position, !FullBabyPeach());
		var allPlayers = PlayerNetSpawner.SpawnedPlayers.GetAllEnemyControllersPVP(controller);

		target = controller.transform.position;
		closestController = null;

		// With no bonus, it fights the best-weighted opponent, flees to the graph point farthest
		// from it while its damage receiver is off, or settles on its nearest graph point when
		// there are no opponents.
		if (closestBonus == null)
		{
			closestController = GetBestGatherBonusPlayer(allPlayers);
			if (closestController)
			{
				if (!closestController.GetDamageReceiverActivated())
				{
					var allPoints = CurrentGraph.GetPointsWorldSpace2D ();
					target = allPoints [MagicPath.GetIndexOfFarthest (allPoints, closestController.transform.position)];
					attacks = false;
				} else
				{
					attacks = true;
					target = closestController.transform.position;
				}
			} else
			{
				var allPoints = CurrentGraph.GetPointsWorldSpace2D ();
				target = allPoints [MagicPath.GetIndexOfClosest (allPoints, controller.transform.position)];
				attacks = false;
			}
		} else if (allPlayers == null || allPlayers.Count <= 0)
		{
			// With a bonus but no opponents, it goes for the bonus without attacking.
			target = closestBonus.transform.position;
			attacks = false;
		} else
		{
			// Is near stuff - Check the importance system to determine priority
			closestController = GetBestGatherBonusPlayer (allPlayers);

			// Calculate importance
			float disToPlayer = (closestController.GetPosition () - controller.GetPosition ()).sqrMagnitude;
			var importance = SingletonNoEdit<AiImportanceManager>.singleton.GetImportance(closestController.gameObject);

			// A non-positive importance removes the candidate by setting its distance to
			// float.MaxValue.
			if (importance <= 0)
			{
				disToPlayer = float.MaxValue;
			} else
			{
				disToPlayer /= importance;
			}

			float disToBonus = (closestBonus.transform.position - controller.GetPosition ()).sqrMagnitude;
			importance = SingletonNoEdit<AiImportanceManager>.singleton.GetImportance(closestBonus.gameObject);

			if (importance <= 0)
			{
				disToBonus = float.MaxValue;
			} else
			{
				disToBonus /= importance;
			}

			// The higher this value is, the easier it is to take bonus
			disToBonus /= bonusImportanceRatio;

			// Example: opponent squared distance 100 with importance 2 gives 50, bonus squared
			// distance 400 with importance 1 gives 400/5 = 80; 80 is not below 50, so the opponent
			// is chosen.
			if (disToBonus < disToPlayer)
			{
				target = closestBonus.transform.position;
				attacks = false;
			} else if (!closestController.GetDamageReceiverActivated())
			{
				var allPoints = CurrentGraph.GetPointsWorldSpace2D ();
				target = allPoints [MagicPath.GetIndexOfFarthest (allPoints, closestController.transform.position)];
				attacks = false;
			} else
			{
				attacks = true;
				target = closestController.transform.position;
			}
		}
		
		return closestController;
	}

	/// <summary>
	/// Returns the player with the smallest squared distance divided by importance, or null for an
	/// empty list.
	/// </summary>
	Custom2DController GetBestGatherBonusPlayer(List<Custom2DController> allPLayers) {
		float bestDistance = float.MaxValue;
		Custom2DController bestPlayer = null;

		foreach(var p in allPLayers) {
			var disToPlayer = (p.GetPosition() - controller.GetPosition()).sqrMagnitude;
			var importance = SingletonNoEdit<AiImportanceManager>.singleton.GetImportance(p.gameObject);

			// A non-positive importance gets a very large value that is still below the starting
			// float.MaxValue, so such a player is only picked when no player has positive
			// importance.
			if (importance <= 0)
			{
				disToPlayer = 3.4028235e+37f;
			} else
			{
				disToPlayer /= importance;
			}

			if(disToPlayer < bestDistance) {
				bestDistance = disToPlayer;
				bestPlayer = p;
			}
		}

		return bestPlayer;
	}

	/// <summary>
	/// Like FightAIBehavior but with bonus-weighted targeting and no jump-zone handling, and its
	/// powerup pick presses powerUp.
	/// </summary>
	void GatherBonusesBehavior(InputHandler inputH) {
		bool shouldFight;

		Custom2DController closestController = null;
		Vector3 target;
		closestController = GatherBonusesChooseTarget(out shouldFight, closestController, out target);



		NextBehavior nextStep = GetNextTarget(target);

		var distToTarget = (Vector3)(nextStep.newTarget - (Vector2)controller.transform.position);
		float distTargetMagnitude = distToTarget.magnitude;

		float xInput = 0;
		// Both the turning push and the full push need the x gap to reach minDistToMoveX.
		bool dislocatedTargetCondition = Mathf.Abs(distToTarget.x) >= minDistToMoveX;

		if(dislocatedTargetCondition && Mathf.Sign(distToTarget.x) != controller.GetSpriteDirection()) {
			xInput = 0.1f*Mathf.Sign(distToTarget.x);
        }


		float yInput = 0;

		if((!shouldFight || distTargetMagnitude > distanceHit || !nextStep.canAttack) && !inAttackAIZone) {
			// Runs before the jump logic so a controlled character requests changePlayer on the
			// same tick a jump is wanted.
			ControlledSpecificBehavior(nextStep);

			var stateNM = (controller.stateMachine.GetState("NormalMovement") as PlayerState_WalkRun);
			// Non-player, non-transformed characters may always jump; others need the
			// NormalMovement state to exist and have no jump already queued for the next fixed
			// update.
			bool canJump = (!controller.GetIsPlayer() && !controller.isTransformation) || (stateNM != null && !stateNM.jumpNextFixedUpdate);
			if(canJump && !controller.IsJumping && controller.RigidB2D.velocity.y <= 0f && controller.AvailableJumps > 0 && nextStep.shouldJump) {
				inputH.SetInputValue(InputType.jump, true);
			}
			else if (nextStep.shouldGoThrougGround) {
				if(!controller.PlayerController || controller.PlayerController.NoStickOnWall <= 0) {
					inputH.SetInputValue(InputType.jumpHold, true);
					yInput = -1;
				}
			}

			if(!controller.GetIsGrounded() && !controller.IsJumping && controller.IsAbilityAvailable(AbilityType.DoubleJump)) {
				if(controller.jumpValues.AnyCustom(jumpV => jumpV.canGlide) && controller.LastAvrgDistanceToGround > 5f) {
					if(distToTarget.y > 0 || Mathf.Abs(distToTarget.x) > 2f * Mathf.Abs(distToTarget.y)) {
						inputH.SetInputValue(InputType.jumpHold, true);
					}
				}
			}

			if(controller.IsJumping || inputH.GetInputValue(InputType.jump, DisabledType.none)) {     // Act as if it was jumping
				inputH.SetInputValue(InputType.jumpHold, true);
			}

			if (dislocatedTargetCondition){
				xInput = Mathf.Sign(distToTarget.x);
			}
			// Zeroed while moving, so the timeBetweenCombos wait starts once the AI is in reach.
			lastAttackWas = 0;
		}
		else if (closestController != null || inAttackAIZone) {
			switch (inAttackAIZone ? NextAttack.normalAttack : GetNextAttack(distTargetMagnitude, closestController)) {
			// Calcul Attack inputs in function of behavior
			case NextAttack.none:
				break;
			case NextAttack.normalAttack:
				inputH.SetInputValue(InputType.attack, true);
				break;
			case NextAttack.heavyAttack:
				inputH.SetInputValue(InputType.heavyAttack, true);
				break;
			case NextAttack.upAttack:
				inputH.SetInputValue(InputType.attack, true);
				yInput = 1;
				break;
			case NextAttack.charged:
				inputH.SetInputValue(InputType.controlledAction, true);
				inputH.SetInputValue(InputType.controlledActionHold, true);
				break;
			case NextAttack.powerup:
				inputH.SetInputValue(InputType.powerUp, true);
				break;
			case NextAttack.grab:
				inputH.SetInputValue(InputType.grab, true);
				break;
			// The controlled pick requests a change of player instead of an attack.
			case NextAttack.controlled:
				inputH.SetInputValue(InputType.changePlayer, true);
				break;
			default:
				break;
			}
		}

		if(controller.IsAnimatorStateWithTagActive("Hit")) {
			if((!closestController || closestController.GetSpriteDirection() != controller.GetSpriteDirection()) && UnityEngine.Random.value < dashOnHitChanceRatio) {
				inputH.SetInputValue(InputType.dash, controller.GetSpriteDirection());
			}
		}


		if(nextStep.shouldDash) {
			inputH.SetInputValue(InputType.dash, distToTarget.normalized.x);
			inputH.SetInputValue(InputType.verticalDash, distToTarget.normalized.y);
		}

		inputH.SetInputValue(InputType.horizontal, xInput);
		inputH.SetInputValue(InputType.vertical, yInput);
	}
	#endregion

	/// <summary>
	/// Chooses between opponent, bonus, fleeing and idling, then steers along the graph or attacks.
	/// In a jump zone it only runs the jump routine, and a controlled character also requests
	/// changePlayer on each of those calls.
	/// </summary>
	void FightAIBehavior(InputHandler inputH) {
		if (inJumpZoneBehavior) {
			JumpZoneBehaviorUpdate(inputH);
			if(controller.GetIsControlled()) {
				controller.inputHandler.SetInputValue(InputType.changePlayer, true);
			}
			return;
		}

		bool shouldFight;
		Custom2DController closestController =
			PlayerNetSpawner.SpawnedPlayers.GetClosestControllerPVP ((Vector2)controller.transform.position, controller);
		// Bonuses are ignored while the cooldown set by ExitJumpZone is running.
		var closestBonus = noBonusTime > 0 ? null : SingletonNoEdit<BonusManager>.singleton.GetClosestBonus(controller.transform.position);
		bool hasTarget = closestController != null || closestBonus != null;

		Vector3 target = controller.transform.position;
		if(hasTarget) {
			bool dislocatedConditionBonus = false;
			var hardware = PlayerNetSpawner.GetHardWareFromPlayer(controller);
			// Flees when this player's subtype is Child or the closest opponent's damage receiver
			// is off.
			bool dislocatedCondition = hardware != null && hardware.playerSubTypeIndex == PlayerSubType.Child
				|| (closestController && !closestController.GetDamageReceiverActivated());

			if(closestBonus == null) {
				dislocatedConditionBonus = false;
			}
			else if(closestController == null) {
				dislocatedConditionBonus = true;
			}
			else {
				// With both a bonus and an opponent, it takes the bonus when fleeing or when the
				// bonus is closer.
				dislocatedConditionBonus = dislocatedCondition || (controller.transform.position - closestBonus.transform.position).sqrMagnitude < (controller.transform.position - closestController.transform.position).sqrMagnitude;
			}

			if(dislocatedConditionBonus) {
				target = closestBonus.transform.position;
				shouldFight = false;
			}
			else if(dislocatedCondition) {
				var allPoints = CurrentGraph.GetPointsWorldSpace2D();
				target = allPoints[MagicPath.GetIndexOfFarthest(allPoints, closestController.transform.position)];
				shouldFight = false;
			} else {
				shouldFight = true;
				target = closestController.transform.position;
			}
		}
		else {
			var allPoints = CurrentGraph.GetPointsWorldSpace2D();
			target = allPoints[MagicPath.GetIndexOfClosest(allPoints, controller.transform.position)];
			shouldFight = false;
		}
		NextBehavior nextStep = GetNextTarget(target);

		var distToTarget = (Vector3)(nextStep.newTarget - (Vector2)controller.transform.position);
		float distTargetMagnitude = distToTarget.magnitude;

		float xInput = 0;
		// With no target the dead zone doubles, e.g. 3 becomes 6, so an idle AI moves less.
		var minDistToMoveXForXDir = minDistToMoveX * (hasTarget ? 1 : 2);
		bool dislocatedTargetCondition = Mathf.Abs(distToTarget.x) >= minDistToMoveXForXDir;

		if(dislocatedTargetCondition && Mathf.Sign(distToTarget.x) != controller.GetSpriteDirection() ) {
			xInput = 0.1f*Mathf.Sign(distToTarget.x);

		}
		float yInput = 0;

		if((!shouldFight || distTargetMagnitude > distanceHit || !nextStep.canAttack) && !inAttackAIZone) {
			// Dislocated condition
			ControlledSpecificBehavior(nextStep);

			var stateNM = (controller.stateMachine.GetState("NormalMovement") as PlayerState_WalkRun);
			bool canJump = (!controller.GetIsPlayer() && !controller.isTransformation) || (stateNM != null && !stateNM.jumpNextFixedUpdate);
			if(canJump && !controller.IsJumping && controller.RigidB2D.velocity.y <= 0f && controller.AvailableJumps > 0 && nextStep.shouldJump) {
				inputH.SetInputValue(InputType.jump, true);
			}
			else if (nextStep.shouldGoThrougGround) {
				if(!controller.PlayerController || controller.PlayerController.NoStickOnWall <= 0) {
					inputH.SetInputValue(InputType.jumpHold, true);
					yInput = -1;
				}
			}

			if(!controller.GetIsGrounded() && !controller.IsJumping && controller.IsAbilityAvailable(AbilityType.DoubleJump)) {
				if(controller.jumpValues.AnyCustom(jumpV => jumpV.canGlide) && controller.LastAvrgDistanceToGround > 5f) {
					if(distToTarget.y > 0 || Mathf.Abs(distToTarget.x) > 2f * Mathf.Abs(distToTarget.y)) {
						inputH.SetInputValue(InputType.jumpHold, true);
					}
				}
			}

			if(controller.IsJumping || inputH.GetInputValue(InputType.jump, DisabledType.none)) {     // Act as if it was jumping
				inputH.SetInputValue(InputType.jumpHold, true);
			}

			if (dislocatedTargetCondition){
				xInput = Mathf.Sign(distToTarget.x);
			}
			lastAttackWas = 0;
		}
		else if (closestController != null || inAttackAIZone) {
			switch (inAttackAIZone ? NextAttack.normalAttack : GetNextAttack(distTargetMagnitude, closestController)) {
				// Calcul Attack inputs in function of behavior
				case NextAttack.none:
					break;
				case NextAttack.normalAttack:
					inputH.SetInputValue(InputType.attack, true);
					break;
				case NextAttack.heavyAttack:
					inputH.SetInputValue(InputType.heavyAttack, true);
					break;
                case NextAttack.upAttack:
					inputH.SetInputValue(InputType.attack, true);
					yInput = 1;
					break;
				case NextAttack.charged:
					inputH.SetInputValue(InputType.controlledAction, true);
					inputH.SetInputValue(InputType.controlledActionHold, true);
					break;
				case NextAttack.powerup:
					// This behavior presses powerUpHold for a powerup pick, where the other
					// behaviors press powerUp.
					inputH.SetInputValue(InputType.powerUpHold, true);
					break;
				case NextAttack.grab:
					inputH.SetInputValue(InputType.grab, true);
					break;
				case NextAttack.controlled:
					inputH.SetInputValue(InputType.changePlayer, true);
					break;
				default:
					break;
			}
		}

		if(controller.IsAnimatorStateWithTagActive("Hit")) {
			if((!closestController || closestController.GetSpriteDirection() != controller.GetSpriteDirection()) && UnityEngine.Random.value < dashOnHitChanceRatio) {
				inputH.SetInputValue(InputType.dash, controller.GetSpriteDirection());
			}
		}


		if(nextStep.shouldDash) {
			inputH.SetInputValue(InputType.dash, distToTarget.normalized.x);
			inputH.SetInputValue(InputType.verticalDash, distToTarget.normalized.y);
		}

		inputH.SetInputValue(InputType.horizontal, xInput);
		inputH.SetInputValue(InputType.vertical, yInput);
	}

	/// <summary>
	/// Requests a player change whenever a controlled character needs to jump.
	/// </summary>
	void ControlledSpecificBehavior(NextBehavior nextStep) {
		// Char, change player automatically if in sync
		if(controller.GetIsControlled()  && nextStep.shouldJump) {
			controller.inputHandler.SetInputValue(InputType.changePlayer, true);
		}
	}

	/// <summary>
	/// Steers toward the given point with runner logic whatever the type, and does nothing before
	/// InitAI; a zero point falls back to the camera path.
	/// </summary>
	public void GoToTarget(Vector2 target) {
		if(controller && controller.inputHandler) {
			RunnerBehavior(controller.inputHandler, target);                // Regroup
		}
	}

	#region WallJumpZones
	/// <summary>
	/// Jumps again whenever it has jumps left and is not rising, glides when possible, and leaves
	/// the zone once its collider is gone, inactive or no longer overlaps the physics collider.
	/// </summary>
	private void JumpZoneBehaviorUpdate(InputHandler inputH) {
		if (!controller.IsJumping || controller.RigidB2D.velocity.y < 0f) {
			if (controller.AvailableJumps > 0) {
				inputH.SetInputValue(InputType.jump, true);
			}
		}

		if(!controller.GetIsGrounded() && !controller.IsJumping && controller.IsAbilityAvailable(AbilityType.DoubleJump)) {
			if(controller.jumpValues.AnyCustom(jumpV => jumpV.canGlide) && controller.LastAvrgDistanceToGround > 5f) {
				inputH.SetInputValue(InputType.jumpHold, true);
			}
		}
	
		if(controller.IsJumping || inputH.GetInputValue(InputType.jump, DisabledType.none)) {     // Act as if it was jumping
			inputH.SetInputValue(InputType.jumpHold, true);
		}

		// Checked on every call because the zone can be disabled or moved without a trigger exit.
		if(!lastJumpZone || !lastJumpZone.gameObject.activeInHierarchy ||
			!MagicGeometry.CollideWith(controller.GetPhysCol(), lastJumpZone)) {
			ExitJumpZone();
			return;
		}
	}

	/// <summary>
	/// The override waypoint is only cleared on the first entry, so a nested entry keeps the
	/// current state.
	/// </summary>
	public void EnterWallJumpZone() {
		if(inJumpZoneBehavior == false) {
			inJumpZoneBehavior = true;
			overrideNextPoint = null;
		}
	}

	/// <summary>
	/// The 2 second bonus cooldown assumes ZonesCheck runs once per fixed step, since it subtracts
	/// fixedDeltaTime.
	/// </summary>
	public void ExitJumpZone() {
		inJumpZoneBehavior = false;
		noBonusTime = 2;
	}
	#endregion

	#region AttackIAZones
	/// <summary>
	/// Only the first zone entered is kept; entering another while inside is ignored.
	/// </summary>
	public void EnterAttackAIZone(BoxCollider2D attackZone, AttackAIZone AttackAIZoneComp) {
		if(inAttackAIZone == false) {
			lastAttackZone = attackZone;
			lastAttackZoneComp = AttackAIZoneComp;
			inAttackAIZone = true;
		}
	}

	public void ExitAttackAIZone() {
		inAttackAIZone = false;
	}
	#endregion

	/// <summary>
	/// A ForceJumpIAZone takes precedence: the attack zone component is only looked for when the
	/// collider has none.
	/// </summary>
	private void OnTriggerEnter2D(Collider2D otherCol) {
		if(!active) {
			return;
		}
		var forcedJumpComponent = otherCol.gameObject.GetComponent<ForceJumpIAZone>();
		if(forcedJumpComponent) {
			lastJumpZone = forcedJumpComponent.col;
			EnterWallJumpZone();
		}
		else {
			var attackZoneComp = otherCol.gameObject.GetComponent<AttackAIZone>();
			if(attackZoneComp) {
				EnterAttackAIZone(attackZoneComp.col, attackZoneComp);
			}
		}
	}

	/// <summary>
	/// Leaving any ForceJumpIAZone ends the jump zone state, whether or not it is lastJumpZone; the
	/// attack zone is only checked when no jump zone exit happened.
	/// </summary>
	private void OnTriggerExit2D(Collider2D otherCol) {
		if(!active) {
			return;
		}
		if(inJumpZoneBehavior) {
			var forcedJumpComponent = otherCol.gameObject.GetComponent<ForceJumpIAZone>();
			if(forcedJumpComponent) {
				ExitJumpZone();
				return;
			}
		}

		if(inAttackAIZone) {
			var attackZoneComp = otherCol.gameObject.GetComponent<AttackAIZone>();
			if(attackZoneComp) {
				ExitAttackAIZone();
				return;
			}
		}
	}

	/// <summary>
	/// Counts down the bonus cooldown and leaves the attack zone once its collider or component is
	/// missing, disabled or inactive.
	/// </summary>
	private void ZonesCheck() {
		if(noBonusTime > 0) {
			noBonusTime -= Time.fixedDeltaTime;
		}

		if(inAttackAIZone) {
			// Well attacked zone is not active anymore, let's reset the Attack AI Zone 
			if(!lastAttackZone || !lastAttackZone.enabled || !lastAttackZoneComp || !lastAttackZoneComp.enabled || !lastAttackZone.gameObject.activeInHierarchy) {
				ExitAttackAIZone();
			}
		}
	}

	#region Class Def
	/// <summary>
	/// Relative weights for the random attack pick; they are scaled by their sum, so they need not
	/// add up to 1.
	/// </summary>
	[Serializable]
	public class AttackChoices {
		public float normalAttack = 0.3f;
		public float heavyAttack = 0.3f;
		public float upAttack = 0.3f;
		public float charged = 0.2f;
        public float powerup = 0.2f;
		public float grab = 0.2f;
		public float controlled = 0.25f;       // Leave switch pour le moment 

		[System.NonSerialized]
		public bool canUsePowerup = false;

		[System.NonSerialized]
		public bool canUseCharged = false;

		public AttackChoices() {}

		/// <summary>
		/// Copies the weights into the argument; the permission flags are not copied.
		/// </summary>
		public void Copy(AttackChoices toChange) {
			var tempT = this;
			toChange.normalAttack = tempT.normalAttack;
			toChange.heavyAttack = tempT.heavyAttack;
			toChange.upAttack = tempT.upAttack;
			toChange.charged = tempT.charged;
			toChange.powerup = tempT.powerup;
			toChange.grab = tempT.grab;
			toChange.controlled = tempT.controlled;
		}

		/// <summary>
		/// Charged and powerup count only when their flags are set, and controlled only when the
		/// current game mode uses it.
		/// </summary>
		public float Sum() {
			return normalAttack + heavyAttack + upAttack + (canUseCharged ? charged : 0.0f) + (canUsePowerup ? powerup : 0.0f) + grab + (SingletonMagic<GlobalGameplayManager>.singleton.GetCurrentModeData().useControlled? controlled : 0);
		}

		/// <summary>
		/// Scales a 0–1 random value by Sum and walks the cumulative weights. Example: default
		/// weights with charged and powerup off and controlled on give a sum of 1.35; 0.5 becomes
		/// 0.675, which passes normal (0.3) and heavy (0.6) and lands in up (0.9).
		/// </summary>
		public NextAttack GetNext(float randValue, Custom2DController closestController) {
			var sum = Sum();
			randValue *= sum;

			if(randValue < normalAttack) {
				return NextAttack.normalAttack;
			}
			else if(randValue < normalAttack + heavyAttack) {
				return NextAttack.heavyAttack;
			}
			else if(randValue < normalAttack + heavyAttack + upAttack) {
				return NextAttack.upAttack;
			}
			else if(randValue < normalAttack + heavyAttack + upAttack + (canUseCharged ? charged : 0.0f)) {
				return NextAttack.charged;
			}
			else if(randValue < normalAttack + heavyAttack + upAttack + (canUseCharged ? charged : 0.0f) + (canUsePowerup ? powerup : 0.0f)) {
				return NextAttack.powerup;
			}
			else if (closestController.Fight2D.canBeGrabbed) {
				if(randValue < normalAttack + heavyAttack + upAttack + (canUseCharged ? charged : 0.0f) + (canUsePowerup ? powerup : 0.0f) + grab)
				return NextAttack.grab;
			}
			if(SingletonMagic<GlobalGameplayManager>.singleton.GetCurrentModeData().useControlled) {
				if(randValue < normalAttack + heavyAttack + upAttack + (canUseCharged ? charged : 0.0f) + (canUsePowerup ? powerup : 0.0f) + grab + (SingletonMagic<GlobalGameplayManager>.singleton.GetCurrentModeData().useControlled? controlled : 0)) {
					return NextAttack.controlled;
				}
			}
			// Any value not caught by a band falls back to a normal attack.
			return NextAttack.normalAttack;
		}
	}

	/// <summary>
	/// Result of GetNextTarget: the world waypoint to steer to and the movement and attack flags
	/// for this tick.
	/// </summary>
	public class NextBehavior {
		public Vector2 newTarget;
		public bool shouldJump;
		public bool shouldGoThrougGround;
		public bool shouldDash;
		public bool canAttack;

		public NextBehavior() {}

		/// <summary>
		/// Resets every field so values from the previous call on the shared instance do not leak.
		/// </summary>
		public void Init() {
			newTarget = new Vector2();
			shouldJump = false;
			shouldGoThrougGround = false;
			shouldDash = false;
			canAttack = false;
		}
	}

	public enum IADifficulty {
		Easy,
		Normal,
		Hard
	}

	/// <summary>
	/// Selects the branch run by NormalAIBehavior.
	/// </summary>
	public enum IAType {
		Fight,
		Runner,
		Follow,
		AttackEnemies,
		GatherBonuses
	}

	/// <summary>
	/// Returned by GetNextAttack and AttackChoices.GetNext; each value maps to input values in the
	/// behaviors' attack switches.
	/// </summary>
	public enum NextAttack {
		none,
		normalAttack,
		heavyAttack,
		upAttack,
		charged,
		powerup,
		grab,
		controlled
	}
	#endregion
}

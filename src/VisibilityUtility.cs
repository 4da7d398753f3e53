/*
 * Static helpers for enemy combat AI. They test line of sight against a layer mask, score fight
 * zones to choose where an enemy should stand, and check range against the closest player. Several
 * attack-decision routines count down a cooldown passed by ref and then transition the
 * controller's state machine. The attack checks build a reach from the size category and the
 * attack's bonuses and pass it to the range helpers. They pick the attack with the smallest
 * rangeBonus, give loop and charge attacks a chance first through ChooseSpecificAttack, and
 * otherwise enter the attack state. GetBestFightZone keeps its scores in one static list that it
 * clears on every call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Magic.Visual;
using Magic.Helpers;
using VelveTec;

public static class VisibilityUtility
{
	/// <summary>
	/// Both positions are read as 2D, so z is dropped. The result is false when either object is
	/// null or destroyed, through Unity's bool conversion.
	/// </summary>
	public static bool IsTargetVisible(GameObject targetParam, GameObject originObject, float maxDistanceVisibility, int layerGround)
	{
		if (targetParam && originObject)
		{
			Vector2 target = targetParam.transform.position;
			Vector2 origin = originObject.transform.position;
			return IsTargetVisible(target, origin, maxDistanceVisibility, layerGround);
		}
		return false;
	}

	/// <summary>
	/// Same test, but the linecast result is written to hitParam. When an object is missing,
	/// hitParam is left as the caller passed it.
	/// </summary>
	public static bool IsTargetVisible(GameObject targetParam, GameObject originObject, float maxDistanceVisibility, int layerGround, ref RaycastHit2D hitParam)
	{
		if (originObject && targetParam)
		{
			return IsTargetVisible(targetParam.transform.position, originObject.transform.position, maxDistanceVisibility, layerGround, ref hitParam);
		}
		return false;
	}

	/// <summary>
	/// Overload for callers that do not need the hit.
	/// </summary>
	public static bool IsTargetVisible(Vector2 target, Vector2 origin, float maxDistanceVisibility, int layerGround)
	{
		RaycastHit2D hitParam = new RaycastHit2D();
		return IsTargetVisible(target, origin, maxDistanceVisibility, layerGround, ref hitParam);
	}

	/// <summary>
	/// Visible means within maxDistanceVisibility, compared squared to avoid a square root, with
	/// nothing on layerGround (used as the layer mask) along the segment. Example: target 5 units
	/// away with a maximum of 4 gives 25 &gt; 16, so the result is false without any cast and
	/// hitParam is unchanged.
	/// </summary>
	public static bool IsTargetVisible(Vector2 target, Vector2 origin, float maxDistanceVisibility, int layerGround, ref RaycastHit2D hitParam)
	{
		if (Vector2.SqrMagnitude(target - origin) <= maxDistanceVisibility * maxDistanceVisibility)
		{
			hitParam = Physics2D.Linecast(origin, target, layerGround);
			// A RaycastHit2D converts to true when it hit a collider; in that case hitParam keeps
			// the blocking hit.
			if (!hitParam)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Score per fight zone, index-aligned with the array from GetAllFightZones. It is static, so
	/// every caller shares it.
	/// </summary>
	private static List<float> fightZonePriority = new List<float>();

	/// <summary>
	/// Each usable zone starts at maxNumberNearTarget and loses one for each nearby enemy already
	/// targeting it. It then gains a flat bonus, loses its x distance scaled by
	/// priorityChangeEveryDistance, and gains currentFightZoneBonus if the controller stands in it.
	/// The highest positive score wins, otherwise null. As a side effect it sets
	/// fight.imAmInFightZone.
	/// </summary>
	public static FightZone GetBestFightZone(AI2DController controller, EnemyFight fight, EnemySizeCategory sizeCategory, float randomXValue)
	{
		if (controller && fight)
		{
			fightZonePriority.Clear();
			FightZone[] allFightZones = fight.GetAllFightZones();
			// When computeOtherEnemies is off, the empty list makes the crowding pass below a
			// no-op.
			List<GameObject> allEnemies = (sizeCategory.computeOtherEnemies) ? fight.GetAllEnemies() : new List<GameObject>();
			List<EnemyFight> allEnemiesFightComp = fight.GetAllEnemiesFightComp();
			if (allFightZones != null && allEnemies != null)
			{
				// Flat bonus added to every valid zone, which offsets the x-distance penalty below
				// because both divide by priorityChangeEveryDistance. Example:
				// maxDistanceVisibility 10 and priorityChangeEveryDistance 2 give +5, and a zone 4
				// units away in x then loses 2.
				float distancePriorityBonus = controller.maxDistanceVisibility / sizeCategory.priorityChangeEveryDistance;
				int zoneIndex = 0;
				int bestIndex = 0;
				int currentZoneIndex = -1;
				for (int i = 0; i < allFightZones.Length; i++)
				{
					// A zone is usable only when it is enabled, IsTargetSameSideOfWall and
					// ColliderGoThrowPlayer both return false, and FightZoneOnSamePath accepts it.
					// Every zone adds exactly one entry, so list indices match zone indices.
					if (allFightZones[i].enabled && !controller.IsTargetSameSideOfWall(allFightZones[i].position) && !ColliderGoThrowPlayer(controller, allFightZones[i]) && FightZoneOnSamePath(controller, allFightZones[i]))
					{
						fightZonePriority.Add((float)sizeCategory.maxNumberNearTarget);
						float sqrMagnitude = ((Vector2)controller.transform.position - allFightZones[i].position).sqrMagnitude;
						// Being inside distanceWhenStartSlowing counts as standing in the zone. If
						// several zones qualify, the last one in array order becomes
						// currentZoneIndex.
						if (sqrMagnitude < sizeCategory.distanceWhenStartSlowing * sizeCategory.distanceWhenStartSlowing)
						{
							fight.imAmInFightZone = true;
							currentZoneIndex = zoneIndex;
						}
					}
					else
					{
						fightZonePriority.Add(0f);
					}
					zoneIndex++;
				}
				// No usable zone was close enough, so the flag is cleared.
				if (currentZoneIndex == -1)
				{
					fight.imAmInFightZone = false;
				}
				if (allEnemiesFightComp != null && sizeCategory.computeOtherEnemies)
				{
					for (int j = 0; j < allEnemies.Count; j++)
					{
						// Only other enemies within visibilityOtherEnemiesDistanceX horizontally
						// are counted. allEnemies and allEnemiesFightComp are read with the same
						// index j.
						if (!(Mathf.Abs(allEnemies[j].transform.position.x - controller.GetTransformPosition().x) > fight.visibilityOtherEnemiesDistanceX) && !(allEnemies[j] == controller.gameObject))
						{
							FightZone fightZoneTarget = allEnemiesFightComp[j].GetFightZoneTarget();
							if (fightZoneTarget != null && fightZoneTarget.enabled)
							{
								int otherZoneIndex = 0;
								FightZone[] zones = allFightZones;
								for (int k = 0; k < zones.Length; otherZoneIndex++, k++)
								{
									FightZone other = zones[k];
									// Each nearby enemy whose target is this zone takes one slot
									// from it. With maxNumberNearTarget 2, two enemies aimed at a
									// zone bring it to 0, which excludes it.
									if (fightZoneTarget == other && (allEnemiesFightComp[j].GetFightZoneTarget() == other || ((Vector2)allEnemies[j].transform.position - other.position).sqrMagnitude < sizeCategory.distanceWhenStartSlowing * sizeCategory.distanceWhenStartSlowing))
									{
										fightZonePriority[otherZoneIndex]--;
									}
								}
							}
						}
					}
				}
				int validZoneCount = 0;
				int priorityIndex = 0;
				for (int l = 0; l < allFightZones.Length; l++)
				{
					// Zones at zero or below (unusable or full) get no bonuses and stay excluded.
					// Example: start 2, one enemy aimed at it gives 1, +5 bonus gives 6, and 4
					// units in x with divisor 2 gives 4.
					if (allFightZones[l].enabled && fightZonePriority[priorityIndex] > 0f)
					{
						fightZonePriority[priorityIndex] += distancePriorityBonus;
						fightZonePriority[priorityIndex] -= Mathf.Abs(controller.transform.position.x - allFightZones[l].position.x) / sizeCategory.priorityChangeEveryDistance;
						// priorityIndex equals the zone index here, so this matches the zone found
						// in the first pass.
						if (fight.imAmInFightZone && priorityIndex == currentZoneIndex)
						{
							fightZonePriority[priorityIndex] += sizeCategory.currentFightZoneBonus;
						}
						validZoneCount++;
					}
					priorityIndex++;
				}
				if (validZoneCount > 0)
				{
					bestIndex = 0;
					float bestPriority = fightZonePriority[0];
					// Strictly greater keeps the earliest zone on ties. Index 0 is the starting
					// baseline even when it was excluded.
					for (int m = 0; m < fightZonePriority.Count; m++)
					{
						if (fightZonePriority[m] > bestPriority)
						{
							bestIndex = m;
							bestPriority = fightZonePriority[m];
						}
					}
					// A valid zone can still end at or below zero after the x-distance penalty,
					// and then null is returned.
					if (bestPriority > 0f)
					{
						return allFightZones[bestIndex];
					}
				}
			}
		}
		return null;
	}

	/// <summary>
	/// True when no AI graph is loaded. Otherwise the zone position and the controller's visual
	/// centre each snap to their closest graph point; the zone is accepted when both snap to the
	/// same point or IsPointsOnSamePath accepts the pair.
	/// </summary>
	private static bool FightZoneOnSamePath(AI2DController controller, FightZone fightzone)
	{
		if (IAGraph.atLeastOneAiGraphInCurrentMap && IAGraph.CurrentAIGraph)
		{
			Graph2D myGraph = IAGraph.CurrentAIGraph.myGraph;
			List<Vector2> pointsWorldSpace2D = myGraph.GetPointsWorldSpace2D();
			Vector2 controllerCenter = (Vector2)controller.GetPosition() + controller.visualCenterOffset;
			Graph2DPoint zonePoint = myGraph.points[MagicPath.GetIndexOfClosest(pointsWorldSpace2D, fightzone.position)];
			Graph2DPoint controllerPoint = myGraph.points[MagicPath.GetIndexOfClosest(pointsWorldSpace2D, controllerCenter)];
			if (controllerPoint == zonePoint)
			{
				return true;
			}
			if (!IAGraph.CurrentAIGraph.myGraph.IsPointsOnSamePath(controllerPoint, zonePoint))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// True only when the controller has a collider, the sign of its x offset from the zone's
	/// associedPlayer differs from targetDirection, and the vertical gap to that player is under
	/// twice visualCenterOffset.y. Mathf.Sign gives 1 for a zero offset.
	/// </summary>
	private static bool ColliderGoThrowPlayer(AI2DController controller, FightZone fightZone)
	{
		if (controller.characterCollider && Mathf.Sign(controller.transform.position.x - fightZone.associedPlayer.position.x) != fightZone.targetDirection && Mathf.Abs(controller.transform.position.y - fightZone.associedPlayer.position.y) < 2f * controller.visualCenterOffset.y)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Uses the closest player found by TordeLinGeometry given the sprite facing. range is widened
	/// by that player's xOffsetOtherEnemiesAttackDistance and tested as a radius. rangeY is tested
	/// separately on the y axis. When needDir is true, the player must be in front of the sprite.
	/// </summary>
	public static bool IsClosestPlayerCloseEnoughToAttack(AI2DController controller, float range, float rangeY, bool needDir = true, List<Custom2DController> playersList = null)
	{
		Vector3 position = controller.transform.position;
		if (playersList != null && playersList.Count > 0)
		{
			// A negative index means the helper returned no candidate, and the result is then
			// false.
			int controllerIndexClosestAndInGoodDirection = TordeLinGeometry.GetControllerIndexClosestAndInGoodDirection(playersList, position, controller.GetSpriteDirection());
			Custom2DController closestPlayer = (controllerIndexClosestAndInGoodDirection >= 0) ? playersList[controllerIndexClosestAndInGoodDirection] : null;
			if (closestPlayer != null)
			{
				range += closestPlayer.xOffsetOtherEnemiesAttackDistance;
				Vector2 toPlayer = closestPlayer.transform.position - position;
				// Mathf.Sign returns 1 for zero, so a player straight above counts as being on the
				// right.
				int directionX = (int)Mathf.Sign(toPlayer.x);
				// Distance is tested as a radius, and y separately. Example: range 2 widened by
				// 0.5 to 2.5 with the player at (2, 1) gives 5 ≤ 6.25, which passes when rangeY is
				// at least 1.
				if (toPlayer.sqrMagnitude <= range * range && (!needDir || directionX == controller.GetSpriteDirection()) && Mathf.Abs(toPlayer.y) <= rangeY)
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Uses the nearest player whatever the facing and tests only the absolute x gap against range,
	/// not a radius. direction receives the player's side even when the result is false.
	/// </summary>
	public static bool IsClosestPlayerCloseEnoughToAttackNeedDirection(AI2DController controller, float range, ref float direction, float rangeY)
	{
		List<Custom2DController> playersList = null;
		controller.GetplayersList(ref playersList);
		Vector3 position = controller.transform.position;
		if (playersList != null && playersList.Count > 0)
		{
			Custom2DController closestController = TordeLinGeometry.GetClosestController(playersList, position);
			if (playersList.Count > 0 && closestController != null)
			{
				range += closestController.xOffsetOtherEnemiesAttackDistance;
				Vector2 toPlayer = closestController.transform.position - position;
				direction = (int)Mathf.Sign(toPlayer.x);
				if (Mathf.Abs(toPlayer.x) <= range && Mathf.Abs(toPlayer.y) <= rangeY)
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Linear scan for the nearest object in 2D (the Vector3 arguments convert to Vector2). The
	/// best distance is stored unsquared and squared for each comparison, and the strict comparison
	/// keeps the first of equal distances. It returns null for an empty list. With exceptMe, the
	/// entry whose transform is trans itself is skipped.
	/// </summary>
	public static Transform GetClosestEnemy(List<GameObject> enemyList, Transform trans, bool exceptMe = false)
	{
		float closestDistance = float.MaxValue;
		Transform result = null;
		foreach (GameObject enemy in enemyList)
		{
			if (Vector2.SqrMagnitude(enemy.transform.position - trans.position) < closestDistance * closestDistance && (!exceptMe || enemy.transform != trans))
			{
				result = enemy.transform;
				closestDistance = Vector2.Distance(enemy.transform.position, trans.position);
			}
		}
		return result;
	}

	/// <summary>
	/// Same nearest-in-2D scan over fight components, without the self exclusion.
	/// </summary>
	public static Transform GetClosestEnemy(List<FightComponent> enemyList, Transform trans)
	{
		float closestDistance = float.MaxValue;
		Transform result = null;
		foreach (FightComponent enemy in enemyList)
		{
			if (Vector2.SqrMagnitude((Vector2)enemy.transform.position - (Vector2)trans.position) < closestDistance * closestDistance)
			{
				result = enemy.transform;
				closestDistance = Vector2.Distance(enemy.transform.position, trans.position);
			}
		}
		return result;
	}

	/// <summary>
	/// direction is the side of the target (1 when the x values are equal); only the horizontal gap
	/// is compared with range.
	/// </summary>
	public static bool IsCloseEnoughToAttack(Vector2 target, Vector2 position, float range, ref int direction)
	{
		direction = (int)Mathf.Sign(target.x - position.x);
		return Mathf.Abs(target.x - position.x) <= range;
	}

	/// <summary>
	/// Total number of attacks across all sets. AttackPlayerCheck uses it so the current attack is
	/// only skipped when another attack exists.
	/// </summary>
	private static int GetAttackCount(AI2DController controller)
	{
		int count = 0;
		for (int i = 0; i < controller.FightE.attackSets.Length; i++)
		{
			count += controller.FightE.attackSets[i].attacks.Length;
		}
		return count;
	}

	/// <summary>
	/// Sum of chanceToHappenRatio over every attack; AttackPlayerCheckNeedDirection divides by it
	/// when breaking ties.
	/// </summary>
	private static float GetTotalChanceToHappen(AI2DController controller)
	{
		float total = 0f;
		for (int i = 0; i < controller.FightE.attackSets.Length; i++)
		{
			for (int j = 0; j < controller.FightE.attackSets[i].attacks.Length; j++)
			{
				total += controller.FightE.attackSets[i].attacks[j].chanceToHappenRatio;
			}
		}
		return total;
	}

	/// <summary>
	/// Only attacks whose rangeBonus equals range exactly, by float equality, contribute.
	/// </summary>
	private static float GetTotalChanceToHappenSameRange(AI2DController controller, float range)
	{
		float total = 0f;
		for (int i = 0; i < controller.FightE.attackSets.Length; i++)
		{
			for (int j = 0; j < controller.FightE.attackSets[i].attacks.Length; j++)
			{
				if (controller.FightE.attackSets[i].attacks[j].rangeBonus == range)
				{
					total += controller.FightE.attackSets[i].attacks[j].chanceToHappenRatio;
				}
			}
		}
		return total;
	}

	/// <summary>
	/// Returns true when it entered an attack state or launched a loop or charge attack. Among
	/// attacks that can be used, are within reach and have positive chance, it keeps the one with
	/// the smallest rangeBonus. attackWaitTime is the caller's cooldown, reduced by one fixed step
	/// per call while waiting.
	/// </summary>
	public static bool AttackPlayerCheck(AI2DController controller, EnemySizeCategory sizeCategory, ref float attackWaitTime, string attackStateName = "Attack", bool canAttackInAir = false, List<EnemyAttackSetType> notThis = null, float overrideTime = -1f, bool directionNeeded = true)
	{
		// A negative cooldown bound disables attacking entirely.
		if ((!canAttackInAir && (!controller.GetIsGrounded() || controller.IsJumping)) || controller.enemyFight.minAttackCooldown < 0f || controller.enemyFight.maxAttackCooldown < 0f || !controller.FightE.CanChooseToAttack || !controller.CanAttack())
		{
			return false;
		}
		float bestRangeBonus = float.MaxValue;
		EnemyAttack chosenAttack = null;
		// A struct filled field by field; attackIndex -1 means no attack has been chosen yet.
		AttackStateParam attackParam;
		attackParam.randomChoose = true;
		attackParam.attackIndex = -1;
		attackParam.attackSetIndex = -1;
		int attackCount = GetAttackCount(controller);
		List<Custom2DController> playersList = null;
		controller.GetplayersList(ref playersList);
		for (int i = 0; i < controller.FightE.attackSets.Length; i++)
		{
			EnemyAttacksSet attackSet = controller.FightE.attackSets[i];
			if (notThis != null && notThis.Contains(attackSet.type))
			{
				continue;
			}
			for (int j = 0; j < attackSet.attacks.Length; j++)
			{
				EnemyAttack attack = attackSet.attacks[j];
				// Reach for each attack is attackRangeFactor × (rangeX + rangeBonus +
				// randomXMaxChange + offsetRecalibration). The current attack is skipped only
				// after another attack was already picked and more than one attack exists. Bonuses
				// larger than the best so far are skipped too.
				if (!attack.CanBeUsed() || ((attackParam.attackIndex != -1 && attack == controller.Fight.CurrentAttack && attackCount > 1) || !IsClosestPlayerCloseEnoughToAttack(controller, controller.FightE.attackRangeFactor * (sizeCategory.rangeX + attack.rangeBonus + sizeCategory.randomXMaxChange + sizeCategory.offsetRecalibration), controller.FightE.maxYRange + attack.rangeYBonus, directionNeeded, playersList)) || !(attack.rangeBonus <= bestRangeBonus) || !(attack.chanceToHappenRatio > 0f))
				{
					continue;
				}
				float totalChanceToHappenSameRange = GetTotalChanceToHappenSameRange(controller, attack.rangeBonus);
				// A strictly smaller bonus always replaces the choice, while an equal bonus
				// replaces it with probability ratio / same-range total. Example: two bonus-0
				// attacks with ratios 1 and 3 end with the second chosen three times in four.
				if (attack.rangeBonus != bestRangeBonus || UnityEngine.Random.value < attack.chanceToHappenRatio / totalChanceToHappenSameRange)
				{
					// attackSetIndex holds the set's type value, not the loop index i, and
					// CanUseAttack indexes attackSets with that value.
					attackParam.attackIndex = IndexOfCustom(attackSet.attacks, attack);
					attackParam.attackSetIndex = (int)attackSet.type;
					bestRangeBonus = attack.rangeBonus;
					chosenAttack = attack;
				}
			}
		}
		int playersCount = controller.GetplayersCount();
		float distToClosest = float.MaxValue;
		bool facingPlayer = false;
		if (playersCount > 0)
		{
			// Facing is judged from the closest player's position; a zero x offset counts as
			// facing right.
			Vector3 closestPlayerPosition = controller.GetClosestPlayerPosition(controller.GetPosition());
			Vector3 toPlayer = closestPlayerPosition - controller.GetPosition();
			distToClosest = toPlayer.magnitude;
			facingPlayer = Mathf.Sign(toPlayer.x) == controller.GetSpriteDirection();
		}
		// Without a chosen attack, or when facing away while direction is required, control goes
		// to the else branch.
		if (attackParam.attackIndex != -1 && (facingPlayer || !directionNeeded))
		{
			// nextAttackInstant clears the cooldown once and is then consumed.
			if (controller.FightE.nextAttackInstant)
			{
				attackWaitTime = 0f;
				controller.FightE.nextAttackInstant = false;
			}
			if (attackWaitTime <= 0f)
			{
				if (controller.FightE.canAttackInTheAir || controller.IsGrounded)
				{
					attackWaitTime = UnityEngine.Random.Range(controller.enemyFight.minAttackCooldown, controller.enemyFight.maxAttackCooldown);
					if (playersCount > 0)
					{
						// Loop and charge attacks get the first chance. Only if neither fires does
						// the chosen attack count as used and run; chosenAttack and attackIndex
						// are always set together.
						if (!ChooseSpecificAttack(controller, distToClosest))
						{
							if (chosenAttack != null)
							{
								chosenAttack.AttackUsed();
							}
							// A non-empty overrideStateToGo sends the machine to that state
							// instead of attackStateName.
							controller.stateMachine.TransitionTo((chosenAttack.overrideStateToGo != string.Empty) ? chosenAttack.overrideStateToGo : attackStateName, attackParam);
						}
						return true;
					}
					return false;
				}
			}
			// Also reached when the cooldown has expired but the air check failed, so the timer
			// keeps dropping below zero.
			attackWaitTime -= Time.fixedDeltaTime;
		}
		else
		{
			// With no regular attack, loop or charge can still fire. Otherwise the cooldown
			// restarts from overrideTime, where -1 means none given, or from a random value, so
			// waiting restarts whenever nothing is in reach.
			if (AtLeastOneSpecificAttack(controller, distToClosest))
			{
				ChooseSpecificAttack(controller, distToClosest);
				return true;
			}
			attackWaitTime = ((overrideTime != -1f) ? overrideTime : UnityEngine.Random.Range(controller.enemyFight.minAttackCooldown, controller.enemyFight.maxAttackCooldown));
		}
		return false;
	}

	/// <summary>
	/// Returns the position of the first entry equal to toCompare by ==, or -1 when absent.
	/// </summary>
	public static int IndexOfCustom(EnemyAttack[] me, EnemyAttack toCompare)
	{
		int result = -1;
		EnemyAttack target = toCompare;
		int index = 0;
		for (int i = 0; i < me.Length; i++)
		{
			if (me[i] == target)
			{
				result = index;
				break;
			}
			index++;
		}
		return result;
	}

	/// <summary>
	/// The roll spans 0 to the count of enabled special attacks. Loop fires below loopAttackChance
	/// within loopAttackRange, and charge fires below loop + charge chance within
	/// chargeAttackRange. Example: both chances 0.5 give a roll up to 2, so 0.3 picks loop, 0.8
	/// picks charge and 1.5 picks neither.
	/// </summary>
	public static bool ChooseSpecificAttack(AI2DController controller, float distToClosest)
	{
		int specificCount = SpecificAttackThatCanHappenCount(controller);
		float roll = UnityEngine.Random.value * (float)specificCount;
		if (roll < controller.FightE.loopAttackChance && distToClosest < controller.FightE.loopAttackRange)
		{
			controller.stateMachine.TransitionTo("LoopAttack");
			return true;
		}
		if (roll < controller.FightE.loopAttackChance + controller.FightE.chargeAttackChance && distToClosest < controller.FightE.chargeAttackRange)
		{
			controller.stateMachine.TransitionTo("Charge");
			return true;
		}
		return false;
	}

	/// <summary>
	/// Counts 0, 1 or 2. With 0 the roll in ChooseSpecificAttack is 0, and 0 &lt; 0 fails, so
	/// nothing fires.
	/// </summary>
	public static int SpecificAttackThatCanHappenCount(Custom2DController controller)
	{
		int count = 0;
		if (controller.FightE.loopAttackChance > 0f)
		{
			count++;
		}
		if (controller.FightE.chargeAttackChance > 0f)
		{
			count++;
		}
		return count;
	}

	/// <summary>
	/// True when either special attack has positive chance and the player is inside its range.
	/// ChooseSpecificAttack's roll can still pick neither.
	/// </summary>
	public static bool AtLeastOneSpecificAttack(Custom2DController controller, float distToClosest)
	{
		return (distToClosest < controller.FightE.loopAttackRange && controller.FightE.loopAttackChance > 0f) || (distToClosest < controller.FightE.chargeAttackRange && controller.FightE.chargeAttackChance > 0f);
	}

	public static bool AttackClosestPlayer(AI2DController controller, AttackStateParam param)
	{
		return false;
	}

	/// <summary>
	/// Unlike CanUseAttack, this mutates state: it consumes nextAttackInstant and counts down
	/// FightE.attackWaitTime. The countdown also runs while airborne. The final result depends only
	/// on whether any player exists.
	/// </summary>
	public static bool CanAttack(AI2DController controller)
	{
		if (controller.enemyFight.minAttackCooldown < 0f || controller.enemyFight.maxAttackCooldown < 0f || !controller.FightE.CanChooseToAttack)
		{
			return false;
		}
		if (controller.FightE.nextAttackInstant)
		{
			controller.FightE.attackWaitTime = 0f;
			controller.FightE.nextAttackInstant = false;
		}
		if ((!controller.FightE.canAttackInTheAir && !controller.IsGrounded) || controller.FightE.attackWaitTime > 0f)
		{
			controller.FightE.attackWaitTime -= Time.fixedDeltaTime;
			return false;
		}
		List<Custom2DController> playersList = null;
		controller.GetplayersList(ref playersList);
		return playersList.Count > 0;
	}

	/// <summary>
	/// Read-only: nextAttackInstant only bypasses the cooldown here and is not consumed. The
	/// indices are checked against the upper bounds only, and then the stored attack is
	/// range-tested with reuse allowed.
	/// </summary>
	public static bool CanUseAttack(AI2DController controller, AttackStateParam attackParam)
	{
		if (controller.enemyFight.minAttackCooldown < 0f || controller.enemyFight.maxAttackCooldown < 0f || !controller.FightE.CanChooseToAttack)
		{
			return false;
		}
		if (!controller.FightE.canAttackInTheAir && !controller.IsGrounded)
		{
			return false;
		}
		if (controller.FightE.attackWaitTime > 0f && !controller.FightE.nextAttackInstant)
		{
			return false;
		}
		EnemyAttacksSet[] attackSets = controller.FightE.attackSets;
		if (attackParam.attackSetIndex >= attackSets.Length)
		{
			return false;
		}
		EnemyAttacksSet attackSet = attackSets[attackParam.attackSetIndex];
		if (attackParam.attackIndex >= attackSet.attacks.Length)
		{
			return false;
		}
		EnemyAttack atk = attackSet.attacks[attackParam.attackIndex];
		return CheckAttackValidity(atk, controller, true);
	}

	/// <summary>
	/// With only one attack in total it may always repeat. The reach formula matches
	/// AttackPlayerCheck, and facing is always required.
	/// </summary>
	private static bool CheckAttackValidity(EnemyAttack atk, AI2DController controller, bool canReuseAttack = false)
	{
		EnemySizeCategory enemySizeCategory = controller.enemyFight.GetEnemySizeCategory();
		bool onlyOneAttack = controller.FightE.attackSets.Length == 1 && controller.FightE.attackSets[0].attacks.Length == 1;
		if (!canReuseAttack && !onlyOneAttack && atk == controller.Fight.CurrentAttack)
		{
			return false;
		}
		float range = controller.FightE.attackRangeFactor * (enemySizeCategory.rangeX + atk.rangeBonus + enemySizeCategory.randomXMaxChange + enemySizeCategory.offsetRecalibration);
		float rangeY = controller.FightE.maxYRange + atk.rangeYBonus;
		List<Custom2DController> playersList = null;
		controller.GetplayersList(ref playersList);
		return IsClosestPlayerCloseEnoughToAttack(controller, range, rangeY, true, playersList);
	}

	/// <summary>
	/// Here the attack set must match the nearest player's side, not the sprite facing.
	/// NormalMovement takes a player on the right and OtherSide a player on the left, swapped while
	/// walking on the roof. Reach is scaled by 1.5, and ties use the total chance over all attacks.
	/// </summary>
	public static bool AttackPlayerCheckNeedDirection(AI2DController controller, EnemySizeCategory sizeCategory, ref float attackWaitTime, ref float direction)
	{
		if (controller.IsJumping || !controller.GetIsGrounded() || controller.enemyFight.minAttackCooldown < 0f || controller.enemyFight.maxAttackCooldown < 0f || !controller.FightE.CanChooseToAttack)
		{
			return false;
		}
		float bestRangeBonus = float.MaxValue;
		EnemyAttack chosenAttack = null;
		AttackStateParam attackParam;
		attackParam.attackIndex = -1;
		attackParam.attackSetIndex = -1;
		attackParam.randomChoose = true;
		bool walkOnRoof = controller.WalkOnRoof();
		float totalChanceToHappen = GetTotalChanceToHappen(controller);
		for (int i = 0; i < controller.FightE.attackSets.Length; i++)
		{
			for (int j = 0; j < controller.FightE.attackSets[i].attacks.Length; j++)
			{
				// direction is rewritten by every range test, including attacks that then fail, so
				// the set-side comparison uses the nearest player's side.
				if ((controller.FightE.attackSets[i].attacks[j].CanBeUsed() && IsClosestPlayerCloseEnoughToAttackNeedDirection(controller, 1.5f * controller.FightE.attackRangeFactor * (sizeCategory.rangeX + controller.FightE.attackSets[i].attacks[j].rangeBonus + sizeCategory.randomXMaxChange + sizeCategory.offsetRecalibration), ref direction, controller.FightE.maxYRange + controller.FightE.attackSets[i].attacks[j].rangeYBonus)) && ((!walkOnRoof && controller.FightE.attackSets[i].type == EnemyAttackSetType.NormalMovement && direction == 1f) || (!walkOnRoof && controller.FightE.attackSets[i].type == EnemyAttackSetType.OtherSide && direction == -1f) || (walkOnRoof && controller.FightE.attackSets[i].type == EnemyAttackSetType.NormalMovement && direction == -1f) || (walkOnRoof && controller.FightE.attackSets[i].type == EnemyAttackSetType.OtherSide && direction == 1f)) && controller.FightE.attackSets[i].attacks[j].rangeBonus <= bestRangeBonus && (controller.FightE.attackSets[i].attacks[j].rangeBonus != bestRangeBonus || UnityEngine.Random.value < controller.FightE.attackSets[i].attacks[j].chanceToHappenRatio / totalChanceToHappen))
				{
					attackParam.attackIndex = Array.IndexOf(controller.FightE.attackSets[i].attacks, controller.FightE.attackSets[i].attacks[j]);
					attackParam.attackSetIndex = (int)controller.FightE.attackSets[i].type;
					bestRangeBonus = controller.FightE.attackSets[i].attacks[j].rangeBonus;
					chosenAttack = controller.FightE.attackSets[i].attacks[j];
				}
			}
		}
		List<Custom2DController> playersList = null;
		controller.GetplayersList(ref playersList);
		Vector3 position = controller.transform.position;
		float distToClosest = float.MaxValue;
		if (playersList != null && playersList.Count > 0)
		{
			// Real distance, compared against the same ranges that AttackPlayerCheck uses.
			distToClosest = (TordeLinGeometry.GetClosestController(playersList, position).GetPosition() - controller.GetPosition()).magnitude;
		}
		if (attackParam.attackIndex != -1)
		{
			if (controller.FightE.nextAttackInstant)
			{
				attackWaitTime = 0f;
				controller.FightE.nextAttackInstant = false;
			}
			if (attackWaitTime <= 0f)
			{
				if (controller.FightE.canAttackInTheAir || controller.IsGrounded)
				{
					attackWaitTime = UnityEngine.Random.Range(controller.enemyFight.minAttackCooldown, controller.enemyFight.maxAttackCooldown);
					if (playersList.Count > 0)
					{
						if (!ChooseSpecificAttack(controller, distToClosest))
						{
							if (chosenAttack != null)
							{
								chosenAttack.AttackUsed();
							}
							// Always enters "Attack"; overrideStateToGo is not consulted here.
							controller.stateMachine.TransitionTo("Attack", attackParam);
						}
						return true;
					}
					return false;
				}
			}
			attackWaitTime -= Time.fixedDeltaTime;
		}
		else
		{
			if (AtLeastOneSpecificAttack(controller, distToClosest))
			{
				ChooseSpecificAttack(controller, distToClosest);
				return true;
			}
			attackWaitTime = UnityEngine.Random.Range(controller.enemyFight.minAttackCooldown, controller.enemyFight.maxAttackCooldown);
		}
		return false;
	}

	[Obsolete]
	public static bool DistanceAttackPlayerCheck(AI2DController controller, EnemySizeCategory sizeCategory, ref float attackWaitTime)
	{
		if (controller.enemyFight.minAttackCooldown < 0f || controller.enemyFight.maxAttackCooldown < 0f || !controller.FightE.CanChooseToAttack)
		{
			return false;
		}
		if (IsClosestPlayerCloseEnoughToAttack(controller, 1.2f * controller.FightE.attackRangeFactor * (sizeCategory.rangeX + sizeCategory.randomXMaxChange + sizeCategory.offsetRecalibration), controller.FightE.maxYRange))
		{
			if (attackWaitTime <= 0f)
			{
				attackWaitTime = UnityEngine.Random.Range(controller.enemyFight.minAttackCooldown, controller.enemyFight.maxAttackCooldown);
				List<Custom2DController> playersList = null;
				controller.GetplayersList(ref playersList);
				// The state receives the first player's GameObject instead of an AttackStateParam.
				controller.stateMachine.TransitionTo("Attack", playersList[0].gameObject);
				return true;
			}
			attackWaitTime -= Time.fixedDeltaTime;
		}
		else
		{
			attackWaitTime = UnityEngine.Random.Range(controller.enemyFight.minAttackCooldown, controller.enemyFight.maxAttackCooldown);
		}
		return false;
	}

	/// <summary>
	/// Requires the ground and facing. Reach is 1.2× the base reach with no per-attack bonus. Out
	/// of range, the timer is left as it was rather than reset.
	/// </summary>
	public static bool CustomAttackPlayerCheck(AI2DController controller, EnemySizeCategory sizeCategory, ref float attackWaitTime, AttackStateParam parameters, string state)
	{
		if (!controller.GetIsGrounded() || controller.enemyFight.minAttackCooldown < 0f || controller.enemyFight.maxAttackCooldown < 0f || !controller.FightE.CanChooseToAttack)
		{
			return false;
		}
		List<Custom2DController> playersList = null;
		controller.GetplayersList(ref playersList);
		if (IsClosestPlayerCloseEnoughToAttack(controller, 1.2f * controller.FightE.attackRangeFactor * (sizeCategory.rangeX + sizeCategory.randomXMaxChange + sizeCategory.offsetRecalibration), controller.FightE.maxYRange, true, playersList))
		{
			if (attackWaitTime <= 0f)
			{
				attackWaitTime = UnityEngine.Random.Range(controller.enemyFight.minAttackCooldown, controller.enemyFight.maxAttackCooldown);
				controller.stateMachine.TransitionTo(state, parameters);
				return true;
			}
			attackWaitTime -= Time.fixedDeltaTime;
		}
		return false;
	}

	/// <summary>
	/// No range or player check: it fires on any grounded call once the cooldown is spent and
	/// otherwise counts down one fixed step.
	/// </summary>
	public static bool OmnipotentAttackPlayerCheck(AI2DController controller, ref float attackWaitTime, AttackStateParam parameters, string state)
	{
		if (!controller.GetIsGrounded() || controller.enemyFight.minAttackCooldown < 0f || controller.enemyFight.maxAttackCooldown < 0f || !controller.FightE.CanChooseToAttack)
		{
			return false;
		}
		if (attackWaitTime <= 0f)
		{
			attackWaitTime = UnityEngine.Random.Range(controller.enemyFight.minAttackCooldown, controller.enemyFight.maxAttackCooldown);
			controller.stateMachine.TransitionTo(state, parameters);
			return true;
		}
		attackWaitTime -= Time.fixedDeltaTime;
		return false;
	}

	/// <summary>
	/// Same timing rule as the overload above, but it passes an arbitrary object to the state and
	/// returns nothing.
	/// </summary>
	public static void OmnipotentAttackPlayerCheck(AI2DController controller, ref float attackWaitTime, string stateMachine, object param = null)
	{
		if (!controller.GetIsGrounded() || controller.enemyFight.minAttackCooldown < 0f || controller.enemyFight.maxAttackCooldown < 0f || !controller.FightE.CanChooseToAttack)
		{
			return;
		}
		if (attackWaitTime <= 0f)
		{
			attackWaitTime = UnityEngine.Random.Range(controller.enemyFight.minAttackCooldown, controller.enemyFight.maxAttackCooldown);
			controller.stateMachine.TransitionTo(stateMachine, param);
		}
		else
		{
			attackWaitTime -= Time.fixedDeltaTime;
		}
	}

	[Obsolete]
	public static bool FlyingAttackPlayerCheck(AI2DController controller, EnemySizeCategory sizeCategory, ref float attackWaitTime, float minXDistToAttack = -1f)
	{
		return false;
	}
}

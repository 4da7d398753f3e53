/*
 * Drives a ground enemy that waits near players without crowding them or other enemies, as one
 * state of a state machine. Each physics tick FixedUpdateState does several things in turn: it
 * leaves for NormalMovement when no visible player generates fight zones, tries attacks and
 * special behaviours, and leaves for FightGoNearPlayer once an enabled fight zone exists.
 * Otherwise it picks a move target in one of three ways: away from a player who is too close,
 * toward a free slot beside a player when no enemy stands in between, or away from a neighbouring
 * enemy. UpdateState records which side last had a wall, and that record narrows the slots
 * GetAllPosiblePositions offers. Enemies in this state ask one another through ReceiveMessage
 * whether they are already stepping away.
 */
using System;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using Magic.StateMachine;
using Magic.Helpers;
using UnityEngine;
using Random = UnityEngine.Random;

[Serializable]
public class EnemyGroundKeepDistanceFromOthersState : State
{
	private AI2DController controller;

	private List<Custom2DController> playersList;

	public bool canAttack = true;

	private EnemyFight fight;

	private EnemySizeCategory sizeCategory;

	/// <summary>
	/// Per-entry value taken from the fight component in Enter and passed to GetBestFightZone on
	/// every evaluated tick.
	/// </summary>
	private float randomXValue;

	private bool randomChoose;

	/// <summary>
	/// Set only while this tick chose to step away from a close enemy; other enemies read it
	/// through ReceiveMessage.
	/// </summary>
	private bool isMovingFromCloseEnemies;

	/// <summary>
	/// Reused buffer of candidate x positions, cleared before each fill so no allocation happens
	/// per tick.
	/// </summary>
	private List<float> possibleTargets = new List<float>();

	/// <summary>
	/// -1 after a wall at left, 1 after a wall at right, 0 when cleared. It persists across ticks
	/// and Enter, and is cleared only when the enemy steps away toward that side or is already
	/// within offsetRecalibration of its chosen slot.
	/// </summary>
	private int hadWallAt;

	private FightZone bestFightZone;

	public string soundToPlayOnEnter;

	public string soundToPlayOnEXit;

	/// <summary>
	/// Remaining delay before the next full evaluation; counted down with fixedDeltaTime.
	/// </summary>
	private float waitTime;

	private const float OFFSET_MULTIPLIER_GO_TOWARDS_PLAYER = 1f;

	private const float OFFSET_MULTIPLIER_GO_FARFROM_PLAYER = 2f;

	private const float OFFSET_MULTIPLIER_NOGO_ZONE = 3f;

	private const float OFFSET_MULTIPLIER_CENTEROFPLAYERS = 5f;

	private const float NOBODY_TOWARDS_PLAYER_DIST_RATIO = 5f;

	private const float maxWaitingTime = 0.1f;

	private const string JUMPHIT = "JumpHit";

	private const string UTURN = "Uturn";

	private const string Hit = "Hit";

	/// <summary>
	/// Caches the controller, fight component and size category before the first Enter.
	/// </summary>
	public override void Init()
	{
		this.controller = this.StateMachine.controllerAI;
		this.fight = this.controller.enemyFight;
		this.sizeCategory = this.fight.GetEnemySizeCategory();
		base.Init();
	}

	public override void Enter()
	{
		// The fight component and size category are read again on every entry, so each visit uses
		// their current values.
		this.fight = this.controller.enemyFight;
		this.sizeCategory = this.fight.GetEnemySizeCategory();
		this.randomXValue = this.fight.GetRandomXValue();
		this.controller.Animator.SetFloat("WaitingInCombatLine", 0f);
		this.controller.SetAlwaysFace(true);
		this.bestFightZone = null;
		if (this.soundToPlayOnEnter != string.Empty && this.controller.AnimationEventHandler.eventSound)
		{
			MasterAudio.FireCustomEvent(this.soundToPlayOnEnter, this.controller.AnimationEventHandler.eventSound.gameObject, "Event from Statemachine, state EnemyGroundKeepDistanceFromOthersState");
		}
		base.Enter();
	}

	public override void UpdateState()
	{
		// Left is tested first, so when walls touch both sides the record is -1.
		if (this.controller.GetWallAtLeft())
		{
			this.hadWallAt = -1;
		}
		else if (this.controller.GetWallAtRight())
		{
			this.hadWallAt = 1;
		}
		base.UpdateState();
	}

	public override void FixedUpdateState()
	{
		bool noPlayerToFight = true;
		// One visible player that generates fight zones is enough to stay; with an empty list the
		// state leaves at once.
		for (int i = 0; i < EnemiesManager.MyInstance.playersList.Count; i++)
		{
			if (!EnemiesManager.MyInstance.playersList[i].Invisible && EnemiesManager.MyInstance.playersList[i].GenerateFightZones)
			{
				noPlayerToFight = false;
				break;
			}
		}
		if (noPlayerToFight)
		{
			this.StateMachine.TransitionTo("NormalMovement", null, false);
			return;
		}
		// Between evaluations the tick returns early, so the target, facing and animator values
		// from the last evaluation stay in force.
		if (this.waitTime > 0f)
		{
			this.waitTime -= Time.fixedDeltaTime;
			return;
		}
		// A random delay between 0 and 0.1 s staggers the evaluations of enemies that share this
		// state.
		this.waitTime = Random.Range(0f, maxWaitingTime);
		// Enemies that may attack during a hit animation run their attack checks here, before the
		// Hit-tag early return; the others run them further down, only when no Hit-tagged state is
		// active.
		if (this.controller.FightE.canAttackWhileInHitAnim && !this.controller.IsAnimatorStateWithNameActive("JumpHit") && this.canAttack && !this.controller.IsAnimatorStateWithTagActive("Uturn"))
		{
			if (VisibilityUtility.AttackPlayerCheck(this.controller, this.sizeCategory, ref this.controller.FightE.attackWaitTime, "Attack", false, null, -1f, true))
			{
				return;
			}
			if (this.controller.FightE.specialBehaviors.CheckGoToSpecialBehavior(this.controller, this.sizeCategory, Time.fixedDeltaTime))
			{
				return;
			}
		}
		if (this.controller.IsAnimatorStateWithTagActive("Hit"))
		{
			return;
		}
		if (!this.controller.FightE.canAttackWhileInHitAnim && this.canAttack && !this.controller.IsAnimatorStateWithTagActive("Uturn"))
		{
			if (VisibilityUtility.AttackPlayerCheck(this.controller, this.sizeCategory, ref this.controller.FightE.attackWaitTime, "Attack", false, null, -1f, true))
			{
				return;
			}
			if (this.controller.FightE.specialBehaviors.CheckGoToSpecialBehavior(this.controller, this.sizeCategory, Time.fixedDeltaTime))
			{
				return;
			}
		}
		if (!this.controller || !this.fight)
		{
			base.FixedUpdateState();
			return;
		}
		Vector3 position = this.controller.transform.position;
		// An enabled zone means a free place to fight exists, so this state hands over to
		// approaching the player.
		this.bestFightZone = VisibilityUtility.GetBestFightZone(this.controller, this.fight, this.sizeCategory, this.randomXValue);
		if (this.bestFightZone != null && this.bestFightZone.enabled)
		{
			this.StateMachine.TransitionTo("FightGoNearPlayer", null, false);
			return;
		}
		bool needToMove = false;
		float ratio = 1f;
		int sign = -1;
		float directionValue = 0f;
		// Distance used when stepping away; it is replaced with offsetFromEachOtherInWaitingZone
		// when the step is away from another enemy.
		float waitingOffset = this.sizeCategory.offsetFromPlayerInWaitingZone;
		// Refreshes playersList, which CheckBetweenTwoPlayers and GetAllPosiblePositions read
		// later in this same tick.
		this.controller.GetplayersList(ref this.playersList);
		Custom2DController closestController = VelveTec.TordeLinGeometry.GetClosestController(this.playersList, position);
		bool hasClosestPlayer = this.playersList.Count > 0 && closestController;
		Vector2 moveTarget = Vector2.zero;
		Vector2 offsetOrigin = Vector2.zero;
		float distanceToClosestPlayer = 0f;
		this.isMovingFromCloseEnemies = false;
		if (hasClosestPlayer)
		{
			offsetOrigin = closestController.transform.position;
			directionValue = offsetOrigin.x - position.x;
			distanceToClosestPlayer = (offsetOrigin - (Vector2)position).magnitude;
		}
		// Too close to the nearest player: move to the nearest valid slot and overshoot it.
		// Candidates are filtered against offsetOrigin, which is still the player position here.
		if (hasClosestPlayer && distanceToClosestPlayer < this.sizeCategory.offsetFromPlayerInWaitingZone)
		{
			this.possibleTargets.Clear();
			this.GetAllPosiblePositions(position, offsetOrigin, this.possibleTargets);
			int minIndexDistanceFrom = MagicGeometry.GetMinIndexDistanceFrom(this.possibleTargets, position.x);
			if (minIndexDistanceFrom != -1)
			{
				offsetOrigin = position;
				// Pushes the slot 2 × offsetRecalibration further along the direction of travel.
				// For example, with position 0, slot 3 and offsetRecalibration 0.5, value is 4; at
				// ratio 1.5 the target becomes x = 6.
				float value = this.possibleTargets[minIndexDistanceFrom] + Mathf.Sign(this.possibleTargets[minIndexDistanceFrom] - offsetOrigin.x) * OFFSET_MULTIPLIER_GO_FARFROM_PLAYER * this.sizeCategory.offsetRecalibration;
				sign = (int)Mathf.Sign(value - position.x);
				directionValue = value - offsetOrigin.x;
				ratio = 1.5f;
				moveTarget = new Vector3(offsetOrigin.x + ratio * directionValue, position.y, position.z);
				needToMove = true;
				// Forgets the remembered wall once the move heads toward that side or the enemy
				// already stands within offsetRecalibration of the slot.
				if (this.hadWallAt != 0 && (sign == this.hadWallAt || Mathf.Abs(this.possibleTargets[minIndexDistanceFrom] - position.x) < this.sizeCategory.offsetRecalibration))
				{
					this.hadWallAt = 0;
				}
			}
		}
		else if (!this.randomChoose)
		{
			// The enemy approaches only when it is facing the player, no enemy is close ahead of
			// it and it is on the ground; otherwise it checks spacing from the nearest enemy.
			if (hasClosestPlayer && this.ThereIsNobodyTowardNearestPlayer(closestController) && this.controller.IsGrounded)
			{
				this.GoTowardPlayer(position, ref needToMove, ref ratio, ref sign, ref directionValue, ref moveTarget, ref offsetOrigin);
			}
			else
			{
				Transform closestEnemy = VisibilityUtility.GetClosestEnemy(this.fight.GetAllEnemies(), this.controller.transform, true);
				bool closestEnemyIsMovingAway = false;
				if (closestEnemy)
				{
					Custom2DController closestEnemyController = closestEnemy.GetComponent<Custom2DController>();
					if (closestEnemyController)
					{
						// The flag stays false unless the other enemy's state writes it. If that
						// enemy is already stepping away, this one holds its place, so at most one
						// of the pair moves on this check.
						closestEnemyController.stateMachine.SendMessageToStateMachineRef(EnemyStateMachineMessage.KeepDistanceFromOthersState_IsMovingFromCloseEnemies, ref closestEnemyIsMovingAway);
					}
					if (!closestEnemyIsMovingAway)
					{
						float stepAwayRatio = 1.5f;
						float offsetToClosestEnemy = closestEnemy.position.x - position.x;
						// Steps away only when the neighbour is nearer than
						// offsetFromEachOtherInWaitingZone and this enemy is not already centred
						// between two adjacent players.
						if (Mathf.Abs(offsetToClosestEnemy) < this.sizeCategory.offsetFromEachOtherInWaitingZone && !this.CheckBetweenTwoPlayers())
						{
							waitingOffset = this.sizeCategory.offsetFromEachOtherInWaitingZone;
							offsetOrigin = position;
							if (hasClosestPlayer)
							{
								// With a player present the step goes away from that player rather
								// than away from the enemy.
								sign = -(int)Mathf.Sign(closestController.transform.position.x - position.x);
							}
							else
							{
								sign = -(int)Mathf.Sign(offsetToClosestEnemy);
							}
							ratio = stepAwayRatio;
							// For example, with sign = -1, offsetFromEachOther = 2 and ratio 1.5,
							// the target is position.x - 3.
							moveTarget = (float)sign * waitingOffset * Vector2.right * ratio + offsetOrigin;
							this.isMovingFromCloseEnemies = true;
							needToMove = true;
						}
					}
				}
			}
		}
		// The same wall test that filters candidate slots also cancels any chosen move. It also
		// runs when no branch set moveTarget, in which case needToMove is already false.
		if (this.controller.IsTargetSameSideOfWall(moveTarget.x))
		{
			needToMove = false;
		}
		if (needToMove)
		{
			this.controller.CanChooseToMove = true;
			this.controller.SetTarget(moveTarget);
		}
		else
		{
			// While idle, the enemy may jump with probability randomlyJumpRatioWhenWaiting on each
			// evaluated tick, but only on the ground and when not already jumping.
			if (this.controller.randomlyJumpRatioWhenWaiting > 0f && Random.Range(0f, 1f) < this.controller.randomlyJumpRatioWhenWaiting && this.controller.IsGrounded && !this.controller.IsJumping)
			{
				this.controller.PerformJump(0, 0, default(Quaternion), false);
			}
			this.controller.ResetTarget();
			// Using the own position as the target makes the facing step below turn toward the
			// nearest player.
			moveTarget = position;
		}
		// The waiting flag and its variant index (0, 1 or 2) are chosen only while the flag is 0.
		// Once set to 1 they stay until Enter or Exit writes 0 again.
		if (this.controller.Animator.GetFloat("WaitingInCombatLine") == 0f)
		{
			this.controller.Animator.SetFloat("WaitingInCombatLine", needToMove ? 0f : 1f);
			this.controller.Animator.SetFloat("WaitingInCombatLineIndex", (float)Random.Range(0, 3));
		}
		Vector2 toMoveTarget = moveTarget - (Vector2)this.controller.GetPosition();
		// Beyond 1.75 × distanceWhenStartSlowing the enemy faces where it is walking. Closer than
		// that, or when idle, it faces the nearest player, if there is one.
		Vector2 target = (toMoveTarget.magnitude > this.sizeCategory.distanceWhenStartSlowing * 1.75f && moveTarget != (Vector2)this.controller.transform.position) ? moveTarget : (hasClosestPlayer ? (Vector2)closestController.transform.position : moveTarget);
		this.controller.SetFaceTarget(target);
		base.FixedUpdateState();
	}

	/// <summary>
	/// Returns true when this enemy stands strictly between two players with no other player
	/// between them, within 5 × offsetRecalibration of their midpoint. For example, with players at
	/// x 0 and 10, offsetRecalibration 1 and the enemy at 6, the midpoint is 5 and the distance is
	/// 1, so the result is true.
	/// </summary>
	private bool CheckBetweenTwoPlayers()
	{
		bool result = false;
		if (this.playersList.Count > 1)
		{
			using (List<Custom2DController>.Enumerator firstEnumerator = this.playersList.GetEnumerator())
			{
				while (firstEnumerator.MoveNext())
				{
					Custom2DController toChek1 = firstEnumerator.Current;
					bool foundPair = false;
					using (List<Custom2DController>.Enumerator secondEnumerator = this.playersList.GetEnumerator())
					{
						while (secondEnumerator.MoveNext())
						{
							Custom2DController toChek2 = secondEnumerator.Current;
							if (!(toChek1 == toChek2))
							{
								if ((this.controller.transform.position.x < toChek1.transform.position.x && this.controller.transform.position.x > toChek2.transform.position.x) || (this.controller.transform.position.x > toChek1.transform.position.x && this.controller.transform.position.x < toChek2.transform.position.x))
								{
									bool nobodyBetween = true;
									using (List<Custom2DController>.Enumerator thirdEnumerator = this.playersList.GetEnumerator())
									{
										while (thirdEnumerator.MoveNext())
										{
											Custom2DController other = thirdEnumerator.Current;
											// The strict inequalities exclude toChek2 itself, so
											// only a third player lying between the two counts.
											if (!(other == toChek1) && !(toChek1 == toChek2) && ((other.transform.position.x < toChek1.transform.position.x && other.transform.position.x > toChek2.transform.position.x) || (other.transform.position.x > toChek1.transform.position.x && other.transform.position.x < toChek2.transform.position.x)))
											{
												nobodyBetween = false;
												break;
											}
										}
									}
									if (nobodyBetween)
									{
										float midpointX = (toChek1.transform.position.x + toChek2.transform.position.x) * 0.5f;
										if (Mathf.Abs(this.controller.transform.position.x - midpointX) < OFFSET_MULTIPLIER_CENTEROFPLAYERS * this.sizeCategory.offsetRecalibration)
										{
											result = true;
											foundPair = true;
											break;
										}
									}
								}
							}
						}
					}
					if (foundPair)
					{
						break;
					}
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Moves toward the nearest valid slot beside a player. The incoming offsetOrigin is the
	/// nearest player's position; it is used to filter the slots and to push the chosen slot one
	/// offsetRecalibration further from that player before being replaced by myPos. For example,
	/// with player x 10, slot 7 and offsetRecalibration 0.5, the target is x 6.5. No outputs change
	/// when no slot survives.
	/// </summary>
	private void GoTowardPlayer(Vector3 myPos, ref bool needToMove, ref float ratio, ref int sign, ref float directionValue, ref Vector2 target, ref Vector2 offsetOrigin)
	{
		this.possibleTargets.Clear();
		this.GetAllPosiblePositions(myPos, offsetOrigin, this.possibleTargets);
		int minIndexDistanceFrom = MagicGeometry.GetMinIndexDistanceFrom(this.possibleTargets, myPos.x);
		if (minIndexDistanceFrom != -1)
		{
			float value = this.possibleTargets[minIndexDistanceFrom] + Mathf.Sign(this.possibleTargets[minIndexDistanceFrom] - offsetOrigin.x) * OFFSET_MULTIPLIER_GO_TOWARDS_PLAYER * this.sizeCategory.offsetRecalibration;
			offsetOrigin = myPos;
			sign = (int)Mathf.Sign(value - myPos.x);
			directionValue = value - offsetOrigin.x;
			ratio = 1f;
			target = new Vector3(offsetOrigin.x + ratio * directionValue, myPos.y, myPos.z);
			needToMove = true;
		}
	}

	/// <summary>
	/// Adds two slots per player, at root bone x ± (offsetFromPlayerInWaitingZone + 2 ×
	/// offsetRecalibration). It drops slots failing the wall test or lying on the remembered wall
	/// side of offsetOrigin. It then drops slots that fall inside another player's no-go zone or
	/// beyond maxDistanceVisibility from myPos.
	/// </summary>
	private void GetAllPosiblePositions(Vector3 myPos, Vector2 offsetOrigin, List<float> possibleTarget)
	{
		for (int i = 0; i < this.playersList.Count; i++)
		{
			possibleTarget.Add(this.playersList[i].GetRootBonePosition().x - this.sizeCategory.offsetFromPlayerInWaitingZone - 2f * this.sizeCategory.offsetRecalibration);
			possibleTarget.Add(this.playersList[i].GetRootBonePosition().x + this.sizeCategory.offsetFromPlayerInWaitingZone + 2f * this.sizeCategory.offsetRecalibration);
		}
		for (int j = 0; j < possibleTarget.Count; j++)
		{
			if (this.controller.IsTargetSameSideOfWall(possibleTarget[j]) || (this.hadWallAt != 0 && this.hadWallAt == (int)Mathf.Sign(possibleTarget[j] - offsetOrigin.x)))
			{
				possibleTarget.RemoveAt(j);
				// Steps the index back after RemoveAt so the element that moved into slot j is
				// examined too.
				j--;
			}
			else
			{
				for (int k = 0; k < this.playersList.Count; k++)
				{
					// A slot is not tested against the player it belongs to; the exact float match
					// works because both sides compute the same expression.
					if (possibleTarget[j] != this.playersList[k].GetRootBonePosition().x - this.sizeCategory.offsetFromPlayerInWaitingZone - 2f * this.sizeCategory.offsetRecalibration && possibleTarget[j] != this.playersList[k].GetRootBonePosition().x + this.sizeCategory.offsetFromPlayerInWaitingZone + 2f * this.sizeCategory.offsetRecalibration)
					{
						// For example, with offsetFromPlayerInWaitingZone 2 and
						// offsetRecalibration 0.5, a slot must lie at least 7 from every other
						// player's root bone, yet within maxDistanceVisibility of the enemy.
						if (possibleTarget[j] <= this.playersList[k].GetRootBonePosition().x - OFFSET_MULTIPLIER_NOGO_ZONE * this.sizeCategory.offsetFromPlayerInWaitingZone - 2f * this.sizeCategory.offsetRecalibration || possibleTarget[j] >= this.playersList[k].GetRootBonePosition().x + OFFSET_MULTIPLIER_NOGO_ZONE * this.sizeCategory.offsetFromPlayerInWaitingZone + 2f * this.sizeCategory.offsetRecalibration)
						{
							if (Mathf.Abs(possibleTarget[j] - myPos.x) <= this.controller.maxDistanceVisibility)
							{
								// This continues the inner loop, so the slot must pass this test
								// for every other player; one failure removes it and breaks out.
								continue;
							}
						}
						possibleTarget.RemoveAt(j);
						j--;
						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// Returns false when the sprite does not face the player. Otherwise it is true unless another
	/// enemy lies on the player's side within 5 × offsetFromEachOtherInWaitingZone; an enemy at
	/// exactly the same x, such as itself, is ignored.
	/// </summary>
	private bool ThereIsNobodyTowardNearestPlayer(Custom2DController player)
	{
		float playerSide = (int)Mathf.Sign(player.transform.position.x - this.controller.transform.position.x);
		bool enemyAhead = false;
		if ((int)this.controller.GetSpriteDirection() != (int)playerSide)
		{
			return false;
		}
		// When GetAllEnemies returns null, the way counts as clear.
		if (this.controller && this.fight.GetAllEnemies() != null)
		{
			Vector3 position = this.controller.transform.position;
			foreach (GameObject enemy in this.fight.GetAllEnemies())
			{
				if (enemy)
				{
					float enemyOffsetX = enemy.transform.position.x - position.x;
					if (Mathf.Sign(enemyOffsetX) == playerSide && enemyOffsetX != 0f && Mathf.Abs(enemyOffsetX) < NOBODY_TOWARDS_PLAYER_DIST_RATIO * this.sizeCategory.offsetFromEachOtherInWaitingZone)
					{
						enemyAhead = true;
						break;
					}
				}
			}
		}
		return !enemyAhead;
	}

	private bool ThereIsEnemiesToTheLeftAndRight()
	{
		bool enemyAtLeft = false;
		bool enemyAtRight = false;
		if (this.controller)
		{
			GameObject myGameObject = this.controller.gameObject;
			Vector3 position = this.controller.transform.position;
			foreach (GameObject enemy in this.fight.GetAllEnemies())
			{
				Vector3 enemyPosition = enemy.transform.position;
				if (enemy && enemy != myGameObject)
				{
					float enemyOffsetX = enemyPosition.x - position.x;
					if (Mathf.Abs(enemyOffsetX) < 3f * this.sizeCategory.offsetFromEachOtherInWaitingZone)
					{
						if (enemyPosition.x > position.x)
						{
							enemyAtRight = true;
						}
						else if (enemyPosition.x < position.x)
						{
							enemyAtLeft = true;
						}
					}
					if (enemyAtLeft && enemyAtRight)
					{
						break;
					}
				}
			}
		}
		return enemyAtLeft && enemyAtRight;
	}

	public override void Exit()
	{
		if (this.soundToPlayOnEXit != string.Empty && this.controller.AnimationEventHandler.eventSound)
		{
			MasterAudio.FireCustomEvent(this.soundToPlayOnEXit, this.controller.AnimationEventHandler.eventSound.gameObject, "Event from Statemachine, state EnemyGroundKeepDistanceFromOthersState");
		}
		// Resets the waiting flag so the next state does not inherit the idle pose.
		this.controller.Animator.SetFloat("WaitingInCombatLine", 0f);
		base.Exit();
	}

	/// <summary>
	/// Answers the moving-away query by writing the flag, boxed, into value; other messages leave
	/// value untouched.
	/// </summary>
	public override void ReceiveMessage(Enum enumValue, ref object value)
	{
		EnemyStateMachineMessage enemyStateMachineMessage = (EnemyStateMachineMessage)enumValue;
		if (enemyStateMachineMessage != EnemyStateMachineMessage.KeepDistanceFromOthersState_IsMovingFromCloseEnemies)
		{
			return;
		}
		value = this.isMovingFromCloseEnemies;
	}

	/// <summary>
	/// Overload used by SendMessageToStateMachineRef with a bool, as in FixedUpdateState's
	/// neighbour check.
	/// </summary>
	public override void ReceiveMessage(Enum enumValue, ref bool value)
	{
		EnemyStateMachineMessage enemyStateMachineMessage = (EnemyStateMachineMessage)enumValue;
		if (enemyStateMachineMessage != EnemyStateMachineMessage.KeepDistanceFromOthersState_IsMovingFromCloseEnemies)
		{
			return;
		}
		value = this.isMovingFromCloseEnemies;
	}
}

/*
 * Moves a freshly spawned enemy toward controller.SpawningTarget, then hands it to NormalMovement.
 * The first fixed step saves drag and gravity, may hide the colliders, works out a constant push
 * toward the target and may attach a ground-check CollisionAction that ends spawning on contact.
 * Each later step pushes, blends z by the share of distance covered and spots overshoot when the
 * distance grows. Grounding, a timeout, standing still or arriving calls GoToNormal, which
 * restores physics, plays Ready and starts a coroutine that transitions once the animator leaves
 * the spawning tags. A non-null routine marks that this is already underway.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Magic;
using Magic.Helpers;
using VelveTec;
using UnityEngine;

[Serializable]
public class EnemySpawning : Magic.StateMachine.State
{
	public override void Init()
	{
		base.Init();
		this.controller = this.StateMachine.controllerAI;
	}

	public override void Enter()
	{
		base.Enter();
		// Stops a coroutine left over from an earlier entry so it cannot transition this new
		// spawn.
		if (this.routine != null)
		{
			this.controller.StopCoroutine(this.routine);
		}
		this.routine = null;
		if (this.leaveOnCol)
		{
			// Removes a collision listener left over from an earlier entry.
			UnityEngine.Object.Destroy(this.leaveOnCol);
		}
		this.firstFrameDone = false;
		this.controller.AnimatorPlay("Spawning");
		this.timeSinceSpawning = 0f;
		this.targetReached = false;
		this.timeSinceNoMovement = 0f;
		this.controller.Fight.AttackColliderOff();
	}

	public void OnCollision(object param)
	{
		if (this.routine == null)
		{
			this.GoToNormal(this.controller.Animator);
		}
		if (this.leaveOnCol)
		{
			UnityEngine.Object.Destroy(this.leaveOnCol);
		}
	}

	public override void FixedUpdateState()
	{
		base.FixedUpdateState();
		if (!this.firstFrameDone)
		{
			this.firstFrameDone = true;
			// Infinity means the first distance comparison can never count as an overshoot.
			this.lastSqrMag = float.PositiveInfinity;
			// A zero SpawningTarget means there is no target, so no movement is set up and
			// pausedPhysics stays as it was, which makes ResetToNormal skip its restore.
			if (this.controller && this.controller.SpawningTarget != Vector3.zero)
			{
				this.enemyCollider = this.controller.colliders;
				if (this.controller.spawnWithoutColliders)
				{
					this.enemyCollider.SetActive(false);
				}
				this.drag = this.controller.RigidB2D.drag;
				this.controller.RigidB2D.drag = 0f;
				this.gravity = this.controller.CustomGravity;
				if (this.controller.SpawnWithExactPosition)
				{
					this.controller.CustomGravity = 0f;
				}
				this.zOrigin = this.controller.transform.position.z;
				this.startDistance = Vector2.Distance(this.controller.transform.position, this.controller.SpawningTarget);
				// The push has length SpawningSpeed and points from start to target; e.g. from
				// (0,0,0) to (3,4,0) at speed 2 it is (1.2,1.6,0).
				this.velocity = (this.controller.SpawningTarget - this.controller.transform.position).normalized * this.controller.SpawningSpeed;
				this.pausedPhysics = true;
			}
			// skipSpawning ends spawning on the first step, but still goes through the Ready
			// animation coroutine.
			if (this.skipSpawning)
			{
				this.GoToNormal(this.controller.Animator);
			}
			else if (this.controller.enemyFight && this.controller.enemyFight.GetEnemySizeCategory().goOutOfSpawningOnGroundCheckTrigger)
			{
				this.leaveOnCol = this.controller.GroundCheckComp.gameObject.AddComponent<CollisionAction>();
				this.leaveOnCol.Init(new Action<object>(this.OnCollision), null, 0.1f, true, default(LayerMask));
			}
		}
		// groundLayer is a layer index, so the shift makes a one-bit mask; e.g. layer 8 gives 256.
		int groundMask = 1 << this.controller.groundLayer;
		this.controller.OnlyComputeGround(groundMask);
		if (this.controller.SpawningTarget != Vector3.zero && this.controller.SpawningTarget != this.controller.transform.position && !this.targetReached)
		{
			float sqrDistance = Vector2.SqrMagnitude(this.controller.SpawningTarget - this.controller.transform.position);
			// After 0.25 s, a squared distance more than 0.1 above last step's means the enemy has
			// passed the target, so pushing stops and colliders and gravity come back.
			if (this.timeSinceInState > 0.25f && sqrDistance > this.lastSqrMag + 0.1f)
			{
				this.targetReached = true;
				this.TargetReached();
			}
			else
			{
				if (this.controller.SpawnWithExactPosition)
				{
					// Exact mode sets the velocity directly each step; otherwise the vector is
					// added as a force every step, with drag set to 0 above, so speed keeps
					// building.
					this.controller.RigidB2D.velocity = this.velocity;
				}
				else
				{
					this.controller.RigidB2D.AddForce(this.velocity);
				}
				if (this.controller.SpawningTarget.z != this.controller.transform.position.z)
				{
					float distance = Vector2.Distance(this.controller.SpawningTarget, this.controller.transform.position);
					Vector3 position = this.controller.transform.position;
					// The ratio rises from 0 to 1 as the enemy closes in; e.g. a start distance of
					// 10 and a current distance of 4 give 0.6, so z is 60% of the way from
					// zOrigin. It is NaN when both distances are 0.
					float ratio = 1f - distance / this.startDistance;
					if (float.IsNaN(ratio))
					{
						ratio = 1f;
					}
					position.z = Mathf.Lerp(this.zOrigin, this.controller.SpawningTarget.z, ratio);
					this.controller.transform.position = position;
				}
			}
			this.lastSqrMag = sqrDistance;
		}
		// When colliders are hidden, grounding only counts once the target has been reached.
		if (this.controller.IsGrounded && (this.targetReached || !this.controller.spawnWithoutColliders))
		{
			if (this.controller.handleSlopes)
			{
				this.controller.HandleGravity(groundMask, true);
			}
			if (this.controller.alignToGround)
			{
				Custom2DController.AlignToGround(this.controller, 1f);
			}
			this.controller.StickOnMovingPlatform();
			if (this.routine == null)
			{
				this.GoToNormal(this.controller.Animator);
			}
		}
		this.timeSinceSpawning += Time.fixedDeltaTime;
		// Tracks how long the position has stayed unchanged for the stall fallback below.
		if (this.controller.transform.position == this.lastPos)
		{
			this.timeSinceNoMovement += Time.fixedDeltaTime;
		}
		else
		{
			this.timeSinceNoMovement = 0f;
		}
		this.lastPos = this.controller.transform.position;
		// Fallback exits: more than maxTimeSpawning, no movement for 0.5 s, or already at the
		// target with no push. The enemy is snapped to the target first if one is still set.
		if (this.routine == null && (this.timeSinceSpawning > this.maxTimeSpawning || this.timeSinceNoMovement > MAX_TIME_WITHOUT_MOVING || (this.controller.SpawningTarget == this.controller.transform.position && this.velocity == Vector3.zero)))
		{
			if (this.controller.SpawningTarget != Vector3.zero)
			{
				this.controller.SetPosition(this.controller.SpawningTarget);
			}
			this.GoToNormal(this.controller.Animator);
		}
	}

	private void GoToNormal(Animator animator)
	{
		this.ResetToNormal();
		this.controller.SetAnimatorSpeed(1f);
		this.controller.RunAfterOneFrame(delegate()
		{
			this.controller.AnimatorPlay("Ready");
		});
		// From here, routine being non-null stops the other GoToNormal call sites from starting a
		// second coroutine.
		this.routine = this.controller.StartCoroutine(this.TransitionWhenReady());
		if (this.faceNearestPlayer)
		{
			List<Custom2DController> list = PlayerNetSpawner.SpawnedPlayers;
			if (list.Count > 0)
			{
				// Players are sorted by horizontal distance only, and the sprite is flipped when
				// the nearest one is on the other side; Mathf.Sign of 0 gives 1, so a player at
				// the same x counts as on the right.
				TordeLinGeometry.SortControllersClosestOnlyX(ref list, this.controller.transform.position.x);
				Custom2DController nearestPlayer = list.FirstOrDefault<Custom2DController>();
				if (nearestPlayer)
				{
					float sideToPlayer = Mathf.Sign(nearestPlayer.transform.position.x - this.controller.transform.position.x);
					if (sideToPlayer != this.controller.GetSpriteDirection())
					{
						this.controller.FlipCharacter(false);
					}
				}
			}
		}
	}

	public override void Exit()
	{
		base.Exit();
		this.ResetToNormal();
		if (this.enemyCollider)
		{
			this.enemyCollider.SetActive(true);
		}
		this.routine = null;
		this.controller.ActivateDamageReceiver();
		this.controller.ResetSkeletonPose();
		// With the default offsetAtEnd, the enemy moves 0.1 along z as it leaves.
		this.controller.transform.position += this.offsetAtEnd;
	}

	private IEnumerator TransitionWhenReady()
	{
		// Waits while the character is visible and in a Spawning or Ready tagged state that is not
		// Idle; if it is not visible, the loop ends at once.
		while (this.controller.customAnimator.visible && (!this.controller.IsAnimatorStateWithTagActive("Idle") && (this.controller.IsAnimatorStateWithTagActive("Spawning") || this.controller.IsAnimatorStateWithTagActive("Ready"))))
		{
			yield return null;
		}
		// Only transitions if Spawning is still the active state, since another transition may
		// have happened while waiting.
		if (this.StateMachine.IsStateActive("Spawning"))
		{
			this.StateMachine.TransitionTo("NormalMovement", null, false);
		}
		this.routine = null;
		yield break;
	}

	private void ResetToNormal()
	{
		// pausedPhysics makes the restore run only once for each movement setup.
		if (this.controller.SpawningTarget != Vector3.zero && this.pausedPhysics)
		{
			if (this.controller.RigidB2D)
			{
				this.controller.RigidB2D.velocity = Vector3.zero;
				this.controller.RigidB2D.drag = this.drag;
			}
			if (this.enemyCollider)
			{
				this.enemyCollider.SetActive(true);
			}
			Vector3 position = this.controller.transform.position;
			position.z = this.controller.SpawningTarget.z;
			this.controller.transform.position = position;
			this.velocity = Vector3.zero;
			// Clearing SpawningTarget turns off target movement and the snap in FixedUpdateState.
			this.controller.SpawningTarget = Vector3.zero;
			this.controller.CustomGravity = this.gravity;
			this.pausedPhysics = false;
		}
	}

	private void TargetReached()
	{
		if (this.enemyCollider)
		{
			this.enemyCollider.SetActive(true);
		}
		// Unlike ResetToNormal, this keeps drag at 0 and leaves the target set.
		this.controller.CustomGravity = this.gravity;
	}

	public override void ReceiveMessage(Enum enumValue, object value = null)
	{
	}

	public bool skipSpawning;

	public Vector3 offsetAtEnd = Vector3.forward * 0.1f;

	public bool faceNearestPlayer = true;

	public float maxTimeSpawning = 5f;

	private AI2DController controller;

	private float lastSqrMag;

	private float drag;

	private float gravity;

	private GameObject enemyCollider;

	private float zOrigin;

	private float startDistance;

	private Coroutine routine;

	private bool targetReached;

	private Vector3 velocity;

	private float timeSinceSpawning;

	private float timeSinceNoMovement;

	private Vector3 lastPos;

	private const float MAX_TIME_WITHOUT_MOVING = 0.5f;

	private CollisionAction leaveOnCol;

	private bool firstFrameDone;

	private bool pausedPhysics;
}

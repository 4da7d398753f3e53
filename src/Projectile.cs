/*
 * Moves a pooled 2D projectile in one of several movement modes, filters what it may hit, and
 * plays hit effects before returning itself to the pool. A spawner enables it, which runs Reset,
 * and then calls InitTrajectoryParam, which sets hasBeenInit. After that, FixedUpdate moves it on
 * the simulating instance and LateUpdate advances its timer and Z gating. Contacts pass through
 * ZOfOtherCondition and GoodLayer into ExploseAndDestroy, then DestroyProjectile, which disables
 * parts, schedules the pool release and, when online, broadcasts DestroyProjectileRPC. OnDisable
 * undoes the scaling of initialForce so that the next use starts from the same value.
 */
using Magic.Helpers;
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;

public class Projectile : MonoBehaviour, IFxReferences, PrefabPool.IPooled
{
	/// <summary>
	/// Layer indices are cached statically and shared by every projectile; -1 means they have not
	/// been looked up yet, and the first Awake fills them through InitLayers.
	/// </summary>
	static int playerDamageReceiverLayer = -1, enemyDamageReceiverLayer = -1, playerLayer = -1, enemyLayer = -1, waterLayer = -1, characterColLayer = -1, playerFightColliderLayer = -1;
	[HeaderAttribute("General")]
	public ProjectileMovementType projectileType;
	public bool onlyTargetX;
	public float maximumAliveTime = 10f;
	public Animator animator;
	public bool rotationFollowVelocity;
	public float rotationFollowSpeed = 2f;
	public bool canHitEnemies;
	public bool canBeFollow;
	public string groundTag;
	public bool canHitPlayers = true;
	public bool canHitPlayerDuringPVP = true;
	public LayerMask groundLayer = 512;
	public Collider2D myCol;
	/// <summary>
	/// Created lazily so that GoodLayer and Reset can use it before anything is assigned; assigning
	/// null only makes the next get create a fresh empty list.
	/// </summary>
	public List<GameObject> ShouldNotHitRootObjects
	{
		get
		{
			if (shouldNotHitRootObjects == null)
			{
				shouldNotHitRootObjects = new List<GameObject>();
			}
			return shouldNotHitRootObjects;
		}
		set
		{
			shouldNotHitRootObjects = value;
		}
	}
	[SpaceAttribute, ShowOnCondition("projectileType", typeof(ProjectileMovementType), ProjectileMovementType.NeedTarget, false)]
	public DisplacementCurveDuringTime yDisplacementCurveDuringTime;
	[ShowOnCondition("projectileType", typeof(ProjectileMovementType), ProjectileMovementType.NeedTarget, false)]
	public float gravityAfterEnd = 7f;
	[ShowOnCondition("projectileType", typeof(ProjectileMovementType), ProjectileMovementType.NeedTarget, false)]
	public AnimationCurve rotationDuringTime;
	[ShowOnCondition("projectileType", typeof(ProjectileMovementType), ProjectileMovementType.NeedTarget, false)]
	public AnimationCurve speedDuringDistance;
	[ShowOnCondition("projectileType", typeof(ProjectileMovementType), ProjectileMovementType.NeedTarget, false)]
	public Vector2 projectileSpeed;
	[ShowOnCondition("projectileType", typeof(ProjectileMovementType), ProjectileMovementType.Absolute, false)]
	public float gravityToApply = 5f;
	[ShowOnCondition("projectileType", typeof(ProjectileMovementType), ProjectileMovementType.Absolute, false)]
	public AnimationCurve speedXDuringTime;
	[ShowOnCondition("projectileType", typeof(ProjectileMovementType), ProjectileMovementType.Absolute, false)]
	public AnimationCurve speedYDuringTime;
	[ShowOnCondition("projectileType", typeof(ProjectileMovementType), ProjectileMovementType.Absolute, false)]
	public float movementDuration = 5f;
	[ShowOnCondition("projectileType", typeof(ProjectileMovementType), ProjectileMovementType.Absolute, false)]
	public float totalMovementMultiplier = 1f;
	[ShowOnCondition("projectileType", typeof(ProjectileMovementType), ProjectileMovementType.InitialForce, false)]
	public float initialForce = 75f;
	[ShowOnCondition("projectileType", typeof(ProjectileMovementType), ProjectileMovementType.InitialForce, false)]
	public bool compensateGravity;
	[ShowOnCondition("projectileType", typeof(ProjectileMovementType), ProjectileMovementType.InitialForce, false)]
	public float maxUpCompensation = 40f;
	[ShowOnCondition("projectileType", typeof(ProjectileMovementType), ProjectileMovementType.InitialForce, false)]
	public float maxProjectileDistance = 100f;
	[ShowOnCondition("projectileType", typeof(ProjectileMovementType), ProjectileMovementType.InitialForce, false)]
	public bool displayDistanceCompensationLog;
	[HeaderAttribute("Z condition")]
	public bool zCondition;
	/// <summary>
	/// When set, the main collider is enabled only while the relevant z lies strictly between minZ
	/// and maxZ.
	/// </summary>
	[ShowOnCondition("zCondition", false)]
	public float minZ = -5f;
	[ShowOnCondition("zCondition", false)]
	public float maxZ = 5f;
	/// <summary>
	/// Seconds over which the animator object's z is interpolated from its starting z to 0 when
	/// setZToZero is on.
	/// </summary>
	[ShowOnCondition("zCondition", false)]
	public float ztime = 1f;
	[HeaderAttribute("Z of other collider condition")]
	public ZCondition ZOfOtherCondition;
	[HeaderAttribute("OnHit")]
	[FxNameAttribute]
	public string fxToSpawnOnCollision;
	[FxNameAttribute]
	public string fxToSpawnOnGroundCollision;
	[FxNameAttribute]
	public string fxToSpawnOnPlayerAttackProjectile;
	/// <summary>
	/// Delay between the hit and the return to the pool, which leaves time for the hit animation
	/// and the remaining particles.
	/// </summary>
	public float timeToBeDestroyedOnHit = 5f;
	public bool disableCollidersOnHit;
	public bool disableFightColliderOnHit;
	public bool disableSpriteRendererOnHit = true;
	public bool freezeOnHit;
	public bool canBeDestroyedByPlayerAttacks;
	[HeaderAttribute("To Activate on hit")]
	public Activable toActivateOnHit;
	List<GameObject> shouldNotHitRootObjects;
	public Rigidbody2D rigid;
	TrajectoryParam trajectoryParam;
	bool hasBeenInit;
	/// <summary>
	/// Absolute x distance from the spawn point to the target, taken at init; it is the denominator
	/// of NeedTarget progress.
	/// </summary>
	float maxDistanceXToTarget;
	float currentDistanceXToTarget;
	int indexYDisplacement;
	float timeSinceStarted;
	SpriteRenderer spriteR;
	ParticleSystem particuleEmitter;
	bool setZToZero;
	Vector3 initialPos;
	bool initialMvmtDone;
	float forceBeforeOverride;
	/// <summary>
	/// Set when changeInitialForce replaced initialForce, so that OnDisable restores
	/// forceBeforeOverride before undoing the factor.
	/// </summary>
	bool initialForceOverridden;
	string initialTag;
	Collider2D[] allCols;
	FightCollider[] allFightCols;
	DamageTrigger[] damageTriggers;
	PhotonTransformView myViewT;
	PhotonRigidbody2DView myViewR;
	PhotonView myPhotonView;
	public bool touchOneWayColliders = true;
	public bool ignoneOneWayCollidersOwnerOn = true;
	public bool Destroyed { get; set; }
	void InitLayers()
	{
		if (playerDamageReceiverLayer == -1) { playerDamageReceiverLayer = LayerMask.NameToLayer("PlayerDamageReceiver"); enemyDamageReceiverLayer = LayerMask.NameToLayer("EnemyDamageReceiver"); playerLayer = LayerMask.NameToLayer("Player"); enemyLayer = LayerMask.NameToLayer("Enemy"); waterLayer = LayerMask.NameToLayer("Water"); characterColLayer = LayerMask.NameToLayer("CharacterCollision"); playerFightColliderLayer = LayerMask.NameToLayer("PlayerFightCollider"); }
	}
	/// <summary>
	/// Child colliders, fight colliders and damage triggers are gathered once here, and the arrays
	/// are reused on every pooled reuse.
	/// </summary>
	void Awake()
	{
		InitLayers();
		allCols = GetComponentsInChildren<Collider2D>();
		allFightCols = GetComponentsInChildren<FightCollider>();
		damageTriggers = GetComponentsInChildren<DamageTrigger>();
		CheckComp();
	}
	/// <summary>
	/// Editor-only cleanup: clears the animator reference when no Animator exists anywhere under
	/// the root object.
	/// </summary>
	void OnValidate() { if (transform.root.GetComponentInChildren<Animator>() == null) { animator = null; } }
	/// <summary>
	/// Fills only references that are still unset; Photon components are looked up only when
	/// online. It runs from Awake and again from Reset on each enable.
	/// </summary>
	void CheckComp()
	{
		if (!spriteR) { spriteR = GetComponent<SpriteRenderer>(); }
		if (!particuleEmitter) { particuleEmitter = GetComponent<ParticleSystem>(); }
		if (!myCol) { myCol = GetComponent<Collider2D>(); }
		if (!rigid) { rigid = GetComponent<Rigidbody2D>(); }
		if (PlayerNetSpawner.isOnline) { if (!myPhotonView) { myPhotonView = GetComponent<PhotonView>(); } if (!myViewT) { myViewT = GetComponent<PhotonTransformView>(); } if (!myViewR) { myViewR = GetComponent<PhotonRigidbody2DView>(); } }
	}
	void FixedUpdate()
	{
		// Offline every instance moves itself; online only the PhotonView owner simulates, and
		// other copies follow the network views.
		if (!PlayerNetSpawner.isOnline || (myPhotonView && myPhotonView.isMine))
		{
			// freezeOnHit makes the body kinematic on a hit, which stops the movement here.
			if (hasBeenInit && !Destroyed && !rigid.isKinematic)
			{
				switch (projectileType)
				{
					case ProjectileMovementType.NeedTarget:
						Vector2 direction = trajectoryParam.baseTrajectory.normalized;
						if (onlyTargetX) { direction.y = 1f; }
						float distanceX = trajectoryParam.target.x - transform.position.x;
						currentDistanceXToTarget = Mathf.Abs(distanceX);
						float progress = 1f;
						// Progress runs from 0 at spawn to 1 at the target: with
						// maxDistanceXToTarget 20 and 5 units left on the same side, progress is 1
						// - 5/20 = 0.75. Once the target is passed, the signs differ, progress
						// stays 1 and gravityAfterEnd applies.
						if (Mathf.Sign(distanceX) == Mathf.Sign(trajectoryParam.baseTrajectory.x))
						{
							progress = 1f - Mathf.Clamp(currentDistanceXToTarget, 0f, maxDistanceXToTarget) / maxDistanceXToTarget;
						}
						else
						{
							direction.y -= gravityAfterEnd;
						}
						// The selected curve adds a vertical offset that depends on progress; both
						// axes are then scaled by projectileSpeed and by speedDuringDistance.
						direction += Vector2.up * yDisplacementCurveDuringTime.yDisplacementDuringTime[indexYDisplacement].Evaluate(progress);
						direction.x *= projectileSpeed.x;
						direction.y *= projectileSpeed.y;
						direction *= speedDuringDistance.Evaluate(progress);
						if (setZToZero) { transform.position = new Vector3(transform.position.x, transform.position.y, Mathf.Lerp(transform.position.z, 0f, Time.fixedDeltaTime * projectileSpeed.x)); }
						float angle = 0f;
						if (rotationDuringTime != null || rotationFollowVelocity)
						{
							if (!rotationFollowVelocity)
							{
								// A curve value in the range 0 to 1 maps to a full turn, and
								// mirrored projectiles use the opposite angle: 0.25 gives 90
								// degrees, or 270 when scale x is negative.
								angle = 360f * rotationDuringTime.Evaluate(progress);
								if (transform.localScale.x < 0f) { angle = 360f - angle; }
							}
							else
							{
								angle = MagicGeometry.AngleFromVector2(rigid.velocity, true);
							}
							// Eases toward the wanted angle by rotationFollowSpeed times the step
							// each frame, for example 2 * 0.02 = 4% of the remaining gap.
							float newAngle = Mathf.LerpAngle(transform.rotation.eulerAngles.z, angle, rotationFollowSpeed * Time.fixedDeltaTime);
							rigid.MoveRotation(newAngle);
						}
						// The force is added on every fixed step, so speed builds up over time
						// instead of being set directly.
						if (rigid) { rigid.AddForce(direction); }
						else { transform.position = (Vector2)transform.position + direction * Time.fixedDeltaTime; }
						break;
					case ProjectileMovementType.Absolute:
						float timeRatio = timeSinceStarted / movementDuration;
						// Translate uses local space here, so the rotation set in
						// InitTrajectoryParam turns this motion. For example, x 10 with multiplier
						// 1, curve value 1 and a 0.02 step moves 0.2 units per step.
						transform.Translate(new Vector2(totalMovementMultiplier * trajectoryParam.baseTrajectory.x * Time.fixedDeltaTime * speedXDuringTime.Evaluate(timeRatio), totalMovementMultiplier * trajectoryParam.baseTrajectory.y * Time.fixedDeltaTime * speedYDuringTime.Evaluate(timeRatio)));
						// Gravity is a constant downward translation per step rather than an
						// acceleration.
						transform.Translate(totalMovementMultiplier * -Vector2.up * gravityToApply * Time.fixedDeltaTime);
						break;
					case ProjectileMovementType.InitialForce:
						// The impulse is applied only once per use; initialMvmtDone is cleared
						// again in Reset.
						if (!initialMvmtDone)
						{
							initialMvmtDone = true;
							if (rigid)
							{
								direction = trajectoryParam.baseTrajectory.normalized;
								if (onlyTargetX) { direction.y = 1f; }
								Vector2 platformCompensation = Vector2.zero;
								if (owner != null && owner.IsGrounded && owner.GroundCheckComp.isOnPlatformMover)
								{
									if (owner.GroundVelocity.x != 0f)
									{
										// When the owner rides a moving platform in the same x
										// direction as the shot, the platform speed is added to
										// the impulse: ground velocity 3 with mass 1 gives 3 * 1 *
										// 1.1 = 3.3.
										if (Mathf.Sign(direction.x) == Mathf.Sign(owner.GroundVelocity.x))
										{
											float compensationFactor = 1.1f;
											platformCompensation.x = owner.GroundVelocity.x * rigid.mass * compensationFactor;
										}
									}
								}
								Vector2 force = initialForce * direction + platformCompensation;
								// The force vector is captured now, and the impulse itself is
								// applied one fixed frame later.
								this.RunAfterOneFixedFrame(delegate { rigid.AddForce(force, ForceMode2D.Impulse); });
							}
						}
						angle = 0f;
						if (rotationFollowVelocity)
						{
							angle = MagicGeometry.AngleFromVector2(rigid.velocity, true);
							// Mirrored projectiles add 180 degrees so the sprite still faces along
							// its velocity.
							if (transform.localScale.x < 0f) { angle += 180f; }
							rigid.MoveRotation(Quaternion.Lerp(transform.rotation, Quaternion.Euler(0f, 0f, angle), rotationFollowSpeed * Time.fixedDeltaTime).eulerAngles.z);
						}
						break;
				}
			}
		}
	}
	/// <summary>
	/// Runs on every copy, online or not. It advances the timer used by Absolute movement and by
	/// the z interpolation, and it re-checks the Z window.
	/// </summary>
	public void LateUpdate()
	{
		if (hasBeenInit && !Destroyed)
		{
			timeSinceStarted += Time.deltaTime;
			if (setZToZero && animator)
			{
				// With ztime 1, after 0.5 seconds the z is halfway from its initial value to 0;
				// Lerp clamps once the ratio passes 1.
				float ratio = timeSinceStarted / ztime;
				animator.transform.position = new Vector3(animator.transform.position.x, animator.transform.position.y, Mathf.Lerp(initialPos.z, 0f, ratio));
			}
			CheckZCondition();
		}
	}
	/// <summary>
	/// The bounds are strict: with minZ -5 and maxZ 5, a z of exactly 5 disables the collider. The
	/// animator's z is used while it is being interpolated, otherwise the projectile's own z.
	/// </summary>
	void CheckZCondition()
	{
		if (zCondition)
		{
			if (setZToZero && animator)
			{
				if (animator.transform.position.z > minZ)
				{
					if (animator.transform.position.z < maxZ) { myCol.enabled = true; }
					else { myCol.enabled = false; }
				}
				else { myCol.enabled = false; }
			}
			else
			{
				if (transform.position.z > minZ)
				{
					if (transform.position.z < maxZ) { myCol.enabled = true; }
					else { myCol.enabled = false; }
				}
				else { myCol.enabled = false; }
			}
		}
	}
	/// <summary>
	/// Gravity compensation runs first, so the stored target and trajectory already include the
	/// upward offset. The caller's factor multiplies initialForce, and OnDisable divides it back
	/// out. When changeInitialForce is set, the force becomes the squared length of the trajectory,
	/// for example (3,4) gives 25.
	/// </summary>
	public void InitTrajectoryParam(TrajectoryParam t, bool changeInitialForce = false, Quaternion overrideAngle = new Quaternion())
	{
		CompansteGravity(ref t);
		trajectoryParam = t;
		maxDistanceXToTarget = Mathf.Abs(trajectoryParam.target.x - transform.position.x);
		hasBeenInit = true;
		indexYDisplacement = UnityEngine.Random.Range(0, yDisplacementCurveDuringTime.yDisplacementDuringTime.Length);
		setZToZero = t.setZToZero;
		initialPos = transform.position;
		initialForce *= t.initialForceFactor;
		if (changeInitialForce)
		{
			if (!initialForceOverridden) { forceBeforeOverride = initialForce; initialForceOverridden = true; }
			initialForce = t.baseTrajectory.sqrMagnitude;
		}
		float angle = MagicGeometry.AngleFromVector2(trajectoryParam.baseTrajectory.normalized, true);
		if (transform.localScale.x < 0f) { angle += 180f; }
		// An override counts as given only when its Euler angles differ from those of the default
		// Quaternion, which is the parameter's default value.
		if (overrideAngle.eulerAngles != new Quaternion().eulerAngles)
		{
			transform.rotation = overrideAngle;
		}
		else
		{
			transform.rotation = Quaternion.Euler(0f, 0f, angle);
		}
	}
	/// <summary>
	/// Raises the aimed point by an offset that grows with the fourth power of the x distance
	/// ratio, then re-aims from the current position. With maxProjectileDistance 100, a distance of
	/// 50 gives 0.5^4 * 40 = 2.5, and 100 or more gives the full maxUpCompensation.
	/// </summary>
	void CompansteGravity(ref TrajectoryParam trajParam)
	{
		if (projectileType != ProjectileMovementType.InitialForce || rigid.gravityScale == 0f || !compensateGravity || trajParam.overrideTarget) { return; }
		float distanceX = Mathf.Abs(trajParam.baseTrajectory.x);
		float ratio = Mathf.Clamp(distanceX / maxProjectileDistance, 0f, 1f);
		ratio = ratio * ratio * ratio * ratio;
		float offset = ratio * maxUpCompensation;
		if (Application.isEditor && displayDistanceCompensationLog) { MagicDebug.DebugLogFormat("Target distance : {0} | MaxDistance : {1} | Offset : {2}", distanceX, maxProjectileDistance, offset); }
		trajParam.target = trajParam.target + (Vector3)(Vector2.up * offset);
		trajParam.baseTrajectory = (Vector2)(trajParam.target - transform.position);
	}
	bool GoodLayer(Collider2D other)
	{
		// Accepts player layers when canHitPlayers is set, enemy, character and water layers when
		// canHitEnemies is set, player receivers in PvP modes, and any layer in groundLayer whose
		// tag matches groundTag, or any tag when groundTag is empty.
		bool isGoodLayer = (canHitPlayers && (other.gameObject.layer == playerDamageReceiverLayer || other.gameObject.layer == playerLayer)) || (canHitEnemies && (other.gameObject.layer == enemyDamageReceiverLayer || other.gameObject.layer == enemyLayer || other.gameObject.layer == characterColLayer || other.gameObject.layer == waterLayer)) || (canHitPlayerDuringPVP && SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyPvp() && other.gameObject.layer == playerDamageReceiverLayer) || ((1 << other.gameObject.layer & (int)groundLayer) != 0 && (groundTag == string.Empty || other.gameObject.CompareTag(groundTag)));
		bool canHit = isGoodLayer;
		if (canBeDestroyedByPlayerAttacks) { canHit = canHit || other.gameObject.layer == playerFightColliderLayer; }
		bool touchesCollider = touchOneWayColliders;
		// Each veto below is checked against the root object of whatever was touched.
		bool shouldNotHit = ShouldNotHitRootObjects.ContainsCustom(other.transform.root.gameObject);
		bool ignoredTarget = false;
		bool ownerStandsOnOneWay = false;
		bool passivityAllows = true;
		if (owner && SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyPvp())
		{
			Custom2DController controller = other.transform.root.GetComponent<Custom2DController>();
			if (controller)
			{
				ignoredTarget = !owner.CanPVPHitThisController(controller);
			}
		}
		// Under the passivity rule, contacts between a player-controlled controller and an allied
		// AI are rejected in either direction.
		if (SingletonNoEdit<SpecialRules>.singleton.IsRuleActive(SpecialRules.RuleType.EnemiesPasivity) && owner)
		{
			Custom2DController otherController = other.transform.root.GetComponent<Custom2DController>();
			if (otherController)
			{
				if (owner.GetIsPlayerOrControlled() && otherController is AI2DController)
				{
					AI2DController otherAI = otherController as AI2DController;
					if (otherAI.GetIsAlly())
					{
						passivityAllows = false;
					}
				}
				else if (otherController.GetIsPlayerOrControlled() && owner is AI2DController)
				{
					AI2DController ownerAI = owner as AI2DController;
					if (ownerAI.GetIsAlly())
					{
						passivityAllows = false;
					}
				}
			}
		}
		// Ignores the one-way platform that the owner is standing on, so a shot fired downward is
		// not stopped at its feet.
		if (ignoneOneWayCollidersOwnerOn && owner && owner.GroundCheckComp && owner.GroundCheckComp.ContainsTransform(other.transform))
		{
			PlatformEffector2D effector = other.gameObject.GetComponent<PlatformEffector2D>();
			if (effector && effector.useOneWay) { ownerStandsOnOneWay = true; }
		}
		if (PlayerNetSpawner.isOnline && myPhotonView != null)
		{
			Custom2DController netController = other.transform.root.GetComponent<Custom2DController>();
			// Online, anything owned by the same player as this projectile is never hit.
			if (netController && myPhotonView.ownerId == netController.MyPhotonView.ownerId) { ignoredTarget = true; }
		}
		if (!touchesCollider)
		{
			PlatformEffector2D platformEffector = other.gameObject.GetComponent<PlatformEffector2D>();
			// When one-way colliders are not to be touched, such a collider is rejected and
			// further collisions between it and myCol are ignored by the physics engine.
			if (!platformEffector || !platformEffector.useOneWay) { touchesCollider = true; }
			else { Physics2D.IgnoreCollision(other, myCol); }
		}
		return canHit && touchesCollider && !shouldNotHit && !ignoredTarget && !ownerStandsOnOneWay && passivityAllows;
	}
	void OnCollisionEnter2D(Collision2D other) { if (ZOfOtherCondition.CheckZOfOther(other.collider)) { if (GoodLayer(other.collider)) { ExploseAndDestroy(other.gameObject.layer); } } }
	/// <summary>
	/// Only the trigger path passes the touched object, which lets the network message name a
	/// damage receiver.
	/// </summary>
	void OnTriggerEnter2D(Collider2D other) { if (ZOfOtherCondition.CheckZOfOther(other)) { if (GoodLayer(other)) { ExploseAndDestroy(other.gameObject.layer, other.gameObject); } } }
	public void ExploseAndDestroy(int layer, GameObject target = null)
	{
		// The guard makes repeated contacts, and a lifetime timeout after a hit, do nothing.
		if (Destroyed) { return; }
		// The effect is chosen in priority order: ground, then the player fight collider, then the
		// generic collision. With the default mask 512 (layer 9 only), the lifetime timeout's
		// layer 0 takes the generic branch.
		if ((1 << layer & (int)groundLayer) != 0) { FxSpawner.SpawnFx(fxToSpawnOnGroundCollision, transform.position, default(Quaternion), true); }
		else if (layer == playerFightColliderLayer && !string.IsNullOrEmpty(fxToSpawnOnPlayerAttackProjectile)) { FxSpawner.SpawnFx(fxToSpawnOnPlayerAttackProjectile, transform.position, default(Quaternion), true); }
		else if (!string.IsNullOrEmpty(fxToSpawnOnCollision)) { FxSpawner.SpawnFx(fxToSpawnOnCollision, transform.position, default(Quaternion), true); }
		DestroyProjectile(layer, target);
	}
	/// <summary>
	/// Each enable, including reuse from the pool, restores the projectile to its pre-hit state.
	/// </summary>
	public void OnEnable() { Reset(); CheckZCondition(); }
	public void OnDisable()
	{
		// Undoes the changes from InitTrajectoryParam in reverse order: with 75 and a factor of 2
		// the force becomes 150, and on disable it is restored to 150 and then divided back to 75.
		if (initialForceOverridden) { initialForce = forceBeforeOverride; initialForceOverridden = false; }
		if (trajectoryParam != null && trajectoryParam.initialForceFactor != 0f) { initialForce /= trajectoryParam.initialForceFactor; }
	}
	void Reset()
	{
		CheckComp();
		initialMvmtDone = false;
		timeSinceStarted = 0f;
		if (disableSpriteRendererOnHit && spriteR) { spriteR.enabled = true; }
		if (particuleEmitter)
		{
			ParticleSystem.MainModule main = particuleEmitter.main;
			// Looping and emission are turned back on because DestroyProjectile turns looping off
			// on a hit.
			main.loop = true;
			ParticleSystem.EmissionModule emission = particuleEmitter.emission;
			emission.enabled = true;
		}
		if (disableCollidersOnHit)
		{
			for (int i = 0; i < allCols.Length; i++)
			{
				allCols[i].enabled = true;
			}
		}
		if (disableFightColliderOnHit)
		{
			for (int i = 0; i < allFightCols.Length; i++)
			{
				allFightCols[i].enabled = true;
			}
			for (int i = 0; i < damageTriggers.Length; i++)
			{
				damageTriggers[i].enabled = true;
			}
		}
		if (freezeOnHit && rigid) { rigid.isKinematic = false; }
		Destroyed = false;
		ShouldNotHitRootObjects.Clear();
		// Clears any coroutines still running on this component from its previous use before the
		// new lifetime timer is scheduled.
		StopAllCoroutines();
		if (PlayerNetSpawner.isOnline) { EnablePhotonViews(true); }
		// After maximumAliveTime the projectile destroys itself through the normal hit path,
		// unless it has already been destroyed.
		this.RunAfter(delegate { ExploseAndDestroy(0); }, maximumAliveTime, false);
	}
	/// <summary>
	/// Hides the visuals, then disables colliders right away while fight colliders and damage
	/// triggers are disabled one frame later. It plays StickOnGround or Destroy, schedules the pool
	/// release and marks the projectile as destroyed.
	/// </summary>
	public void DestroyProjectile(int layer, GameObject target = null)
	{
		if (!Destroyed)
		{
			if (disableSpriteRendererOnHit && spriteR) { spriteR.enabled = false; }
			if (particuleEmitter)
			{
				ParticleSystem.MainModule main = particuleEmitter.main;
				// With looping off, the particles already emitted finish instead of being cleared.
				main.loop = false;
				ParticleSystem.EmissionModule emission = particuleEmitter.emission;
				emission.enabled = true;
			}
			if (disableCollidersOnHit)
			{
				for (int i = 0; i < allCols.Length; i++)
				{
					allCols[i].enabled = false;
				}
			}
			this.RunAfterOneFrame(DisableDamageTriggers);
			if (freezeOnHit && rigid)
			{
				rigid.isKinematic = true;
				rigid.velocity = Vector2.zero;
			}
			if (toActivateOnHit != null) { toActivateOnHit.Activate(); }
			if (animator)
			{
				if ((1 << layer & (int)groundLayer) != 0)
				{
					if (animator.speed > 0f) { animator.CrossFade("StickOnGround", 0.1f); }
					// A projectile that sticks in the ground can become a point for allied enemies
					// to follow.
					if (canBeFollow) { UpdateAllyTarget(); }
				}
				else if (animator.speed > 0f) { animator.CrossFade("Destroy", 0.1f); }
			}
			this.RunAfter(delegate { PrefabPool.Release(gameObject, false); }, timeToBeDestroyedOnHit, false);
			Destroyed = true;
			if (PlayerNetSpawner.isOnline && myPhotonView.isMine)
			{
				int receiverId = -1;
				// The receiver id stays -1 for ground hits or when no target was passed.
				if ((1 << layer & (int)groundLayer) == 0 && target)
				{
					PhotonView receiverView = target.transform.root.GetComponent<PhotonView>();
					if (receiverView) { receiverId = receiverView.viewID; }
				}
				// PhotonTargets.All includes the sender; there the Destroyed guard stops the
				// repeated destroy, but the damage replay below still runs.
				myPhotonView.RPC("DestroyProjectileRPC", PhotonTargets.All, new object[] { receiverId, (Vector2)transform.position, layer });
			}
		}
	}
	/// <summary>
	/// Every copy snaps to the hit position and runs the same destroy path, then replays the hit on
	/// the receiver's damage collider so each client applies it.
	/// </summary>
	[PunRPC]
	public void DestroyProjectileRPC(int damageReceiverID, Vector2 pos, int layer)
	{
		transform.position = pos;
		ExploseAndDestroy(layer);
		if (damageReceiverID != -1)
		{
			PhotonView receiverView = PhotonView.Find(damageReceiverID);
			if (receiverView) { Custom2DController controller = receiverView.gameObject.GetComponent<Custom2DController>(); if (controller) { for (int i = 0; i < damageTriggers.Length; i++) { damageTriggers[i].OnTriggerEnter2D(controller.damageReceiverCollider); } } }
		}
	}
	/// <summary>
	/// Turns position and rotation sync on the transform view, and sync on the rigidbody view, on
	/// or off together.
	/// </summary>
	void EnablePhotonViews(bool enable)
	{
		if (myViewT) { myViewT.m_PositionModel.SynchronizeEnabled = enable; myViewT.m_RotationModel.SynchronizeEnabled = enable; }
		if (myViewR) { myViewR.EnableSync(enable); }
	}
	void DisableDamageTriggers()
	{
		if (disableFightColliderOnHit)
		{
			for (int i = 0; i < allFightCols.Length; i++)
			{
				allFightCols[i].enabled = false;
			}
			for (int i = 0; i < damageTriggers.Length; i++)
			{
				damageTriggers[i].enabled = false;
			}
		}
	}
	/// <summary>
	/// Sends each allied enemy that has a FollowAlly state toward this landing point, offset in x
	/// by a random amount between -10 and 10.
	/// </summary>
	void UpdateAllyTarget()
	{
		List<GameObject> allEnemies = EnemiesManager.MyInstance.GetAllEnemies(false);
		if (allEnemies == null) { return; }
		List<AI2DController> allies = allEnemies.Select(obj => obj.GetComponent<AI2DController>()).Where(obj => obj != null && obj.canBecomeAlly).ToList();
		foreach (AI2DController enemy in allies)
		{
			if (!enemy.GetIsAlly()) { continue; }
			EnemyGroundFollowAllyState followState = enemy.stateMachine.GetState("FollowAlly") as EnemyGroundFollowAllyState;
			if (followState != null)
			{
				Vector2 target = (Vector2)transform.position;
				target.x += UnityEngine.Random.Range(-10f, 10f);
				followState.SetTargetToFollow(target);
			}
		}
	}
	/// <summary>
	/// Builds a new list on every read, and assigned values are ignored.
	/// </summary>
	public List<string> FxReferences { get { return new List<string> { fxToSpawnOnCollision, fxToSpawnOnGroundCollision, fxToSpawnOnPlayerAttackProjectile }; } set { } }
	[System.Serializable]
	public class DisplacementCurveDuringTime
	{
		public AnimationCurve[] yDisplacementDuringTime;
	}
	/// <summary>
	/// FixedUpdate has no case for NoMove, so this code does not move such projectiles.
	/// </summary>
	public enum ProjectileMovementType { NeedTarget, Absolute, InitialForce, NoMove }
	/// <summary>
	/// May be null; GoodLayer and the platform compensation check it before use.
	/// </summary>
	public Custom2DController owner { get; set; }
	/// <summary>
	/// The tag is stored when the pool instantiates the object and restored on release, so tag
	/// changes made during one use do not carry over to the next.
	/// </summary>
	public void OnInstantiate() { initialTag = gameObject.tag; }
	public void OnRelease() { gameObject.tag = initialTag; }
}

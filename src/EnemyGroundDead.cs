/*
 * Runs an enemy's death. Enter marks it dead and starts the death animation, pushes it away from
 * the killer stored by GetTransitionParam, drops lume when on camera, and spawns any child
 * enemies. It then turns off colliders and begins an invisibility fade. Each physics step moves
 * and rotates the body along global death curves until the animation length plus an offset has
 * passed. It plays the death effect once, and RealDeath then destroys the enemy. LateUpdateState
 * advances the fade in step with the time spent in the state.
 */
using System;
using UnityEngine;
using static GlobalParam;

[Serializable]
public class EnemyGroundDead : global::Magic.StateMachine.State
{
	public enum LumeSpawnType
	{
		LifeAndMana,
		Checkpoint
	}

	[Header("SpawnEnemiesOnDeath")]
	public Transform whereToSpawnOnDeath;

	public BundleReference[] enemiesSpawnedOnDeath;

	[Magic.Helpers.FxName]
	public string overrideDeathFx;

	private AI2DController controller;

	private bool startedDeathAnim;

	private GameObject killer;

	private int xDirection;

	private bool deathFxPlayed;

	[Header("Lume")]
	public LumeSpawnType lumeType = LumeSpawnType.Checkpoint;

	[Range(0f, 1f)]
	public float dropRatio = 1f;

	public int minLumeOnDeath = 1;

	public int maxLumeOnDeath = 1;

	public int checkpointLumeValue = 1;

	[Range(0f, 1f)]
	public float powerUpLumeRatio = 0.5f;

	[Header("Movement")]
	public float torqueMultiplier = 1f;

    public bool applyDeathMovement = true;

	private float deathForceRandMultiplier = 1f;

    public float minSpawnSpeed = 1000f;
    public float maxSpawnSpeed = 1500f;

    public float xRandom = 0.5f;
    public float yRandom = 1f;
    public float minDistance = 2f;
	
	private const float PLAY_DEATH_ANIM_RATIO = 0f;

	public override void Init()
	{
		controller = base.StateMachine.controllerAI;
		base.Init();
	}

	public override void Enter()
	{
		controller.IsDead = true;
		deathFxPlayed = false;
		startedDeathAnim = false;
		controller.Animator.SetBool("Dead", true);
		controller.AnimatorPlay("Death");
		controller.RigidB2D.velocity = Vector2.zero;
		controller.DisableShadow();
		if (killer)
		{
			// The push goes away from the killer. An enemy at x 5 killed from x 3 gets +1, and
			// equal positions also give +1 because Mathf.Sign(0) is 1. With no killer, +1 is used.
			xDirection = (int)Mathf.Sign(controller.transform.position.x - killer.transform.position.x);
        }
		else
		{
			xDirection = 1;
		}

        // Lume only drops when the enemy is inside the camera view scaled by 1.5.
        if (PlayerCamera.singleton.IsInCameraScaled(controller.GetPosition(), 1.5f))
		{
			SpawnLume();
		}

		SpawnEnemiesOnDeath();

		Magic.Helpers.EventManager.SendMessage(controller.gameObject, CustomMessage.EnemyUnspawned);

		deathForceRandMultiplier = UnityEngine.Random.Range(GlobalGameParam.singleton.minRandomMultiplierDeathForces, GlobalGameParam.singleton.maxRandomMultiplierDeathForces);
		// With colliders off and rotation unfrozen, the death curves can move and spin the body
		// freely; RealDeath and Exit freeze rotation again.
		controller.colliders.SetActive(false);
		controller.RigidB2D.constraints = RigidbodyConstraints2D.None;
		if (controller.pixelShaderPresetsComponent)
		{
			controller.pixelShaderPresetsComponent.ApplyChange(PixelShaderPresets.SpecialPreset.Invisible, 5f, 0f);
		}
		base.Enter();
	}

	public override void UpdateState()
	{
		controller.IsDead = true;
		// This is repeated every frame so gravity never acts during the death motion.
		controller.NoGravityNextFrame = true;
		base.UpdateState();
	}

	public override void LateUpdateState()
	{
		if (startedDeathAnim && controller.pixelShaderPresetsComponent)
		{
			float animatorStateLength = controller.GetAnimatorStateLength();
			// The fade blend is time in state over animation length, clamped to 0–1; 0.3 s into a
			// 0.6 s animation gives 0.5. A NaN result, such as 0/0, is skipped.
			float blend = Mathf.Clamp(base.timeSinceInState / animatorStateLength, 0f, 1f);
			if (!float.IsNaN(blend))
			{
				controller.pixelShaderPresetsComponent.UpdateBlend(PixelShaderPresets.SpecialPreset.Invisible, blend);
			}
		}
		base.LateUpdateState();
	}

	public override void FixedUpdateState()
	{
		// Play is requested again every physics step until a "Death"-tagged state is actually
		// active.
		if (!startedDeathAnim)
		{
			if (controller.IsAnimatorStateWithTagActive("Death"))
			{
				startedDeathAnim = true;
			}
			else
			{
				controller.AnimatorPlay("Death");
			}
		}
		// If the death animation has not started within 0.5 s, the enemy is destroyed immediately.
		if (base.timeSinceInState > 0.5f && !startedDeathAnim)
		{
			RealDeath();
			return;
		}
		if (startedDeathAnim || base.timeSinceInState > 0.5f)
		{
			float deathRatio = controller.GetAnimatorStateTime();
			float animLength = controller.GetAnimatorStateLength();
			// The ratio is time over the animation length, plus deathDurationOffset when movement
			// is applied. A 1 s animation with a 0.5 s offset reaches 0.5 at 0.75 s and ends the
			// death at 1.5 s.
			deathRatio = base.timeSinceInState / (animLength + (applyDeathMovement ? GlobalGameParam.singleton.deathDurationOffset : 0f));

			if (!float.IsNaN(deathRatio))
			{
				if (deathRatio < 1f)
				{
                    if (applyDeathMovement)
                    {
                        // Each step adds the curve offsets to the current position and rotation,
                        // so the motion builds up step by step.
                        Vector2 position = new Vector2((float)xDirection * GlobalParam.GlobalGameParam.xModificationOnDeath.Evaluate(deathRatio) * GlobalParam.GlobalGameParam.xforceOnDeath, GlobalParam.GlobalGameParam.yModificationOnDeath.Evaluate(deathRatio) * GlobalParam.GlobalGameParam.yforceOnDeath) + controller.RigidB2D.position;
                        controller.RigidB2D.MovePosition(position);
                        controller.RigidB2D.MoveRotation((float)xDirection * GlobalParam.GlobalGameParam.torqueToAddOnDeath + controller.RigidB2D.rotation);
                    }
				}
				else
				{
					RealDeath();
					return;
				}
				// The effect plays once, on the first step with a positive ratio; overrideDeathFx
				// is used unless it equals string.Empty.
				if (!deathFxPlayed && deathRatio > 0f)
				{
					deathFxPlayed = true;
					FxSpawner.SpawnFx((overrideDeathFx != string.Empty) ? overrideDeathFx : GlobalGameParam.singleton.fxOnEnemyDeath, controller, true);
				}
			}
			else
			{
				// A NaN ratio ends the death at once.
				RealDeath();
				return;
			}
		}
		base.FixedUpdateState();
	}

	private void RealDeath()
	{
		if (controller.colliders)
		{
			controller.colliders.SetActive(true);
		}
		controller.RigidB2D.constraints = RigidbodyConstraints2D.FreezeRotation;
		controller.EffectiveDestroySelf();
	}

	private void SpawnLume()
	{
        if (UnityEngine.Random.value < dropRatio)
        {
            // The int Range upper bound is exclusive, so the +1 makes maxLumeOnDeath reachable; 1
            // and 3 give 1, 2 or 3 lumes.
            int lumeCount = UnityEngine.Random.Range(minLumeOnDeath, maxLumeOnDeath + 1);
            for (int i = 0; i < lumeCount; i++)
            {
                switch (lumeType)
                {
                    case LumeSpawnType.LifeAndMana:
                        if (UnityEngine.Random.value < powerUpLumeRatio)
                        {
                            FxSpawner.SpawnFx(GlobalParam.FxList.fxReferences.lumePowerup, controller.transform.position, default(Quaternion), true);
                        }
                        else
                        {
                            FxSpawner.SpawnFx(GlobalParam.FxList.fxReferences.lumeLife, controller.transform.position, default(Quaternion), true);
                        }
                        break;
                    case LumeSpawnType.Checkpoint:
                        // Checkpoint lume gets its value set only when the spawned object has a
                        // CheckPointLumeOnEnable component.
                        GameObject checkpointLume = FxSpawner.SpawnFx(GlobalParam.FxList.fxReferences.lumeCheckpoint, controller.transform.position, default(Quaternion), true);
                        if (checkpointLume)
                        {
                            CheckPointLumeOnEnable checkPointLumeOnEnable = checkpointLume.GetComponent<CheckPointLumeOnEnable>();
                            if (checkPointLumeOnEnable != null)
                            {
                                checkPointLumeOnEnable.value = checkpointLumeValue;
                            }
                        }
                        break;
                }
            }
        }
	}

    private void SpawnEnemiesOnDeath()
    {
        if (enemiesSpawnedOnDeath == null || whereToSpawnOnDeath == null)
        {
            return;
        }
        foreach (var reference in enemiesSpawnedOnDeath)
        {
            if (reference == null)
            {
                continue;
            }

            Vector3 start = whereToSpawnOnDeath.position;
            float speed = UnityEngine.Random.Range(minSpawnSpeed, maxSpawnSpeed);

            // The X offset lies in ±xRandom/2; with xRandom 0.5 it is in −0.25..0.25. Y is at
            // least 1, so children always land above the spawn point.
            Vector3 endOffset = new Vector3(UnityEngine.Random.value * xRandom - xRandom * 0.5f, Mathf.Max(1f, UnityEngine.Random.value * yRandom));
            float endOffsetDistance = UnityEngine.Random.Range(minDistance, endOffset.magnitude);

            // The landing point lies along the offset direction at the rolled distance, nudged 0.1
            // toward the camera on Z.
            Vector3 end = start + endOffset.normalized * endOffsetDistance + Vector3.forward * -0.1f;

            GameObject enemy = EnemiesManager.SpawnEnemy(reference.Prefab, start, speed, end);
            if (enemy)
            {
                var enemyController = enemy.GetComponent<AI2DController>();
                if (enemyController)
                {
                    enemyController.SpawnWithExactPosition = false;
                }
            }
        }
    }

	public override void Exit()
	{
		if (controller.pixelShaderPresetsComponent)
		{
			controller.pixelShaderPresetsComponent.RemoveChanges(PixelShaderPresets.SpecialPreset.Invisible);
		}
		controller.RigidB2D.constraints = RigidbodyConstraints2D.FreezeRotation;
		base.Exit();
	}

	public override void ReceiveMessage(Enum enumValue, object value)
	{
	}

	public override void GetTransitionParam(object param)
	{
		base.GetTransitionParam(param);
		// The killer is only stored when the parameter is a GameObject; otherwise the previous
		// value stays and Enter uses it for direction.
		if (param is GameObject)
		{
			killer = (GameObject)param;
		}
	}

	public override bool TransitionOverride(string tag)
	{
		// The requested tag is ignored, and the base check always runs with an empty tag.
		return base.TransitionOverride(string.Empty);
	}
}

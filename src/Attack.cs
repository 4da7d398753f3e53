/*
 * Serializable data types that describe attacks for the inspector, plus the small amount of
 * runtime logic that reads them. Attack holds the shared values. PlayerAttack adds special-attack
 * steps, combo-meter gating and a hit effect choice. EnemyAttack adds range, projectile and
 * cooldown data, and tracks its cooldown with a coroutine run on the global gameplay manager.
 * AttackColliders checks whether a given FightCollider or Transform belongs to an attacker. The
 * attack sets group these arrays, and the player set filters its attacks by the combo thresholds
 * that player has unlocked.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using VelveTec;

[System.Serializable]
public class Attack
{
	[Header("Classic values")]
	public string Name;
	public float duration;
	public float damageValue;
	public Vector2 ForceApplied;
	public Vector2 addForceRandomX;
	public Vector2 addForceRandomY;

	[Header("Attacker Movement")]
	public AnimationCurve xMovement;
	public AnimationCurve yMovement;
	public AnimationCurve gravityMovement;

	public float movementRatioX						= 0f;
	public float movementRatioXRandomBonus			= 0f;
	public float movementRatioY						= 0f;
	public float movementRatioYRandomBonus			= 0f;

	[Header("Override MagicBox")]
	public bool overrideMagicBoxMovement			= false;
	public float xMovementForce						= 0f;
	public float yMovementForce						= 0f;
	public bool removeTrail							= false;

	public float stunDuration						= 0f;

	public float stunPhysicDuration					= 0f;
	public bool stunEveryBody						= false;

	[Header("Stun Player")]
	public bool stunPlayer						    = false;
	public float stunPlayerDuration					= 0f;

	[Header("Sounds")]
	public bool heavySound	= false;

	[Header("Animation")]
	public float animatorSpeed						= 1f;

	[Header("Other")]
	public bool interuptible = true;
	public bool onlyHitOneTimePerTarget				= true;
	public bool interuptibleByJumpDash				= true;


	[Header("Frame stun (only for player and controlled)")]
	public float stunValue							= 1f;
}


[System.Serializable]
public class PlayerAttack : Attack
{
	[Header("Player Behavior")]
	public bool OnlyHitOneTime						= false;

	[Header("Special Attack")]
	public bool isSpecialAttack						= false;
	public float minimumCharge						= 0f;
	public SpecialAttackSteps[] specialAttackSteps;

	[Header("Combo meter")]
	public int comboMeterThresholdCountNeeded		= 0;

	[Header("Fx")]
	public PlayerHitFxType hitFxType				= PlayerHitFxType.normal;
	public float maxAttackDurationRatio				= 2f;

	public enum PlayerHitFxType
	{
		normal,
		heavy
	}

	/// <summary>
	/// Any Attack that is not a PlayerAttack keeps the normal type, so enemy attacks always get
	/// hitByPlayerFx; the default label also sends unknown enum values to the normal effect.
	/// </summary>
	public static string GetFxDependingOnAttackType(Attack attack)
	{
		PlayerHitFxType fxType					= PlayerHitFxType.normal;
		if(attack is PlayerAttack)
		{
			fxType 								= (attack as PlayerAttack).hitFxType;
		}

		switch(fxType)
		{
		case PlayerHitFxType.normal :
		default :
			{
				return GlobalParam.FxList.fxReferences.hitByPlayerFx;	
			}
		case PlayerHitFxType.heavy :
			{
				return GlobalParam.FxList.fxReferences.hitByPlayerHeavyFx;
			}
		}
	}
}

[System.Serializable]
public class EnemyAttack : Attack
{
	[Header("--- NPC Specific ---")]
	public bool removeCharacterCollider				= false;
	[StateName]
	public string overrideStateToGo;

	[Header("When Attack Happen")]
	public float rangeBonus							= 0f;
	public float rangeYBonus						= 0f;
	public float attackCoolDown						= 0f;

	[Header("Ranged specific")]
	public BundleReference projectile;
	public bool projectileAlwaysSameDirectionAsOwner		= false;
	public bool overrideTargetTrajectory					= false;
	public ProjectilesInfos[] projectilesInfos;

	/// <summary>
	/// Returns null while the bundle reference is not set up; otherwise Init runs on every read,
	/// before Prefab is returned.
	/// </summary>
	public GameObject ProjectileToSpawn
	{
		get
		{
			if (projectile.IsSetup == false)
			{
				return null;
			}

			projectile.Init();

			return projectile.Prefab;
		}
	}

	/// <summary>
	/// Seconds left before the attack may be used again; zero or below means ready, which is what
	/// CanBeUsed tests.
	/// </summary>
	private float canBeUsedIn						= 0f;

	public bool stoppedByGroundOrWall				= true;

	public float goToFallingAnimIfNotGroundedAtRatio= 0.8f;


	public float chanceToHappenRatio 				= 1f;

	public bool waitEventForSpawnProjectile			= true;
	public bool addRandomAtLaunch          		    = true;

	public Vector2 overrideTrajectory				= Vector2.zero;
	/// <summary>
	/// Attack is a plain serializable class with no StartCoroutine of its own, so the countdown is
	/// hosted on the GlobalGameplayManager singleton; a cooldown of zero or less starts nothing and
	/// leaves CanBeUsed true.
	/// </summary>
	public void AttackUsed()
	{
		if(attackCoolDown > 0f)
		{
			SingletonMagic<GlobalGameplayManager>.singleton.StartCoroutine(WaitForCoolDown());
		}
	}

	public bool CanBeUsed()
	{
		return (canBeUsedIn <= 0f);
	}

	public void ResetCooldown()
	{
		canBeUsedIn 								= 0f;
	}

	/// <summary>
	/// Counts down by the frame deltaTime, so a 2 s cooldown at 60 fps lasts about 120 frames; the
	/// remaining value usually ends slightly below zero, and ResetCooldown sets it back to exactly
	/// 0.
	/// </summary>
	public IEnumerator WaitForCoolDown()
	{
		canBeUsedIn 								= attackCoolDown;
		while(canBeUsedIn > 0f)
		{
			canBeUsedIn -= Time.deltaTime;
			yield return null;
		}

		ResetCooldown();
	}
}

[System.Serializable]
public class ProjectilesInfos
{
	public int angleOffset							= 0;
	public float forceFactor						= 1f;
}


[System.Serializable]
public class SpecialAttackSteps
{
	[Tooltip("Time in seconds")]
	public float startAfter;
	public bool spawnExplosion;
	public float shakeCamValue;
	[HideInInspector]
	public int index;
	public float damageValue						= 1f;
	public float stunValue							= 1f;
	public float animMovementMultiplier				= 1f;

	/// <summary>
	/// Fraction of the animation at which this step is cut, kept between 0 and 1 by the Range
	/// attribute; 1 plays it fully.
	/// </summary>
	[Range(0f,1f)]
	public float cutAnimAtRatio						= 1f;
}


[System.Serializable]
public struct AttackColliders
{
	public Collider2D attackCol;
	[HideInInspector]
	public FightCollider attackColFightCollider;
	public Collider2D specialAttackCol;
	[HideInInspector]
	public FightCollider specialAttackColFightCollider;
	public AdditionnalAttackCollider[] additionnalAttackColliders;

	/// <summary>
	/// True when test is the main, the special or any additional collider's FightCollider; the loop
	/// stops at the first match among the additional ones.
	/// </summary>
	public bool FightColliderInAttackColliders(FightCollider test)
	{
		bool additionalHit									= false;
		for(int i = 0; i < additionnalAttackColliders.Length; i++)
		{
			if(additionnalAttackColliders[i].attackColFightCollider == test)
			{
				additionalHit							= true;
				break;
			}
		}

		return (attackColFightCollider == test || specialAttackColFightCollider == test || additionalHit);
	}

	/// <summary>
	/// Same check as above, done by comparing each FightCollider's transform with the given
	/// Transform.
	/// </summary>
	public bool FightColliderInAttackColliders(Transform test)
	{
		bool additionalHit									= false;
		for(int i = 0; i < additionnalAttackColliders.Length; i++)
		{
			if(additionnalAttackColliders[i].attackColFightCollider.transform == test)
			{
				additionalHit							= true;
				break;
			}
		}

		return (attackColFightCollider.transform == test || specialAttackColFightCollider.transform == test || additionalHit);
	}
}

[System.Serializable]
public class AdditionnalAttackCollider
{
	public Collider2D attackCol;
	[HideInInspector]
	public FightCollider attackColFightCollider;
}


[System.Serializable]
public abstract class AttacksSet
{
}

[System.Serializable]
public class PlayerAttacksSet : AttacksSet
{
	public string Name;
	public PlayerAttackSetType type;
	public PlayerAttack[] attacks;
	[System.NonSerialized]
	public int currentAttackIndex					= 0;
	[System.NonSerialized]
	public Coroutine lastResetCoroutine;
	public float timeBeforeResetCombo				= 5f;

	/// <summary>
	/// Keeps the attacks whose threshold is at most the unlocked count for this controller's UI id,
	/// in their original order; with thresholds 0, 1 and 3 and an unlocked count of 2, the first
	/// two are returned. A new array is built on each call.
	/// </summary>
	public PlayerAttack[] GetAttacks(Custom2DController controller)
	{
		return attacks.Where(attack => attack.comboMeterThresholdCountNeeded <= SingletonMagic<GlobalGameplayManager>.singleton.GetUnlockedComboThresholdCount (controller.GetIdPlayerUI_ID())).ToArray();
	}
}

[System.Serializable]
public class EnemyAttacksSet : AttacksSet
{
	public string Name;
	public EnemyAttackSetType type;
	public EnemyAttack[] attacks;
}

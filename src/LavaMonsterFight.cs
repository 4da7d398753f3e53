/*
 * Damage handling for a lava monster. Incoming hits pass a series of gates: the component and
 * behavior must accept hits, the attack must not target players only, and the attacker must be
 * allowed by the player and enemy flags. An accepted hit applies damage through the health
 * manager, blocks further damage for a while, may push the monster, may freeze the attacker, and
 * reports player hits through EventManager. Results go back in the shared hitDoneInfoBuffer. Start
 * must run before any hit arrives, because it caches the cast behavior.
 */
using UnityEngine;
using Magic.Helpers;



public class LavaMonsterFight : FightComponent
{
	public bool canBeHitByEnemies = false;
	public bool hitOnlyOnePerGroup = false;

	[Header("LavaMonster Specific")]
	public bool canBeHitByPlayers = true;

	[HideInInspector]
	public System.Action OnHit;

	LavaMonsterBehavior lavaBehavior;

	protected override void Start ()
	{
		base.Start ();

		// A direct cast, so a CustomBehavior that is not a LavaMonsterBehavior throws
		// InvalidCastException here.
		lavaBehavior = ((LavaMonsterBehavior)CustomBehavior);
	}

	public override HitDoneInfo ReceivedDamage (FightCollider.FightColliderInfo fightColliderInfo, FightCollider.AttackValues attackValues, bool showFx = true, bool vibration = true)
	{
		// The same hitDoneInfoBuffer object is returned by every call, so a caller must read
		// hitDone before the next hit overwrites it.
		if ((CanReceiveDamages == false) || (CustomBehavior.canBeHit == false))
		{
			hitDoneInfoBuffer.hitDone = false;
			return hitDoneInfoBuffer;
		}

		// Comparing the attacker with this stops the monster from damaging itself with its own
		// attack colliders.
		if ((CanApplyDamage && CustomBehavior && CustomBehavior.IsDead == false && attackValues.attackerFightComponent != this))
		{
			if ((CustomBehavior) && (CustomBehavior.HealthManager) && (CustomBehavior.RigidB2D) && (fightColliderInfo.attackOnlyPlayers == false))
			{



				bool hit = CanLavaObjectBeHit (attackValues.attackerFightComponent);



				if (hit)
				{
					// Cleared before damage is applied, so any later hits fail the CanApplyDamage
					// check above while it stays false.
					this.CanApplyDamage = false;

					this.WaitAndSetCanApplyDamage ();

					// When blockEveryThing is set, no damage is applied and dead stays true.
					bool dead = true;
					if (blockEveryThing == false)
					{
						// A power-up hit scales the damage, so 10 damage with a
						// powerupDamageReceiveRatio of 1.5 applies 15. Without a power-up the
						// ratio is 1.
						dead = lavaBehavior.HealthManager.ApplyDamage (((attackValues.powerUpDamage ? powerupDamageReceiveRatio : 1f) * attackValues.damage), attackValues.attackerFightComponent ? attackValues.attackerFightComponent.gameObject : null);
					}

					if ((takeIntoSpawnedEnemiesStats) && (dead == false) && (attackValues != null) && (attackValues.attackerFightComponent))
					{
						StatisticsManager.EnemyKilled (attackValues.attackerFightComponent.Controller2D);
					}

					if(dead == true)
					{
						ApplyHitForceLight(attackValues.force * lavaBehavior.receiveForceFromHitsRatio, lavaBehavior.RigidB2D, lavaBehavior.hitForceDuration,	this, lavaBehavior.hitForceCurve);
					}

					if (attackValues.attackerFightComponent)
					{
						// A non-controlled attacker is frozen with its current player attack
						// values, and a controlled one with its current enemy attack values. The
						// physics stun is stunPhysicDuration + 5 × the size bonus, and the total
						// is attack duration + the larger of the two stuns. For example, a stun of
						// 0.2, a physics stun of 0.1 and a bonus of 0.02 give a physics stun of
						// 0.2, so the total is the duration + 0.2.
						if((attackValues.attackerFightComponent.Controller2D.isPlayer) || (GlobalParam.GlobalGameParam.stunWhenPlayersAreHit == true))
						{
							if(!attackValues.attackerFightComponent.Controller2D.isControlled)
							{
								attackValues.attackerFightComponent.Controller2D.StartFreezeCoroutines (attackValues.attackerFightComponent.Controller2D.FightP.CurrentPlayerAttack.stunDuration, attackValues.attackerFightComponent.Controller2D.FightP.CurrentPlayerAttack.stunPhysicDuration + GlobalGameParam.singleton.stunDurationBonusPerUnitySize * 5f, attackValues.attackerFightComponent.CurrentAttack.duration + Mathf.Max (attackValues.attackerFightComponent.Controller2D.FightP.CurrentPlayerAttack.stunDuration, 
                                attackValues.attackerFightComponent.Controller2D.FightP.CurrentPlayerAttack.stunPhysicDuration + GlobalGameParam.singleton.stunDurationBonusPerUnitySize * 5f), true);
							}
							else
							{
								attackValues.attackerFightComponent.Controller2D.StartFreezeCoroutines (attackValues.attackerFightComponent.Controller2D.FightE.CurrentEnemyAttack.stunDuration, attackValues.attackerFightComponent.Controller2D.FightE.CurrentEnemyAttack.stunPhysicDuration +
                                GlobalGameParam.singleton.stunDurationBonusPerUnitySize * 5f, attackValues.attackerFightComponent.CurrentAttack.duration + Mathf.Max (attackValues.attackerFightComponent.Controller2D.FightE.CurrentEnemyAttack.stunDuration,  attackValues.attackerFightComponent.Controller2D.FightE.CurrentEnemyAttack.stunPhysicDuration + GlobalGameParam.singleton.stunDurationBonusPerUnitySize * 5f), true);
							}
						}
					}

					if (attackValues.attackerFightComponent)
					{
						// Only player or controlled attackers raise PlayerHitEnemy; hitInfoBuffer
						// is reused for each message.
						if ((attackValues.attackerFightComponent.Controller2D.isPlayer == true) || (attackValues.attackerFightComponent.Controller2D.isControlled == true))
						{
							hitInfoBuffer.attacker = attackValues.attackerFightComponent.gameObject;
							hitInfoBuffer.victim = gameObject;
							hitInfoBuffer.damageValue = attackValues.damage;
							EventManager.SendMessage (hitInfoBuffer, CustomMessage.PlayerHitEnemy);
						}
					}

					//special attack stats
					if(attackValues.attackerFightComponent)
					{
						attackValues.attackerFightComponent.HitSomethingThisAttack = true;
					}

					lavaBehavior.OnHit();

					hitDoneInfoBuffer.hitDone = true;
					return hitDoneInfoBuffer;
				}
			}
		}
		hitDoneInfoBuffer.hitDone = false;
		return hitDoneInfoBuffer;
	}

	/// <summary>
	/// Checks the same gate again and then delegates to ReceivedDamage; the HitDoneInfo it returns
	/// is discarded.
	/// </summary>
	public override void ReceivedDamageFromTrigger (FightCollider.FightColliderInfo colliderInfo, FightCollider.AttackValues attackValues, GameObject triggerGo, bool showFx = true, bool vibration = true)
	{
		if ((CanReceiveDamages == false) || (CustomBehavior.canBeHit == false))
		{
			return;
		}

		ReceivedDamage (colliderInfo, attackValues, showFx, vibration);
	}

	/// <summary>
	/// A null attacker can always hit. When canBeHitByPlayers is false, player and controlled
	/// attackers are refused. When canBeHitByEnemies is false, other lava monsters and attackers
	/// that are neither player nor controlled are refused.
	/// </summary>
	private bool CanLavaObjectBeHit(FightComponent attackerFightComp)
	{
		bool ret = true;
		if (attackerFightComp)
		{
			if(canBeHitByPlayers == false)
			{
				if(attackerFightComp.Controller2D)
				{
					if ((attackerFightComp.Controller2D.isPlayer == true) || (attackerFightComp.Controller2D.isControlled == true))
					{
						ret = false;
						return ret;
					}
				}
			}

			if(canBeHitByEnemies == false)
			{
				if((attackerFightComp.CustomBehavior is LavaMonsterBehavior) || ((attackerFightComp.Controller2D) && (attackerFightComp.Controller2D.isPlayer == false) && (attackerFightComp.Controller2D.isControlled == false)))
				{
					ret = false;
				}
			}
		}

		return ret;
	}

	public override bool CanOnlyHitOneTimeThisObject ()
	{
		return (hitOnlyOnePerGroup);
	}
}

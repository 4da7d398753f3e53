/*
 * Writes selected attack settings onto an EnemyFight component when this activable fires. OnEnable
 * maps GameObject and EnemyFight entries to ActivateTransform, which skips a missing component and
 * calls the static ApplyChanges. Each value is written only when its change flag is set, whether
 * the activable is activated or deactivated.
 */
using Magic.Helpers;
using System;
using UnityEngine;

[AddComponentMenu("Activable/ChangeEnemyFightTargetActivable")]
public class ChangeEnemyFightTargetActivable : ReferenceActivable
{
	private static readonly Type[] compatibleTypes = new Type[3]
	{
		typeof(GameObject),
		typeof(Reference),
		typeof(EnemyFight)
	};

	[Space]
	public bool changeMinAttackCooldown;

	[ShowOnCondition("changeMinAttackCooldown", false)]
	public float newMinAttackCooldown;

	[Space]
	public bool changeMaxAttackCooldown;

	[ShowOnCondition("changeMaxAttackCooldown", false)]
	public float newMaxAttackCooldown;

	[Space]
	public bool changeCanChooseToAttack;

	[ShowOnCondition("changeCanChooseToAttack", false)]
	public bool newCanChooseToAttack;

	public override Type[] CompatibleTypes => compatibleTypes;

	public override void OnEnable()
	{
		activationCallbacks[typeof(GameObject)] = delegate(bool activated, UnityEngine.Object reference)
		{
			// GetComponent yields null if the GameObject has no EnemyFight, and that case is
			// dropped by the null check below.
			ActivateTransform(activated, ((GameObject)reference).GetComponent<EnemyFight>());
		};
		activationCallbacks[typeof(EnemyFight)] = delegate(bool activated, UnityEngine.Object reference)
		{
			ActivateTransform(activated, (EnemyFight)reference);
		};
		base.OnEnable();
	}

	private void ActivateTransform(bool activated, EnemyFight toChange)
	{
		if (!(toChange == null))
		{
			ApplyChanges(this, toChange);
		}
	}

	public static void ApplyChanges(ChangeEnemyFightTargetActivable activable, EnemyFight toChange)
	{
		// The minimum and maximum cooldowns are written independently, so nothing here keeps the
		// minimum at or below the maximum.
		if (activable.changeMinAttackCooldown)
		{
			toChange.minAttackCooldown = activable.newMinAttackCooldown;
		}
		if (activable.changeMaxAttackCooldown)
		{
			toChange.maxAttackCooldown = activable.newMaxAttackCooldown;
		}
		if (activable.changeCanChooseToAttack)
		{
			toChange.CanChooseToAttack = activable.newCanChooseToAttack;
		}
	}
}

/*
 * Pushes one of two parameter sets onto a FightCollider found under a referenced GameObject:
 * paramOnActivate on activation and paramOnDeactivate on deactivation. Each FightColliderParam
 * holds pairs of an override flag and a value. ApplyFightColliderParam writes only the flagged
 * values and leaves every other collider field as it was.
 */
using Magic.Helpers;
using System;
using UnityEngine;

[AddComponentMenu("Activable/ChangeFightColliderparameterTargetActivable")]
public class ChangeFightColliderparameterTargetActivable : ReferenceActivable
{
	[Serializable]
	public class FightColliderParam
	{
		[ShowOnCondition("overrideOverrideDamageValue", false)]
		public float overrideDamageValue = -1f;

		public bool overrideOverrideDamageValue;

		[Space]
		[ShowOnCondition("overrideOverrideForceValue", false)]
		public Vector2 overrideForceValue = Vector2.zero;

		public bool overrideOverrideForceValue;

		[Space]
		public bool overrideDamageDilution;

		[ShowOnCondition("overrideDamageDilution", false)]
		public bool damageDilution;

		[Space]
		public bool overrideAttackOnlyEnemies;

		[ShowOnCondition("overrideAttackOnlyEnemies", false)]
		public bool attackOnlyEnemies;

		[Space]
		public bool overrideAttackOnlyPlayers;

		[ShowOnCondition("overrideAttackOnlyPlayers", false)]
		public bool attackOnlyPlayers;

		[Space]
		public bool overrideShouldNotHitmask;

		[ShowOnCondition("overrideShouldNotHitmask", false)]
		public LayerMask shouldNotHitmask;
	}

	/// <summary>
	/// No FightCollider type is listed, so a collider is only reached through a GameObject, which
	/// is the one callback registered.
	/// </summary>
	private static readonly Type[] compatibleTypes = new Type[2]
	{
		typeof(GameObject),
		typeof(Reference)
	};

	public FightColliderParam paramOnActivate;

	public FightColliderParam paramOnDeactivate;

	public override Type[] CompatibleTypes => compatibleTypes;

	public override void OnEnable()
	{
		activationCallbacks[typeof(GameObject)] = delegate(bool activated, UnityEngine.Object reference)
		{
			ActivateFightCollider(activated, (GameObject)reference);
		};
		base.OnEnable();
	}

	private void ActivateFightCollider(bool activated, GameObject reference)
	{
		if (!(reference == null))
		{
			// GetComponentInChildren checks the object and then its descendants and returns the
			// first match; any further FightCollider in the hierarchy is left untouched.
			FightCollider fightCollider = reference.GetComponentInChildren<FightCollider>();
			if (fightCollider)
			{
				// If every flag in the chosen set is off, for example in a fresh
				// paramOnDeactivate, that transition changes nothing.
				if (activated)
				{
					ApplyFightColliderParam(paramOnActivate, fightCollider);
				}
				else
				{
					ApplyFightColliderParam(paramOnDeactivate, fightCollider);
				}
			}
		}
	}

	private void ApplyFightColliderParam(FightColliderParam parameters, FightCollider collider)
	{
		if (parameters.overrideOverrideDamageValue)
		{
			collider.overrideDamageValue = parameters.overrideDamageValue;
		}
		if (parameters.overrideOverrideForceValue)
		{
			collider.overrideForceValue = parameters.overrideForceValue;
		}
		if (parameters.overrideDamageDilution)
		{
			collider.damageDilution = parameters.damageDilution;
		}
		if (parameters.overrideAttackOnlyEnemies)
		{
			collider.attackOnlyEnemies = parameters.attackOnlyEnemies;
		}
		if (parameters.overrideAttackOnlyPlayers)
		{
			collider.attackOnlyPlayers = parameters.attackOnlyPlayers;
		}
		if (parameters.overrideShouldNotHitmask)
		{
			collider.shouldNotHitMask = parameters.shouldNotHitmask;
		}
	}
}

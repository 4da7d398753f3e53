/*
 * Defines an asset of modifier groups for an enemy. There are Modifiers bound to AI2DController,
 * EnemyFight, HealthManager and EnemyAttack, per-attack modifiers addressed by attack set name and
 * index, and state modifiers. It also holds skin, collider, shadow and jump-ratio settings. The
 * copy constructors rebuild each Modifiers and each array element by element instead of sharing
 * them with the source.
 */
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "enemyPreset", menuName = "Magic/Enemy Properties Preset")]
public class EnemiesPropertiesPreset : ScriptableObject
{
	private void Awake()
	{
	}

	public EnemiesPropertiesPreset.EnemyModifiers enemyModifiers;

	[Serializable]
	public class EnemyAttackModifier
	{
		public EnemyAttackModifier()
		{
		}

		public EnemyAttackModifier(EnemiesPropertiesPreset.EnemyAttackModifier emod)
		{
			// string.Copy throws ArgumentNullException when the source name is null.
			this.AttackSetName = string.Copy(emod.AttackSetName);
			this.AttackIndex = emod.AttackIndex;
			this.AttackModifier = new Modifiers(emod.AttackModifier);
		}

		public string AttackSetName;

		public int AttackIndex;

		/// <summary>
		/// Each attack modifier starts bound to the EnemyAttack type.
		/// </summary>
		public Modifiers AttackModifier = new Modifiers
		{
			type = typeof(EnemyAttack)
		};
	}

	[Serializable]
	public class EnemyModifiers
	{
		public EnemyModifiers()
		{
		}

		public EnemyModifiers(EnemiesPropertiesPreset.EnemyModifiers emod)
		{
			this.AI2DControllerModifier = new Modifiers(emod.AI2DControllerModifier);
			this.EnemyFightModifier = new Modifiers(emod.EnemyFightModifier);
			this.HealthModifier = new Modifiers(emod.HealthModifier);
			// The source's AttackSetModifier and SpecialAttackSetModifier arrays must be non-null,
			// since their lengths are read and, unlike StateModifier, they have no initializer.
			this.AttackSetModifier = new EnemiesPropertiesPreset.EnemyAttackModifier[emod.AttackSetModifier.Length];
			for (int i = 0; i < emod.AttackSetModifier.Length; i++)
			{
				this.AttackSetModifier[i] = new EnemiesPropertiesPreset.EnemyAttackModifier(emod.AttackSetModifier[i]);
			}
			this.SpecialAttackSetModifier = new EnemiesPropertiesPreset.EnemyAttackModifier[emod.SpecialAttackSetModifier.Length];
			for (int j = 0; j < emod.SpecialAttackSetModifier.Length; j++)
			{
				this.SpecialAttackSetModifier[j] = new EnemiesPropertiesPreset.EnemyAttackModifier(emod.SpecialAttackSetModifier[j]);
			}
			this.LoopAttackModifier = new Modifiers(emod.LoopAttackModifier);
			this.StateModifier = new Modifiers[emod.StateModifier.Length];
			for (int k = 0; k < emod.StateModifier.Length; k++)
			{
				this.StateModifier[k] = new Modifiers(emod.StateModifier[k]);
			}
			this.skinToApply = emod.skinToApply;
			this.removeCharacterCollider = emod.removeCharacterCollider;
			this.noShadow = emod.noShadow;
			this.AllJumpRatio = emod.AllJumpRatio;
		}

		public Modifiers AI2DControllerModifier = new Modifiers
		{
			type = typeof(AI2DController)
		};

		public Modifiers EnemyFightModifier = new Modifiers
		{
			type = typeof(EnemyFight)
		};

		public Modifiers HealthModifier = new Modifiers
		{
			type = typeof(HealthManager)
		};

		public EnemiesPropertiesPreset.EnemyAttackModifier[] AttackSetModifier;

		public EnemiesPropertiesPreset.EnemyAttackModifier[] SpecialAttackSetModifier;

		public Modifiers LoopAttackModifier = new Modifiers
		{
			type = typeof(EnemyAttack)
		};

		public Modifiers[] StateModifier = new Modifiers[0];

		public string skinToApply = string.Empty;

		public bool removeCharacterCollider;

		public bool noShadow;

		/// <summary>
		/// The default is -1 and is copied as is.
		/// </summary>
		public float AllJumpRatio = -1f;
	}
}

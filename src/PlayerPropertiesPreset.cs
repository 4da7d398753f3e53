/*
 * Defines a project asset, creatable from the Magic menu, that stores one player preset. The
 * preset is a Modifiers entry tagged with each player component type it targets, plus a list of
 * per-attack entries. The nested copy constructors build a working copy of a preset: they rebuild
 * every entry through Modifiers' own copy constructor and allocate a new attack array, so
 * replacing entries in the copy leaves the asset's own arrays untouched.
 */
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "playerPreset", menuName = "Magic/Player Properties Preset")]
public class PlayerPropertiesPreset : ScriptableObject
{
    [Serializable]
    public class PlayerModifiers
    {
        /// <summary>
        /// Each entry records in its type field the component class its settings are meant for, set
        /// by the field initializer.
        /// </summary>
        public Modifiers PlayerControllerCustomModifier = new Modifiers { type = typeof(PlayerControllerCustom) };
        public Modifiers PlayerFightModifier = new Modifiers { type = typeof(PlayerFight) };
        public Modifiers HealthModifier = new Modifiers { type = typeof(HealthManager) };
        public Modifiers rigidbodyModifier = new Modifiers { type = typeof(Rigidbody2D) };
        public Modifiers animationEventsHandlerModifier = new Modifiers { type = typeof(AnimationEventsHandler) };
        public Modifiers dashStateModifier = new Modifiers { type = typeof(PlayerState_Dash) };
        /// <summary>
        /// Starts as an empty array rather than null, so the copy constructor can read Length on a
        /// default instance.
        /// </summary>
        public PlayerAttackModifier[] AttackSetModifier = new PlayerAttackModifier[0];
        public PlayerModifiers()
        {
        }

        public PlayerModifiers (PlayerModifiers pm)
        {
            PlayerControllerCustomModifier = new Modifiers(pm.PlayerControllerCustomModifier);
            PlayerFightModifier = new Modifiers(pm.PlayerFightModifier);
            HealthModifier = new Modifiers(pm.HealthModifier);
            rigidbodyModifier = new Modifiers(pm.rigidbodyModifier);
            animationEventsHandlerModifier = new Modifiers(pm.animationEventsHandlerModifier);
            dashStateModifier = new Modifiers(pm.dashStateModifier);
            // The new array has the source's length, so an empty source gives an empty copy and
            // the loop does nothing.
            AttackSetModifier = new PlayerAttackModifier[pm.AttackSetModifier.Length];
            for (int i = 0; i < pm.AttackSetModifier.Length; i++)
            {
                AttackSetModifier[i] = new PlayerAttackModifier(pm.AttackSetModifier[i]);
            }
        }
    }

    [Serializable]
    public class PlayerAttackModifier
    {
        public string AttackSetName;
        public int AttackIndex;
        public Modifiers AttackModifier = new Modifiers { type = typeof(PlayerAttack) };
        public PlayerAttackModifier()
        {
        }
        public PlayerAttackModifier(PlayerAttackModifier emod)
        {
            // string.Copy gives the copy its own string instance with the same text.
            AttackSetName = string.Copy(emod.AttackSetName);
            AttackIndex = emod.AttackIndex;
            AttackModifier = new Modifiers(emod.AttackModifier);
        }
    }

    public PlayerModifiers playerModifiers;
    private void Awake()
    {

    }
}

/*
 * Keeps two game-wide tables keyed by ability: whether each ability is enabled, and which
 * override, if any, applies to it. GlobalAbilitySet is a singleton whose static methods forward to
 * one AbilitySet and one OverideSet built in OnEnable, so those methods rely on it having been
 * enabled. Every ability starts enabled with override None. The enabled table is reset to that
 * state each time the AllScenesLoaded message fires.
 */
using Magic.Helpers;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class GlobalAbilitySet : SingletonNoEdit<GlobalAbilitySet>
{
    private AbilitySet abilities;
    private OverideSet overidesAbilities;

    /// <summary>
    /// Computed once from the AbilityType enum; both tables take their entries from it.
    /// </summary>
    public static AbilityType[] allAbilityValues = (AbilityType[])System.Enum.GetValues(typeof(AbilityType));

    private void OnEnable()
    {
        abilities = new AbilitySet();
        abilities.InitAbilitySet();
        EventManager.AddListener(CustomMessage.AllScenesLoaded, abilities.InitAbilitySet);

        overidesAbilities = new OverideSet();
        overidesAbilities.InitOverideSet();
    }

    private void OnDisable()
    {
        EventManager.RemoveListener(CustomMessage.AllScenesLoaded, abilities.InitAbilitySet);
    }

    public static void InitAbilitySet()
    {
        singleton.abilities.InitAbilitySet();
    }
    public static void EnableAbility(AbilityType type, bool enable)
    {
        // Unlike the query methods, this setter and SetOveride do nothing when the set has not
        // been created.
        if (singleton.abilities != null)
            singleton.abilities.EnableAbility(type, enable);
    }
    public static bool IsAbilityAvailable(AbilityType type)
    {
        return singleton.abilities.IsAbilityAvailable(type);
    }

    public static void InitOverideSet()
    {
        singleton.overidesAbilities.InitOverideSet();
    }

    public static void SetOveride(AbilityType type,OverideAbilityType overideType)
    {
        if (singleton.overidesAbilities != null)
            singleton.overidesAbilities.SetOveride(type, overideType);
    }

    public static bool IsAbilityOveride(AbilityType type)
    {
        return singleton.overidesAbilities.IsOveride(type);
    }

    public static OverideAbilityType GetOverideType(AbilityType type)
    {
        return singleton.overidesAbilities.GetOveride(type);
    }
}

public class AbilitySet
{
    private Dictionary<int,bool> abilitySet = new Dictionary<int, bool>();

    public void InitAbilitySet(object obj = null)
    {
        abilitySet.Clear();

        // Keys are the positions 0 to n-1 in allAbilityValues, not the enum values. EnableAbility
        // and IsAbilityAvailable cast the enum to int, so the two match only when AbilityType's
        // values run from 0 without gaps.
        for (int i = 0; i < GlobalAbilitySet.allAbilityValues.Length; i++)
        {
            abilitySet.Add(i, true); 
        }
    }

    // Apply an AbilitySetEdition, generaly coming from a scene config
    public void ApplyAbilitySet(AbilitySetEdition toApply)
    {
        // Entry i of allValues goes to the ability whose numeric value is i; EnableAbility ignores
        // indices with no key.
        for(int i =0; i < toApply.allValues.Length;++i)
        {
            EnableAbility((AbilityType)i, toApply.allValues[i]);
        }
    }

    public void EnableAbility(AbilityType type, bool enable)
    {
        // Unknown abilities are ignored rather than added, so the table never grows beyond what
        // InitAbilitySet created.
        if(abilitySet.ContainsKey((int)type))
        {
            abilitySet[(int)type] = enable;
        }
    }

    public bool IsAbilityAvailable(AbilityType type)
    {      
        // Indexes directly, so an ability with no key throws KeyNotFoundException, as does any
        // call before InitAbilitySet fills the table.
        return abilitySet[(int)type];
    }
}

public class OverideSet
{

    private Dictionary<AbilityType, OverideAbilityType> overideSet;

    public void InitOverideSet(object obj = null)
    {
        // Builds a fresh dictionary on each call, keyed by the enum values themselves, each set to
        // None.
        overideSet = new Dictionary<AbilityType, OverideAbilityType>();
        for(int i =0;i< GlobalAbilitySet.allAbilityValues.Length;++i)
        {
            overideSet.Add(GlobalAbilitySet.allAbilityValues[i], OverideAbilityType.None);
        }
    }

    public void SetOveride(AbilityType type, OverideAbilityType overideType)
    {
        if (overideSet.ContainsKey(type))
        {
            overideSet[type] = overideType;
        }
    }
    public OverideAbilityType GetOveride(AbilityType type)
    {
        // Missing abilities read as None here instead of throwing, whereas IsOveride indexes
        // directly.
        if (overideSet.ContainsKey(type))
        {
           return overideSet[type];
        }
        return OverideAbilityType.None;
    }

    public bool IsOveride(AbilityType type)
    {
        return overideSet[type] != OverideAbilityType.None ? true : false;
    }
}

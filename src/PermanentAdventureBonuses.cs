/*
 * Holds three arrays of permanent bonuses, for life, power-up and attack, each entry having a
 * name, a ratio and an unlocked flag. The public static methods work on the asset returned by
 * GlobalParam.PermanentAdventureBonuses, which loads it on first use, instead of on any particular
 * instance. Unlocking marks one entry by name, and GetMaxUnlockedBonusRatio reports the largest
 * ratio among unlocked entries. Collectible counts come instead from CollectibleList directories
 * checked against the save data.
 */
using System.Linq;
using UnityEngine;
using Magic.Helpers;

[HelpURL("http://wiki.example/w/page/118190604/HOW%20TO%20-%20Collectibles")]
public class PermanentAdventureBonuses : ScriptableObject
{
    public enum PermanentAdventureBonusType
    {
        Life,
        PowerUp,
        Attack
    }
    
    public string lifeCollectibleDirectoryName = "LifeCollectibles";
    public string powerCollectibleDirectoryName = "PowerUpCollectibles";
    public string attackCollectibleDirectoryName = "AttackCollectibles";

    [System.Serializable]
    public class AdventureBonus
    {
        public string Name;

        public float totalBonusRatio;

        /// <summary>
        /// An auto-property, which Unity does not serialize, so every entry starts locked when the
        /// asset loads and unlocks exist only in memory.
        /// </summary>
        public bool Unlocked {get; set;}

        public AdventureBonus() {}
    }

    public AdventureBonus[] allLifeBonuses;
    public AdventureBonus[] allPowerUpBonuses;
    public AdventureBonus[] allAttackBonuses;
    
    public static void UnlockBonus(PermanentAdventureBonusType type, string nameParam)
    {
        UnlockBonus(GetAllBonusFromType(type), nameParam);
    }

    static void UnlockBonus(AdventureBonus[] allBonuses, string nameParam)
    {
        if (allBonuses == null)
        {
            return;
        }

        // Only the first entry whose Name matches exactly is unlocked; an unknown name changes
        // nothing.
        AdventureBonus foundBonus = allBonuses.Where(bonus => {return bonus.Name == nameParam;}).FirstOrDefault();
        if (foundBonus != null)
        {
            foundBonus.Unlocked = true;
        }
    }

    public static float GetMaxUnlockedBonusRatio(PermanentAdventureBonusType type)
    {
        return GetMaxUnlockedRatio(GetAllBonusFromType(type));
    }

    /// <summary>
    /// Returns the asset's own array, not a copy, so UnlockBonus changes the shared entries; the
    /// result is null when that array is unset.
    /// </summary>
    static AdventureBonus[] GetAllBonusFromType(PermanentAdventureBonusType type)
    {
        AdventureBonus[] allBonuses = null;
        switch (type)
        {
            case PermanentAdventureBonusType.Life:
                allBonuses = GlobalParam.PermanentAdventureBonuses.allLifeBonuses;
                break;
            case PermanentAdventureBonusType.PowerUp:
                allBonuses = GlobalParam.PermanentAdventureBonuses.allPowerUpBonuses;
                break;
            case PermanentAdventureBonusType.Attack:
                allBonuses = GlobalParam.PermanentAdventureBonuses.allAttackBonuses;
                break;
            default:
                break;
        }

        return allBonuses;
    }

    /// <summary>
    /// Reads the global asset through GetAllBonusFromType, even when called on another instance.
    /// </summary>
    public int GetUnlockedBonusOfTypeCount(PermanentAdventureBonusType type)
    {
        int count = 0;
        AdventureBonus[] allBonus = GetAllBonusFromType(type);
        if (allBonus != null)
        {
            count = allBonus.Where(bon => bon.Unlocked).Count();
        }

        return count;
    }

    public int GetUnlockedCollectibleOfTypeCount(PermanentAdventureBonusType type)
    {
        int count = 0;
        string mapGroupName = string.Empty;
        switch (type)
        {
            case PermanentAdventureBonusType.Life:
                mapGroupName = lifeCollectibleDirectoryName;
                break;
            case PermanentAdventureBonusType.PowerUp:
                mapGroupName = powerCollectibleDirectoryName;
                break;
            case PermanentAdventureBonusType.Attack:
                mapGroupName = attackCollectibleDirectoryName;
                break;
            default:
                break;
        }

        // Unlike GetUnlockedBonusOfTypeCount, the directory names come from this instance's
        // fields; GlobalParam.CollectibleList is filled only by LoadAll, and a directory that is
        // not found gives 0.
        CollectibleGroup group = GlobalParam.CollectibleList.GetDirectory(mapGroupName);
        if (group != null)
        {
            foreach (CollectibleMapGroup mapGroup in group.collectibleMapGroup)
            {
                // Adds up, across every map group of the directory, the entries the saved data
                // reports as collected.
                count += mapGroup.collectibleGroup.Count(data => SaveManager.GetSavedData().CollectibleSaveData.IsCollected(data));
            }
        }

        return count;
    }

    static float GetMaxUnlockedRatio(AdventureBonus[] allBonuses)
    {
        if (allBonuses == null)
        {
            return 0f;
        }

        // Starting at 0 means a negative ratio is never returned. Ratios are not summed: unlocked
        // entries at 0.2 and 0.5 with a locked one at 0.8 give 0.5.
        float maxBonusRatio = 0;
        foreach (var bonus in allBonuses)
        {
            if (bonus != null && bonus.Unlocked)
            {
                if (bonus.totalBonusRatio > maxBonusRatio)
                {
                    maxBonusRatio = bonus.totalBonusRatio;
                }
            }
        }

        return maxBonusRatio;
    }
}

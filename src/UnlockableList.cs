/*
 * Asset that lists all unlockables, grouped in directories. OnValidate rebuilds a dictionary keyed
 * by each entry's UniqueName, and Awake and GetUnlockable build it when it is missing.
 * RefreshUnlocked checks each entry's unlock condition against the saved data and calls
 * UnlockAction, which grants a skill, a map or a permanent adventure bonus according to the
 * entry's type. The dictionary has to exist before RefreshUnlocked runs, and Awake makes sure it
 * does.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

//The second part of this script 
//creates and maintains the lists.
//
[HelpURL("http://wiki.example/w/page/118190604/HOW%20TO%20-%20Collectibles")]
public class UnlockableList : ScriptableObject
{

    public UnlockableDataDirectory[] AllUnlockableData;



    private Dictionary<string, UnlockableData> unlockableDictionary;
	public Dictionary<string, UnlockableData> UnlockableDictionary 
    {
        get { return unlockableDictionary; }
        set { unlockableDictionary = value; }
    }
	
        // Create the Lists, Dictionaries, and refesh for good measure.
    void Awake()
    {
        if (unlockableDictionary == null) OnValidate();

        RefreshUnlocked();
    }

    /// <summary>
    /// Rebuilds from scratch on every call, so entries removed from AllUnlockableData disappear;
    /// Unity also calls it when the asset loads or is edited.
    /// </summary>
    public void OnValidate()
    {
		unlockableDictionary = new Dictionary<string, UnlockableData>();

        if (AllUnlockableData != null)
		{
            GetUnlockableDataInDirectoryRecursive(AllUnlockableData, ref unlockableDictionary);
        }
    }

    //this will dig through the directories to
    //of each directory and create a Dicitionary entry
    //using the unique name.
	//this could be done recursively but I don't recommend
    private void GetUnlockableDataInDirectoryRecursive(UnlockableDataDirectory[] directory, ref Dictionary<string, UnlockableData> collectibleGroup)
    {
        if (directory == null || collectibleGroup == null)
		    return;

        foreach (UnlockableDataDirectory dir in directory)
        {
            foreach (UnlockableData collectible in dir.unlockables)
            {
                    // A repeated name gets "_copy" appended, and the serialized entry itself is
                    // renamed. The suffix is added again until the name is unused.
                    while (collectibleGroup.ContainsKey(collectible.UniqueName))
                    {
                        collectible.UniqueName = collectible.UniqueName + "_copy";
                    }
                    // Example: three entries named Dash end up as Dash, Dash_copy and
                    // Dash_copy_copy.
                    collectibleGroup.Add(collectible.UniqueName, collectible);
            }
        }
    }
    public UnlockableData GetUnlockable(string name)
    {
		if(unlockableDictionary == null)
			OnValidate();
			
        // An unknown name returns null, while a null name throws in ContainsKey.
        if (UnlockableDictionary.ContainsKey(name))
        {
            return UnlockableDictionary[name];
        }

        return null;
    }

    
    public void RefreshUnlocked()
    {
        // Without save data nothing is checked; this method does not rebuild unlockableDictionary,
        // so it must already exist.
        if(SaveManager.GetSavedData() == null)
            return;
        
        // Nothing here records that an entry is already unlocked, so each call runs UnlockAction
        // again for every entry whose condition holds.
        foreach(var unlockable in unlockableDictionary.Values)
        {
            if (unlockable != null)
            { 
                switch (unlockable.howToUnlock)
                {
                    case UnlockableData.UnlockType.SpecificCollectibles:

                        if (SaveManager.GetSavedData().CollectibleSaveData == null)
                            break;

                        bool unlock = true;
                        foreach(var dataName in unlockable.UnlockedByData)
                        {
                            if (dataName == null)
                                continue;
                            else
                                unlock = false;

                            break;
                        }

                        if (unlock)
                            UnlockAction(unlockable);

                        break;
                    case UnlockableData.UnlockType.AtLeastCountOfCollectibleType:

                        // UnlockedByData[0] names a collectible group and [1] gives the required
                        // count as text. Example: with {"Gems", "10"}, the entry unlocks once 10
                        // or more collectibles in Gems have been collected across all of its map
                        // groups.
                        string name = unlockable.UnlockedByData[0];

                        int number = 0;
                        // A count that doesn't parse, or is not positive, leaves number at 0 or
                        // below, so the entry is never unlocked this way.
                        int.TryParse(unlockable.UnlockedByData[1], out number);

                        if (number > 0 && GlobalParam.CollectibleList != null)
                        {

                            CollectibleGroup group = GlobalParam.CollectibleList.GetDirectory(name);
                            // If GetDirectory returns null, the entry is skipped.
                            if (group != null)
                            {
                                int total = 0;
                                foreach (CollectibleMapGroup mapGroup in group.collectibleMapGroup)
                                    foreach (CollectibleData data in mapGroup.collectibleGroup)
                                        if (SaveManager.GetSavedData().CollectibleSaveData.IsCollected(data))
                                            total++;

                                if (total >= number)
                                    UnlockAction(unlockable);
                            }
                        }
                        break;
                    // OneTime entries are never unlocked by this refresh.
                    case UnlockableData.UnlockType.OneTime:
                        break;
                }
            }
        }
    }
	
    /// <summary>
    /// Acts on whatIsUnlocked[0] only, so later entries are ignored; null data does nothing.
    /// </summary>
    public void UnlockAction(UnlockableData data)
    {
        if (data != null)
        {
            switch (data.type)
            {
                case UnlockableData.UnlockableType.Skill:

                    AbilitiesHardSaveValues.GlobalAbilities.GlobalAbilitiesType ability = AbilitiesHardSaveValues.GlobalAbilities.GlobalAbilitiesType.airDash;

                    // IsDefined with a string needs the exact, case-sensitive member name; an
                    // unknown name unlocks nothing, so the airDash default is never applied on its
                    // own.
                    if (Enum.IsDefined(typeof(AbilitiesHardSaveValues.GlobalAbilities.GlobalAbilitiesType), data.whatIsUnlocked[0]))
                    {
                        ability = (AbilitiesHardSaveValues.GlobalAbilities.GlobalAbilitiesType)Enum.Parse(typeof(AbilitiesHardSaveValues.GlobalAbilities.GlobalAbilitiesType), data.whatIsUnlocked[0]);
                        
						SaveManager.GetSavedData().abilitiesHardSaveValues.globalAbilities.SetGlobalAbility(ability, true);
                    }

                    break;
                case UnlockableData.UnlockableType.Map:

                    // Passes the map name to UnlockMap in the saved checkpoint values.
                    SaveManager.GetSavedData().savedCheckPointValues.UnlockMap(data.whatIsUnlocked[0]);
                    break;
                case UnlockableData.UnlockableType.Life:

                    //Adventure Bonus
                    PermanentAdventureBonuses.UnlockBonus(PermanentAdventureBonuses.PermanentAdventureBonusType.Life, data.whatIsUnlocked[0]);
                    break;
                case UnlockableData.UnlockableType.PowerUp:
                    //Adventure Bonus
                    PermanentAdventureBonuses.UnlockBonus(PermanentAdventureBonuses.PermanentAdventureBonusType.PowerUp, data.whatIsUnlocked[0]);
                    break;
                case UnlockableData.UnlockableType.Attack:
                    //Adventure Bonus
                    PermanentAdventureBonuses.UnlockBonus(PermanentAdventureBonuses.PermanentAdventureBonusType.Attack, data.whatIsUnlocked[0]);
                    break;
            }
        }
    }

}

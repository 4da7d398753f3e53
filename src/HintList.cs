/*
 * Turns hints, authored in named directories, into a single dictionary keyed by hint name for
 * lookup. OnValidate rebuilds that dictionary from scratch, and Awake and GetHint call it when no
 * dictionary exists yet. Directory names are not part of the key, so all directories share one
 * name space.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class HintDataDirectory
{
    public string Name;

    public Hint[] hintGroup;
}

[HelpURL("http://wiki.example/w/page/117921309/HOW%20TO%20-%20Hints")]
public class HintList : ScriptableObject {

    [Header("General")]
    public HintDataDirectory[] allHintData;

    Dictionary<string,Hint> hintDictionary;
    public Dictionary<string,Hint> HintDictionary
    {
        get
        {
            return hintDictionary;
        }
        set
        {
            hintDictionary = value;
        }
    }

    [Header("Special Hints")]
    public string firstDeathTutorial;
    public string firstPowerUpTutorial;
    public string firstCoinTutorial;

    void Awake()
    {
        if (this.HintDictionary == null)
        {
            OnValidate();
        }
    }

    public void OnValidate()
    {
        // A new dictionary is built on each call, so renamed or removed hints leave no stale
        // entries.
        hintDictionary = new Dictionary<string, Hint>();
        if (allHintData != null)
        {
            GetDialogDataInDirectoryRecursive(allHintData, ref hintDictionary);
        }
    }

    void GetDialogDataInDirectoryRecursive(HintDataDirectory[] directory, ref Dictionary<string, Hint> hintGroup)
    {
        if (directory == null || hintGroup == null)
        {
            return;
        }

        foreach (var hintDirectory in directory)
        {
            if (hintDirectory == null || hintDirectory.hintGroup == null)
            {
                continue;
            }

            foreach (var hint in hintDirectory.hintGroup)
            {
                if (hint == null)
                {
                    continue;
                }

                // Renames a duplicate instead of skipping it. The name change is written onto the
                // serialized hint, and "_copy" is appended repeatedly until the name is unused.
                while (hintGroup.ContainsKey(hint.Name))
                {
                    hint.Name += "_copy";
                }
                // With two hints named Jump, the first keeps Jump and the second is renamed to
                // Jump_copy; a third becomes Jump_copy_copy.
                hintGroup.Add(hint.Name, hint);
            }
        }
    }


    /// <summary>
    /// Returns null for a name not in the dictionary; a null name makes ContainsKey throw.
    /// </summary>
    public Hint GetHint(string name)
    {
        if (HintDictionary == null)
        {
            OnValidate();
        }

        if (HintDictionary.ContainsKey(name))
        {
            return HintDictionary[name];
        }
        return null;
    }
}

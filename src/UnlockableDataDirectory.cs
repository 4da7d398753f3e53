/*
 * Named group of unlockables; UnlockableList merges all groups into one dictionary keyed by
 * UniqueName.
 */
using UnityEngine;




[System.Serializable]
public class UnlockableDataDirectory
{
    public string Name;
    public UnlockableData[] unlockables;
    
}

/*
 * Serializable description of one unlockable, read by UnlockableList: its kind, how it gets
 * unlocked, the names it unlocks and the data that triggers the unlock.
 */
using UnityEngine;

using System;
using Magic.Helpers;

[Serializable]
public class UnlockableData
{
    public string UniqueName;
    [EnumAttr(typeof(UnlockableType))]
    public UnlockableType type;
    [EnumAttr(typeof(UnlockType))]
    public UnlockType howToUnlock;
    public string[] whatIsUnlocked;
    
    public string[] UnlockedByData;
    
    /// <summary>
    /// Unity stores enums as integers, so reordering or inserting members changes what existing
    /// saved assets mean.
    /// </summary>
    public enum UnlockType
    {
        SpecificCollectibles, AtLeastCountOfCollectibleType, OneTime
    }
    
    public enum UnlockableType
    {
        Skill, Map, Life, PowerUp, Attack
    }
    
}

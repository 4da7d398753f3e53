using UnityEngine;
using Magic;
using Magic.Helpers;

/// <summary>
/// Represent a Fxs to preload in one scene, define how many she loaded
/// </summary>
[System.Serializable]
public class PrePooledFxs
{
    [FxName]
    public string fxName;
    public int nbToLoad;
}

/// <summary>
/// Represent a prefab to preload for one scene, define how many she loaded.
/// Similar to prePooledFxs (but its a prefab)
/// </summary>
[System.Serializable]
public class PrePooledObjects
{
    public GameObject prefab;
    public int nbToLoad;
}

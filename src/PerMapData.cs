/*
 * Serializable per-map record naming a scene and listing its collectibles, sound banks and pooled
 * objects by category.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[System.Serializable]
public class PerMapData
{
    [ReadOnly]
    public string Name;

    public Object scene;

    public string[] collectibles;

    public string[] soundBanksToLoad;

    [Space]
    public ObjectsPerMap enemiesPerMap = new ObjectsPerMap();

    public ObjectsPerMap gpePerMap = new ObjectsPerMap();
    public ObjectsPerMap pvpGpePerMap = new ObjectsPerMap();
    public ObjectsPerMap fxPerMap = new ObjectsPerMap();
    public ObjectsPerMap skinsPerMap = new ObjectsPerMap();

    public PerMapData(string name)
    {
        Name = name;
    }

    public List<string> GetAllcollectibles()
    {
        // Returns a new list on each call, empty when the array is null, so callers may change it
        // without touching the serialized data.
        return (collectibles != null) ? collectibles.ToList() : new List<string>();
    }
    public List<string> GetAllSoundBanks()
    {
        return (soundBanksToLoad != null) ? soundBanksToLoad.ToList() : new List<string>();
    }
}

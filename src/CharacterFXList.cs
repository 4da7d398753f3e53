/*
 * Holds one character type's effect prefab names: a direct event-to-prefab map and one
 * GroundFXList for each ground type. Init brings the ground type keys into line with the manager's
 * list, and the two indexers turn an event, or a ground type and an event, into a prefab name.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;


[System.Serializable]
public class CharacterFXList
{
    [System.Serializable]
    public class GroundType : SerializableDictionary<string, GroundFXList>
    {
    }

    public GroundType groundTypes;
    public SerializableStringDictionary eventPrefabNames;
    public List<string> customEvents;

    public CharacterFXList()
    {
    }

    public void Init()
    {
        if (eventPrefabNames == null)
            eventPrefabNames = new SerializableStringDictionary();

        if (customEvents == null)
            customEvents = new List<string>();

        if (groundTypes == null)
            groundTypes = new GroundType();

        // Adds a list for each ground type the manager knows and initialises every list, new or
        // existing.
        foreach (var groundType in GlobalParam.CharacterFXManager.groundTypes)
        {
            if (!groundTypes.ContainsKey(groundType))
                groundTypes[groundType] = new GroundFXList();

            groundTypes[groundType].Init(false);
        }

        // The unknown keys are copied into a list first, because removing while enumerating Keys
        // is not allowed.
        List<string> toRemove = groundTypes.Keys.Except(GlobalParam.CharacterFXManager.groundTypes).ToList();
        foreach (var typeToRemove in toRemove)
            groundTypes.Remove(typeToRemove);
    }

    public string this[string e]
    {
        get
        {
            string prefabName;
            // A missing event gives an empty string rather than null, and CharacterFXManager falls
            // back to the default character when it sees one.
            if (!eventPrefabNames.TryGetValue(e, out prefabName))
                prefabName = "";

            return prefabName;
        }
    }

    public string this[string type, string e]
    {
        get
        {
            GroundFXList list = null;
            // An unknown ground type falls back to the "Default" ground list, so that entry has to
            // exist.
            if (!groundTypes.TryGetValue(type, out list))
                list = groundTypes["Default"];

            return list[e];
        }
    }
}

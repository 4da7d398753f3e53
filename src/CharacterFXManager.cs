/*
 * A ScriptableObject that maps character types to their CharacterFXList and keeps the list of
 * known ground types. OnEnable seeds a "Default" ground type and a "Default" character and
 * subscribes to renames of effect prefabs, and OnValidate creates and initialises each character's
 * list. Its indexers resolve event names to prefab names by falling back to the default character
 * and the default ground type.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

[HelpURL("http://studio-wiki.example/w/page/114830641/FX%20Workflow")]
public class CharacterFXManager : ScriptableObject
{
    public const string defaultCharacterType = "Default";
    public const string defaultGroundType = "Default";
    [System.Serializable]
    public class CharacterDictionary : SerializableDictionary<string, CharacterFXList>
    {
    }

    public List<string> groundTypes;
    public CharacterDictionary characterTypes;

    public void OnEnable()
    {
        // Subscribed here and removed in OnDisable, so a renamed effect prefab is updated in every
        // character's mappings.
        GlobalParam.FxList.RenameEvent += OnRename;

        if (groundTypes == null)
            groundTypes = new List<string>();

        // At least one ground type and one character always exist after enabling, which the
        // default fallbacks below rely on.
        if (groundTypes.Count() == 0)
            groundTypes.Add(CharacterFXManager.defaultGroundType);

        if (characterTypes == null)
            characterTypes = new CharacterDictionary();

        if (characterTypes.Count() == 0)
            characterTypes[CharacterFXManager.defaultCharacterType] = new CharacterFXList();
    }

    public void OnValidate()
    {
        foreach (var type in characterTypes.Keys)
        {
            if (characterTypes[type] == null)
                characterTypes[type] = new CharacterFXList();

            characterTypes[type].Init();
        }
    }

    public void OnDisable()
    {
        GlobalParam.FxList.RenameEvent -= OnRename;
    }

    private void OnRename(string oldName, string newName)
    {
        // Replaces each mapping whose value is oldName, both in the direct event maps and in every
        // ground type's event map.
        foreach (var c in characterTypes.Values)
        {
            foreach (var e in c.eventPrefabNames.Keys)
            {
                if (c.eventPrefabNames[e] == oldName)
                    c.eventPrefabNames[e] = newName;
            }

            foreach (var t in c.groundTypes.Values)
            {
                var groundEvent = t.eventPrefabNames;

                foreach (var e in groundEvent.Keys)
                {
                    if (groundEvent[e] == oldName)
                        groundEvent[e] = newName;
                }
            }
        }
    }

    public string this[string character, string characterEvent]
    {
        get
        {
            // An unknown character key is not caught here; only an empty result falls back to the
            // "Default" character.
            string fx = characterTypes[character][characterEvent];

            if (string.IsNullOrEmpty(fx))
                fx = characterTypes[CharacterFXManager.defaultCharacterType][characterEvent];

            return fx;
        }
    }

    public string this[string character, string groundType, string groundEvent]
    {
        get
        {
            // Example: for "Hero", ground "Grass", event "Land" the lookups run Hero/Grass,
            // Default/Grass, Hero/Default, then Default/Default, and the first non-empty name
            // wins.
            string fx = characterTypes[character][groundType, groundEvent];

            // if no prefab for this values try get default ones
            if (string.IsNullOrEmpty(fx))
                fx = characterTypes[CharacterFXManager.defaultCharacterType][groundType, groundEvent];

            // if absent- get default ground event for this charater
            if (string.IsNullOrEmpty(fx))
                fx = characterTypes[character][CharacterFXManager.defaultGroundType, groundEvent];

            // or just default
            if (string.IsNullOrEmpty(fx))
                fx = characterTypes[CharacterFXManager.defaultCharacterType][CharacterFXManager.defaultGroundType, groundEvent];
            return fx;
        }
    }

    public bool IsCharacterFX(string fxName, string type)
    {
        // fxName is compared with event keys, not prefab names, in this character's map or the
        // default character's map.
        return characterTypes[type].eventPrefabNames.ContainsKey(fxName) || characterTypes[CharacterFXManager.defaultCharacterType].eventPrefabNames.ContainsKey(fxName);
    }

    public bool IsGroundFX(string fxName, string type)
    {
        // Only the "Default" ground type's events are checked, for this character and for the
        // default character.
        return characterTypes[type].groundTypes[CharacterFXManager.defaultGroundType].eventPrefabNames.ContainsKey(fxName) ||
            characterTypes[CharacterFXManager.defaultCharacterType].groundTypes[CharacterFXManager.defaultGroundType].eventPrefabNames.ContainsKey(fxName);
    }
}

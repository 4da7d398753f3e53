/*
 * Extends Dictionary so that Unity can save it. Before serialization every pair is copied into the
 * keys and values lists, and after deserialization the dictionary is rebuilt from them. Between
 * those steps the lists are empty, and the inherited Dictionary holds the data.
 */
using System.Collections.Generic;
using UnityEngine;

using System;
using Magic.Helpers;

/// <summary>
/// Dictionary with lists for serialization
/// </summary>
[Serializable]
public class SerializedDictionary<TKey, TValue> : Dictionary<TKey, TValue>,
                                                  ISerializationCallbackReceiver
{
    [HideInInspector]
    [SerializeField]
    List<TKey> keys = new List<TKey>();

    [HideInInspector]
    [SerializeField]
    List<TValue> values = new List<TValue>();

    public void OnBeforeSerialize()
    {
        if (keys != null)
            keys.Clear();
        if (values != null)
            values.Clear();

        if (keys != null && values != null && this != null)
        {
            // Enumeration order sets each list index, and that shared index is what pairs every
            // key with its value.
            foreach (KeyValuePair<TKey, TValue> pair in this)
            {
                keys.Add(pair.Key);
                values.Add(pair.Value);
            }
        }
    }

    public void OnAfterDeserialize()
    {
        this.Clear();
        
        if (keys == null || values == null)
            return;
        
        // On a count mismatch the error is logged and the dictionary stays empty, because it was
        // cleared above.
        if (keys.Count != values.Count)
        {
            MagicDebug.DebugLogError("there are different keys and values after deserialization. " +
                                "Make sure that both key and value types are serializable.");

            return;
        }
            
        for (int i = 0; i < keys.Count; i++)
        {
            // When the saved keys contain a duplicate, the first occurrence wins and later values
            // are dropped instead of letting Add throw.
            if (!ContainsKey(keys[i]))
                Add(keys[i], values[i]);
        }
        
        // The lists are emptied after loading and refilled from the dictionary at the next
        // serialization by OnBeforeSerialize.
        keys.Clear();
        values.Clear();
    }
}

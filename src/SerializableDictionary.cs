/*
 * Stores a map as two parallel lists, where keys[i] pairs with values[i], so both lists serialize
 * as plain fields. Every lookup is a linear IndexOf scan of keys that returns the first match, so
 * cost grows with size, and a duplicate key in the list shadows later entries. The closed
 * subclasses at the end fix the type arguments. The last four derive from SerializedDictionary
 * instead, so they behave as a real Dictionary.
 */
using System.Collections.Generic;
using UnityEngine;

//Class declaration and its derived members
[System.Serializable]
public class SerializableDictionary<Tkey, Tvalue>
{
    //Key to Value serialization	
    [SerializeField, HideInInspector]
    public List<Tkey> keys = new List<Tkey>();
    [SerializeField, HideInInspector]
    public List<Tvalue> values = new List<Tvalue>();

    /// <summary>
    /// Both properties expose the live lists, so callers see any change made afterwards.
    /// </summary>
    public IEnumerable<Tkey> Keys { get => keys; }   // Getter
    public IEnumerable<Tvalue> Values { get => values; }   // Getter
    /// <summary>
    /// Removes the pair at the first matching index from both lists together to keep them aligned.
    /// Returns false and changes nothing when the key is absent.
    /// </summary>
    public bool Remove(Tkey key)
    {
        var index = keys.IndexOf(key);
        if (index >= 0)
        {
            keys.RemoveAt(index);
            values.RemoveAt(index);
        }
        return index >= 0;
    }
    public bool TryGetValue(Tkey key, out Tvalue value)
    {
        var index = keys.IndexOf(key);
        if (index >= 0)
            value = values[index];
        else
            value = default;
        return index >= 0;
    }
    public bool ContainsKey(Tkey key)
    {
        return keys.IndexOf(key) >= 0;
    }

    /// <summary>
    /// Uses the shorter list length because the public lists can be edited separately. For example,
    /// 3 keys and 2 values give a count of 2.
    /// </summary>
    public int Count()
    {
        return Mathf.Min(keys.Count, values.Count);
    }
    public void Clear()
    {
        keys.Clear();
        values.Clear();
    }
    public Tvalue this[Tkey key]
    {
        get
        {
            // Only the indexer rejects a null key. Remove, TryGetValue and ContainsKey pass null
            // straight to IndexOf.
            if (key == null) throw new System.ArgumentNullException();
            int index = keys.IndexOf(key);
            if (index >= 0)
                return values[index];
            throw new KeyNotFoundException();

        }

        // Replaces the value at the key's index or appends a new pair. For example, with keys [a,
        // b] and values [1, 2], setting b to 5 gives values [1, 5], while setting c to 3 appends
        // the pair at index 2.
        set
        {


            if (key == null) throw new System.ArgumentNullException();
            int index = keys.IndexOf(key);
            if (index < 0)
            {
                keys.Add(key);
                values.Add(value);
            }
            else
                values[index] = value;
        }

    }
}

[System.Serializable]
public class SerializableStringDictionary : SerializableDictionary<string, string>
{
}

[System.Serializable]
public class SerializableStringIntDictionary : SerializableDictionary<string, int>
{
}

[System.Serializable]
public class SerializableStringFloatDictionary : SerializableDictionary<string, float>
{
}

[System.Serializable]
public class SerializableIntAnimationData : SerializableDictionary<int, CustomAnimator.AnimationData>
{
}

[System.Serializable]
public class SerializableStringAnimationData : SerializedDictionary<string, CustomAnimator.AnimationData>
{
}

[System.Serializable]
public class SerializablestringCustomBoneFloat : SerializedDictionary<string, CustomAnimator.CustomBoneFloat>
{
}

[System.Serializable]
public class SerializablestringStringCustomEvent : SerializedDictionary<string, DarkTonic.MasterAudio.CustomEvent>
{
}


[System.Serializable]
public class SerializableStringFxGameObject : SerializedDictionary<string, FxGameObject>
{
}

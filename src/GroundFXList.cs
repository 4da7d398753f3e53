/// <summary>
/// Maps ground event names to prefab names, with a fixed set of event keys guaranteed to be present
/// after Init.
/// </summary>
[System.Serializable]
public class GroundFXList
{
    public SerializableStringDictionary eventPrefabNames;

    /// <summary>
    /// Existing entries are kept unless force is true, which replaces the dictionary. Missing
    /// default keys are added with a null prefab name.
    /// </summary>
    public void Init(bool force = false)
    {
        if (eventPrefabNames == null || force)
        {
            eventPrefabNames = new SerializableStringDictionary();
        }

        if (!eventPrefabNames.ContainsKey("Stand"))
        {
            eventPrefabNames["Stand"] = null;
        }

        if (!eventPrefabNames.ContainsKey("Run"))
        {
            eventPrefabNames["Run"] = null;
        }

        if (!eventPrefabNames.ContainsKey("Jump"))
        {
            eventPrefabNames["Jump"] = null;
        }

        if (!eventPrefabNames.ContainsKey("Land"))
        {
            eventPrefabNames["Land"] = null;
        }

        if (!eventPrefabNames.ContainsKey("Slide"))
        {
            eventPrefabNames["Slide"] = null;
        }

        if (!eventPrefabNames.ContainsKey("WallSlide"))
        {
            eventPrefabNames["WallSlide"] = null;
        }

        if (!eventPrefabNames.ContainsKey("Pushed"))
        {
            eventPrefabNames["Pushed"] = null;
        }
    }

    /// <summary>
    /// Returns null when the event is unknown or has no prefab set, because TryGetValue leaves
    /// result at its default.
    /// </summary>
    public string this[string e]
    {
        get
        {
            string result = null;
            eventPrefabNames.TryGetValue(e, out result);
            return result;
        }
    }
}

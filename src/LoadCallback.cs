/// <summary>
/// Told by SaveManager.DoLoad what was read, whether the load went well, and whether the temporary
/// save must be read first next time.
/// </summary>
public delegate void LoadCallback(AllSavedData data, bool loadSuccessfull, bool needToLoadFromTempBeforeSave);

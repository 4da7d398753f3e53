/// <summary>
/// Told by SaveManager.DoSave whether the save went well and whether the temporary save must be
/// read first next time.
/// </summary>
public delegate void SaveCallback(bool saveSuccessfull, bool needToLoadFromTempBeforeSave);

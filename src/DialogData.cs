/*
 * Serializable dialog entries, each with a localization term, audio event and portrait, grouped
 * into named directories.
 */
using UnityEngine;

[System.Serializable]
public class DialogData
{
    public string Name;
    [Magic.Helpers.I2Term] public string localizeId;
    public string audioEvent;
    [Magic.Helpers.AssetBundle] public string portraitBundleName;
    public Sprite portraitSprite;
}

[System.Serializable]
public class DialogDataDirectory
{
    public string Name;
    public DialogData[] dialogGroup;
}

/*
 * Holds project-wide switches as an asset created from the editor menu: demo level lists, feature
 * toggles, load-skipping flags, quality, frame cap and start language. The static singleton
 * accessor does not look this asset up itself. It returns whatever GlobalParam exposes, so edits
 * only matter on the instance GlobalParam holds.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Magic.Visual;
using Rewired;

public struct LevelButton
{
    public string displayName;
    public string levelToLoad;
    public bool useTerm;
    /// <summary>
    /// Sets only the display name and level. useTerm is left false, so a caller that needs it true
    /// must set it afterwards.
    /// </summary>
    public LevelButton(string display, string level)
    {
        displayName = display;
        levelToLoad = level;
        useTerm = false;
    }
}

[CreateAssetMenu(menuName = "Magic/GlobalSettingsInfo")]
public class GlobalSettingsInfo : ScriptableObject
{
    public List<LevelButton> demoFirstLevel = new List<LevelButton>();
    public List<int> demoPvPLevelIndex = new List<int>();
    public bool demoMode = false;
    public bool godModeEnabled = true;
    public bool pvpEnabled = true;
    public bool onlineEnabled = true;
    public bool analyticsEnabled = true;
    public ArtSettingManager.eQualitySetting artQualitySetting = ArtSettingManager.eQualitySetting.Full;
    public FpsCap fpsCap;
    public bool skipLoadEnnemies;
    public bool skipLoadGpes;
    public bool skipLoadFxes;
    public bool skipLoadPvp;
    public bool skipLoadSounds;
    public LoadingType parallelLoading = LoadingType.Coroutine;
    public string startLanguage = string.Empty;
    public TextureQuality textureQuality;

    public static GlobalSettingsInfo singleton
    {
        get { return GlobalParam.GlobalSettingsInfo; }
    }
}

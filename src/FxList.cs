/*
 * Keeps effect entries grouped in named tabs, plus global effect names in GlobalFxReferences.
 * OnValidate, also run from Awake, walks the non-null tabs, renames clashing names, fills
 * fxDictionary by name and collects entries flagged alwaysLoaded. GetPrewarmNumber and
 * GetBundleReference rely on that dictionary, while the indexer scans AllFx directly. CleanUp
 * clears prefab references on bundles outside a keep list, and Rename only hands both names to
 * RenameEvent subscribers.
 */
using Magic;
using Magic.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class FxGameObject
{
    /// <summary>
    /// Key in fxDictionary and the name the indexer matches; CheckSameName may append _Copy to it
    /// on the entry itself.
    /// </summary>
    public string Name;
    public string path;
    public BundleReference bundle;
    public bool alwaysLoaded;
    public int prewarmNumber = 1;
}

[Serializable]
public class FxTab
{
    public string Name;
    public FxGameObject[] fxTab;
}

[Serializable]
public class GlobalFxReferences
{
    [FxName]
    public string hitGroundFx;
    [FxName]
    public string hitByPlayerDefendFx = "HitByPlayer_Defend";
    [FxName]
    public string hitByPlayerFx = "HitByPlayer";
    [FxName]
    public string hitByPlayerHeavyFx = "HitByPlayerHeavy";
    [CharacterFxName]
    public string airDashFx;
    [FxName]
    public string armoredBreakFx;
    [FxName]
    public string fxControlNpcAdventure;
    [FxName]
    public string fxControlNpcPvP;
    [FxName]
    public string playerDeathFx;
    [FxName]
    public string heroHitByEnemyFx = "HeroHitByEnemy";
    [FxName]
    public string controlNPCSoul1;
    [FxName]
    public string controlNPCSoul2;
    [FxName]
    public string controlNPCSoul3;
    [FxName]
    public string lumeLife;
    [FxName]
    public string lumePowerup;
    [FxName]
    public string lumeCheckpoint;
    [FxName]
    public string spawnEnemy;
    [FxName]
    public string cutPowerUp;
    [FxName]
    public string uiResurectPlayerFx = "UI_Resurect";
    [FxName]
    public string uiDeathPlayerFx = "UI_Death";
    [FxName]
    public string uiRespawnPlayerFx = "UI_Respawn";
    [FxName]
    public string onDestroyCloud;
    [FxName]
    public string onTeleportControlled;
    [CharacterFxName]
    public string onLanding;
}

[HelpURL("http://wiki.example/w/page/114830641/FX%20Workflow")]
public class FxList : ScriptableObject
{
    /// <summary>
    /// Set only by OnValidate; when AllFx is null it keeps its previous value, which is null before
    /// the first build.
    /// </summary>
    private List<FxGameObject> alwaysLoadedFx;
    public FxTab[] AllFx;

    public List<FxGameObject> AlwaysLoadedFx
    {
        get
        {
            return alwaysLoadedFx;
        }
    }

    public event Action<string, string> RenameEvent;

    public Dictionary<string, FxGameObject> fxDictionary;

    public GlobalFxReferences fxReferences;
    /// <summary>
    /// Static, so the bundle set through allFxsAssetBundle is shared by every FxList instance.
    /// </summary>
    private static AssetBundle m_PrefabAssetBundle;
    public static AssetBundle allFxsAssetBundle
    {
        get { return m_PrefabAssetBundle; }
        set { m_PrefabAssetBundle = value; }
    }

    private bool init = false;

    public void Awake()
    {
        OnValidate();
        init = true;
    }

    /// <summary>
    /// Drops the prefab reference of each entry whose bundle.GetPrefabEditor() returns true and
    /// whose name is not in dontRemove; null tabs and null entries are skipped.
    /// </summary>
    public void CleanUp(List<string> dontRemove)
    {
        foreach (FxTab tab in AllFx)
        {
            if (tab == null)
                continue;

            foreach (FxGameObject go in tab.fxTab)
            {
                if (go != null && go.bundle.GetPrefabEditor())
                {
                    if (!dontRemove.Contains(go.Name))
                    {
                        go.bundle.prefab = null;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns -1 for a null or empty name and, with a logged error, for a name missing from this
    /// asset's dictionary; the number itself is read through GlobalParam.FxList.
    /// </summary>
    public int GetPrewarmNumber(string fxName)
    {
        if (string.IsNullOrEmpty(fxName))
            return -1;

        if (!fxDictionary.ContainsKey(fxName))
        {
            MagicDebug.DebugLogError("!#F! " + fxName + " is missing from fxDictionary");
            return -1;
        }

        return GlobalParam.FxList.fxDictionary[fxName].prewarmNumber;
    }

    /// <summary>
    /// Same checks as GetPrewarmNumber, with null in place of -1; the bundle is read through
    /// GlobalParam.FxList.
    /// </summary>
    public BundleReference GetBundleReference(string fxName)
    {
        if (string.IsNullOrEmpty(fxName))
            return null;

        if (!fxDictionary.ContainsKey(fxName))
        {
            MagicDebug.DebugLogError("!#F! " + fxName + " is missing from fxDictionary");
            return null;
        }

        return GlobalParam.FxList.fxDictionary[fxName].bundle;
    }

    public void OnValidate()
    {
        // Replaced before the AllFx check, so a null AllFx leaves an empty dictionary.
        fxDictionary = new Dictionary<string, FxGameObject>();

        if (AllFx == null)
            return;

        alwaysLoadedFx = new List<FxGameObject>();

        foreach (FxTab tab in AllFx)
        {
            if (tab != null)
            {
                foreach (FxGameObject go in tab.fxTab)
                {
                    if (go != null)
                    {
                        // Runs before Add, so a renamed name becomes the key.
                        CheckSameName(go);
                        fxDictionary.Add(go.Name, go);

                        UpdatePath(go);

                        if (go.alwaysLoaded)
                        {
                            alwaysLoadedFx.Add(go);
                        }
                    }
                }
            }
        }
    }

    public void UpdatePath(FxGameObject fx)
    {
    }

    public bool Rename(string oldName, string newName)
    {
        if (RenameEvent != null)
        {
            RenameEvent(oldName, newName);
        }
        return true;
    }

    /// <summary>
    /// Appends _Copy once, at the first other entry sharing the name, then stops. Example: with two
    /// entries named Spark, the first becomes Spark_Copy; when the second is checked no other Spark
    /// remains, so it keeps its name.
    /// </summary>
    private void CheckSameName(FxGameObject fxGameObjectParam)
    {
        foreach (FxTab fxTab in AllFx)
        {
            foreach (FxGameObject fxGameObject in fxTab.fxTab.Reverse())
            {
                if (fxGameObjectParam != fxGameObject && fxGameObjectParam.Name == fxGameObject.Name)
                {
                    fxGameObjectParam.Name += "_Copy";

                    return;
                }
            }
        }
    }

    /// <summary>
    /// Returns the first entry with the name in tab order, or null, without needing fxDictionary to
    /// be built.
    /// </summary>
    public FxGameObject this[string name]
    {
        get
        {
            foreach (FxTab tab in AllFx)
            {
                var result = tab.fxTab.FirstOrDefault(obj => obj.Name == name);

                if (result != null)
                    return result;
            }

            return null;
        }
    }
}

/*
 * Describes skins and caches their materials, loaded from asset bundles, by key. GetSkin builds
 * the key from the skin name plus its material or UI material name. On a miss, LoadSkin fills
 * allData from a bundle: first from ScenesLoader's list of loaded skin bundles, otherwise from an
 * already loaded AssetBundle or a file in the platform directory, which is then added to that
 * list. Unload and UnloadAll only remove dictionary entries and do not unload bundles.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;
using Magic.Helpers;

[System.Serializable]
public class SkinData {
    /// <summary>
    /// Forms the cache key with materialName or materialUIName: for example, "Red" and "BodyMat"
    /// give "Red_BodyMat".
    /// </summary>
    public string Name;
    public Color skinColor;
    [AssetBundle]
    public string skinMatBundleName;
    public string materialName;
    public string materialUIName;

}

public static class LoadedSkins {

    public static Dictionary<string, Material> allData = new Dictionary<string, Material>();

    /// <summary>
    /// Stores the found material under dictionnaryName. Failures are logged and leave the
    /// dictionary untouched, so callers see a miss.
    /// </summary>
    public static void LoadSkin(string skinMatBundleName, string materialName, string dictionnaryName) {
        bool loaded = false;
        if(ScenesLoader.singletonNoGet) {
            ScenesLoader.AssetBundleData neededData = null;
            if(ScenesLoader.singleton.CurrentLoadedSkins != null) {
                for(int i = 0; i < ScenesLoader.singleton.CurrentLoadedSkins.Count; i++) {
                    if(ScenesLoader.singleton.CurrentLoadedSkins[i] != null && ScenesLoader.singleton.CurrentLoadedSkins[i].Name == skinMatBundleName) {
                        neededData = ScenesLoader.singleton.CurrentLoadedSkins[i];
                        break;
                    }
                }
                if(neededData != null) {
                    // Once the bundle is found in the list, a missing material is only logged and
                    // the file fallback is not tried.
                    loaded = true;
                    Material mat = neededData.bundle.LoadAsset<Material>(materialName);
                    if(mat) {
                        allData[dictionnaryName] = mat;
                    } else {
                        MagicDebug.DebugLogError(ErrorLog.Bundle + " Couldn't find skin material " + materialName + " in bundle " + skinMatBundleName);
                    }
                } else {
                    MagicDebug.DebugLogError(ErrorLog.Bundle + " Missing Skin in CurrentLoadedSkins list " + skinMatBundleName);
                }
            } else {
                MagicDebug.DebugLogError("CurrentLoadedSkins null");
            }
        }
        // Fallback when there is no ScenesLoader, the bundle is not in its list, or the list is
        // null.
        if(!loaded) {
            try {
                string bundlePath = AssetBundleCustomManager.GetDirectoryDependingOnPlatform() + "/" + skinMatBundleName;
                var loadedBundles = AssetBundle.GetAllLoadedAssetBundles();
                // Reuses a bundle already loaded under the same name, since Unity does not load
                // the same bundle twice.
                AssetBundle myBundle = loadedBundles.FirstOrDefault(b => b.name == skinMatBundleName);

                if(myBundle == null) {
                    myBundle = AssetBundle.LoadFromFile(bundlePath);
                }
                // Registers the bundle so later loads take the list path above.
                if(myBundle != null && ScenesLoader.singletonNoGet && ScenesLoader.singleton.CurrentLoadedSkins != null) {
                    ScenesLoader.singleton.CurrentLoadedSkins.Add(new ScenesLoader.AssetBundleData() { bundle = myBundle, Name = skinMatBundleName });
                }
                if(myBundle != null) {
                    Material mat = myBundle.LoadAsset<Material>(materialName);
                    if(mat) {
                        allData[dictionnaryName] = mat;
                    }
                } else {
                    MagicDebug.DebugLogError(ErrorLog.Bundle + " Missing bundle at path : " + bundlePath);
                }

            } catch(Exception e) {
                MagicDebug.DebugLogError("Cannot load Skin bundle : " + e.Message + e.StackTrace);
            }
        }
    }

    public static void Unload(SkinData toUnload) {
        if(toUnload != null) {
            // Removes both the regular and the UI entries, using GetSkin's key format.
            string name = toUnload.Name + "_" + toUnload.materialName;
            if(allData.ContainsKey(name))
                allData.Remove(name);
            name = toUnload.Name + "_" + toUnload.materialUIName;
            if(allData.ContainsKey(name))
                allData.Remove(name);
        }
    }


    public static Material GetSkin(SkinData skinData, bool uiMaterial = false) {
        if(skinData == null) {
            MagicDebug.DebugLogError("skinData null");
            return null;
        }
        // Skins without a bundle name return null without loading.
        if(string.IsNullOrEmpty(skinData.skinMatBundleName)) {
            return null;
        }
        if(allData == null)
            allData = new Dictionary<string, Material>();
        try {
            string name = skinData.Name + "_" + (uiMaterial == false ? skinData.materialName : skinData.materialUIName);
            // A failed load leaves the key absent, so the next call tries again.
            if(!allData.ContainsKey(name)) {
                LoadSkin(skinData.skinMatBundleName, uiMaterial == false ? skinData.materialName : skinData.materialUIName, name);
            }
            if(allData.ContainsKey(name)) {
                var data = allData[name];
                return data;
            } else {
                return null;
            }
        } catch(Exception e) {
            MagicDebug.DebugLogError("Cannot find Skin " + skinData.Name + "  " + e.Message + e.StackTrace);
        }
        return null;
    }

    public static void UnloadAll() {
        allData.Clear();
    }
}

/*
 * Loads each asset bundle listed in alwaysLoadedSkinBundles from the platform bundle directory,
 * one after another, and keeps them in loadedBundles.
 */
using System.Collections.Generic;
using System.Collections;

using UnityEngine;

public class ToolsLoader : SingletonNoEdit<ToolsLoader>
{
    List<AssetBundle> loadedBundles = new List<AssetBundle>();
    public List<ScenesLoader.AssetBundleName> alwaysLoadedSkinBundles = null;

    private IEnumerator Start()
    {
        foreach (ScenesLoader.AssetBundleName bundlePath in alwaysLoadedSkinBundles)
        {
	        var path = AssetBundleCustomManager.GetDirectoryDependingOnPlatform() + "/" + bundlePath.Name;

            var request = AssetBundle.LoadFromFileAsync(path);
            yield return request;

            // A failed load adds null, because AssetBundleCreateRequest.assetBundle is null in
            // that case.
            loadedBundles.Add(request.assetBundle);
        }
    }
    
    void LoadPrefabSoundBank(string bundleName)
    {
    }
}

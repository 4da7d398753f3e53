/*
 * Serializable record that pairs a menu kind with the asset bundle type, bundle name and object
 * name used to find that menu's asset.
 */
using UnityEngine;
using Magic.Helpers;
using System;

[Serializable]
public class AdditionalMenuData
{
    public enum AdditionalMenuType
    {
        MapSelector,
        LevelEnd,
        SkinSelector,
        ScrollViewer,
        Credits,
        PVP,
        PVPEnd,
    }
    public AdditionalMenuType           menuType;
    public AssetBundleCustomManager.AssetBundleType assetbundletype;
    [AssetBundle]
    public string                       bundleName;
    public string                       objectName;
}

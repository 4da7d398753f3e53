/*
 * Describes one pooled object by asset bundle type, bundle name and prewarm count, and
 * ObjectsPerMap groups such entries in an array.
 */
using UnityEngine;
using Magic.Helpers;

[System.Serializable]
public class PooledObjectInfo
{
    public AssetBundleCustomManager.AssetBundleType bundleType;
    public string bundleName;
    public int prewarmNumber;
  

    /// <summary>
    /// Leaves bundleType at its enum default. Like the next constructor, it logs only when
    /// GlobalEditorParam.instance.logPoolInfo is true.
    /// </summary>
    public PooledObjectInfo(string bundle, int number = 5)
    {
        bundleName = bundle;
        prewarmNumber = number;

        if (GlobalEditorParam.instance.logPoolInfo)
        {
            MagicDebug.DebugLog("created pooled object : " + bundle + " - " + number);
        }
    }

    public PooledObjectInfo(string bundle, AssetBundleCustomManager.AssetBundleType type, int number = 5)
    {
        bundleName = bundle;
        prewarmNumber = number;
        bundleType = type;

        if (GlobalEditorParam.instance.logPoolInfo)
        {
            MagicDebug.DebugLog("created pooled object : " + number);
        }
    }

    /// <summary>
    /// Copies all three fields and, unlike the other constructors, never logs.
    /// </summary>
    public PooledObjectInfo(PooledObjectInfo copy)
    {
        bundleName = copy.bundleName;
        prewarmNumber = copy.prewarmNumber;
        bundleType = copy.bundleType;
    }
}

[System.Serializable]
public class ObjectsPerMap
{
    public PooledObjectInfo[] objects;
}

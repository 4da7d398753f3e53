/*
 * Serializable pointer to a prefab that is either held directly or fetched on demand from an asset
 * bundle by name. During play, the Prefab getter triggers Init lazily. Init picks a bundle
 * category from the full bundle name and then asks ScenesLoader for the prefab by its short name.
 * GetPrefabEditor loads the same way, but hands the prefab out and clears the field.
 */
using UnityEngine;
using System.Security.Cryptography;
using System;
using Magic.Helpers;

[System.Serializable]  
public class BundleReference {
	
	[SerializeField]
	public string bundleName; // null if no asset bundle : 
	[SerializeField]
	public string bundleNameShort;
	[SerializeField]
	public string path;
	[SerializeField]
	public GameObject prefab;
	[SerializeField]
	public bool changePrefab;
	[SerializeField]
	public AssetBundleCustomManager.AssetBundleType bundleType;
	
	public bool IsSetup
	{
		get
		{
			// True when a short bundle name is set or a prefab is already held. Reading Prefab
			// here can itself start loading during play.
			return HasAssetBundle || Prefab != null;
		}
	}
	
	public bool HasAssetBundle
	{
		get
		{
			return !string.IsNullOrEmpty(BundleNameShort);
		}
	}
	
	/// <summary>
	/// Unity does not serialize this private field, so each deserialized instance starts with
	/// loading still allowed once.
	/// </summary>
	private bool initDone = false;
	private bool missingPrefabCheckDone;
	private bool missingPrefab;
		
	public GameObject Prefab
	{
		get
		{
			if( Application.isPlaying && prefab == null && !initDone)
			{
				Init();
			}
			return prefab;
		}
		private set
		{
			prefab = value;
		}
	}
	
	public GameObject GetPrefabEditor( bool forceGet = true ) // only call this if you just want to load the prefab, or if you recreate !!! ( DO Clear after ) otherwise reference can be leaked
	{
		if( prefab == null )
		{
			Init();
		}
		GameObject toRet = prefab;
		// The field is emptied so the serialized object keeps no reference. Because initDone is
		// already set, a second call on the same instance returns null.
		prefab = null;
		return toRet;
	}
	
	public string PrefabPath
	{
		get
		{
			return path;
		}
	}
	
	public string BundleNameShort
	{
		get
		{
			return bundleNameShort;
		}
	}
	
	public string BundleName
	{
		get
		{
			return bundleName;
		}
	}
	
	public void Init()
	{
		if( initDone )
			return;
		
		// This is set before Prefab is read below, so the getter's own call to Init returns at
		// once instead of recursing.
		initDone = true;
		
		if( Prefab != null )
		{
			Debug.LogError("Still has reference to gameobject! " + BundleName);
		}
		
		if( Prefab == null && HasAssetBundle )
		{
			string[] splitted = BundleName.Split('/');
			AssetBundleCustomManager.AssetBundleType bundleType = AssetBundleCustomManager.GetAssetBundleTypeFromPath(BundleName);

			switch( bundleType )
			{
				// A bundle name with no recognised category folder, e.g. a plain "boss", is looked
				// up as an Enemy.
				case AssetBundleCustomManager.AssetBundleType.BadType : 
					Prefab = ScenesLoader.GetPrefab( AssetBundleCustomManager.AssetBundleType.Enemy,  BundleNameShort );
					break;
				default :
					Prefab = ScenesLoader.GetPrefab( bundleType ,  BundleNameShort );
					break;
			}

		}
	}

}

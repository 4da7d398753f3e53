/*
 * Asset holding dead-soul tuning values, reached through a singleton property backed by
 * GlobalParam. It can load the soul prefab from an asset bundle into a static field shared by
 * every instance.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "deadSoulParam", menuName = "Dead Soul Param", order = 0)]
public class DeadSoulParam : ScriptableObject
{
	public static GameObject LoadedSoulPrefab;

	[Magic.Helpers.AssetBundle] public string deadSoulAssetBundleName;
	public float soulSpeed = 50;
	public float timeBeforeRez = 3;
	public float zPos = -10f;
	public float soulAspirationSpeed = 50f;
	public float soulAspirationMinDist = 2;

	public static DeadSoulParam singleton
	{
		get { return GlobalParam.DeadSoulParam; }
	}

	public void LoadDeadSoul()
	{
		// Loads only once. When the prefab is already set, when no bundle name is given or when
		// the bundle file is absent, nothing happens.
		if (LoadedSoulPrefab == null)
		{
			if (!string.IsNullOrEmpty(deadSoulAssetBundleName))
			{
				var path = AssetBundleCustomManager.GetAssetBundlePath(deadSoulAssetBundleName);
				if (System.IO.File.Exists(path))
				{
					var bundle = AssetBundle.LoadFromFile(path);
					if (bundle)
					{
						// The first asset name the bundle lists is taken as the prefab.
						LoadedSoulPrefab = bundle.LoadAsset<GameObject>(bundle.GetAllAssetNames()[0]);
					}
				}

			}
		}
	}
}

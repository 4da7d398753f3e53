/*
 * When the component starts, loads a named prefab from an asset bundle without blocking,
 * instantiates it, then unloads the bundle.
 */
using UnityEngine;
using System.Collections;

public class LoadAndInstantiateAssetBundle : MonoBehaviour
{
	public AssetBundleCustomManager.AssetBundleType type;
	public string assetBundleName;
	public string objectName;

	void Start()
	{
		LoadObject();
	}

	void LoadObject ()
	{
		string path = AssetBundleCustomManager.GetAssetBundlePath(type, false);
		path = path + "/" + assetBundleName;


		StartCoroutine(LoadObjectAsync(path));
	}

	IEnumerator LoadObjectAsync (string path)
	{
		AssetBundleCreateRequest request = UnityEngine.AssetBundle.LoadFromFileAsync(path);

		yield return request;

		UnityEngine.AssetBundle bundle = request.assetBundle;
		GameObject prefab = bundle.LoadAsset<GameObject>(objectName);
		if (prefab)
			Instantiate(prefab);

		yield return null;

		// Passing false releases the bundle itself after one frame but keeps the loaded prefab and
		// its instance alive.
		bundle.Unload(false);
		Debug.Log("Time After Load Bundle : " + Time.time);
	}
}

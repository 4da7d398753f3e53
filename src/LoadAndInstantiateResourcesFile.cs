/*
 * On start, loads a GameObject from Resources at the given path without blocking and instantiates
 * it if the load found one.
 */
using UnityEngine;
using System.Collections;

public class LoadAndInstantiateResourcesFile : MonoBehaviour
{
	public string path;

	void Start()
	{
		LoadObject();
	}

	void LoadObject ()
	{
		StartCoroutine(LoadObjectAsync(path));
	}

	IEnumerator LoadObjectAsync (string path)
	{
		ResourceRequest request = Resources.LoadAsync<GameObject>(path);

		yield return request;

		UnityEngine.Object prefab = request.asset;
		if (prefab)
			Instantiate(prefab);
	}
}

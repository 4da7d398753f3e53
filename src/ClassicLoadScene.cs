/*
 * Loads one named scene in Start by one of three routes: from a scene asset bundle,
 * asynchronously, or synchronously. Time.time is logged before the load and again when it
 * finishes.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class ClassicLoadScene : MonoBehaviour
{
    public bool async;
    public string toLoad;
    public bool bundle;

    private  AsyncOperation op;
	
    void Start ()
    {
        Debug.Log("Time Before Load Scene : "+Time.time);
        // The bundle flag wins over async. When both are false, LoadScene runs synchronously, so
        // the finish log is written right after the call.
        if (bundle)
        {
            StartCoroutine(LoadBundleThenScene(toLoad));
        }
        else if (async)
        {
            op = SceneManager.LoadSceneAsync(toLoad);
            op.completed += (param) => { Debug.Log("Scene finished loading : " + Time.time); };
        }

        else
        {
            SceneManager.LoadScene(toLoad);
            Debug.Log("Scene finished loading : " + Time.time);
        }

	    
    }

    

     private static System.Action<AsyncOperation> aff;

    private IEnumerator LoadBundleThenScene(string name)
    {
      
        Magic.Helpers.MagicDebug.DebugLog("start load scene async "+name+" "+Time.time);
        string assetPath = AssetBundleCustomManager.GetAssetBundlePath(AssetBundleCustomManager.AssetBundleType.Scene);

        // The bundle file is named after the scene in lower case and sits inside the scene bundle
        // folder.
        assetPath += "/" + name.ToLower();

        AssetBundleCreateRequest request = AssetBundle.LoadFromFileAsync(assetPath);
         yield return request;
        AssetBundle loadedBundle = request.assetBundle;
        // Only the first scene path listed in the bundle is loaded.
        string toload = loadedBundle.GetAllScenePaths()[0];
        AsyncOperation asO = SceneManager.LoadSceneAsync(toload);
        // Unload(false) waits until the scene has loaded, then frees the bundle while keeping the
        // objects already loaded from it.
        asO.completed += (param) => { Debug.Log("Scene finished loading : " + Time.time); loadedBundle.Unload(false); };
        
    }
}

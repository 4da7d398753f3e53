/*
 * Loads the scene named sceneloader, optionally from a scene asset bundle, and announces each
 * stage through EventManager messages.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using Magic.Helpers;

public class SplashScreen : MonoBehaviour 
{

    private IEnumerator Start()
    {
        string sceneName = "sceneloader";

        EventManager.SendMessage(CustomMessage.BeforeSceneLoading);

        if (GlobalGameParam.singleton.useSceneBundles)
        {
            string directoryPath = AssetBundleCustomManager.GetAssetBundlePath(AssetBundleCustomManager.AssetBundleType.Scene);
            string path = directoryPath + "/" + sceneName;

            var request = AssetBundle.LoadFromFileAsync(path);
            request.allowSceneActivation = false;
            yield return request;

            var sceneBundle = request.assetBundle;

            // The bundle must load and contain at least one scene, and its first scene path then
            // replaces the plain name.
            sceneName = sceneBundle.GetAllScenePaths()[0];
        }

        var asO = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Single);

        if (asO != null)
        {
            asO.allowSceneActivation = false;

            // While activation is held back, Unity stops loading at progress 0.9, so this loop
            // waits for that point before allowing the switch.
            while (asO.progress < 0.9f)
            {
                yield return null;
            }

            yield return null;

            asO.allowSceneActivation = true;

            yield return null;

            // EndOfLoading is sent one frame after activation is allowed, and AllScenesLoaded
            // follows one second later.
            EventManager.SendMessage(CustomMessage.EndOfLoading);

            yield return new WaitForSeconds(1.0f);

            EventManager.SendMessage(CustomMessage.AllScenesLoaded);
        }
    }
}

/*
 * When clicked, hides the optional menuToDisable and this button's parent, switches the player UI
 * to the default loading screen, and then has CustomSceneManager load the scene named toLoad.
 */
using Magic.Helpers;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using Rewired.UI;
using UnityEngine.UI;
using static GlobalParam;

using Rewired;

public class LoadLevelButton : MonoBehaviour
{


    public string toLoad;
    public GameObject menuToDisable;

    public void OnClick()
    {
        if(menuToDisable) {
            menuToDisable.SetActive(false);
        }
        transform.parent.gameObject.SetActive(false);
        PlayerUI.GetPlayerUI().ChangeLoadingScreen(ScenesLoader.singleton.defaultLoading);
        PlayerUI.GetPlayerUI().OverrideNextLoading();
        CustomSceneManager.CompleteLoadScene(toLoad, true);
    }
}

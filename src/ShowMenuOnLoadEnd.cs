/*
 * While enabled, shows the menu through the player UI's menu manager delay seconds after each
 * EndOfLoading message; the listener is added in OnEnable and removed in OnDisable.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ShowMenuOnLoadEnd : MonoBehaviour
{
    public GameObject menu;
    public float delay;

    public void OnEnable()
    {
        Magic.Helpers.EventManager.AddListener(CustomMessage.EndOfLoading, ShowMenu);
    }

    public void OnDisable()
    {
        Magic.Helpers.EventManager.RemoveListener(CustomMessage.EndOfLoading, ShowMenu);
    }

    private void ShowMenu(object param)
    {
        StartCoroutine(WaitAndShow());
    }

    private IEnumerator WaitAndShow()
    {
        // WaitForSeconds uses scaled time, so a timeScale of 0 holds the menu back.
        yield return new WaitForSeconds(delay);

        PlayerUI.GetPlayerUI().menuManager.ShowMenu(menu);
    }
}

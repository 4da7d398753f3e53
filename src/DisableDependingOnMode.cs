/*
 * When enabled, turns the targets on only if the current game mode is in onlyEnableInThisModes and
 * the online state equals checkIsOnline, and turns them off otherwise.
 */
using UnityEngine;
using Magic.Helpers;

public class DisableDependingOnMode : MonoBehaviour {

    public GlobalGameplayManager.GameMode[] onlyEnableInThisModes;
    public bool checkIsOnline;
    public GameObject[] targets;

    private void OnEnable()
    {
        // The check runs only in OnEnable, so later mode changes apply on the next enable.
        if (onlyEnableInThisModes.ContainsCustom(SingletonMagic<GlobalGameplayManager>.singleton.GetCurrentGameMode()) && PlayerNetSpawner.isOnline == checkIsOnline)
        {
            foreach (GameObject go in targets)
            {
                go.SetActive(true);
            }
        }
        else
        {
            foreach (GameObject go in targets)
            {
                go.SetActive(false);
            }
        }
    }
}

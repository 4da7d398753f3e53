/*
 * Every frame, compares the active hardware controller count with playerCount using
 * conditionToEnable, and activates or deactivates the targets to match, overwriting their state
 * each frame.
 */
using UnityEngine;
using Magic.Helpers;

public class DisableDependingOnPlayerCount : MonoBehaviour {

    public GameObject[] targets;
    public int playerCount;
    public MagicMath.FloatConditionType conditionToEnable;


    void Update()
    {
        if (MagicMath.CompareValues(PlayerNetSpawner.ActiveHardwareCount, playerCount, conditionToEnable))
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

/*
 * Every frame, activates the targets when the current map type is in enableIfInThisType and
 * deactivates them otherwise, overwriting any other change to their state.
 */
using UnityEngine;
using Magic.Helpers;


public class DisableDependingOnMapType : MonoBehaviour {

    public GameObject[] targets;
    public CustomSceneManager.MapType[] enableIfInThisType;

    void Update() {
        if (enableIfInThisType.ContainsCustom(CustomSceneManager.currentMapType))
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

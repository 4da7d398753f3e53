/*
 * Activates every object in toEnable when an end-of-loading event arrives, listening only while
 * this component is enabled.
 */
using UnityEngine;
using Magic.Helpers;

public class EnableGameObjectOnLoadingEnded : MonoBehaviour {

    public GameObject[] toEnable;

    void OnEnable()
    {
        EventManager.AddListener(CustomMessage.EndOfLoading, EnableAll);
    }

    void OnDisable()
    {
        EventManager.RemoveListener(CustomMessage.EndOfLoading, EnableAll);
    }

    public void EnableAll(object obj)
    {
        foreach (GameObject go in toEnable)
        {
            go.SetActive(true);
        }
    }
}

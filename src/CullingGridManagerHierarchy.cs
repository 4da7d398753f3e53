/*
 * Drives UpdateCulling on every CullingGridManager in the array from one coroutine started in
 * Start, every 0.1 seconds, beginning after the first wait.
 */
using System.Collections;
using UnityEngine;


public class CullingGridManagerHierarchy : MonoBehaviour
{
    public CullingGridManager[] cullingGridManagers;

    void Start()
    {
        StartCoroutine(UpdateCulling());
    }

    IEnumerator UpdateCulling()
    {
        var wait = new WaitForSeconds(0.1f);
        while (true)
        {
            yield return wait;

            foreach(CullingGridManager c in cullingGridManagers)
            {
                c.UpdateCulling();
            }
        }
    }
}

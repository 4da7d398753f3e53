/*
 * Lets a prefab declare how many copies its pool should keep ready. GetPrewarmNumber reads the
 * first PoolPrewarmer found on the prefab or its children, inactive ones included.
 */
using UnityEngine;
using Magic.Helpers;

public class PoolPrewarmer : MonoBehaviour
{
    [Header("Set the minimum number nedded on average")]
    public int prewarmNumber = 1;

    public static int GetPrewarmNumber(GameObject prefab)
    {
        // The default of 1 is returned for a null prefab or one without the component.
        int n = 1;
        if (prefab != null)
        {
            PoolPrewarmer pw = prefab.GetComponentInChildren<PoolPrewarmer>(true);

            if (pw)
            {
                n = pw.prewarmNumber;

                MagicDebug.DebugLog(prefab.name + " has prewarmer : " + n);
            }
        }
        else
        {
            MagicDebug.DebugLog("Prefab null!");
        }

        return n;
    }
}

/*
 * Spreads queued initialisation callbacks over frames. Addinit appends to a static queue shared by
 * every instance, and each instance's coroutine runs up to maxObjectsPerFrame of them in insertion
 * order before yielding.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System;

public class MeshBuilderDelayer : MonoBehaviour
{
    static public List<Action> allMeshBuilderToInit = new List<Action>();

    CustomYieldInstruction wait;
    public int maxObjectsPerFrame = 100;

    public static void ReInit()
    {
        allMeshBuilderToInit.Clear();
    }

    public void Awake()
    {
        wait = new WaitForSecondsRealtime(0);
        StartCoroutine(UpdateAll());
    }

    IEnumerator UpdateAll()
    {
        while (true)
        {
            if (allMeshBuilderToInit.Count > 0)
            {
                for (int i = 0; i < maxObjectsPerFrame; ++i)
                {
                    if (allMeshBuilderToInit.Count <= 0)
                    {
                        break;
                    }
                    // Null entries are skipped but still removed, so they use up a slot in the
                    // batch.
                    if (allMeshBuilderToInit[0] != null)
                    {
                        allMeshBuilderToInit[0]();
                    }
                    allMeshBuilderToInit.RemoveAt(0);
                }
            }
            // A realtime wait is not affected by the time scale, so draining continues when the
            // time scale is zero.
            yield return wait;
        }
    }

    public static void Addinit(Action initAction)
    {
        allMeshBuilderToInit.Add(initAction);
    }

    public static bool NothingToLoad()
    {
        return allMeshBuilderToInit.Count <= 0;
    }
}

/*
 * Keeps a registry of Unity CullingGroup instances so they can be disposed together; ClearAll
 * listens for the BeforeSceneLoading message while this component is enabled.
 */
using System.Collections.Generic;
using UnityEngine;

public class CullingGroupManager : SingletonNoEdit<CullingGroupManager>
{
    private List<CullingGroup> allCul = new List<CullingGroup>();


    private void OnEnable()
    {
        Magic.Helpers.EventManager.AddListener(CustomMessage.BeforeSceneLoading, ClearAll);
    }

    private void OnDisable()
    {
        Magic.Helpers.EventManager.RemoveListener(CustomMessage.BeforeSceneLoading, ClearAll);
    }


    public static void RegisterCullingGroup(CullingGroup c)
    {
        if (c == null)
            return;

        singleton.allCul.Add(c);
    }

    public static void ClearAll(object obj = null)
    {
        // Walks backwards because FreeCullingG removes each group from this same list while it is
        // being iterated.
        for (int i = singleton.allCul.Count - 1; i >= 0; i--)
        {
            FreeCullingG(singleton.allCul[i]);
        }
        singleton.allCul.Clear();
    }

    public static void FreeCullingG(CullingGroup c)
    {
        if (c == null)
            return;

        singleton.allCul.Remove(c);
        c.Dispose();
        // The callback is detached after Dispose.
        c.onStateChanged = null;
        c = null;
    }

}

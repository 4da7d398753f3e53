/*
 * Holds team attack UI references and stores the resource bar's starting width when Init is
 * called.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

[Serializable]
public class TeamAttackData
{
    public GameObject handler;
    public RectTransform resourceBar;
    /// <summary>
    /// Not serialized, so it stays 0 until Init runs with a resource bar assigned.
    /// </summary>
    [NonSerialized]
    [HideInInspector]
    public float initialResourcesBarWidth;

    public void Init()
    {
        // Unity's object truth check skips a bar that is unassigned or destroyed.
        if (resourceBar)
        {
            initialResourcesBarWidth = resourceBar.rect.width;
        }
    }
}

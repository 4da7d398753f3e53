/*
 * Serializable set of UI references for a boss life bar, plus an enum of color categories.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

[Serializable]
public class BossLifeBarInfo
{
    public enum BossLifeBarColorType
    {
        Boss,
        Ally,
    }
    public GameObject handler;
    public Transform lifeTransform;
    public Image[] renderers;
    public Image colorChange;
}

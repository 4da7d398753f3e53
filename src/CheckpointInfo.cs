/*
 * Serializable set of checkpoint UI references: root object, bonus gauge image, animator and a
 * string.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class CheckpointInfo
{
    public GameObject handler;
    public Image checkpointBonusGauge;
    public Animator anim;
    public string toPlayOnNotUsable;
}

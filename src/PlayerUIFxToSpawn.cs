/*
 * Serializable pair of GameObject references, one for power-up effects and one for life effects.
 */
using UnityEngine;

[System.Serializable]
public class PlayerUIFxToSpawn
{
    public GameObject powerUpFx;
    public GameObject lifeFx;
}

/*
 * Serializable data for one fight zone and the player transform and controller tied to it.
 */
using System;
using UnityEngine;

[Serializable]
public class FightZone
{
    public Vector2 position;
    public float size;
    public int targetDirection;
    public bool enabled;

    public Transform associedPlayer;
    public Custom2DController associedPlayerController;
}

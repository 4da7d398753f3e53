/*
 * Starts a controller vibration when the object is enabled and, if disableVibrationOnDisable is
 * set, stops it when the object is disabled. The target player comes from the assigned
 * FightCollider's fight component when that whole chain is present. Otherwise it comes from the
 * hardware controller slot at playerIndex, if that slot is activated and has a spawned player.
 */
using UnityEngine;
using Magic.Helpers;

public class VibrationOnEnable : MonoBehaviour
{
    public FightCollider takePlayerFromThis;
    public int playerIndex;
    public float value = 0.5f;
    public float duration = 0.5f;
    public bool disableVibrationOnDisable = true;

    public void OnEnable()
    {
        // The start is deferred by one frame through GlobalGameplayManager, so the player lookup
        // sees the state of that later frame; the stop in OnDisable runs at once.
        SingletonMagic<GlobalGameplayManager>.singleton.RunAfterOneFrame(() =>
        {
            if (takePlayerFromThis && takePlayerFromThis.FightComp && takePlayerFromThis.FightComp.Controller2D)
            {
                Vibration.StartVibration(value, duration, takePlayerFromThis.FightComp.Controller2D.PlayerInput, true);
            }
            else if (PlayerNetSpawner.hardwareController[playerIndex].activated && PlayerNetSpawner.hardwareController[playerIndex].spawnedPlayer)
            {
                Vibration.StartVibration(value, duration, PlayerNetSpawner.hardwareController[playerIndex].spawnedPlayer.PlayerInput, true);
            }
        });
    }

    public void OnDisable()
    {
        if (disableVibrationOnDisable)
        {
            if (takePlayerFromThis && takePlayerFromThis.FightComp && takePlayerFromThis.FightComp.Controller2D)
            {
                Vibration.StopVibration(takePlayerFromThis.FightComp.Controller2D.PlayerInput);
            }
            else if (PlayerNetSpawner.hardwareController[playerIndex].activated && PlayerNetSpawner.hardwareController[playerIndex].spawnedPlayer)
            {
                Vibration.StopVibration(PlayerNetSpawner.hardwareController[playerIndex].spawnedPlayer.PlayerInput);
            }
        }
    }
}

using UnityEngine;

/// <summary>
/// Dire que les joueurs ont en multi doivent être téléportés sur le trigger du mm nom fsm
/// </summary>
public class MultiplayerTeleportTrigger : MonoBehaviour
{
    /// <summary>
    /// Used to teleport the players only once.
    /// </summary>
    private bool alreadyTeleported = false;

    /// <summary>
    /// Activate if playerts can be teleported on this trigger
    /// </summary>
    private void OnTriggerEnter2D(Collider2D col)
    {
        // The flag is set before the loop and never cleared, so this trigger teleports the players
        // once per instance and ignores every later entry.
        if (alreadyTeleported == false && col.gameObject.GetComponentInParent<PlayerControllerCustom>() != null)
        {
            alreadyTeleported = true;
            foreach (Custom2DController item in PlayerNetSpawner.SpawnedPlayers)
            {
                // Every spawned player is moved onto the position of the entering collider.
                if (item != col.gameObject)
                    item.transform.position = col.transform.position;
             
            }
        }
    }
}

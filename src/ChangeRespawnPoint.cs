/*
 * Moves the respawn point of a RespawnPath when a collider tagged Player or PlayerPhysicCollider
 * enters this trigger. A missing path, or an index outside pathPoints, does nothing, and Start
 * puts the object on the Player_HitPlayer layer.
 */
using UnityEngine;

public class ChangeRespawnPoint : MonoBehaviour
{
    public RespawnPath respawnPath;

    public int index;

    private void Start()
    {
        gameObject.layer = LayerMask.NameToLayer("Player_HitPlayer");
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (!respawnPath)
            return;

        if (index >= 0 && index < respawnPath.pathPoints.Length)
        {
            if (collision.transform.CompareTag("PlayerPhysicCollider") || collision.transform.CompareTag("Player"))
            {
                respawnPath.ChangeTriggerModeIndex(index);
            }
        }
    }
}

using UnityEngine;
using Magic.Helpers;
using Magic;

/// <summary>
/// A portal door that registers by name with the PvpTeleporter above it and forwards players and
/// projectiles entering it.
/// </summary>
public class PvpTeleportDoor : MonoBehaviour
{

    /* Private variables */

    /// <summary>
    /// manage the teleport
    /// </summary>
    private PvpTeleporter pvpTeleporter;


    /* Public variables */

    /// <summary>
    /// Target of the teleportation
    /// </summary>
    public GameObject teleportTarget;

    /// <summary>
    /// animator
    /// </summary>
    private Animator doorAnimator;

    /// <summary>
    /// Assigned object for teleporter and for target of the teleport
    /// </summary>
    void Start()
    {
        doorAnimator = GetComponent<Animator>();
        pvpTeleporter = GetComponentInParent<PvpTeleporter>();

        if (pvpTeleporter != null)
        {
            // Doors are looked up by GameObject name, so two doors under the same teleporter must
            // not share a name.
            pvpTeleporter.RegisterTeleportDoor(this);
        }
        else
        {
            MagicDebug.DebugLogError("Can't find Teleporter manager");
        }
    }

    /// <summary>
    /// Detect the collision with the teleporter
    /// </summary>
    private void OnTriggerEnter2D(Collider2D collision)
    {
        // The tags are checked on the collider that entered; the teleporter then checks the tags
        // again on its root object.
        if(collision.CompareTag("PlayerPhysicCollider") || collision.CompareTag("Projectile"))
        {
            // Requires both a teleporter found at Start and an assigned target door; the target
            // door is also looked up by its name.
            pvpTeleporter.Teleport(collision.gameObject, gameObject.name, teleportTarget.name);
        }        
    }

    /// <summary>
    /// Call from PvpTeleporter, active the animation for teleport
    /// </summary>
    public void PlayAnimTeleportIn()
    {
        doorAnimator.Play("TP_IN");
    }

    /// <summary>
    /// Call from PvpTeleporter, active the animation for teleport
    /// </summary>
    public void PlayAnimTeleportOut()
    {
        doorAnimator.Play("TP_OUT");
    }
    
}

using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Magic.Helpers;
using Magic;

/// <summary>
/// Moves players and projectiles between named doors, applying a cooldown so that arriving inside
/// the target door does not send them straight back.
/// </summary>
public class PvpTeleporter : MonoBehaviour
{
    /* Private variables */

    /// <summary>
    /// Object to be coupled for the photonWork
    /// </summary>
    private PhotonView myView;
    /// <summary>
    /// Object that have been recently teleported, don't teleport them again 
    /// </summary>
    private HashSet<GameObject> recentlyTeleportedObjects = new HashSet<GameObject>();
    /// <summary>
    /// Banned object from the tel
    /// </summary>
    private HashSet<GameObject> bannedFromTeleport = new HashSet<GameObject>();
    /// <summary>
    /// All tele-porteded door
    /// </summary>
    private Dictionary<string, PvpTeleportDoor> teleportDoorList = new Dictionary<string, PvpTeleportDoor>();
    /// <summary>
    /// List of trail to clear
    /// </summary>
    private List<TrailRenderer> trailToClear = new List<TrailRenderer>();

    /// <summary>
    /// To call the rpc to all clients
    /// </summary>
    void Start()
    {
        myView = GetComponent<PhotonView>();
    }

    /// <summary>
    /// Register the teleport door
    /// </summary>
    /// <param name="door"></param>
    public void RegisterTeleportDoor(PvpTeleportDoor door)
    {
        // Dictionary.Add throws on a second door with the same name.
        teleportDoorList.Add(door.gameObject.name, door);
    }

    /// <summary>
    /// Photon RPC, take the teleport order and take the player that have the id and teleport it to the targeted door
    /// </summary>
    /// <param name="entryDoorName"></param>
    /// <param name="targetDoorName"></param>
    /// <param name="teleportedViewID"></param>
    [PunRPC]
    public void TeleportRPC(string entryDoorName, string targetDoorName, int teleportedViewID)
    {
        // Runs on every client, so the teleport is applied the same way everywhere; the view and
        // both door names must exist on each client.
        StartCoroutine(TeleportCoroutine(PhotonView.Find(teleportedViewID).gameObject, teleportDoorList[entryDoorName], teleportDoorList[targetDoorName]));
    }


    /// <summary>
    /// Teleport the object
    /// If online, send the rpc to everyone for update
    /// </summary>
    /// <param name="teleportedObject">The trigger the teleporter</param>
    /// <param name="targetDoorName">The target door where we go to</param>
    public void Teleport(GameObject teleportedObject, string entryDoorName, string targetDoorName)
    {
        // Tag and cooldown checks use the root object, so any child collider of a player maps to
        // that same player.
        GameObject object_root = teleportedObject.transform.root.gameObject;     
        if ((object_root.CompareTag("Player") || object_root.CompareTag("Projectile")) && !bannedFromTeleport.Contains(object_root) && !recentlyTeleportedObjects.Contains(object_root))
        {
            if (PlayerNetSpawner.isOnline)
            {
                PhotonView pv = object_root.GetComponent<PhotonView>();

                if (pv)
                {
                    // Only the owner sends the RPC, so a player is teleported once and not once
                    // per client.
                    if (pv.isMine)
                    {
                        myView.RPC("TeleportRPC", PhotonTargets.All, entryDoorName, targetDoorName, pv.viewID);
                    }
                    else
                    {
                        // Objects owned by another client are skipped permanently here and only
                        // move when that owner's RPC arrives.
                        bannedFromTeleport.Add(object_root);
                    }
                }
                else
                {
                    // A projectile
                    recentlyTeleportedObjects.Add(object_root);
                    // Objects without a PhotonView are teleported locally on each client.
                    StartCoroutine(TeleportCoroutine(object_root, teleportDoorList[entryDoorName], teleportDoorList[targetDoorName]));
                }
            }
            else
            {
                recentlyTeleportedObjects.Add(object_root);
                StartCoroutine(TeleportCoroutine(object_root, teleportDoorList[entryDoorName], teleportDoorList[targetDoorName]));
            }
        }
    }

    /// <summary>
    /// coroutine that teleport the gameobject, add it to the recently teleported list and clear the trail renderers
    /// </summary>
    /// <param name="teleportedObject"></param>
    /// <param name="teleportEntrance"></param>
    /// <param name="teleportTarget"></param>
    /// <returns></returns>
    IEnumerator TeleportCoroutine(GameObject teleportedObject, PvpTeleportDoor teleportEntrance, PvpTeleportDoor teleportTarget)
    {
        teleportEntrance.PlayAnimTeleportIn();
        teleportTarget.PlayAnimTeleportOut();
        Custom2DController controller = teleportedObject.GetComponent<Custom2DController>();
        if(controller != null)
        {
            GameObject g = FxSpawner.SpawnFx(GlobalParam.FxList.fxReferences.uiRespawnPlayerFx, teleportEntrance.transform.position, new Quaternion(), true);
            if(g)
            {
                MoveToGame m = g.GetComponent<MoveToGame>();
                m.SetTarget(teleportTarget.transform.position);
                m.ChangeColor(PlayerUI.GetPlayerUI().GetColorOfPlayer(controller.playerIdInputs));
            }      
        }
        // The list is reused and filled again on each call; trails are cleared before and after
        // the move so that no streak is drawn across the map.
        teleportedObject.GetComponentsInChildren(trailToClear);
        for (int i = 0; i < trailToClear.Count; i++)
        {
            if (trailToClear[i]) trailToClear[i].Clear();
        }
        // Marked before the move, so the arrival trigger at the target door sees the object as
        // already teleported.
        recentlyTeleportedObjects.Add(teleportedObject);
        teleportedObject.transform.position = teleportTarget.transform.position;
        for (int i = 0; i < trailToClear.Count; i++)
        {
            if (trailToClear[i]) trailToClear[i].Clear();
        }
        // The object can be teleported again only after teleportTimeOut seconds.
        yield return new WaitForSeconds(teleportTimeOut);
        recentlyTeleportedObjects.Remove(teleportedObject);
    }

    /// <summary>
    /// Delay on teleporter
    /// </summary>
    public float teleportTimeOut;

    /// <summary>
    /// The FX
    /// </summary>
    [Magic.Helpers.FxName]
    public string teleportFX;
}

/*
 * Reconfigures a network-spawned projectile from its Photon instantiation data, and only when the
 * game is online. Element 0 of that data picks the projectile kind, and element 1 is read as the
 * photon view id of the spawning character, whose Custom2DController becomes the owner. The
 * AirForceProj kind lets its damage trigger and projectile hit everyone except the owner. The
 * BigBugProj kind sets its damage targets from the owner's tag and the game mode, and stops its
 * collision destruction from counting the owner. SetData does nothing until other code calls it.
 */
using UnityEngine;
using Magic.Helpers;

[RequireComponent(typeof(PhotonView))]
public class GetOnlineSpawnData : MonoBehaviour
{
	PhotonView myPhotonView;

    public void SetData()
    {
		if(PlayerNetSpawner.isOnline)
        {
			myPhotonView = GetComponent<PhotonView>();

			// Offline, or with no instantiation data, the object keeps its prefab settings;
			// element 0 is needed to pick a branch.
			if(myPhotonView && myPhotonView.instantiationData != null && myPhotonView.instantiationData.Length > 0)
            {
				OnlineSpawnID id = (OnlineSpawnID)myPhotonView.instantiationData[0];

				if(id == OnlineSpawnID.AirForceProj)
                {
					// Element 1 must exist because it carries the owner's view id.
					if(myPhotonView.instantiationData.Length > 1)
                    {
						Custom2DController controller = PhotonView.Find((int)myPhotonView.instantiationData[1]).gameObject.GetComponent<Custom2DController>();
						DamageTrigger trigger = GetComponentInChildren<DamageTrigger>();

						if(controller && trigger)
						{
							trigger.targetType = DamageTrigger.TargetType.All;
							// Clearing first drops any exclusions set on the prefab, so the owner
							// is the one excluded root.
							trigger.ShouldNotHitRootObjects.Clear();
							trigger.ShouldNotHitRootObjects.AddUniqueList(controller.gameObject);
							trigger.Owner = controller;
						}

						Projectile proj = GetComponentInChildren<Projectile>();

						if(proj)
                        {
							proj.canHitPlayers = true;
							proj.canHitPlayerDuringPVP = true;
							proj.canHitEnemies = true;

							proj.ShouldNotHitRootObjects.Clear();
							proj.ShouldNotHitRootObjects.AddUniqueList(controller.gameObject);
						}
					}
                }
				else if(id == OnlineSpawnID.BigBugProj)
				{
					if (myPhotonView.instantiationData.Length > 1)
					{
						Custom2DController controller = PhotonView.Find((int)myPhotonView.instantiationData[1]).gameObject.GetComponent<Custom2DController>();
						DamageTrigger trigger = GetComponentInChildren<DamageTrigger>();

						if (trigger)
						{
							// A player-owned projectile hits everyone but the owner in PvP modes
							// and only enemies otherwise; any other owner's projectile hits
							// players.
							if (controller.gameObject.CompareTag("Player"))
							{
								if (GlobalGameplayManager.singleton.CurrentGameModeImplyPvp())
								{
									trigger.targetType = DamageTrigger.TargetType.All;
									trigger.ShouldNotHitRootObjects.Clear();
									trigger.ShouldNotHitRootObjects.AddUniqueList(controller.gameObject);
									trigger.Owner = controller;
								}
								else
								{
									trigger.targetType = DamageTrigger.TargetType.Enemies;
								}
							}
							else
							{
								trigger.targetType = DamageTrigger.TargetType.Players;
							}
						}

						DestroyOnCollision dest = GetComponent<DestroyOnCollision>();

						if (dest)
						{
							dest.excludeList.Clear();
							// After this the exclusion list holds just the owner's damage-receiver
							// collider object.
							dest.excludeList.Add(controller.damageReceiverCollider.gameObject);
						}
					}
				}
			}
        }
	}
}

/*
 * Keeps this object's children and its other Behaviours switched off while too few players are
 * spawned, and switches them on or off again as players come and go. Start switches everything off
 * at once and then runs a first check. Every spawn, unspawn, transform or list-refresh message
 * calls CheckPlayerNumber. That check also needs the closest player to be farther away than
 * minimumDistanceToPlayerToSpawn, and, for switching on, CameraPath.IsFartherOnPath to hold for
 * this object and that player.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Networking;
using VelveTec;
using Magic.Helpers;

public class MultiplayerOnly : MonoBehaviour
{
	[Range(1, 4)]
	public int minimumPlayers							= 1;
	public float minimumDistanceToPlayerToSpawn 		= 100;

	bool activated = true;

	void Start ()
	{
		EventManager.AddListener(CustomMessage.PlayerSpawned, CheckPlayerNumber);
		EventManager.AddListener(CustomMessage.PlayerUnspawned, CheckPlayerNumber);
		EventManager.AddListener(CustomMessage.PlayerTransform, CheckPlayerNumber);
		EventManager.AddListener(CustomMessage.RefreshPlayerList, CheckPlayerNumber);
		DesactivateAll();
		CheckPlayerNumber();
	}

	void OnDisable()
	{
		EventManager.RemoveListener(CustomMessage.PlayerSpawned, CheckPlayerNumber);
		EventManager.RemoveListener(CustomMessage.PlayerUnspawned, CheckPlayerNumber);
		EventManager.RemoveListener(CustomMessage.PlayerTransform, CheckPlayerNumber);
		EventManager.RemoveListener(CustomMessage.RefreshPlayerList, CheckPlayerNumber);
	}

	void CheckPlayerNumber (object param = null)
	{
		// Without a current camera path nothing changes, whatever the player count.
		if (!CameraPath.CurrentCameraPath)
		{
			return ;
		}
		if (activated == true)
		{
			if (PlayerNetSpawner.SpawnedPlayers.Count < minimumPlayers)
			{
				Transform player = GetClosestPlayer();
				if (player)
				{
					float sqrDist = (player.position - transform.position).sqrMagnitude;
					// Squared lengths are compared, which avoids a square root: with the default
					// 100 the player must be more than 100 units away, a squared distance above
					// 10000.
					if (player && sqrDist > minimumDistanceToPlayerToSpawn * minimumDistanceToPlayerToSpawn)
					{
						DesactivateAll();
					}
				}
			}
		}
		else
		{
			if (PlayerNetSpawner.SpawnedPlayers.Count >= minimumPlayers)
			{
				Transform player = GetClosestPlayer();
				if (player)
				{
					if ((player.position - transform.position).sqrMagnitude > minimumDistanceToPlayerToSpawn * minimumDistanceToPlayerToSpawn
						&& CameraPath.CurrentCameraPath.IsFartherOnPath(transform.position, player.position))
					{
						ActivateAll();
					}
				}
			}
		}
	}

	Transform GetClosestPlayer ()
	{
		List<Custom2DController> controller					= PlayerNetSpawner.SpawnedPlayers;
		Transform player										= null;

		if (controller.Count > 0)
		{
			player												= TordeLinGeometry.GetClosestController(controller, transform.position).transform;
		}
		return player;
	}

	void ActivateAll()
	{
		activated = true;
		foreach (Transform child in transform)
		{
			child.gameObject.SetActive(true);
		}
		foreach (Behaviour comp in gameObject.GetComponents<Behaviour>())
		{
			if (comp != null)
			{
				comp.enabled = true;
			}
		}
	}
	void DesactivateAll()
	{
		activated = false;
		foreach (Transform child in transform)
		{
			child.gameObject.SetActive(false);
		}
		foreach (Behaviour comp in gameObject.GetComponents<Behaviour>())
		{
			// NetworkIdentity and this component stay enabled, so the listeners stay registered;
			// disabling this component would run OnDisable and remove them.
			if (comp != null && (comp as NetworkIdentity) == null && comp != this)
			{
				comp.enabled = false;
			}
		}
	}
}

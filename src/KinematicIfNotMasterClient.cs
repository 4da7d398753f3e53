/*
 * Online, makes this rigidbody kinematic on every client except the master client.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
public class KinematicIfNotMasterClient : MonoBehaviour
{
	Rigidbody2D rb;

	// Use this for initialization
	void Start ()
	{
		rb = GetComponent<Rigidbody2D>();
		if (PlayerNetSpawner.isOnline && !PhotonNetwork.isMasterClient)
		{
			rb.isKinematic = true;
		}
	}
}

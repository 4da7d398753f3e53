/*
 * Online, makes this rigidbody kinematic unless this client owns the object's PhotonView.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
public class KinematicIfNotMyPhotonView : MonoBehaviour
{
	Rigidbody2D rb;

	// Use this for initialization
	void Start ()
	{
		rb = GetComponent<Rigidbody2D>();
		if (PlayerNetSpawner.isOnline && !GetComponent<PhotonView>().isMine)
		{
			rb.isKinematic = true;
		}
	}
}

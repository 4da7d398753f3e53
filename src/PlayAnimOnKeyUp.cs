/*
 * Activates mainProjectile when the J key is released and deactivates it once mainParticleSystem
 * has no live particles.
 */
using UnityEngine;

public class PlayAnimOnKeyUp : MonoBehaviour
{
	#region Fields
	public GameObject mainProjectile;
	public ParticleSystem mainParticleSystem;
	#endregion Fields


	#region Methods
	void Update ()
	{
		if (Input.GetKeyUp(KeyCode.J))
		{
			mainProjectile.SetActive(true);
		}

		if (mainParticleSystem.IsAlive() == false)
		{
			mainProjectile.SetActive(false);
		}
	}
	#endregion Methods
}

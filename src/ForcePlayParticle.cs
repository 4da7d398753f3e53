/*
 * Advances the attached particle system each frame by unscaled time, independent of
 * Time.timeScale.
 */
using UnityEngine;

public class ForcePlayParticle : MonoBehaviour
{
	private ParticleSystem pSystem;

	public void Awake () 
	{
		pSystem = this.gameObject.GetComponent<ParticleSystem>();
	}
	
	public void Update () 
	{
		if ( pSystem != null)
		{
			pSystem.Simulate(Time.unscaledDeltaTime, true, false);
		}
	}
}

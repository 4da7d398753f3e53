/*
 * Lets particles run only at full speed: activation stops every system, and each Update plays the
 * stopped systems once speedScale reaches 1 and stops the playing ones below it.
 */
using UnityEngine;

[System.Serializable]
public class FXOptionEmitAtSpeed : FXOptionDependOnSpeed
{
	public override void OnActivation( CustomBehavior cntrlr)
	{
		base.OnActivation( cntrlr);

		foreach(var particleSystem in FX.ParticleSystems)
		{
			SetEmitterEmissionState(particleSystem, false);
		}
	}

	public override void Update()
	{
		base.Update();

		// speedScale is capped at 1, so this is true once the speed reaches speedThreshold.
		if(speedScale >= 1f)
		{
			foreach(var particleSystem in FX.ParticleSystems)
			{
				if(particleSystem.isStopped)
				{
					SetEmitterEmissionState(particleSystem, true);
				}
			}
		}
		else if(speedScale < 1f)
		{
			foreach(var particleSystem in FX.ParticleSystems)
			{
				if(particleSystem.isPlaying)
				{
					SetEmitterEmissionState(particleSystem, false);
				}
			}
		}
	}

	private void SetEmitterEmissionState(ParticleSystem emitter, bool emit)
	{
		if(emit)
			emitter.Play();
		else
			emitter.Stop();
	}
}

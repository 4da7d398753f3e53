/*
 * Keeps an effect only while its controller is on the ground. If the controller is in the air at
 * activation, particles stop and the effect is released one frame later; during Update, each frame
 * the controller is off the ground stops particles and starts a release after releaseDelay
 * seconds. Stop deactivates the effect before returning it to the pool.
 */
using System.Collections;
using UnityEngine;

[System.Serializable]
public class FXOptionOnlyWhenGrounded : CharacterFXOption
{
	public float releaseDelay;

	public override void OnActivation(CustomBehavior cntrlr)
	{
		base.OnActivation(cntrlr);

		if(!FX.controller.GetIsGrounded())
		{
			//Option will destroy object
			//But before that - make particles stop
			foreach(var particleSystem in FX.ParticleSystems)
				particleSystem.Stop();

			// The coroutine runs on the effect's MonoBehaviour, since this option is a plain
			// serialized class.
			FX.StartCoroutine(ReleaseAfterOneFrame());
		}
	}

	public override void Update()
	{
		if(!FX.controller.GetIsGrounded())
		{
			foreach(var particleSystem in FX.ParticleSystems)
				particleSystem.Stop();

			FX.StartCoroutine(ReleaseAfterDelay());
		}
	}

	private IEnumerator ReleaseAfterDelay()
	{
		yield return new WaitForSeconds(releaseDelay);
		Stop();
	}

	private IEnumerator ReleaseAfterOneFrame()
	{
		yield return null;
		Stop();
	}

	private void Stop()
	{
		FX.Deactivate();
		PrefabPool.Release(FX.gameObject);
	}
}

/*
 * Releases the effect no earlier than deactivationDelay seconds after activation: the start time
 * is recorded on activation and AllFinished waits only the time left. Example: delay 3 and
 * finished after 1 second waits 2 more; finished after 4 seconds releases at once.
 */
using System.Collections;
using UnityEngine;

[System.Serializable]
public class FXOptionReleaseAfterDelay : FXOptionReleaseBase
{
	public float deactivationDelay;

	private float startTime;

	public override void OnActivation(CustomBehavior cntrlr)
	{
		startTime = Time.time;

		base.OnActivation(cntrlr);
	}

	protected override void AllFinished()
	{
		float deltaTime = deactivationDelay - (Time.time - startTime);

		FX.StartCoroutine(WaitAndRelease(deltaTime));
	}

	private IEnumerator WaitAndRelease(float time)
	{
		if(time > 0f)
			yield return new WaitForSeconds(time);

		FX.Deactivate();
		PrefabPool.Release(FX.gameObject);

	}
}

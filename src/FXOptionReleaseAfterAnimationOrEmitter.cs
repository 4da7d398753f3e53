/*
 * Once the base release option reports that everything has finished, the effect is deactivated and
 * returned to the pool.
 */
using UnityEngine;

[System.Serializable]
public class FXOptionReleaseAfterAnimationOrEmitter : FXOptionReleaseBase
{
	protected override void AllFinished()
	{
		FX.Deactivate();
		PrefabPool.Release(FX.gameObject);
	}
}

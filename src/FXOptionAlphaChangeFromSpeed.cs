/*
 * Fades sprite alpha with speed: SetAlpha lerps each renderer from zero to its stored alpha by
 * speedScale, and deactivation restores the stored alpha. Example: stored alpha 0.8 at speedScale
 * 0.5 gives 0.4.
 */
using UnityEngine;

[System.Serializable]
public class FXOptionAlphaChangeFromSpeed : FXOptionDependOnSpeed
{
	private SpriteRenderer[] renderers;
	private float[] alphas;

	public override void OnActivation( CustomBehavior cntrlr)
	{
	}

	public override void OnDeactivation()
	{
		base.OnDeactivation();
		SetAlpha(1f);
	}

	public override void Update()
	{
		base.Update();

		SetAlpha(speedScale);
	}

	private void SetAlpha(float t)
	{
		for(int i = 0;i < renderers.Length;i++)
		{
			var color = renderers[i].color;
			color.a = Mathf.Lerp(0f, alphas[i], t);
			renderers[i].color = color;
		}
	}
}

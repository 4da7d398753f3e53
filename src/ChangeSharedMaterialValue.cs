/*
 * Each time the object is enabled, animates a float property on a shared material from its current
 * value to a target over a set duration, shaped by an animation curve. Disabling stops the
 * animation wherever it has reached.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ChangeSharedMaterialValue : MonoBehaviour 
{
	public Material sharedMaterial;
	public string paramName = "_Dissolve";
	public float desiredValue = 1f;
	public float timeToGoToValue = 1f;
	public AnimationCurve curve;

	Coroutine run;
	int propertyID;

	public void OnEnable()
	{
		// The property ID is looked up on every enable, so a changed paramName takes effect.
		propertyID = Shader.PropertyToID(paramName);

		if (sharedMaterial)
		{
			// Stops any earlier blend so two coroutines never write the property at once.
			if (run != null)
			{
				StopCoroutine(run);
				run = null;
			}

			run = StartCoroutine(BlendParam());
		}
	}

	public IEnumerator BlendParam()
	{
		float time = 0;
		float startValue = sharedMaterial.GetFloat(propertyID);
		while ( time < timeToGoToValue)
		{
			// The curve scales the distance to the target. With start 0, target 1 and curve value
			// 0.5 halfway, the property becomes 0.5.
			sharedMaterial.SetFloat(propertyID, startValue + curve.Evaluate(time / timeToGoToValue) * (desiredValue - startValue));
			time += Time.deltaTime;
			yield return null;
		}

		// The loop stops before the curve reaches its end, so the target is written exactly here.
		if (sharedMaterial)
		{
			sharedMaterial.SetFloat(propertyID, desiredValue);
		}
	}

	public void OnDisable()
	{
		if (run != null)
		{
			StopCoroutine(run);
			run = null;
		}
	}

}

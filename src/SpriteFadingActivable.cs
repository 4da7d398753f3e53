using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


[AddComponentMenu("Activable/SpriteFadingActivable")]
public class SpriteFadingActivable : ReferenceActivable
{
	public float fadeDuration;
	public float targetAlpha;

	private readonly Dictionary<SpriteRenderer, float> startingValues = new Dictionary<SpriteRenderer, float>();
	private readonly Dictionary<SpriteRenderer, Coroutine> routines = new Dictionary<SpriteRenderer, Coroutine>();
	private float startTime;
	private float lastDuration;


	private static readonly Type[] compatibleTypes = { typeof(GameObject), typeof(Reference), typeof(SpriteRenderer) };

	public override Type[] CompatibleTypes
	{
		get
		{
			return compatibleTypes;
		}
	}


	public override void OnEnable()
	{
		initCallbacks[typeof(GameObject)] = (UnityEngine.Object reference) =>
		{
			InitGameObject(reference as GameObject);
		};
		initCallbacks[typeof(SpriteRenderer)] = (UnityEngine.Object reference) =>
		{
			InitSpriteRenderer(reference as SpriteRenderer);
		};
		activationCallbacks[typeof(GameObject)] = (bool activated, UnityEngine.Object reference) =>
		{
			ActivateGameObject(activated, reference as GameObject);
		};
		activationCallbacks[typeof(SpriteRenderer)] = (bool activated, UnityEngine.Object reference) =>
		{
			ActivateRenderer(activated, reference as SpriteRenderer);
		};
		base.OnEnable();
	}

	public override void Activate()
	{
		Activation(true);
	}

	public override void Deactivate()
	{
		Activation(false);
	}

	private void Activation(bool activated)
	{
		lastDuration = Math.Min(fadeDuration, Time.time - startTime);
		startTime = Time.time;
		if (activated)
		{
			base.Activate();
		}
		else
		{
			base.Deactivate();
		}
	}

	private void InitGameObject(GameObject go)
	{
		var renderers = go.GetComponentsInChildren<SpriteRenderer>();
		foreach (var renderer in renderers)
		{
			InitSpriteRenderer(renderer);
		}
	}

	private void InitSpriteRenderer(SpriteRenderer renderer)
	{
		startingValues[renderer] = renderer.color.a;
	}

	private void ActivateGameObject(bool activated, GameObject go)
	{
		if (go == null)
		{
			return;
		}
		var renderers = go.GetComponentsInChildren<SpriteRenderer>();
		foreach (var renderer in renderers)
		{
			ActivateRenderer(activated, renderer);
		}
	}

	private void ActivateRenderer(bool activated, SpriteRenderer renderer)
	{
		if (renderer == null)
		{
			return;
		}

		Coroutine routine;
		if (routines.TryGetValue(renderer, out routine) && routine != null)
		{
			StopCoroutine(routine);
		}

		float startAlpha = 0;
		if (!activated
			&& !startingValues.TryGetValue(renderer, out startAlpha))
		{
			// DANGER HACK: If we have not been initialized and want to deactivate..
			// Of course, if it's not a group and contains child, we won't have initialized them either..
			return;
		}

		routines[renderer] = StartCoroutine(Fade(renderer, activated ? targetAlpha : startAlpha));
	}

	private IEnumerator Fade(SpriteRenderer renderer, float to)
	{
		var duration = lastDuration; // the duration that is left to fade
		var t = 0f;
		var from = renderer.color.a;
		while (t < 1f)
		{
			var elapsedTime = Time.time - startTime;
			t = duration > 0 ? Mathf.Min(1, elapsedTime / duration) : 1f;
			var color = renderer.color;
			color.a = Mathf.Lerp(from, to, t);
			renderer.color = color;
			yield return null;
		}
	}
}

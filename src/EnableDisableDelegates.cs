/*
 * Invokes the onEnable or onDisable action, if set, whenever Unity toggles this component.
 */
using UnityEngine;
using System;

public class EnableDisableDelegates : MonoBehaviour
{
	public Action onEnable;
	public Action onDisable;

	public void OnEnable()
	{
		if (onEnable != null)
			onEnable();
	}

	public void OnDisable()
	{
		if (onDisable != null)
			onDisable();
	}
}

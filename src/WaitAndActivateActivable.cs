using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// An activable that will activate or deactivate all other activables with sequential delays
/// </summary>
[AddComponentMenu("Activable/WaitAndActivateActivable")]
public class WaitAndActivateActivable : ReferenceActivable
{
	private static readonly Type[] compatibleTypes = { typeof(GameObject), typeof(Reference), typeof(UnityEngine.Object) };

	[Serializable]
	public class Activation
	{
		public float sequentialDelay;

		public Activable activable;

		[Space]
		public bool overrideReference;
		public Boolean activate = true;
	}

	public Activation[] activation;
	public Boolean unscaledTime;


	public override Type[] CompatibleTypes
	{
		get
		{
			return compatibleTypes;
		}
	}


	public override void OnEnable()
	{
		activationCallbacks[typeof(GameObject)] = (bool activated, UnityEngine.Object reference) =>
		{
			PerformAction(activated, reference);
		};
		activationCallbacks[typeof(UnityEngine.Object)] = (bool activated, UnityEngine.Object reference) =>
		{
			PerformAction(activated, reference);
		};
		base.OnEnable();
	}

	private void PerformAction(bool activated, UnityEngine.Object parameter)
	{
		StartCoroutine(DelayedActivation(parameter));
	}

	private IEnumerator DelayedActivation(UnityEngine.Object parameter)
	{
		foreach (var act in activation)
		{
			if (unscaledTime)
			{
				yield return new WaitForSecondsRealtime(act.sequentialDelay);
			}
			else
			{
				yield return new WaitForSeconds(act.sequentialDelay);
			}
			if (act.activate)
			{
				if (act.overrideReference && act.activable is ReferenceActivable)
				{
					var activable = act.activable as ReferenceActivable;
					activable.references = new[] { parameter };
					activable.Activate();
				}
				else
				{
					act.activable.Activate();
				}
			}
			else
			{
				if (act.overrideReference && act.activable is ReferenceActivable)
				{
					var activable = act.activable as ReferenceActivable;
					activable.references = new[] { parameter };
					activable.Deactivate();
				}
				else
				{
					act.activable.Deactivate();
				}
			}
		}
	}
}

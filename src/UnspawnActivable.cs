using System;
using UnityEngine;

/// <summary>
/// Unspawn an enemy as they do not have usable standard activable (by the designers)
/// From the prefab
/// </summary>
public class UnspawnActivable : ReferenceActivable
{
	private static readonly Type[] compatibleTypes = { typeof(GameObject), typeof(Reference), typeof(Custom2DController) };

	public enum UnspawnAction
	{
		Kill,
		Destroy,
	}

	public UnspawnAction unspawnAction = UnspawnAction.Kill;

	public override Type[] CompatibleTypes
	{
		get
		{
			return compatibleTypes;
		}
	}

	public override void OnEnable()
	{
		activationCallbacks[typeof(GameObject)] = (bool activate, UnityEngine.Object reference) =>
		{
			ActivateController(activate, (reference as GameObject).GetComponent<Custom2DController>());
		};
		activationCallbacks[typeof(Custom2DController)] = (bool activate, UnityEngine.Object reference) =>
		{
			ActivateController(activate, reference as Custom2DController);
		};
		base.OnEnable();
	}

	private void ActivateController(bool activate, Custom2DController controller)
	{
		if (!activate || controller == null)
		{
			return;
		}
		switch (unspawnAction)
		{
			case UnspawnAction.Destroy:
				Destroy(controller.gameObject);
				break;
			case UnspawnAction.Kill:
				controller.Death();
				break;
		}
	}
}

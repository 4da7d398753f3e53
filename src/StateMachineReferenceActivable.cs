using Magic.Helpers;
using Magic.StateMachine;
using System;
using UnityEngine;

[AddComponentMenu("Activable/StateMachineReferenceActivable")]
/// <summary>
/// A control activable to change the state of a gameObject
/// </summary>
public class StateMachineReferenceActivable : ReferenceActivable
{
	private static readonly Type[] compatibleTypes = { typeof(GameObject), typeof(Reference), typeof(Custom2DController), typeof(StateMachine) };

	[CustomToolTip(true, "Will Not work with all States as some states need parameters")]
	public string stateName;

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
			ChangeState(activated, (reference as GameObject).GetComponent<Custom2DController>().stateMachine);
		};
		activationCallbacks[typeof(Custom2DController)] = (bool activated, UnityEngine.Object reference) =>
		{
			ChangeState(activated, (reference as Custom2DController).stateMachine);
		};
		activationCallbacks[typeof(StateMachine)] = (bool activated, UnityEngine.Object reference) =>
		{
			ChangeState(activated, reference as StateMachine);
		};
		base.OnEnable();
	}

	private void ChangeState(bool activated, StateMachine stateMachine)
	{
		if (stateMachine == null)
		{
			return;
		}
		stateMachine.TransitionTo(stateName);
	}
}

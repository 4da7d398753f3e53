/*
 * Applies one of two ChangeRigidbody2DValues sets to a Rigidbody2D: the activation set when
 * activated and the other set when deactivated. The callbacks resolve the body from a GameObject's
 * component, from a direct Rigidbody2D entry or from a CustomBehavior's RigidB2D.
 */
using System;
using UnityEngine;

[AddComponentMenu("Activable/ChangeRigidbody2DValuesTargetActivable")]
public class ChangeRigidbody2DValuesTargetActivable : ReferenceActivable
{
	private static readonly Type[] compatibleTypes = new Type[4]
	{
		typeof(GameObject),
		typeof(Reference),
		typeof(Rigidbody2D),
		typeof(CustomBehavior)
	};

	public ChangeTransformRigidbodyRandom.ChangeRigidbody2DValues newValuesOnActivation;

	public ChangeTransformRigidbodyRandom.ChangeRigidbody2DValues newValuesOnDesactivation;

	public override Type[] CompatibleTypes => compatibleTypes;

	public override void OnEnable()
	{
		activationCallbacks[typeof(GameObject)] = delegate(bool activated, UnityEngine.Object reference)
		{
			ActivateRigidbodyChanges(activated, ((GameObject)reference).GetComponent<Rigidbody2D>());
		};
		activationCallbacks[typeof(Rigidbody2D)] = delegate(bool activated, UnityEngine.Object reference)
		{
			ActivateRigidbodyChanges(activated, (Rigidbody2D)reference);
		};
		activationCallbacks[typeof(CustomBehavior)] = delegate(bool activated, UnityEngine.Object reference)
		{
			ActivateRigidbodyChanges(activated, ((CustomBehavior)reference).RigidB2D);
		};
		base.OnEnable();
	}

	/// <summary>
	/// The resolved body is passed on as is, with no null check in this class.
	/// </summary>
	private void ActivateRigidbodyChanges(bool activated, Rigidbody2D toChange)
	{
		if (activated)
		{
			newValuesOnActivation.ApplyChanges(toChange);
		}
		else
		{
			newValuesOnDesactivation.ApplyChanges(toChange);
		}
	}
}

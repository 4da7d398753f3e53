/*
 * Sets the rotation and scale of referenced transforms, either at once or over time through
 * MagicAnimation coroutines. Two dictionaries keyed by transform hold the running coroutines, so
 * each new call first stops only that transform's earlier tweens. Load forces instant mode for one
 * Activate call, which sets the final values directly instead of tweening them.
 */
using Magic.Helpers;
using System;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("Activable/ChangeTransformOverTimeActivable")]
public class ChangeTransformOverTimeActivable : ReferenceActivable
{
	private static readonly Type[] compatibleTypes = new Type[3]
	{
		typeof(GameObject),
		typeof(Reference),
		typeof(Transform)
	};

	[Header("Rotation")]
	public bool changeRotation;

	[ShowOnCondition("changeRotation", false)]
	public Vector3 newRot;

	[ShowOnCondition("shouldShowStartRotation", false)]
	public Vector3 startRotation;

	[Tooltip("If set to true, will start from current rotation instead of an absolute rotation")]
	[ShowOnCondition("changeRotation", false)]
	public bool useCurrentRotationForStart = true;

	[ShowOnCondition("changeRotation", false)]
	public float timeToChangeRot;

	[Header("Scale")]
	public bool changeScale;

	[ShowOnCondition("changeScale", false)]
	public Vector3 newScale;

	[ShowOnCondition("shouldShowStartScale", false)]
	public Vector3 startScale;

	[ShowOnCondition("changeScale", false)]
	[Tooltip("If set to true, will start from current scale instead of an absolute scale")]
	public bool useCurrentScaleForStart = true;

	[ShowOnCondition("changeScale", false)]
	public float timeToChangeScale;

	[ShowOnCondition("changeScale", false)]
	public AnimationCurve scaleChangeCurve;

	[Header("General")]
	public bool instant;

	/// <summary>
	/// Entries are overwritten on each new start and never removed, so a stored coroutine may
	/// already have finished when StopCoroutines looks it up.
	/// </summary>
	private readonly Dictionary<Transform, Coroutine> scaleCoroutines = new Dictionary<Transform, Coroutine>();

	private readonly Dictionary<Transform, Coroutine> rotationCoroutines = new Dictionary<Transform, Coroutine>();

	public override Type[] CompatibleTypes => compatibleTypes;

	public override void OnEnable()
	{
		activationCallbacks[typeof(GameObject)] = delegate(bool activated, UnityEngine.Object reference)
		{
			ActivateTransform(activated, ((GameObject)reference).transform);
		};
		activationCallbacks[typeof(Transform)] = delegate(bool activated, UnityEngine.Object reference)
		{
			ActivateTransform(activated, (Transform)reference);
		};
		base.OnEnable();
	}

	private void ActivateTransform(bool activated, Transform toChange)
	{
		// This object's running tweens stop on every call, so deactivation freezes them wherever
		// they are.
		StopCoroutines(toChange);
		if (!(toChange == null) && activated)
		{
			if (changeRotation)
			{
				if (instant)
				{
					// instant takes precedence over useCurrentRotationForStart; rotation is set in
					// world space here, while scale below is set as localScale.
					toChange.rotation = Quaternion.Euler(newRot.x, newRot.y, newRot.z);
				}
				else if (useCurrentRotationForStart)
				{
					// No start rotation is passed, so the helper starts from the transform's
					// current rotation.
					rotationCoroutines[toChange] = StartCoroutine(MagicAnimation.ChangeRotationTo(toChange, Quaternion.Euler(newRot.x, newRot.y, newRot.z), timeToChangeRot));
				}
				else
				{
					rotationCoroutines[toChange] = StartCoroutine(MagicAnimation.ChangeRotationTo(toChange, Quaternion.Euler(newRot.x, newRot.y, newRot.z), timeToChangeRot, Quaternion.Euler(startRotation.x, startRotation.y, startRotation.z)));
				}
			}
			if (changeScale)
			{
				// A curve counts only if it has at least one key; with an empty or missing curve,
				// null is passed to the helper.
				bool useAnimCurve = scaleChangeCurve != null && scaleChangeCurve.keys.Length > 0;
				if (instant)
				{
					toChange.localScale = newScale;
				}
				else if (useCurrentScaleForStart)
				{
					if (useAnimCurve)
					{
						scaleCoroutines[toChange] = StartCoroutine(MagicAnimation.ChangeScaleTo(toChange, newScale, timeToChangeScale, scaleChangeCurve));
					}
					else
					{
						scaleCoroutines[toChange] = StartCoroutine(MagicAnimation.ChangeScaleTo(toChange, newScale, timeToChangeScale, null));
					}
				}
				else if (useAnimCurve)
				{
					// With a fixed start, startScale is passed between the duration and the curve.
					scaleCoroutines[toChange] = StartCoroutine(MagicAnimation.ChangeScaleTo(toChange, newScale, timeToChangeScale, startScale, scaleChangeCurve));
				}
				else
				{
					scaleCoroutines[toChange] = StartCoroutine(MagicAnimation.ChangeScaleTo(toChange, newScale, timeToChangeScale, startScale, null));
				}
			}
		}
	}

	private void StopCoroutines(Transform toChange)
	{
		// Only the tweens of this object stop, so the other objects of a Reference keep theirs.
		if (toChange == null)
		{
			return;
		}
		if (scaleCoroutines.TryGetValue(toChange, out Coroutine scaleCoroutine) && scaleCoroutine != null)
		{
			StopCoroutine(scaleCoroutine);
		}
		if (rotationCoroutines.TryGetValue(toChange, out Coroutine rotationCoroutine) && rotationCoroutine != null)
		{
			StopCoroutine(rotationCoroutine);
		}
	}

	/// <summary>
	/// instant is restored after Activate returns, so later activations animate again as
	/// configured.
	/// </summary>
	public override void Load()
	{
		bool wasInstant = instant;
		instant = true;
		Activate();
		instant = wasInstant;
	}
}

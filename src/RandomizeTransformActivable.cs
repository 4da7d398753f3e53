/*
 * On activation, records the local rotation and scale and then randomizes them; deactivation
 * restores what was recorded.
 */
using UnityEngine;
using System;

[AddComponentMenu("Activable/RandomizeTransformActivable")]
public class RandomizeTransformActivable : Activable, IExcludes_UpdateOnVisibleComponents
{
    public AnimationCurve scaleRandomizer;
    public float angleRandomizer;

    private Vector3 scaleOrign;
    private Vector3 orientationOrigin;

    public override void Activate()
    {
        orientationOrigin = transform.localRotation.eulerAngles;
        // Only the z rotation changes, by a uniform offset in [-angleRandomizer, angleRandomizer]:
        // with 10 and a Random.value of 0.25, the offset is -5 degrees.
        transform.localRotation = Quaternion.Euler(orientationOrigin.x,orientationOrigin.y, orientationOrigin.z + UnityEngine.Mathf.Lerp(-angleRandomizer, angleRandomizer, UnityEngine.Random.value));

        scaleOrign = transform.localScale;
        // The curve is sampled at a random point from 0 to 1 and scales all three axes equally; a
        // second Activate records the randomized values as the new origin.
        var newSca = scaleRandomizer.Evaluate(UnityEngine.Random.value);
        transform.localScale = new Vector3(newSca * scaleOrign.x, newSca * scaleOrign.y, newSca * scaleOrign.z);
    }

    public override void Deactivate()
    {
        transform.localRotation = Quaternion.Euler(orientationOrigin);
        transform.localScale = scaleOrign;
    }
}

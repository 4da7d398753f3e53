/*
 * Moves each activated GameObject or Transform toward a target from the targets Reference, either
 * its last or its first entry according to followLastReferenced. Each frame the follower steps
 * toward the target's position plus offset at speed units per second. Deactivation stops every
 * coroutine on this component, halting all followers at once.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;

public class FollowTargetActivable : ReferenceActivable
{
	[Tooltip("Should only contain GameObjects or Transforms")]
	public Reference targets;

	public Vector3 offset;
	public float speed;
	public bool followLastReferenced = true;

	private static readonly Type[] compatibleTypes = {
			typeof(GameObject),
			typeof(Reference),
			typeof(Transform),
		};

	public override Type[] CompatibleTypes {
		get {
			return compatibleTypes;
		}
	}

	public override void OnEnable() {
		activationCallbacks[typeof(GameObject)] = ActivateGameObject;
		activationCallbacks[typeof(Transform)] = ActivateTransform;

		base.OnEnable();
	}

	private void ActivateGameObject(bool activate, UnityEngine.Object follower) {
		GameObject followerObject = follower as GameObject;
		if (followerObject != null) {
			ActivateTransform(activate, followerObject.transform);
		}
	}

	private void ActivateTransform(bool activate, UnityEngine.Object follower) {
		if (!activate) {
			StopAllCoroutines();
			return;
		}

		Transform followerTransform = follower as Transform;
		if (followerTransform == null) {
			return;
		}

		// The target is chosen once per activation; an empty list yields null and nothing moves.
		UnityEngine.Object target = followLastReferenced ? targets.References.LastOrDefault() : targets.References.FirstOrDefault();  
		Transform followingTransform = target as Transform;
		if (followingTransform == null) {
			GameObject followingGameObject = target as GameObject;
			if (followingGameObject == null) {
				return;
			}

			followingTransform = followingGameObject.transform;
		}

		StartCoroutine(StartFollowing(followerTransform, followingTransform));
	}

	private IEnumerator StartFollowing(Transform follower, Transform followed) {
		while(follower && followed) {
			// MoveTowards does not overshoot: speed 5 and a 0.02 s frame move at most 0.1 units.
			// The loop ends if either transform is destroyed.
			follower.position = Vector3.MoveTowards(follower.position, followed.position + offset, speed * Time.deltaTime);
			yield return null;
		} 
	}
}

/*
 * Plain data bag: a move target or followed transform with offset, speed ratio, tolerance, end
 * direction and exit rule.
 */
using UnityEngine;

public class FastRunTransitionParam
{
	public float tolerance;

	public Vector2 target;

	public float speedRatio;

	public float directionAtEnd;

	public Transform followTarget;

	public Vector2 followOffset;

	public bool exitWhenReachingTarget = true;
}

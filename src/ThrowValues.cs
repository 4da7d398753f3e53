/*
 * Serializable throw settings: duration, force vector, x and y force curves over time, and an
 * inspector-hidden direction.
 */
using Magic.Helpers;
using UnityEngine;

[System.Serializable]
public class ThrowValues
{
	[HideInInspector] public int direction;
	public float duration;
	public Vector2 force;
	public AnimationCurve xForceDuringTime;
	public AnimationCurve yForceDuringTime;
}

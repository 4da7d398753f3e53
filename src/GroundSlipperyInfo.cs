/*
 * Data-only component that flags a ground object as slippery and holds a speed modification
 * factor.
 */
using UnityEngine;

public class GroundSlipperyInfo : MonoBehaviour
{
	public bool isSlippery = true;

	public float speedModificationFactor = 1f;
}

/*
 * Holds two game object references for an enemy, one set in the Inspector and one hidden from it.
 */
using UnityEngine;

public class ControllableEnemy : MonoBehaviour
{
	public GameObject normalGameObject;

	[HideInInspector]
	public GameObject controlledGameObject;
}

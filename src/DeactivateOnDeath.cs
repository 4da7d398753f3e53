/*
 * Every LateUpdate while the required controller reports death, calls Deactivate on each listed
 * activable, repeating every frame the object stays dead.
 */
using UnityEngine;
using Magic.Helpers;

[RequireComponent(typeof(Custom2DController))]
public class DeactivateOnDeath : MonoBehaviour
{
	public Activable[] activables;
	private Custom2DController controller;

	// Use this for initialization
	public void Start ()
	{
		controller = GetComponent<Custom2DController> ();
	}

	public void LateUpdate ()
	{
		if (controller.IsDead) {
			foreach (Activable a in activables) {
				a.Deactivate ();
			}
		}
	}
}

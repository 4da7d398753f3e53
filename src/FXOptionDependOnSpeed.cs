/*
 * Turns the controller's speed into speedScale = min(1, speed / speedThreshold); threshold 4 at
 * speed 2 gives 0.5.
 */
using UnityEngine;

public class FXOptionDependOnSpeed : CharacterFXOption
{
	public float speedThreshold;

	protected float speedScale;

	public override void Update()
	{
		if(Controller)
		{
			float speed = Controller.RigidB2D.velocity.magnitude;
			speedScale = Mathf.Min(1f, speed / speedThreshold);
		}
	}
}

/*
 * Deactivates the effect once its controller is gone.
 */
using UnityEngine;

[System.Serializable]
public class FXOptionGround : CharacterFXOption
{
	public override void Update()
	{
		// Unity's bool conversion also treats a destroyed controller as missing.
		if (FX.isActive && !FX.controller)
			FX.Deactivate();
	}
}

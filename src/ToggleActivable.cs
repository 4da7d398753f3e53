/*
 * An Activable that only records its state: Activate sets the public activated flag and Deactivate
 * clears it, so other code can poll it.
 */
using UnityEngine;
using Magic.Helpers;

[AddComponentMenu("Activable/ToggleActivable")]
public class ToggleActivable : Activable
{
	[CustomToolTip("Will become activated after Activate(), until Deactivate() is called", 20)]
	[Tooltip("Is this ToggleActivable activated")]
	public bool activated;
	
	public override void Activate()
	{
		activated = true;
	}

	public override void Deactivate()
	{
		activated = false;
	}
}

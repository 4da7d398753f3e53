/*
 * On activation, shows the configured hint on the player UI for the set duration; on deactivation,
 * removes the current hint.
 */
using UnityEngine;

[AddComponentMenu ("Activable/HintActivable")]
public class HintActivable : Activable
{
	[Tooltip ("Id corresponding to Hints in GlobalGamParam. (Magic/Global Parameters / Global Game Parameters")]
	public string hintID;
	[Tooltip ("for infinite duration set to 0 or inferior")]
	public float duration;

	public override void Activate ()
	{
		PlayerUI.GetPlayerUI ().ApplyHint (hintID, duration);
	}

	public override void Deactivate ()
	{
		PlayerUI.GetPlayerUI ().RemoveHint ();
	}
}

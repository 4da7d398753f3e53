/*
 * Shows a hint on the player UI when a player controller enters the trigger. When that same
 * controller leaves, it may hide the hint and then either rearms or disables the trigger.
 */
using UnityEngine;

public class HintTrigger : MonoBehaviour
{
	[Tooltip("Id corresponding to Hints in GlobalGamParam. (Magic/Global Parameters / Global Game Parameters")]
	public string hintID;

	[Tooltip("for infinite duration set to 0 or inferior")]
	public float duration = 4f;

	public bool hideWhenLeavingTrigger = true;

	public bool triggerOnlyOnce = true;

	private bool activated;

	/// <summary>
	/// The controller that raised the hint; only this controller's exit counts.
	/// </summary>
	private Custom2DController lastController;

	public void OnTriggerEnter2D(Collider2D col)
	{
		Custom2DController controller = col.transform.GetComponentInParent<Custom2DController>();
		if (!activated && controller && controller.isPlayer)
		{
			lastController = controller;
			activated = true;
			PlayerUI.GetPlayerUI().ApplyHint(hintID, duration);
		}
	}

	public void OnTriggerExit2D(Collider2D col)
	{
		if (activated && !(lastController == null) && !(lastController != col.transform.GetComponentInParent<Custom2DController>()))
		{
			if (hideWhenLeavingTrigger)
			{
				PlayerUI.GetPlayerUI().RemoveHint();
			}
			if (triggerOnlyOnce)
			{
				// activated stays true here, so the check in OnTriggerEnter2D ignores later
				// entries.
				base.enabled = false;
			}
			else
			{
				activated = false;
			}
		}
	}
}

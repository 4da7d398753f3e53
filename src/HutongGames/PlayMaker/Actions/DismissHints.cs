/*
 * Removes whatever hint the player UI currently shows, then finishes at once so the state moves
 * on.
 */
using Magic;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Magic/UI")]
	[Tooltip("Dismiss any hints displayed on screen.")]
	[HelpUrl("http://solletia.pbworks.com/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
	public class DismissHints : FsmStateAction
	{
		public override void OnEnter()
		{
			PlayerUI.GetPlayerUI().RemoveHint();
			Finish();
		}
	}
}

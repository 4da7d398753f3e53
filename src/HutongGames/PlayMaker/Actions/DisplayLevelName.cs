/*
 * Asks the player UI to display the level name panel, then finishes immediately so the state can
 * continue.
 */
using Magic;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Magic/UI")]
	[Tooltip("Display level Name panel.")]
	[HelpUrl("http://solletia.pbworks.com/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
	public class DisplayLevelName : FsmStateAction
	{
		public override void OnEnter()
		{
			PlayerUI.GetPlayerUI().DisplayLevelName(true);
			Finish();
		}
	}
}

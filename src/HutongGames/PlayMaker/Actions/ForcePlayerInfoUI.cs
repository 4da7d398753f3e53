/*
 * Writes Enable into the player UI's forcePlayerInfoVisibility flag, forcing the player info
 * display on or releasing it, then finishes.
 */
using Magic;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Magic/UI")]
	[Tooltip("Force the Player Info display.")]
	[HelpUrl("http://solletia.pbworks.com/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
	public class ForcePlayerInfoUI : FsmStateAction
	{
		public bool Enable;

		public override void OnEnter()
		{
			PlayerUI.GetPlayerUI().forcePlayerInfoVisibility = Enable;
			Finish();
		}
	}
}

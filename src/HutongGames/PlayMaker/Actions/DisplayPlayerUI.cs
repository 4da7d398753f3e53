/*
 * Shows or hides the player UI and finishes at once. The camera's warning for players outside the
 * view is switched along with it, so hiding the UI also hides that warning.
 */
using Magic;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Magic/UI")]
	[Tooltip("Show or hide player UI.")]
	[HelpUrl("http://solletia.pbworks.com/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
	public class DisplayPlayerUI : FsmStateAction
	{
		public bool show;

		public override void OnEnter()
		{
			if (show)
			{
                PlayerUI.GetPlayerUI().ShowUI();

                PlayerCamera.singleton.SetPlayersOffCamWarningVisibility(true);
            }
			else
			{
                PlayerUI.GetPlayerUI().HideUI();

                PlayerCamera.singleton.SetPlayersOffCamWarningVisibility(false);
            }

			Finish();
		}
	}
}

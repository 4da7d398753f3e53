/*
 * Opens the credits as an additional menu and marks it as opened from the last level.
 */
using Magic;
namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Magic/UI")]
	[Tooltip("Display credit.")]
	[HelpUrl("http://solletia.pbworks.com/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
	public class DisplayCredit : FsmStateAction
	{
		public override void OnEnter()
		{
			// Finish is deferred to the InitCredit callback, so the action stays active until the
			// menu calls back.
			PlayerUI.GetPlayerUI().EnableAdditionalMenu(AdditionalMenuData.AdditionalMenuType.Credits, true, true, false, InitCredit);
		}

		private void InitCredit()
		{
			CreditsMenuUI menu = PlayerUI.GetPlayerUI().GetCurrentAdditionalMenu as CreditsMenuUI;
			// The source is set only when the current additional menu really is a CreditsMenuUI.
			if (menu != null)
			{
				menu.OpenMenuFrom = CreditsMenuUI.MenuSource.LastLevel;
			}
			Finish();
		}
	}
}

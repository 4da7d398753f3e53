/*
 * Shows or hides an on-screen continue arrow and finishes immediately. Display passes the chosen
 * direction and the vertical offset to the player UI; Hide ignores both.
 */
namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Magic/UI")]
	[Tooltip("Display a Arrow on screen side.")]
	[HelpUrl("http://solletia.pbworks.com/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
	public class DisplayContinueArrow : FsmStateAction
	{
		public DisplayAction action;
		public FsmFloat yOffset;
		public ContinueArrowUI.arrowDirection direction;

		public override void OnEnter()
		{
			if (action == DisplayAction.Display)
				PlayerUI.GetPlayerUI().DisplayContinueArrow(direction, yOffset.Value);
			else
				PlayerUI.GetPlayerUI().HideContinueArrow();


			Finish();
		}

		public enum DisplayAction
		{
			Display,
			Hide
		}
	}
}

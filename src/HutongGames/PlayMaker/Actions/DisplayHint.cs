/*
 * Shows a hint by id for a duration and finishes at once.
 */
using Magic;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Magic/UI")]
	[Tooltip("Display a hint on screen.")]
	[HelpUrl("http://solletia.pbworks.com/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
	public class DisplayHint : FsmStateAction
	{
		public string hintID;
		[Tooltip("If set to 0 or less, hint will be displayed indefinitely.")]
		public FsmFloat duration;
		

		public override void OnEnter()
		{
			// An unset duration becomes 0, which per the field's tooltip keeps the hint up
			// indefinitely.
			PlayerUI.GetPlayerUI().ApplyHint(hintID, duration.IsNone ? 0.0f : duration.Value);
			Finish();
		}		
	}
}

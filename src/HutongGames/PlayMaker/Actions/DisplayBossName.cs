/*
 * Shows a boss name and description on the player UI, passing both localisation term ids and how
 * long the panel remains, then finishes immediately.
 */
using Magic;
using Magic.Helpers;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Magic/UI")]
	[Tooltip("Display boss name and description.")]
	[HelpUrl("http://solletia.pbworks.com/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
	public class DisplayBossName : FsmStateAction
	{
		[I2Term]
		public string bossNameId;
		[I2Term]
		public string bossDescId;
		public float remainTime = 1.0f;

		public override void OnEnter()
		{
            PlayerUI.GetPlayerUI().SetBossName(bossNameId, bossDescId, remainTime);
			Finish();
		}
	}
}

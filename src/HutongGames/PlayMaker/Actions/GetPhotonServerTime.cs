/*
 * Copies PhotonNetwork.time into a float variable once on entry and finishes; the double value is
 * narrowed to float on the way.
 */
using UnityEngine;
namespace HutongGames.PlayMaker.Actions
{
	[ActionCategoryAttribute("Magic/Networking")]
	[TooltipAttribute("gets the time on the server and returns it as a float")]
	public class GetPhotonServerTime: FsmStateAction
	{
		[UIHintAttribute(UIHint.Variable)]
		public FsmFloat ServerTime;
		
		public override void Reset()
		{
			ServerTime = null;
		}
		public override void OnEnter()
		{
			ServerTime.Value = (float)PhotonNetwork.time;
			Finish ();
		}
	}
}

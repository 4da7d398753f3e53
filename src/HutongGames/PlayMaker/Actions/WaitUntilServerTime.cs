/*
 * Waits until the Photon server time reaches the given time value, reading the server time once on
 * entry and then counting down locally with deltaTime, and finally sends finishEvent.
 */
using UnityEngine;
namespace HutongGames.PlayMaker.Actions
{
	[ActionCategoryAttribute("Magic/Networking")]
	[TooltipAttribute("delays state from finishing until every player in the game has its PlayerSpawned property set to true")]
	public class WaitUntilServerTime: FsmStateAction
	{
		[RequiredField]
		public FsmFloat time;
		public FsmEvent finishEvent;
		public FsmEvent lateStartEvent;

		float waitingTime;
		double serverTimeOnEnter;

		public override void OnEnter()
		{
			serverTimeOnEnter = PhotonNetwork.time;
			if (serverTimeOnEnter > time.Value) {
				// When the start is already late, time is rewritten to 3 minus the lateness and
				// lateStartEvent is sent instead; for example, target 100 at server time 101 gives
				// 2.
				time.Value = (float)(3d - (serverTimeOnEnter - time.Value));
				if (lateStartEvent != null)
					Fsm.Event (lateStartEvent);
				Finish ();
			} else {
				waitingTime = (float)(time.Value - serverTimeOnEnter);
			}

		}
		
		public override void OnUpdate()
		{
			if (waitingTime > 0) {
				waitingTime -= Time.deltaTime;
			} else {
				Finish ();

				if (finishEvent != null)
					Fsm.Event (finishEvent);
			}
			
		}
	}
}

/*
 * Reads the static PlayerNetSpawner.isOnline flag once on entry, stores it in an optional bool
 * variable and sends the matching event if one is set, then finishes.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions

{
	[ActionCategory("Magic/Networking")]
	[Tooltip("Check if PlayerNetSpawner.isOnline is true or false")]
	public class CheckIsOnline : FsmStateAction
	{
		[UIHint(UIHint.Variable)]
		[Tooltip("True if the Photon network is currently the masterClient.")]
		public FsmBool IsOnline;
		
		
		[Tooltip("Send this event if the Photon network is the masterClient.")]
		public FsmEvent IsOnlineEvent;

		[Tooltip("Send this event if the Photon network view is NOT the master client.")]
		public FsmEvent IsNotOnlineEvent;
		
		public override void Reset()
		{
			IsOnline = null;
			IsOnlineEvent = null;
			IsNotOnlineEvent = null;
		}
		
		public override void OnEnter()
		{


			checkIsOnline();
			
			Finish();
		}
		
		void checkIsOnline()
		{
			
			
			
			bool isOnline = PlayerNetSpawner.isOnline;
			
			
			// Leaving the variable as none skips storing, so the action can be used for its events
			// alone.
			if (!IsOnline.IsNone)
				IsOnline.Value = isOnline;
			
			if (isOnline)
			{
				// Unset events are skipped rather than sent.
				if (IsOnlineEvent != null)
					Fsm.Event(IsOnlineEvent);
			} else if (IsNotOnlineEvent != null) {
				Fsm.Event(IsNotOnlineEvent);
			}

			
		}
		
		
	}
}

/*
 * Waits, checking each frame, until every activated hardware controller's player has its spawned
 * flag set in the Photon room properties, then finishes and sends finishEvent.
 */
using UnityEngine;
namespace HutongGames.PlayMaker.Actions
{
	[ActionCategoryAttribute("Magic/Networking")]
	[TooltipAttribute("delays state from finishing until every player in the game has its PlayerSpawned property set to true")]
	public class WaitAllSpawnedOnline: FsmStateAction
	{
		[RequiredField]
		public FsmEvent finishEvent;

		public override void OnEnter()
		{

		}
		
		public override void OnUpdate()
		{

			bool allSpawned = true;
			
			for (int i = 0; i < PlayerNetSpawner.hardwareController.Length; i++) {
				// The property key is the playerSpawned name with the controller index appended,
				// giving one flag per slot.
				if (PlayerNetSpawner.hardwareController [i].activated && !(bool)PhotonNetwork.room.CustomProperties [GlobalNetworkParam.instance.playerSpawned + i]) {
					allSpawned = false;
				}
			}
			
			if (allSpawned) {
				Finish ();

				if (finishEvent != null)
					Fsm.Event (finishEvent);
			}
			
		}
	}
}

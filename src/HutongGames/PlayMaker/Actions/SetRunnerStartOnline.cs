/*
 * Sets CanStartTestingForEnd on the CustomNetworkManager singleton, then sends finishEvent and
 * finishes, all on entry.
 */
using UnityEngine;
namespace HutongGames.PlayMaker.Actions
{
	[ActionCategoryAttribute("Magic/Networking")]
	[TooltipAttribute("begin the runner at the same time for everyone online")]
	public class SetRunnerStartOnline: FsmStateAction
	{
		[RequiredField]
		public FsmEvent finishEvent;
		
		public override void OnEnter()
		{
			CustomNetworkManager.singleton.CanStartTestingForEnd = true;
			Fsm.Event(finishEvent);
			Finish ();
		}
	}
}

/*
 * Replaces the target list override of a BomberCharge state found on the target object or its
 * children, then finishes.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions {
	[ActionCategory("Magic/AI")]
	[Tooltip("Set target of light enemy with BomberCharge state")]
	[HelpUrl("http://studio-wiki.example/w/page/116864805/HOW%20TO%20-%20Player%20AI")]
	public class SetBomberChargeTarget : FsmStateAction {

		public FsmOwnerDefault targetObject;
		public BomberChargeState.TargetAndBehavior[] allTargets;

		public override void OnEnter()
		{
			GameObject go = Fsm.GetOwnerDefaultTarget(targetObject);
			// A missing object or missing holder means no change, and the action finishes either
			// way.
			if(go)
			{
				BomberChargeStateHolder bomberCharge = go.GetComponentInChildren<BomberChargeStateHolder>();
				if(bomberCharge)
				{

				bomberCharge.state.allTargetsOverride = allTargets;
				}
			}
			Finish();
		}
	}
}

/*
 * Gives the target player control of a given prefab for a duration through
 * Custom2DController.ReceiveBonusControlled, after first removing the FSM owner's object from the
 * BonusManager. It finishes on entry in every path.
 */
using HutongGames.PlayMaker;
using Magic.Helpers;

namespace HutongGames.PlayMaker.Actions
{
        	/// <summary>
	/// Apply Control Bonus To Player
	/// </summary>
	[ActionCategory("Magic/GameModes")]
	[Tooltip("Apply Control Bonus To Player")]
	[HelpUrlAttribute("http://studio-docs.example/w/page/115763554/ApplyBonus")]
	public class ApplyControlBonus : FsmStateAction
	{
		[Tooltip("Fsm Owner")]
		public FsmOwnerDefault gameObject;
		[Tooltip("The Player that get bonus")]
		public FsmGameObject target;
		[Tooltip("The prefab of controlled enemy")]
		public FsmGameObject controlledPrefab;
		[Tooltip("The bonus duration")]
		public FsmFloat bonusDuration;
		
		public override void OnEnter()
		{
			// Both the target and the controlled prefab must be set; if either is missing, the
			// action logs and ends with no bonus change.
			if (target == null || target.Value == null || controlledPrefab == null || controlledPrefab.Value == null)
			{
				Finish();
				FsmDebugUtility.Log(Fsm,"No Target on ApplyControlBonus");
				return;
			}
			
			// A target without a Custom2DController only logs, and the BonusManager is left
			// untouched in that case.
			Custom2DController sourceScript = target.Value.GetComponent<Custom2DController>();
			
			if (sourceScript)
			{
				SingletonNoEdit<BonusManager>.singleton.RemoveBonus(Fsm.GetOwnerDefaultTarget(gameObject));
				
				sourceScript.ReceiveBonusControlled(controlledPrefab.Value,bonusDuration.Value);
			}
			else
			{
				FsmDebugUtility.Log(Fsm,"Target has no Custom2DController on ApplyControlBonus");
			}
			
			Finish();
		}
	}
}

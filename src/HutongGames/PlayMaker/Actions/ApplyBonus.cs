/*
 * Grants a bonus to the player object in target through its Custom2DController. Before granting,
 * it removes the FSM owner's object from the BonusManager. It then passes the bonus type, value
 * and duration, plus a BonusGraphic built from the type, an optional existing PlayMakerFSM and the
 * graphic prefab. The action finishes in the same frame whether or not the grant happened.
 */
using HutongGames.PlayMaker;
using Magic.Helpers;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
        	/// <summary>
	/// Apply Bonus To Player
	/// </summary>
	[ActionCategory("Magic/GameModes")]
	[Tooltip("Apply Bonus To Player")]
	[HelpUrlAttribute("http://studio-docs.example/w/page/115763554/ApplyBonus")]
	public class ApplyBonus : FsmStateAction
	{
		[Tooltip("Fsm Owner")]
		public FsmOwnerDefault gameObject;
		[Tooltip("The Player that get bonus")]
		public FsmGameObject target;
		[ObjectType(typeof(BonusType))]
		public FsmEnum bonusType;
		[Tooltip("The effect change depending on bonusType")]
		public FsmFloat bonusValue;
		[Tooltip("The bonus duration")]
		public FsmFloat bonusDuration;
		
		[Tooltip("The prefab to instantiate if player control another NPC or tranform")]
		public FsmGameObject graphicChangesPrefab;
		[Tooltip("The current instantiated graphic change FSM")]
		[UIHint(UIHint.Variable)]
		public FsmGameObject instantiatedGraphicChanges;

        public override void OnEnter()
		{
			if (target == null || target.Value == null)
			{
				Finish();
				FsmDebugUtility.Log(Fsm,"No Target on ApplyBonus");
				return;
			}
			
			Custom2DController sourceScript = target.Value.GetComponent<Custom2DController>();
			
			if (sourceScript)
			{
				PlayMakerFSM fsm = null;
				// When the variable is unset or empty, fsm stays null and the BonusGraphic is
				// built without an existing FSM.
				if (!instantiatedGraphicChanges.IsNone && instantiatedGraphicChanges.Value)
				{
					fsm = instantiatedGraphicChanges.Value.GetComponent<PlayMakerFSM>();
				}
				
				// The removal runs before ReceiveBonus and uses the owner-default object, not
				// target.
				SingletonNoEdit<BonusManager>.singleton.RemoveBonus(Fsm.GetOwnerDefaultTarget(gameObject));

				sourceScript.ReceiveBonus(
					(BonusType)bonusType.Value,
					bonusValue.Value,
					bonusDuration.Value,
					new BonusGraphic((BonusType)bonusType.Value,fsm,graphicChangesPrefab.Value),false
					);
			}
			else
			{
				FsmDebugUtility.Log(Fsm,"Target has no Custom2DController on ApplyBonus");
			}
			
			Finish();
		}
	}
}

/*
 * Adds the owner-default target object to the BonusManager singleton, or removes it, according to
 * the chosen interaction, and finishes on entry.
 */
using HutongGames.PlayMaker;
using Magic.Helpers;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
        	/// <summary>
	/// Add/Remove a bonus in game
	/// </summary>
	[ActionCategory("Magic/GameModes")]
	[Tooltip("Add/Remove a bonus in game")]
	[HelpUrlAttribute("http://studio-docs.example/w/page/115763554/ApplyBonus")]
	public class AddRemoveBonus : FsmStateAction
	{
		public enum BonusInteractionType
		{
			Add,Remove
		}
		
		[Tooltip("the bonus")]
		public FsmOwnerDefault fsmOwner;
		public BonusInteractionType interaction;
		
		public override void OnEnter()
		{
			var go = Fsm.GetOwnerDefaultTarget(fsmOwner);
			
			if (go == null)
			{
				Finish();
				FsmDebugUtility.Log(Fsm,"No Target on AddRemoveBonus");
				return;
			}
			
			// With no BonusManager present the action still finishes and changes nothing.
			if (SingletonNoEdit<BonusManager>.singleton)
			{
				switch (interaction) 
				{
					// The default label shares the Add branch, so any enum value other than Remove
					// adds the bonus.
					case BonusInteractionType.Add:
					default:
						SingletonNoEdit<BonusManager>.singleton.AddBonus(go);
					break;
					case BonusInteractionType.Remove:
						SingletonNoEdit<BonusManager>.singleton.RemoveBonus(go);
					break;
				}
			}
			
			Finish();
		}
	}
}

/*
 * Copies the GameObjects of the non-null AI player controllers into an array variable, either once
 * or on every update when everyFrames is set.
 */
using System.Linq;
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions {

	[ActionCategory("Magic/AI")]
	[Tooltip("Get AiPlayersControllers array. Store them as gameobjects")]
	[HelpUrl("http://studio-wiki.example/w/page/116864805/HOW%20TO%20-%20Player%20AI")]
	public class GetAiControllerList : FsmStateAction
	{
		[RequiredField]
		[UIHint(UIHint.Variable)]
		[ArrayEditor(VariableType.GameObject)]
		public FsmArray storeControllers;

		public bool everyFrames;

		public override void OnEnter()
		{
			if(!storeControllers.IsNone) 
			{
				GetControllers();
				// With everyFrames the action stays active, and OnUpdate refreshes the array.
				if(!everyFrames)
				Finish();
			}
			else
			{
				Finish();
			}    
		}

		public void GetControllers()
		{
			// Null or destroyed controllers are filtered out, so the array can be shorter than the
			// controller list.
			storeControllers.Values = PlayerNetSpawner.AiPlayersControllers
				.Where(contr => contr != null).Select(contr => contr.gameObject).ToArray();
		}

		public override void OnUpdate()
		{
			GetControllers();
			base.OnUpdate();
		}
	}
}

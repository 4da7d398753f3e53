/*
 * Registers or updates how important the owner-default target object is to the AI by handing the
 * object and a float to the AiImportanceManager singleton, then finishes in the same frame.
 */
using HutongGames.PlayMaker;
using Magic.Helpers;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
        	/// <summary>
	/// Add/Update AI importance of a gameobject
	/// </summary>
	[ActionCategory("Magic/GameModes")]
	[Tooltip("Add/Update AI importance of a gameobject")]
	[HelpUrlAttribute("http://studio-docs.example/w/page/115763554/ApplyBonus")]
	public class AddAiImportance : FsmStateAction
	{
		[Tooltip("the object")]
		public FsmOwnerDefault targetObject;
		public FsmFloat newImportance;
		
		public override void OnEnter()
		{
			var go = Fsm.GetOwnerDefaultTarget(targetObject);
			
			// Either a missing object or an unset importance variable ends the action before the
			// manager is touched.
			if (go == null || newImportance.IsNone)
			{
				Finish();
				FsmDebugUtility.Log(Fsm,"No Target on AddAiImportance");
				return;
			}
			
			if (SingletonNoEdit<AiImportanceManager>.singleton)
			{
				SingletonNoEdit<AiImportanceManager>.singleton.AddImportance(go,newImportance.Value);
			}
			
			Finish();
		}
	}
}

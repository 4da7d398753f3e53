/*
 * Tests whether a GameObject variable is non-null and active, optionally stores the result in a
 * bool variable, and sends one of two events. It runs once on entry. When everyFrame is set, it
 * runs again on every update and the action never finishes by itself.
 */
using UnityEngine;
using Magic.Helpers;
using System.Collections.Generic;        //required for list
using HutongGames.PlayMaker;        //required for all playmaker con

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory ("Magic/General")]
	[Tooltip("Tests if a GameObject Variable is Active.")]
	public class GameObjectIsActive : FsmStateAction
	{
		[RequiredField]
		[UIHint(UIHint.Variable)]
		[Tooltip("The GameObject variable to test.")]
		public FsmGameObject gameObject;
		
		[Tooltip("Event to send if the GamObject is null.")]
		public FsmEvent isActive;
		
		[Tooltip("Event to send if the GamObject is NOT null.")]
		public FsmEvent isNotActive;
		
		[UIHint(UIHint.Variable)]
		[Tooltip("Store the result in a bool variable.")]
		public FsmBool storeResult;
		
		[Tooltip("Repeat every frame.")]
		public bool everyFrame;
		
		public override void Reset()
		{
			gameObject = null;
			isActive= null;
			isNotActive = null;

			storeResult = null;
			
			everyFrame = false;
		}
		
		public override void OnEnter()
		{
			DoIsGameObjectNull();
			
			if (!everyFrame)
			{
				Finish();
			}
		}
		
		public override void OnUpdate()
		{
			DoIsGameObjectNull();
		}
		
		private void DoIsGameObjectNull()
		{

			// A null variable value counts as inactive, so in that case isNotActive is sent and
			// false is stored.
			bool isActive = gameObject.Value!= null && gameObject.Value.GetActive();

            if (storeResult !=null)
            { 
				storeResult.Value = isActive;
            }

			// The this prefix is required because the local bool named isActive hides the event
			// field of the same name.
			Fsm.Event(isActive ? this.isActive : this.isNotActive);
		}
	}
}

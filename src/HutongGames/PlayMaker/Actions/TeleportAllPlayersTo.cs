/*
 * Teleports all players to the owner-default target object through GlobalGameplayManager. It can
 * optionally reset their behaviour and ease the camera.
 */
using HutongGames.PlayMaker;
using Magic.Helpers;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	/// <summary>
	/// Teleport all players to another player or given location
	/// </summary>
	[ActionCategory("Magic/Controller")]
	[Tooltip ("Teleport all players to another player or given location")]
	[HelpUrlAttribute("http://studio-docs.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
	public class TeleportAllPlayersTo : FsmStateAction
	{
		[RequiredField]
		public FsmOwnerDefault teleportTarget;
		
		public bool resetBehavior = false;
		public bool smoothCamMove = true;
		
		public override void OnEnter()
		{
			var  targetObj = Fsm.GetOwnerDefaultTarget (teleportTarget);
			
			if (targetObj == null) 
			{
				// A missing target returns before Finish, so the action stays active in the state.
				return;
			}
			
			GlobalGameplayManager.TeleportAllPlayerTo(targetObj,resetBehavior,targetObj);
			if (smoothCamMove) 
			{
				// Camera movement multipliers change only when smoothCamMove is set.
				PlayerCamera.ChangeAllMovementMultiplier(0.05f,1f,2f,PlayerCamera.AllMov.both,true);
			}
			Finish ();
		}
	}
}

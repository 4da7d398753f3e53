/*
 * Moves each controller in PlayerNetSpawner's list of empty controlled and waiting controllable
 * controllers to the target object's position, skipping those already close. Each moved controller
 * gets a respawn effect aimed from its old position toward the target. It also gets a white
 * teleport effect, spawned once before and once after the move.
 */
using HutongGames.PlayMaker;
using Magic.Helpers;
using Magic.Visual;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	/// <summary>
	/// Teleport awaiting controlled to given location
	/// </summary>
	[ActionCategory("Magic/Controller")]
	[Tooltip ("Teleport awaiting controlled to given location")]
	[HelpUrlAttribute("http://studio-docs.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
	public class TeleportWaitingControlled : FsmStateAction
	{
		[RequiredField]
		public FsmOwnerDefault teleportTarget;

		/// <summary>
		/// Distance, compared in 2D, at or under which a controller is left in place: one 2.5 away
		/// stays, one exactly 3 away stays, and one 4 away is moved.
		/// </summary>
		private const float minDist = 3f;

        public override void OnEnter()
		{
			var  targetObj = Fsm.GetOwnerDefaultTarget (teleportTarget);
			
			if (targetObj == null) 
			{
			    // No target returns before Finish, leaving the action active.
			    return;
			}

			for (int i = 0; i < PlayerNetSpawner.EmptyControlledAndWaitingControllableControllers.Count; i++) 
			{
				if(Vector2.Distance(PlayerNetSpawner.EmptyControlledAndWaitingControllableControllers[i].GetPosition(),targetObj.transform.position) > minDist)
				{
					// The respawn effect spawns at the controller's current position and, if it
					// spawned, is aimed at the target position.
					GameObject fxRespawn = FxSpawner.SpawnFx(GlobalParam.FxList.fxReferences.uiRespawnPlayerFx,PlayerNetSpawner.EmptyControlledAndWaitingControllableControllers[i].transform.position,default(Quaternion),true);
					if (fxRespawn) 
					{
						MoveToGame moveTogame = fxRespawn.GetComponent<MoveToGame>();
						moveTogame.SetTarget(targetObj.transform.position);
					}
					// quit and come back fx
					GameObject fxLeaving = FxSpawner.SpawnFx(SingletonNoEdit<PlayerCamera>.singleton.onTeleportPlayer, PlayerNetSpawner.EmptyControlledAndWaitingControllableControllers[i],true);
					if (fxLeaving) 
					{
						IColorHelper.ApplyColorToGameObject(Color.white, fxLeaving,true);
					}
					
					PlayerNetSpawner.EmptyControlledAndWaitingControllableControllers[i].SetPosition(targetObj.transform.position);
					
					fxLeaving = FxSpawner.SpawnFx(SingletonNoEdit<PlayerCamera>.singleton.onTeleportPlayer, PlayerNetSpawner.EmptyControlledAndWaitingControllableControllers[i],true);
					if (fxLeaving) 
					{
						IColorHelper.ApplyColorToGameObject(Color.white, fxLeaving,true);
					}
				}
			}

			Finish ();
		}
	}
}

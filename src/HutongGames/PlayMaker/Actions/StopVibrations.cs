/*
 * Stops gamepad vibration, then finishes. It targets either every activated hardware controller
 * with a spawned player, or the single controller in controllerObject.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	/// <summary>
	/// Stop gamepads vibration.
	/// </summary>
	[ActionCategory("Magic/Controller")]
	[Tooltip ("Stop gamepads vibration.")]
	[HelpUrlAttribute("http://studio-docs.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
	public class StopVibrations : ComponentAction<Custom2DController>
	{
		[RequiredField]
		[UIHint(UIHint.Variable)]
		public FsmGameObject controllerObject;
		public bool toAllPlayers = false;
		// Code that runs on entering the state.
		public override void OnEnter()
		{
			// The loop mirrors StartVibrations and skips slots that are not activated or have no
			// spawned player.
			if (toAllPlayers) 
			{
				for (int i = 0; i < PlayerNetSpawner.hardwareController.Length; i++) 
				{
					if ( PlayerNetSpawner.hardwareController[i].activated)
					{
						if ( PlayerNetSpawner.hardwareController[i].spawnedPlayer)
						{
							Vibration.StopVibration(PlayerNetSpawner.hardwareController[i].spawnedPlayer.PlayerInput);
						}
					}
				}
			}
			else
			{
				// controllerObject is read only in the single-controller mode, and UpdateCache
				// from the ComponentAction base gates the stop call.
				var go = controllerObject.Value;
				
				if (UpdateCache(go))
				{
					var controller = go.GetComponent<Custom2DController>();
					Vibration.StopVibration(controller.PlayerInput);
				}
			}
			
			Finish();
		}
	}
}

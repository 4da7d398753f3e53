/*
 * Starts gamepad vibration at vibrationValue for duration, then finishes. It targets either every
 * activated hardware controller that has a spawned player, or the single controller in
 * controllerObject.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	/// <summary>
	/// Make gamepads vibrate for a defined time.
	/// </summary>
	[ActionCategory("Magic/Controller")]
	[Tooltip ("Make gamepads vibrate for a defined time.")]
	[HelpUrlAttribute("http://studio-docs.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
	public class StartVibrations : ComponentAction<Custom2DController>
	{
		[UIHint(UIHint.Variable)]
		public FsmGameObject controllerObject;
		public bool toAllPlayers = false;
		public float duration = 1f;
		public float vibrationValue = 1f;

		// Code that runs on entering the state.
		public override void OnEnter()
		{
			var go = controllerObject.Value;

			// In the all-players mode controllerObject is ignored, and slots that are not
			// activated or have no spawned player are skipped.
			if (toAllPlayers) 
			{
				for (int i = 0; i < PlayerNetSpawner.hardwareController.Length; i++) 
				{
					if ( PlayerNetSpawner.hardwareController[i].activated)
					{
						if ( PlayerNetSpawner.hardwareController[i].spawnedPlayer)
						{
							Vibration.StartVibration(vibrationValue,duration,PlayerNetSpawner.hardwareController[i].spawnedPlayer.PlayerInput,true);
						}
					}
				}
			}
			else if (UpdateCache(go))
			{
				// Reached only when UpdateCache, from the ComponentAction base, accepts go.
				var controller = go.GetComponent<Custom2DController>();
				Vibration.StartVibration(vibrationValue,duration,controller.PlayerInput,true);
			}

			Finish();
		}
	}
}

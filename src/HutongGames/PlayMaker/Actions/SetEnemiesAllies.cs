/*
 * Turns every enemy whose AI2DController allows it into an ally of one player, puts it back into
 * normal movement, then finishes.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Magic.Helpers;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Magic/AI")]
	[Tooltip("Change AI Graph connections.")]
	[HelpUrl("http://studio-wiki.example/w/page/116864805/HOW%20TO%20-%20Player%20AI")]
	public class SetEnemiesAllies : FsmStateAction
	{
		public override void OnEnter()
		{
			List<GameObject> allEnemies = EnemiesManager.MyInstance.GetAllEnemies(false);

			if(allEnemies != null)
			{
				// Enemies without an AI2DController, or with canBecomeAlly off, are dropped here.
				List<AI2DController> aiControllers = allEnemies.Select(obj => obj.GetComponent<AI2DController>())
					.Where(obj => obj != null && obj.canBecomeAlly).ToList();

				foreach(AI2DController controller in aiControllers)
				{
					// The first spawned player is used, or with none spawned, the first entry of
					// the spawned-and-dead list.
					controller.SetAlly(PlayerNetSpawner.SpawnedPlayers.Count > 0 ? 
						PlayerNetSpawner.SpawnedPlayers.FirstCustom() : 
						PlayerNetSpawner.SpawnedPlayersAndDeadPlayers.FirstCustom());
					// Each converted enemy is sent to the NormalMovement state.
					controller.stateMachine.TransitionTo("NormalMovement", null, false);
				}
			}
			Finish();
		}
	}
}

/*
 * Replaces, on the PlayerNetSpawner instance, the player prefab registered for the chosen prefab
 * type and subtype with newPrefab, then finishes on entry.
 */
using HutongGames.PlayMaker;
using Magic.Helpers;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
        	/// <summary>
	/// Change Prefab associated to playerType.
	/// </summary>
	[ActionCategory("Magic/GameModes")]
	[Tooltip ("Change Prefab associated to playerType.")]
	[HelpUrlAttribute("http://studio-docs.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
	public class ChangePlayerPrefab : FsmStateAction
	{
		public PlayerPrefabType playerType;
		public PlayerSubType playerSubtype;
		/// <summary>
		/// Passed to the spawner as is, with no null check here.
		/// </summary>
		public GameObject newPrefab;
		
		public override void OnEnter()
		{
			PlayerNetSpawner.MyInstance.ChangeCurrentPlayerPrefabs(playerType,playerSubtype,newPrefab);
			
			Finish();
		}
	}
}

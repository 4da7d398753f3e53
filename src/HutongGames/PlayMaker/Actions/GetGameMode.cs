/*
 * Reads the current game mode, and whether it implies PvP, from the GlobalGameplayManager
 * singleton into FSM variables, and fires one of two events from the PvP flag. With everyFrames
 * set it repeats on each update and never finishes on its own; otherwise it reads once and
 * finishes.
 */
using HutongGames.PlayMaker;
using Magic.Helpers;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
        	/// <summary>
	/// Get Current Game Mode.
	/// </summary>
	[ActionCategory("Magic/GameModes")]
	[Tooltip ("Get Current Game Mode.")]
	[HelpUrlAttribute("http://studio-docs.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
	public class GetGameMode : FsmStateAction
	{
		[Tooltip("The game mode output")]
		[ObjectType(typeof(GlobalGameplayManager.GameMode))]
		public FsmEnum storeGameMode;
		[Tooltip("False if in adventure, true in game mode imply PVP")]
		public FsmBool storeGameModeImplyPvp;
		
        public bool everyFrames = false;
        
        public FsmEvent onGameModeImplyPvp;
        public FsmEvent onGameModeNotImplyPvp;

        public override void OnEnter()
		{
			GetValues();
			
			if (!everyFrames)
			{
				Finish();
			}
		}
		
		public override void OnUpdate()
		{
			if (everyFrames) 
			{
				GetValues();
				
				base.OnUpdate();
			}
		}
		
		private void GetValues()
		{
			if (!storeGameMode.IsNone)
			{
				storeGameMode.Value = SingletonMagic<GlobalGameplayManager>.singleton.GetCurrentGameMode();
			}
			
			// Events are sent only when the PvP variable is set, so leaving it as None means
			// neither event fires. In everyFrames mode the chosen event is sent every frame.
			if (!storeGameModeImplyPvp.IsNone)
			{
				storeGameModeImplyPvp.Value = SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyPvp();
				
				if (storeGameModeImplyPvp.Value)
				{
					Fsm.Event(onGameModeImplyPvp);
				}
				else
				{
					Fsm.Event(onGameModeNotImplyPvp);
				}
			}
		}
	}
}

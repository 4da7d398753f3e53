/*
 * Switches the global gameplay manager to a chosen game mode, or reinitializes the current mode,
 * then finishes on the same frame. The newGameMode enum value is cast to
 * GlobalGameplayManager.GameMode before it is passed to ChangeGameMode.
 */
using UnityEngine;
using System.Collections.Generic;        //required for list
using HutongGames.PlayMaker;        //required for all playmaker con

namespace HutongGames.PlayMaker.Actions
{
    
	/// <summary>
	/// Change game mode.
	/// </summary>
    [ActionCategory ("Magic/GameModes")]
    [Tooltip("Revert changes from current gamemode then apply changer from new game mode.")]
    [HelpUrl("http://wiki.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
    public class SetGameMode : FsmStateAction
    {
        [Tooltip("The new game mode")]
        [ObjectType(typeof(GlobalGameplayManager.GameMode))]
        public FsmEnum newGameMode;

		public bool onlyInEditorOrNotAlreadyInMode = true;
		public bool initModeIfNotChanging = true;

		/// <summary>
		/// Execut on enter
		/// </summary>
        public override void OnEnter()
        {
            // The condition reduces to !onlyInEditorOrNotAlreadyInMode ||
            // !ScenesLoader.GameFromBuildScene. With the flag cleared, the mode always changes.
            // With it set, the mode changes only while GameFromBuildScene is false; otherwise
            // InitGameMode runs instead.
            if (!onlyInEditorOrNotAlreadyInMode || onlyInEditorOrNotAlreadyInMode && !ScenesLoader.GameFromBuildScene)
            { 
                SingletonMagic<GlobalGameplayManager>.singleton.ChangeGameMode((GlobalGameplayManager.GameMode)newGameMode.Value, true);
            }
			else
            {
				SingletonMagic<GlobalGameplayManager>.singleton.InitGameMode();
            }

            Finish();
        }
    }
}

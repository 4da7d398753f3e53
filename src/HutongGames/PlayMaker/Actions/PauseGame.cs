/*
 * Pauses or unpauses the game, with or without the pause menu, then finishes.
 */
namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Magic/UI")]
	[Tooltip("Pause or unpause the game.")]
	[HelpUrl("http://solletia.pbworks.com/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
	public class PauseGame : FsmStateAction
	{
		public enum PauseType
		{
			PauseMenu,
			OnlyPauseGame,
			Unpause
		}
		public PauseType type = PauseType.PauseMenu;

		public override void OnEnter()
		{
			switch (type)
			{
				case PauseType.PauseMenu:
					// Goes through the player UI's pause toggle, the same call Unpause uses to
					// close a shown menu.
					PlayerUI.GetPlayerUI().PauseUnPause();
					break;
				case PauseType.OnlyPauseGame:
                    PauseManager.PauseGame();
					break;
				case PauseType.Unpause:
					// A shown pause menu is closed through that toggle; otherwise PauseManager
					// resumes the game directly.
					if (PlayerUI.IsPauseMenuShown)
					{
						PlayerUI.GetPlayerUI().PauseUnPause();
					}
					else
					{
						PauseManager.ResumeGame();
					}
					break;
			}
			Finish();
		}
	}
}

/*
 * Pauses the game on Activate and undoes the pause on Deactivate, either through the player UI's
 * pause menu or through PauseManager alone.
 */
using Magic.Helpers;
using UnityEngine;

[AddComponentMenu("Activable/PauseGameActivable")]
public class PauseGameActivable : Activable {
    public enum PauseType { PauseMenu, OnlyPauseGame }

    public PauseType type;

    public override void Activate()
    {
        switch (type)
        {
            // PauseUnPause is a toggle, so Activate and Deactivate make the same call and depend
            // on the pause state flipping between them.
            case PauseType.PauseMenu:
                PlayerUI.GetPlayerUI().PauseUnPause();
                break;
            case PauseType.OnlyPauseGame:
                PauseManager.PauseGame();
                break;
        }
    }

    public override void Deactivate()
    {
        switch (type)
        {
            case PauseType.PauseMenu:
                PlayerUI.GetPlayerUI().PauseUnPause();
                break;
            case PauseType.OnlyPauseGame:
                // Only this mode has a distinct resume call; the menu mode toggles again instead.
                PauseManager.ResumeGame(true);
                break;
        }
    }
}

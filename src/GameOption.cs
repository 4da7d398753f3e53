/*
 * Reads and writes the player-facing game options. Resolution, volumes and languages go into
 * SaveManager's saved data and are written through SaveManager.SaveNormalSave. Whether each of the
 * first four Rewired players uses the keyboard is kept in PlayerPrefs instead. LoadAllOptions
 * pushes the stored resolution to Screen and the stored keyboard flags to Rewired.
 * SaveControlMapping writes those flags back, so both must use the same keyboardPlayer1 to
 * keyboardPlayer4 keys. The volume and language setters only record and save their value.
 */
using UnityEngine;


public static class GameOption 
{
    public enum ControlType
	{
        JoypadAndKeyboard,
        OnlyJoypad,
        OnlyKeyboard
	}
    public enum AudioLanguage
	{
        English, //0
        Chinese, // 1
	}

    public static AudioLanguage audioLanguage;

    /// <summary>
    /// Save custom Resolution
    /// </summary>
    /// <param name="newResW"></param>
    /// <param name="newResH"></param>
    /// <param name="fullScreen"></param>
    public static void SaveResolution(int newResW, int newResH, bool fullScreen)
    {
        SaveManager.GetSavedData().optionsGameValues.resolutionW = newResW;
        SaveManager.GetSavedData().optionsGameValues.resolutionH = newResH;
        SaveManager.GetSavedData().optionsGameValues.fullScreen = fullScreen;

        // Written at once, so the new resolution is kept even if the game exits before any other
        // save.
        SaveManager.SaveNormalSave();
    }

    /// <summary>
    /// Load custom Resolution
    /// </summary>
    public static void LoadAllOptions()
    {
        //Resolution
        int savedResW = SaveManager.GetSavedData().optionsGameValues.resolutionW;
        int savedResH = SaveManager.GetSavedData().optionsGameValues.resolutionH;
        // Zero in either dimension is treated as no saved resolution, so the current mode is kept.
        // For example, 1920 by 0 is skipped entirely, including the saved fullscreen flag.
        if (savedResW != 0 && savedResH != 0)
        {
            Screen.SetResolution(savedResW, savedResH, SaveManager.GetSavedData().optionsGameValues.fullScreen);
        }

        // KEYBOARD and JOYPAD
        if (!Application.isConsolePlatform)
        {
            Rewired.ReInput.PlayerHelper rPlayer = Rewired.ReInput.players;

            // Each of the four blocks checks the player count, so GetPlayer is only called with an
            // index that exists. With two Rewired players, only keyboardPlayer1 and
            // keyboardPlayer2 are read.
            if (rPlayer.Players.Count > 0)
            {
                Rewired.Player playerKeyboard1 = rPlayer.GetPlayer(0);
                // The player's current hasKeyboard value is the PlayerPrefs default, so with no
                // stored key the setting is unchanged. A stored 1 turns the keyboard on, and any
                // other value, such as 0 or 2, turns it off.
                if (playerKeyboard1 != null)
                    playerKeyboard1.controllers.hasKeyboard =
                        PlayerPrefs.GetInt("keyboardPlayer1", (playerKeyboard1.controllers.hasKeyboard?1:0)) == 1 ? true : false;
            }
            if (rPlayer.Players.Count > 1)
            {
                Rewired.Player playerKeyboard2 = rPlayer.GetPlayer(1);
                if (playerKeyboard2 != null)
                    playerKeyboard2.controllers.hasKeyboard =
                        PlayerPrefs.GetInt("keyboardPlayer2", (playerKeyboard2.controllers.hasKeyboard ? 1 : 0)) == 1 ? true : false;
            }
            if (rPlayer.Players.Count > 2)
            {
                Rewired.Player playerKeyboard3 = rPlayer.GetPlayer(2);
                if (playerKeyboard3 != null)
                    playerKeyboard3.controllers.hasKeyboard =
                        PlayerPrefs.GetInt("keyboardPlayer3", (playerKeyboard3.controllers.hasKeyboard ? 1 : 0)) == 1 ? true : false;
            }
            if (rPlayer.Players.Count > 3)
            {
                Rewired.Player playerKeyboard4 = rPlayer.GetPlayer(3);
                if (playerKeyboard4 != null)
                    playerKeyboard4.controllers.hasKeyboard =
                        PlayerPrefs.GetInt("keyboardPlayer4", (playerKeyboard4.controllers.hasKeyboard ? 1 : 0)) == 1 ? true : false;
            }
        }



    }

    /// <summary>
    /// Apply new resolution
    /// </summary>
    /// <param name="width"></param>
    /// <param name="height"></param>
    /// <param name="fullscreen"></param>
    public static void SetNewResolution(int width, int height, bool fullscreen)
    {
        // Applies the resolution to the screen, then records it through SaveResolution so
        // LoadAllOptions can restore it next time.
        Screen.SetResolution(width, height, fullscreen);
        SaveResolution(width, height, fullscreen);
       
    }

    /// <summary>
    /// Return all posible resolution for your screen
    /// </summary>
    /// <returns></returns>
    public static Resolution[] GetAllPosibleResolutions()
    {
        // Unity's list of modes the current display supports, returned as is.
        Resolution[] resos = Screen.resolutions;
        return resos;
    }

    /// <summary>
    /// Save & apply new Music Volume
    /// </summary>
    /// <param name="newVolume"></param>
    public static void SetNewMusicVolume(float newVolume)
    {
        // Only stored and saved here; this method does not change any playing audio level.
        SaveManager.GetSavedData().optionsGameValues.musicVolume = newVolume;
        SaveManager.SaveNormalSave();
    }
    /// <summary>
    /// svae & appply new SFX volume
    /// </summary>
    /// <param name="newVolume"></param>
    public static void SetNewSFXVolume(float newVolume)
    {
        SaveManager.GetSavedData().optionsGameValues.SFXVolume = newVolume;
        SaveManager.SaveNormalSave();
    }
    /// <summary>
    /// Save & Apply new Language
    /// </summary>
    /// <param name="newLang"></param>
    public static void SetNewLanguage(string newLang)
    {
        // Stored as given, with no check that the string names an available language.
        SaveManager.GetSavedData().optionsGameValues.textLanguage = newLang;
        SaveManager.SaveNormalSave();
    }
    /// <summary>
    /// Save & Apply new Audio Language
    /// </summary>
    /// <param name="newLang"></param>
    public static void SetNewAudioLanguage(string newLang)
    {
        SaveManager.GetSavedData().optionsGameValues.AudioLanguage = newLang;
        SaveManager.SaveNormalSave();
    }


    /// <summary>
    /// Save & Apply the control mapping
    /// </summary>
    public static void SaveControlMapping()
    {


        // Writes the same keys LoadAllOptions reads, one per existing Rewired player up to four,
        // storing 1 for keyboard on and 0 for off.
        Rewired.ReInput.PlayerHelper rPlayer = Rewired.ReInput.players;

        if (rPlayer.Players.Count > 0)
        {
            Rewired.Player playerKeyboard1 = rPlayer.GetPlayer(0);
            if (playerKeyboard1 != null)
                PlayerPrefs.SetInt("keyboardPlayer1",(playerKeyboard1.controllers.hasKeyboard ? 1 : 0));
        }
        if (rPlayer.Players.Count > 1)
        {
            Rewired.Player playerKeyboard2 = rPlayer.GetPlayer(1);
            if (playerKeyboard2 != null)
                PlayerPrefs.SetInt("keyboardPlayer2", (playerKeyboard2.controllers.hasKeyboard ? 1 : 0));
        }
        if (rPlayer.Players.Count > 2)
        {
            Rewired.Player playerKeyboard3 = rPlayer.GetPlayer(2);
            if (playerKeyboard3 != null)
                   PlayerPrefs.SetInt("keyboardPlayer3", (playerKeyboard3.controllers.hasKeyboard ? 1 : 0));
        }
        if (rPlayer.Players.Count > 3)
        {
            Rewired.Player playerKeyboard4 = rPlayer.GetPlayer(3);
            if (playerKeyboard4 != null)
                PlayerPrefs.SetInt("keyboardPlayer4", (playerKeyboard4.controllers.hasKeyboard ? 1 : 0));
        }

        // Flushes PlayerPrefs to disk now instead of waiting for Unity to write them later.
        PlayerPrefs.Save();
    }
}

/*
 * Runs a credits menu that can be opened from the main menu or from the end of the last level, as
 * recorded in OpenMenuFrom. Init parks the menu far off-screen, then either pauses the game or
 * starts the credits music depending on the source, and re-enables input. A MenuCancel press from
 * any player calls EndOfCredit, which plays the exit sounds, locks input, fades the camera and
 * starts BackToPreviousMenu. That coroutine waits, calls Exit, then either returns to the main
 * menu or shows the end-of-level menu, according to OpenMenuFrom.
 */
using Rewired;
using Magic.Helpers;
using System.Collections;
using UnityEngine;

public class CreditsMenuUI : AdditionalMenuUI {

    public enum MenuSource
    {
        MainMenu,
        LastLevel
    }

    public MenuSource OpenMenuFrom { get; set; }
    public GameObject MainMenuReference { get; set; }

    /// <summary>
    /// Set by EndOfCredit so that repeated cancel presses during the exit wait can't start a second
    /// return; Init clears it.
    /// </summary>
    bool menuDisable = false;

    #region sound
    [Header("Sound")]
    public string openCreditSoundEvent = "Menu_Credits_Music_On";
    public string exitCreditSoundEvent = "Menu_Credits_Music_Off";
    public string exitCreditSoundEventEndGame = "_Evt_Mus_Elt_06";
    #endregion

    void Start () {
		
	}

    public override void Init()
    {
        transform.position = new Vector3(-100000, -100000, 0);
        base.Init();

        ///pause game if the menu is open from the end of the last level
        if (OpenMenuFrom == MenuSource.LastLevel)
        {
            PauseManager.PauseGame();
        }
        else
        {
            DarkTonic.MasterAudio.MasterAudio.FireCustomEvent(openCreditSoundEvent, transform);
        }

        menuDisable = false;
    }

    public override void Exit()
    {
        base.Exit();
    }

    void Update () {
        if (menuDisable)
            return;
        
        for (int i = 0; i < Rewired.ReInput.players.AllPlayers.Count; i++)
        {
            Player player = Rewired.ReInput.players.AllPlayers[i];
            if (player.GetButtonDown("MenuCancel"))
            {
                DarkTonic.MasterAudio.MasterAudio.FireCustomEventOnMasterAudio(GlobalGameParam.singleton.menu_cancelMediumSoundEvent);
                EndOfCredit();
            }
        }
    }

    IEnumerator BackToPreviousMenu()
    {
        if (menuGameObject)
        {
            menuFadeOutCoroutine = StartCoroutine(FadeOutMenu());
        }
      
        // This is a realtime wait, so it still runs while Init has the game paused; it lasts twice
        // the loading fade time.
        yield return new WaitForSecondsRealtime(GlobalGameParam.singleton.loadingFadeTime * 2);

        Exit();

        switch (OpenMenuFrom)
        {
            case MenuSource.MainMenu:
                EffectiveBackToMainMenu();
                break;
            case MenuSource.LastLevel:
                EffectiveGoToEndOfLevelMenu();
                break;
        }
    }

    void EffectiveBackToMainMenu()
    {
        // MainMenuReference must be set and carry a GameModeMenu before a return to the main menu.
        GameModeMenu gameMode = MainMenuReference.GetComponent<GameModeMenu>();
        gameMode.BackFromScrollViewer();
        EventManager.SendMessage(CustomMessage.CameraInit);
    }

    void EffectiveGoToEndOfLevelMenu()
    {
        SingletonMagic<GlobalGameplayManager>.singleton.adventureBehavior.DisplayEndOfLevelMenu(null);
    }
    
    public void EndOfCredit()
    {
        DarkTonic.MasterAudio.MasterAudio.FireCustomEventOnMasterAudio(exitCreditSoundEvent);
        if (OpenMenuFrom == MenuSource.LastLevel)
        {
            DarkTonic.MasterAudio.MasterAudio.FireCustomEventOnMasterAudio(exitCreditSoundEventEndGame);
        }
        menuDisable = true;
        PlayerCamera.singleton.FadeInCamera();
        StartCoroutine(BackToPreviousMenu());
    }
}

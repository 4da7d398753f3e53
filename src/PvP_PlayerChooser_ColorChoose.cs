/*
 * Lets one player cycle through a character's skin colours with the horizontal axis in the PvP
 * chooser. Init stores the player, indexes and chooser, highlights the current skin without asking
 * the chooser, then InitColors trims the buttons to the skin count and shows either a colour
 * swatch or a lock icon per slot. Update, unless the PvP option menu is open, calls
 * TryChangeColorRight or TryChangeColorLeft once the cooldown has run out. Those step through
 * indices with wrap-around, asking ChangeColor for each until the chooser accepts one. ChangeColor
 * moves the "Choosed" animator state to the new button or plays the refusal sound.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Rewired;

public class PvP_PlayerChooser_ColorChoose : MonoBehaviour
{

    #region Public Variables

    public GameObject[] allButtons;

    public Image[] allColors;

    public Image[] unlockImages;

    private Player player;

    private int myCharacterIndex;

    private int myPlayerIndex;

    #endregion

    #region Private and Hidden Variables

    /// <summary>
    /// Seconds between two steps while the stick is held; with 0.15 a held stick advances about
    /// every 0.15 s.
    /// </summary>
    public float changeColorCD = 0.15f;

    public Color lockIconColor = Color.black;

    /// <summary>
    /// Index into allButtons of the highlighted skin; ChangeColor reads it to un-highlight the
    /// previous button.
    /// </summary>
    int selectedColorIndex = 0;

    private float currentChangeColorCD = 0;

    private PvP_PlayerChooser playerChooser;

    public void Init(int playerIndex, SkinData[] skinData, Player player, int characterIndex, int currentSkin, PvP_PlayerChooser myplayerChooser)
    {
        this.player = player;
        myPlayerIndex = playerIndex;
        myCharacterIndex = characterIndex;
        selectedColorIndex = currentSkin;
        // skipRealChange is true here, so the refusal branch, which reads playerChooser, is not
        // reached before that field is set below.
        ChangeColor(currentSkin, true);
        InitColors(skinData);
        currentChangeColorCD = 0;
        playerChooser = myplayerChooser;
    }

    public void InitColors(SkinData[] skinData)
    {
        // Buttons past the skin count are destroyed before the resize drops them from the array;
        // after the resize allButtons.Length equals skinData.Length.
        if (allButtons.Length > skinData.Length)
        {
            for (var i = skinData.Length; i < allButtons.Length; i++ )
            {
                Magic.Helpers.MagicGameObject.Destroy(allButtons[i], false);
            }
        }
        Array.Resize<GameObject>(ref allButtons, skinData.Length);
        for (int i = 0; i < skinData.Length; i++)
        {
            if (i < allButtons.Length)
            {
                allColors[i].color = skinData[i].skinColor;
                unlockImages[i].color = lockIconColor;
            }
        }

        for (int i = 0; i < skinData.Length; i++)
        {
            if (i < unlockImages.Length)
            {
                // Slot 0 always counts as unlocked; every other slot is looked up in the save data
                // by the buyable skin name for this character and index.
                bool unlocked = i == 0 ? true : SaveManager.GetSavedData().buyableSaveData.IsUnlocked(BuyableList.GetBuyableSkinName(myCharacterIndex, i));
                // An unlocked slot shows its colour and hides the lock; a locked slot does the
                // opposite.
                unlockImages[i].gameObject.SetActive(!unlocked);
                allColors[i].gameObject.SetActive(unlocked);
            }
        }
    }

    public void ChangeColorFromClock(int colorIndex)
    {
        ChangeColor(colorIndex);
    }

    /// <summary>
    /// Returns whether the highlight moved, which the Try methods use to stop searching. With
    /// skipRealChange the chooser is not asked; otherwise its ChangeSkin decides, and a refusal
    /// leaves the selection unchanged.
    /// </summary>
    public bool ChangeColor(int colorIndex, bool skipRealChange = false)
    {
        if (skipRealChange || (PlayerUI.GetPlayerUI().pvpData).pvp_PlayerChooser.ChangeSkin(myPlayerIndex, colorIndex))
        {
            if (selectedColorIndex >= 0)
            {
                allButtons[selectedColorIndex].GetComponent<Animator>().Play("NotChoosed");
            }
            selectedColorIndex = colorIndex;
            allButtons[selectedColorIndex].GetComponent<Animator>().Play("Choosed");
            return true;
        }
        else
        {
            DarkTonic.MasterAudio.MasterAudio.FireCustomEvent(playerChooser.cantChooseSkinSound, transform);
            return false;
        }
    }

    public void TryChangeColorRight()
    {
        int count = 0;
        bool found = false;
        int currentTest = selectedColorIndex;
        // count caps the attempts at one per button, so the loop ends even if every skin is
        // refused. With 4 buttons and 3 selected, candidates are 0, 1, 2, then 3.
        while (!found && count < allButtons.Length)
        {
            if (currentTest + 1 >= allButtons.Length)
            {
                currentTest = 0;
            }
            else
            {
                currentTest += 1;
            }
            // In demo mode every candidate is forced to skin 0.
            if (GlobalSettingsInfo.singleton.demoMode && currentTest != 0)
            {
                currentTest = 0;
            }
            if (ChangeColor(currentTest))
            {
                found = true;
            }
            count++;
        }
        // The cooldown restarts even when no skin was accepted.
        currentChangeColorCD = changeColorCD;
    }

    private void Update()
    {
        if (playerChooser.pvpMenu.IsPvpOptionMenuActive())
        {
            return;
        }

        if (currentChangeColorCD <= 0)
        {
            // The axis must pass 0.5 either way; smaller tilts do nothing.
            if (player.GetAxis("Move Horizontal") > 0.5f)
            {
                TryChangeColorRight();
            }
            else if (player.GetAxis("Move Horizontal") < -0.5f)
            {
                TryChangeColorLeft();
            }
        }
        else
        {
            // Unscaled time keeps the cooldown running while the game's time scale is zero.
            currentChangeColorCD -= Time.unscaledDeltaTime;
        }
    }

    public void TryChangeColorLeft()
    {
        int count = 0;
        bool found = false;
        int currentTest = selectedColorIndex;
        while (!found && count < allButtons.Length)
        {
            if (currentTest - 1 < 0)
            {
                currentTest = allButtons.Length - 1;
            }
            else
            {
                currentTest -= 1;
            }
            if (GlobalSettingsInfo.singleton.demoMode && currentTest != 0)
            {
                currentTest = 0;
            }
            if (ChangeColor(currentTest))
            {
                found = true;
            }
            count++;
        }
        currentChangeColorCD = changeColorCD;
    }

    /// <summary>
    /// Returns the world position of the highlighted button.
    /// </summary>
    public Vector3 GeturrentColorPosition()
    {
        return allButtons[selectedColorIndex].transform.position;
    }

    #endregion
}

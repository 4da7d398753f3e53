/*
 * Option screen for the versus modes. SetDesiredMode picks PvP or ScoringGame before the menu is
 * enabled. OnEnable snaps each chooser to the allowed value nearest the one stored in
 * GlobalGameplayManager and writes the snapped value straight back, and ApplyOptionValues writes
 * the choosers again on confirm and on disable. Update polls every Rewired player, after a minimum
 * open time, to confirm or cancel through Pvp_Menu, taking a different route when
 * OpenFromCharacterChoose is set, and it plays a sound when the UI selection moves.
 * SelectValueChooser swaps the side description, image or button to match the focused setting.
 */
using UnityEngine;
using Magic;
using DarkTonic.MasterAudio;
using System.Linq;
using UnityEngine.UI;
using Rewired;
using Rewired.UI.ControlMapper;
using Magic.Helpers;
using UnityEngine.EventSystems;

public class PvpOptions : OptionMenu 
{
    [Header("Links")]
    public Pvp_Menu pvpMenu;
    public ValueChooser maxTimeChooser;
    public ValueChooser maxLivesChooser;
    public ValueChooser maxScoreChooser;

    public StringValueChooser maxBonusChooser;
    public StringValueChooser maxControlledChooser;

    public I2.Loc.Localize titleLocalize;
    public I2.Loc.Localize descriptionLocalize;
    public Image valueImage;

    public GameObject valueButton;
    public I2.Loc.Localize valueDescriptionLocalize;
    public LayoutElement valueDescriptionLayout;

    [I2Term]
    public string pvpDescription;
    [I2Term]
    public string pvpTitle;

    [I2Term]
    public string harvestDestription;
    [I2Term]
    public string harvestTitle;

    /// <summary>
    /// Side-panel content for one setting; SelectValueChooser reads this array by chooser index, so
    /// it needs an entry for every index passed in, including 0, which OnEnable uses.
    /// </summary>
    [System.Serializable]
    public class DescriptionInfo
    {
        [I2Term]
        public string valueDescriptionTerm; 
        public Sprite valueSprite;
        public bool useButton;
        /// <summary>
        /// -1 is Unity's LayoutElement value for an unset preferred width; any other value is
        /// forced onto the description layout.
        /// </summary>
        public float overridePreferedWidth = -1;
    }

    public DescriptionInfo[] valueDescriptionInfo;

    /// <summary>
    /// When true, every close path calls DesactivatePvpOptionMenu(true) and validation does not
    /// open player choose.
    /// </summary>
    public bool OpenFromCharacterChoose { get; set; }

    /// <summary>
    /// Holds the enum default until SetDesiredMode is called, and it must be set before the object
    /// is enabled because OnEnable reads it.
    /// </summary>
    GlobalGameplayManager.GameMode desiredMode;

    [Header("Other")]
    public float minimumTimeBeforeClose = 1.5f;
    float timeSinceEnabbled = 0;

    /// <summary>
    /// Remembers the last UI selection so the switch sound plays only when the selection changes.
    /// </summary>
    GameObject lastSelectedButton;

    public override void OnEnable()
    {
        base.OnEnable();

        // Restarts the input lock each time the menu opens.
        timeSinceEnabbled = 0;

        switch (desiredMode)
        {
            case GlobalGameplayManager.GameMode.PvP:

                //Time

                if (maxTimeChooser)
                {

                    // Snaps to the nearest chooser entry and then writes it back, so a stored
                    // duration that is not in the list becomes an allowed one.
                    maxTimeChooser.SetClosestValueIndex(SingletonMagic<GlobalGameplayManager>.singleton.pvpBehavior.maxGameDuration);
                    // Adds 0.99 to the chosen whole value: a chooser value of 3 is stored as 3.99.
                    SingletonMagic<GlobalGameplayManager>.singleton.pvpBehavior.maxGameDuration = maxTimeChooser.GetCurrentValue() + 0.99f;

                    maxTimeChooser.gameObject.SetActive(true);
                }

                //Lives

                if (maxLivesChooser)
                {

                    maxLivesChooser.SetClosestValueIndex(SingletonMagic<GlobalGameplayManager>.singleton.pvpBehavior.livesPerPlayer);
                    SingletonMagic<GlobalGameplayManager>.singleton.pvpBehavior.livesPerPlayer = (int)maxLivesChooser.GetCurrentValue();

                    maxLivesChooser.gameObject.SetActive(true);
                }

                //Score

                if (maxScoreChooser)
                {
                    maxScoreChooser.gameObject.SetActive(false);
                }

                //Bonus

                if (maxBonusChooser)
                {
                    // bonusAppearanceRatio is used as an index into allPossibleValues, and the
                    // chooser index is stored back, so the stored ratio is always an index and
                    // must be within the array's bounds.
                    maxBonusChooser.SetClosestValueIndex(maxBonusChooser.allPossibleValues[SingletonMagic<GlobalGameplayManager>.singleton.pvpBehavior.bonusAppearanceRatio]);
                    SingletonMagic<GlobalGameplayManager>.singleton.pvpBehavior.bonusAppearanceRatio = maxBonusChooser.currentIndex;

                    maxBonusChooser.gameObject.SetActive(true);
                }

                //Controlled

                if (maxControlledChooser)
                {
                    // The bool maps to index 0 for false and 1 for true, and any nonzero index
                    // reads back as true.
                    maxControlledChooser.SetClosestValueIndex(maxControlledChooser.allPossibleValues[SingletonMagic<GlobalGameplayManager>.singleton.pvpBehavior.useControlled ? 1 : 0]);
                    SingletonMagic<GlobalGameplayManager>.singleton.pvpBehavior.useControlled = maxControlledChooser.currentIndex == 0 ? false : true;

                    maxControlledChooser.gameObject.SetActive(true);
                }

                titleLocalize.SetTerm(pvpTitle);
                descriptionLocalize.SetTerm(pvpDescription);

                // Shows the description for the first setting.
                SelectValueChooser(0);

                break;
            case GlobalGameplayManager.GameMode.ScoringGame:

                //Score

                if (maxScoreChooser)
                {
                    // The score target is snapped to the nearest listed value and stored back as a
                    // whole number.
                    maxScoreChooser.SetClosestValueIndex(SingletonMagic<GlobalGameplayManager>.singleton.scoringModeBehavior.minScoreToWin);
                    SingletonMagic<GlobalGameplayManager>.singleton.scoringModeBehavior.minScoreToWin = (int)maxScoreChooser.GetCurrentValue();

                    maxScoreChooser.gameObject.SetActive(true);
                }

                //Lives

                if (maxLivesChooser)
                {
                    maxLivesChooser.gameObject.SetActive(false);
                }

                //Time

                if (maxTimeChooser)
                {
                    // Same snap-and-write-back as in PvP, including the 0.99 padding, but on the
                    // scoring mode's settings.
                    maxTimeChooser.SetClosestValueIndex(SingletonMagic<GlobalGameplayManager>.singleton.scoringModeBehavior.maxGameDuration);
                    SingletonMagic<GlobalGameplayManager>.singleton.scoringModeBehavior.maxGameDuration = maxTimeChooser.GetCurrentValue() + 0.99f;
                    maxTimeChooser.gameObject.SetActive(true);
                }

                //Bonus

                if (maxBonusChooser)
                {
                    maxBonusChooser.SetClosestValueIndex(maxBonusChooser.allPossibleValues[SingletonMagic<GlobalGameplayManager>.singleton.scoringModeBehavior.bonusAppearanceRatio]);
                    SingletonMagic<GlobalGameplayManager>.singleton.scoringModeBehavior.bonusAppearanceRatio = maxBonusChooser.currentIndex;

                    maxBonusChooser.gameObject.SetActive(true);
                }

                //Controlled

                if (maxControlledChooser)
                {
                    maxControlledChooser.SetClosestValueIndex(maxControlledChooser.allPossibleValues[SingletonMagic<GlobalGameplayManager>.singleton.scoringModeBehavior.useControlled ? 1 : 0]);
                    SingletonMagic<GlobalGameplayManager>.singleton.scoringModeBehavior.useControlled = maxControlledChooser.currentIndex == 0 ? false : true;

                    maxControlledChooser.gameObject.SetActive(true);
                }

                titleLocalize.SetTerm(harvestTitle);
                descriptionLocalize.SetTerm(harvestDestription);

                SelectValueChooser(0);

                break;
            default:


                if (maxScoreChooser)
                {
                    maxScoreChooser.gameObject.SetActive(false);
                }

                if (maxLivesChooser)
                {
                    maxLivesChooser.gameObject.SetActive(false);
                }

                if (maxTimeChooser)
                {
                    maxTimeChooser.gameObject.SetActive(false);
                }

                if (maxBonusChooser)
                {
                    maxBonusChooser.gameObject.SetActive(false);
                }

                if (maxControlledChooser)
                {
                    maxControlledChooser.gameObject.SetActive(false);
                }

                break;
        }

        // Focuses the first Selectable child. Clearing the selection first makes
        // SetSelectedGameObject fire a fresh select even if that object was already selected, and
        // OnSelect(null) applies its selected state directly.
        var selectables = GetComponentsInChildren<Selectable>();
        var selectable = selectables.FirstOrDefault();

        EventSystem.current.SetSelectedGameObject(null);
        EventSystem.current.SetSelectedGameObject(selectable.gameObject);
        selectable.OnSelect(null);

        // Rebuilds the layout now and once more on the next frame, so the new terms and visibility
        // are measured correctly.
        Canvas.ForceUpdateCanvases();
        this.RunAfterOneFrame(() => Canvas.ForceUpdateCanvases());
    }

    /// <summary>
    /// Whatever path closes the menu, disabling it still writes the chooser values back.
    /// </summary>
    void OnDisable()
    {
        ApplyOptionValues();
    }

    /// <summary>
    /// Writes the choosers into the settings of the current mode without snapping them; the default
    /// mode writes nothing.
    /// </summary>
    void ApplyOptionValues()
    {
        switch (desiredMode)
        {
            case GlobalGameplayManager.GameMode.PvP:

                //Time
                if (maxTimeChooser)
                {
                    SingletonMagic<GlobalGameplayManager>.singleton.pvpBehavior.maxGameDuration = maxTimeChooser.GetCurrentValue() + 0.99f;
                }

                //Lives

                if (maxLivesChooser)
                {
                    SingletonMagic<GlobalGameplayManager>.singleton.pvpBehavior.livesPerPlayer = (int)maxLivesChooser.GetCurrentValue();
                }

                //Bonus

                if (maxBonusChooser)
                {
                    SingletonMagic<GlobalGameplayManager>.singleton.pvpBehavior.bonusAppearanceRatio = maxBonusChooser.currentIndex;
                }

                //Controlled

                if (maxControlledChooser)
                {
                    SingletonMagic<GlobalGameplayManager>.singleton.pvpBehavior.useControlled = maxControlledChooser.currentIndex == 0 ? false : true;
                }

                break;
            case GlobalGameplayManager.GameMode.ScoringGame:
                //Time
                if (maxTimeChooser)
                {
                    SingletonMagic<GlobalGameplayManager>.singleton.scoringModeBehavior.maxGameDuration = maxTimeChooser.GetCurrentValue() + 0.99f;
                }

                //Score

                if (maxScoreChooser)
                {
                    SingletonMagic<GlobalGameplayManager>.singleton.scoringModeBehavior.minScoreToWin = (int)maxScoreChooser.GetCurrentValue();
                }

                //Bonus

                if (maxBonusChooser)
                {
                    SingletonMagic<GlobalGameplayManager>.singleton.scoringModeBehavior.bonusAppearanceRatio = maxBonusChooser.currentIndex;
                }

                //Controlled

                if (maxControlledChooser)
                {
                    SingletonMagic<GlobalGameplayManager>.singleton.scoringModeBehavior.useControlled = maxControlledChooser.currentIndex == 0 ? false : true;
                }

                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Only stores the mode; it takes effect at the next OnEnable or ApplyOptionValues.
    /// </summary>
    public void SetDesiredMode(GlobalGameplayManager.GameMode desiredMode)
    {
        this.desiredMode = desiredMode;
    }

    public void Update()
    {
        timeSinceEnabbled += Time.unscaledDeltaTime;
        if(timeSinceEnabbled >= minimumTimeBeforeClose)
        {
            // Checks every Rewired player. The first matching press schedules the close, and break
            // keeps other players from scheduling it again in the same frame.
            foreach (Player p in ReInput.players.AllPlayers)
            {

                if (OpenFromCharacterChoose)
                {
                    if (!OnlineWindowUI.IsWindowActive())
                    {
                        // Cancel, Select or Validate all close the menu here; the values are not
                        // applied explicitly on this path.
                        if (p.GetButtonDown("MenuCancel") || p.GetButtonDown("Select") || p.GetButtonDown("MenuValidate"))
                        {
                            // Delays the close by twice this frame's unscaled delta, about 0.033 s
                            // at 60 fps.
                            this.RunAfter(() => pvpMenu.DesactivatePvpOptionMenu(true), Time.unscaledDeltaTime * 2f);
                            MasterAudio.FireCustomEventOnMasterAudio(GlobalGameParam.singleton.menu_validateMediumSoundEvent);
                            break;
                        }
                    }
                }
                else
                {
                    if (!OnlineWindowUI.IsWindowActive() && p.GetButtonDown("MenuValidate"))
                    {
                        // Applies the values, opens player choose, and then closes this menu after
                        // the short delay.
                        ApplyOptionValues();
                        pvpMenu.Activate_PVP_PlayerChoose();
                        this.RunAfter(() => pvpMenu.DesactivatePvpOptionMenu(false), Time.unscaledDeltaTime * 2f);
                        MasterAudio.FireCustomEventOnMasterAudio(GlobalGameParam.singleton.menu_validateMediumSoundEvent);

                        break;
                    }
                    else if (!OnlineWindowUI.IsWindowActive() && p.GetButtonDown("MenuCancel"))
                    {
                        this.RunAfter(() => pvpMenu.DesactivatePvpOptionMenu(false), Time.unscaledDeltaTime * 2f);
                        MasterAudio.FireCustomEventOnMasterAudio(GlobalGameParam.singleton.menu_cancelMediumSoundEvent);

                        break;
                    }
                }
            }
        }

        // No sound plays for the first selection after a null one; the tracker resets whenever the
        // object is inactive.
        if (gameObject.activeSelf)
        {
            if (lastSelectedButton != EventSystem.current.currentSelectedGameObject)
            {
                if (lastSelectedButton != null)
                {
                    MasterAudio.FireCustomEventOnMasterAudio(GlobalGameParam.singleton.menu_switchLightSoundEvent);
                }

                lastSelectedButton = EventSystem.current.currentSelectedGameObject;
            }
        }
        else
        {
            lastSelectedButton = null;
        }
    }

    /// <summary>
    /// Same routing as the validate and cancel input in Update, but ApplyOptionValues is not called
    /// and no sound is played.
    /// </summary>
    public void ConfirmButtonDown()
    {
        if (OpenFromCharacterChoose)
        {
            this.RunAfter(() => pvpMenu.DesactivatePvpOptionMenu(true), Time.unscaledDeltaTime * 2f);
        }

        else
        {
            pvpMenu.Activate_PVP_PlayerChoose();
            this.RunAfter(() => pvpMenu.DesactivatePvpOptionMenu(false), Time.unscaledDeltaTime * 2f);
        }
    }

    public void BackButtonDown()
    {
        if (OpenFromCharacterChoose)
        {
            this.RunAfter(() => pvpMenu.DesactivatePvpOptionMenu(true), Time.unscaledDeltaTime * 2f);
        }
        else
        {
            this.RunAfter(() => pvpMenu.DesactivatePvpOptionMenu(false), Time.unscaledDeltaTime * 2f);
        }
    }

    /// <summary>
    /// The index must be valid for valueDescriptionInfo. A sprite takes priority over useButton,
    /// and with neither set, both the image and the button are hidden.
    /// </summary>
    public void SelectValueChooser(int index)
    {
        valueDescriptionLocalize.Term = valueDescriptionInfo[index].valueDescriptionTerm;
        // Forces a layout pass after the term changes so that the width settings below apply to
        // the new text.
        Canvas.ForceUpdateCanvases();

        if (valueDescriptionInfo[index].valueSprite)
        {
            valueImage.sprite = valueDescriptionInfo[index].valueSprite;
            valueImage.gameObject.SetActive(true);
            valueButton.SetActive(false);
        }
        else
        {
            if (valueDescriptionInfo[index].useButton)
            {
                valueImage.gameObject.SetActive(false);
                valueButton.SetActive(true);
            }
            else
            {
                valueImage.gameObject.SetActive(false);
                valueButton.SetActive(false);
            }
        }

        // Exact comparison: only -1 clears the override, and any other negative value is passed
        // through unchanged.
        if(valueDescriptionInfo[index].overridePreferedWidth == -1)
        {
            valueDescriptionLayout.preferredWidth = -1;
        }
        else
        {
            valueDescriptionLayout.preferredWidth = valueDescriptionInfo[index].overridePreferedWidth;
        }

        Canvas.ForceUpdateCanvases();
        this.RunAfterOneFrame(() => Canvas.ForceUpdateCanvases());
    }
}

/*
 * Runs a menu of fields that any Rewired player can navigate, with each field's reactions held as
 * Button click events wired in the inspector. Moving on the chosen axis past 0.5 invokes the
 * current field's unselect event, steps currentIndex with wraparound and invokes the new field's
 * select event. Further moves are then held off for changeFieldCD seconds. A press of any listed
 * menu or gameplay button invokes the global validation event, then the current field's validate
 * event. OnEnable invokes every unselect event and returns to field 0, whose select event
 * FirstOnSelect invokes after a 0.25 s unscaled delay.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Rewired;
using DarkTonic.MasterAudio;
using UnityEngine.Events;

public class GenericMenuCustomButton : MonoBehaviour {
    public MenuFieldData[] menuFieldData;
    public NavigationType navigationType;
    public float changeFieldCD = 0.15f;
    /// <summary>
    /// Invoked on every validation press, before the selected field's own validate event.
    /// </summary>
    public Button.ButtonClickedEvent toActivateOnAnyValidation;
 

    /// <summary>
    /// Kept in 0..Length-1 by the wraparound in Update.
    /// </summary>
    int currentIndex;

    float currentCD = 0f;

    private void OnEnable() {
        //reset unselect objects
        foreach (MenuFieldData menuField in menuFieldData)
        {
            // Resets each field to its unselected look on every enable; null fields and null
            // events are skipped.
            if (menuField != null && menuField.toActivateOnUnselect != null)
            {
                ActivateThis(menuField.toActivateOnUnselect);

            }
        }

        // Back to the first field; its select event waits for FirstOnSelect.
        currentIndex = 0; ;
        needFirstSelect = true;
        timeBeforeFirstSelect = 0.25f;
    }


    bool needFirstSelect;
    float timeBeforeFirstSelect;
    /// <summary>
    /// Waits out timeBeforeFirstSelect in unscaled time, then invokes the select event of the field
    /// at currentIndex once; needFirstSelect stays false until OnEnable sets it again.
    /// </summary>
    public void FirstOnSelect()
    {
        if (needFirstSelect)
        {
            if (timeBeforeFirstSelect > 0)
            {
                timeBeforeFirstSelect -= Time.unscaledDeltaTime;
            }
            else
            {
                needFirstSelect = false;
                if (menuFieldData != null && menuFieldData.Length > 0)
                {
                    ActivateThis(menuFieldData[currentIndex].toActivateOnSelect);
                }
            }
        }
    }

    /// <summary>
    /// Player order matters: the first player in AllPlayers to move or press is the one that acts
    /// this frame.
    /// </summary>
    private void Update()
    {
        if (ReInput.players != null && ReInput.players.AllPlayers != null)
        {
            for (int i = 0; i < ReInput.players.AllPlayers.Count; i++)
            {
                Rewired.Player player = ReInput.players.AllPlayers[i];
                // The cooldown is shared by all players and only one move happens per cooldown; it
                // shrinks once per frame, while the first player is checked.
                if (currentCD <= 0)
                {
                    switch (navigationType)
                    {
                        //Select left and right
                        case NavigationType.Horizontal:
                            if (player.GetAxis("Move Horizontal") > 0.5f)
                            {
                                // Unselect goes to the old field before the index moves.
                                ActivateThis(menuFieldData[currentIndex].toActivateOnUnselect);
                                // With 4 fields, index 3 becomes (3+1)%4 = 0.
                                currentIndex = (currentIndex + 1) % menuFieldData.Length;
                                // The positive cooldown makes later players in this same frame
                                // skip navigation.
                                currentCD = changeFieldCD;
                                ActivateThis(menuFieldData[currentIndex].toActivateOnSelect);
                            }
                            else if (player.GetAxis("Move Horizontal") < -0.5f)
                            {
                                ActivateThis(menuFieldData[currentIndex].toActivateOnUnselect);
                                // Going back from 0 gives -1, which is corrected to Length-1.
                                currentIndex--;
                                if (currentIndex < 0)
                                {
                                    currentIndex = menuFieldData.Length - 1;
                                }
                                currentCD = changeFieldCD;
                                ActivateThis(menuFieldData[currentIndex].toActivateOnSelect);
                            }
                            break;


                        //select up and down
                        case NavigationType.Vertical:
                            // Vertical mode mirrors the horizontal one on the "Move Vertical"
                            // axis.
                            if (player.GetAxis("Move Vertical") > 0.5f)
                            {
                                ActivateThis(menuFieldData[currentIndex].toActivateOnUnselect);
                                currentIndex = (currentIndex + 1) % menuFieldData.Length;
                                currentCD = changeFieldCD;
                                ActivateThis(menuFieldData[currentIndex].toActivateOnSelect);
                            }
                            else if (player.GetAxis("Move Vertical") < -0.5f)
                            {
                                ActivateThis(menuFieldData[currentIndex].toActivateOnUnselect);
                                currentIndex--;
                                if (currentIndex < 0)
                                {
                                    currentIndex = menuFieldData.Length - 1;
                                }
                                currentCD = changeFieldCD;
                                ActivateThis(menuFieldData[currentIndex].toActivateOnSelect);
                            }
                            break;
                    }
                }
                else if (i == 0)
                {
                    currentCD -= Time.unscaledDeltaTime;
                }
                // Any of these twelve buttons counts as validation, gameplay buttons included, and
                // GetButtonDown reports only the frame of the press.
                if (player.GetButtonDown("MenuValidate") || player.GetButtonDown("MenuCancel") || player.GetButtonDown("Jump") || player.GetButtonDown("Attack") || player.GetButtonDown("Grab") || player.GetButtonDown("Special Attack") || player.GetButtonDown("Heavy Attack") || player.GetButtonDown("Start") || player.GetButtonDown("PowerUp") || player.GetButtonDown("Select") || player.GetButtonDown("Change Player") || player.GetButtonDown("Change Player Left"))
                {
                    toActivateOnAnyValidation.Invoke();
                    ActivateThis(menuFieldData[currentIndex].toActivateOnValidate);
                    // Leaves the loop, so simultaneous presses by several players validate once
                    // per frame.
                    break;
                }
            }
        }

        // Called every frame after input handling; it does nothing once the first select has
        // fired.
        FirstOnSelect();

    }

    /// <summary>
    /// Invoke calls the event's inspector-set listeners and any listeners added at runtime.
    /// </summary>
    public void ActivateThis(Button.ButtonClickedEvent toActivate)
    {
        toActivate.Invoke();
    }

    public enum NavigationType
    {
        Horizontal,
        Vertical
    }

    [Serializable]
    public class MenuFieldData
    {
        public string Name;
        public Button.ButtonClickedEvent toActivateOnSelect;
        public Button.ButtonClickedEvent toActivateOnUnselect;
        public Button.ButtonClickedEvent toActivateOnValidate;
    }
}

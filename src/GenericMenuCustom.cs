/*
 * Drives a menu made of fields for every Rewired player, polling all players each frame. A move on
 * the chosen axis past 0.5 fires the current field's unselect set, steps the index with wraparound
 * and fires the new field's select set. It then blocks further moves for changeFieldCD seconds of
 * unscaled time. A press of any listed menu or gameplay button by any player fires the global
 * activate and deactivate sets, then the current field's validate set. OnEnable puts every field
 * in its unselected state and returns to index 0, and FirstOnSelect selects that field 0.25 s
 * later.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Rewired;
using DarkTonic.MasterAudio;

public class GenericMenuCustom : MonoBehaviour {
    /// <summary>
    /// Ordered fields: the array index is the navigation order, and currentIndex points into it.
    /// </summary>
    public MenuFieldData[] menuFieldData;
    public NavigationType navigationType;
    /// <summary>
    /// Seconds of unscaled time required between two field changes; with the default 0.15, holding
    /// the stick steps roughly six or seven fields per second.
    /// </summary>
    public float changeFieldCD = 0.15f;
    public Activable[] toActivateOnAnyValidation;
    /// <summary>
    /// Deactivated, not activated, on any validation press, right after toActivateOnAnyValidation
    /// has been activated.
    /// </summary>
    public Activable[] DeactivateOnAnyValidation;

    /// <summary>
    /// Index of the selected field, kept in 0..Length-1 by the wraparound in Update.
    /// </summary>
    int currentIndex;

    /// <summary>
    /// Shared navigation cooldown; zero or below means a move may be taken this frame.
    /// </summary>
    float currentCD = 0f;

    private void OnEnable() {
        //reset unselect objects
        foreach (MenuFieldData menuField in menuFieldData)
		{
            // Every field gets its unselected look, so nothing stays highlighted from the last
            // time the menu was open; null entries and null sets are skipped.
            if (menuField != null && menuField.toActivateOnUnselect != null)
            {
                ActivateThis(menuField.toActivateOnUnselect);

            }
        }

        // Selection restarts at the first field, but its select set fires only after the 0.25 s
        // delay counted down in FirstOnSelect.
        currentIndex = 0; ;
        needFirstSelect = true;
        timeBeforeFirstSelect = 0.25f;
    }


    bool needFirstSelect;
    float timeBeforeFirstSelect;
    /// <summary>
    /// Counts the delay down in unscaled time, so it also finishes while Time.timeScale is 0. On
    /// the first frame the delay is used up, it fires the select set of whatever field currentIndex
    /// holds, which is 0 unless the player moved during the delay. needFirstSelect then keeps it
    /// from firing again until the next OnEnable.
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
    /// Players are checked in list order, so the first player in AllPlayers to move or press takes
    /// the move or the press for this frame.
    /// </summary>
    private void Update()
    {
        if (ReInput.players != null && ReInput.players.AllPlayers != null)
        {
            for (int i = 0; i < ReInput.players.AllPlayers.Count; i++)
            {
                Rewired.Player player = ReInput.players.AllPlayers[i];
                if (currentCD <= 0)
                {
                    switch (navigationType)
                    {
                        //Select left and right
                        case NavigationType.Horizontal:
                            if (player.GetAxis("Move Horizontal") > 0.5f)
                            {
                                // The old field's unselect set must fire before the index changes,
                                // otherwise it would hit the new field.
                                ActivateThis(menuFieldData[currentIndex].toActivateOnUnselect);
                                // Forward step wraps: with 3 fields, index 2 becomes (2+1)%3 = 0.
                                currentIndex = (currentIndex + 1) % menuFieldData.Length;
                                // Setting the cooldown here also stops later players in this same
                                // frame from moving, since their check now sees a positive value.
                                currentCD = changeFieldCD;
                                ActivateThis(menuFieldData[currentIndex].toActivateOnSelect);
                            }
                            else if (player.GetAxis("Move Horizontal") < -0.5f)
                            {
                                ActivateThis(menuFieldData[currentIndex].toActivateOnUnselect);
                                // Backward step: index 0 becomes -1 and is wrapped to Length-1,
                                // which is 2 for 3 fields.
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
                            // Same stepping as the horizontal case, on the vertical axis; a
                            // positive value moves to the next index.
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
                    // Subtracted once per frame, on the first player's pass, whatever the number
                    // of players.
                    currentCD -= Time.unscaledDeltaTime;
                }
                // GetButtonDown is true only on the frame the button goes down, so holding a
                // button validates once.
                if (player.GetButtonDown("MenuValidate") || player.GetButtonDown("MenuCancel") || player.GetButtonDown("Jump") || player.GetButtonDown("Attack") || player.GetButtonDown("Grab") || player.GetButtonDown("Special Attack") || player.GetButtonDown("Heavy Attack") || player.GetButtonDown("Start") || player.GetButtonDown("PowerUp") || player.GetButtonDown("Select") || player.GetButtonDown("Change Player") || player.GetButtonDown("Change Player Left"))
                {
                    // The global sets run before the field's own validate set.
                    foreach (Activable activable in toActivateOnAnyValidation)
                    {
                        activable.Activate();
                    }
                    foreach (Activable activable in DeactivateOnAnyValidation)
                    {
                        activable.Deactivate();
                    }
                    ActivateThis(menuFieldData[currentIndex].toActivateOnValidate);
                    // Leaves the player loop, so several players pressing together validate only
                    // once per frame; players after this one are not checked for navigation this
                    // frame either.
                    break;
                }
            }
        }

        // Runs after input handling, so a move made during the delay changes which field the first
        // select fires on.
        FirstOnSelect();

    }

    /// <summary>
    /// Calls Activate on each element in array order; it expects a non-null array.
    /// </summary>
    public void ActivateThis(Activable[] toActivate)
    {
        foreach (Activable activable in toActivate)
        {
            activable.Activate();
        }
    }

    /// <summary>
    /// Chooses which Rewired axis drives navigation, "Move Horizontal" or "Move Vertical"; in both,
    /// positive means next and negative means previous.
    /// </summary>
    public enum NavigationType
    {
        Horizontal,
        Vertical
    }

    /// <summary>
    /// Serializable so Unity stores the field list and shows it in the inspector; each field holds
    /// the sets fired on select, unselect and validate.
    /// </summary>
    [Serializable]
    public class MenuFieldData
    {
        public string Name;
        public Activable[] toActivateOnSelect;
        public Activable[] toActivateOnUnselect;
        public Activable[] toActivateOnValidate;
    }
}

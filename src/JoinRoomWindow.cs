/*
 * Provides a window for typing a room ID digit by digit. NumberButtonPressed appends a
 * non-negative digit, and a negative argument deletes the last character. In Update, any Rewired
 * player's "Attack" button also deletes a character, and "MenuCancel" hides the window and calls
 * levelChooseCmp.CloseJoinRoom. Like the friends window, it fades in and ignores input for 0.3 s.
 * Its text is emptied on disable.
 */
using System;
using System.Collections.Generic;
using static GlobalParam;
using Magic.Helpers;
using Rewired.UI;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Rewired;

public class JoinRoomWindow : MonoBehaviour
{
    public Text roomIdText;
    public Text roomIdPlaceholder;

    private bool menuEnable;

    public PvP_LevelChoose levelChooseCmp { get; set; }

    public void Update()
    {
        if(!menuEnable) {
            return;
        }

        for(int i=0; i<ReInput.players.AllPlayers.Count; i++)
        {
            Player p = ReInput.players.AllPlayers[i];
            if(p.GetButtonDown("MenuCancel")) {
                gameObject.SetActive(false);
                levelChooseCmp.CloseJoinRoom();
                break;
            }
            // Pressing "Attack" acts as backspace and does not close the window.
            if(p.GetButtonDown("Attack")) {
                if(roomIdText.text.Length > 0) {
                    roomIdText.text = roomIdText.text.Trim().Remove(roomIdText.text.Length - 1);
                }
            }
        }
    }

    public void OnEnable()
    {
        CanvasGroup c = gameObject.GetComponent<CanvasGroup>();
        c.alpha = 0;
        MagicAnimation.CrossFadeAlphaCanvasGroup(this, c, 1, 0.2f, true);
        MagicUtility.RunAfter(this, () => {
            menuEnable = true;
        }, 0.3f, true);
    }

    public void NumberButtonPressed(int number)
    {
        // For example, text "12" with number 3 becomes "123", and number -1 on "123" gives "12".
        if(number >= 0) {
            roomIdText.text += number;
        } else if(roomIdText.text.Length > 0) {
            roomIdText.text = roomIdText.text.Trim().Remove(roomIdText.text.Length - 1);
        }
        // The placeholder colour depends on whether any text has been entered.
        if(roomIdText.text.Length > 0) {
            roomIdPlaceholder.color = new Color(0, 0, 0, 0);
        } else {
            roomIdPlaceholder.color = new Color(0.4f, 0.4f, 0.4f, 0);
        }
    }

    public void OnDisable()
    {
        roomIdText.text = string.Empty;
    }
}

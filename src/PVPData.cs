using UnityEngine;
using UnityEngine.UI;
using System;
using TMPro;

[Serializable]
public class PVPData
{
    /// <summary>
    /// Option menu regarding pvp
    /// </summary>
    public PvpOptions pvpOptions;
    /// <summary>
    /// What is shown on the top of adventures community mgt in the main menu
    /// </summary>
    public Destination nextMapDestination { get; set; }
    /// <summary>
    /// Screen shown at the end of an online match
    /// </summary>
    public GameObject pvp_EndOfGameOnline;
    /// <summary>
    /// Screen shown at the end of a match
    /// </summary>
    public GameObject pvp_EndOfGame;
    /// <summary>
    /// Item used to pick a pvp map.
    /// </summary>
    public PvP_LevelChoose pvp_LevelChoose;
    /// <summary>
    /// Element used to pick a pvp character.
    /// </summary>
    public PvP_PlayerChooser pvp_PlayerChooser;
    /// <summary>
    /// What is shown on the top of the pvp endResults panel
    /// </summary>
    public TextMeshProUGUI pvp_WinnerName;
    /// <summary>
    /// true if the timer is located in the UI
    /// </summary>
    public bool pvpTimerInUI = false;
    /// <summary>
    /// Location for the countdown in local
    /// </summary>
    public Text pvp_Timer;
}

/*
 * Lets one player pick a team with the horizontal axis in the PvP chooser. Init spawns one
 * selector, records the player, then ChangeTeam reports the team to the chooser and moves and
 * tints the selector under that team's label. InitColors tints each label with its team colour.
 * Update, unless the option menu is open, steps left or right with wrap-around once the cooldown
 * has run out.
 */
using UnityEngine;
using UnityEngine.UI;
using Rewired;

public class PvP_PlayerChooser_TeamChoose : MonoBehaviour
{

    #region Public Variables

    public GameObject selector;

    public Text[] allTexts;

    private Player player;

    private int myPlayerIndex;

    #endregion

    #region Private and Hidden Variables

    public float changeCD = 0.15f;

    int selectedIndex;

    private float currentCD = 0;

    private Transform spawnedSelector;
    private Image spawnedSelectorImage;

    private PvP_PlayerChooser playerChooser;

    public void Init(int playerIndex, Player player, int currentTeam, PvP_PlayerChooser myplayerChooser)
    {
        // The selector is instantiated once per Init and then only reparented by ChangeTeam.
        spawnedSelector = Instantiate(selector).transform;
        spawnedSelectorImage = spawnedSelector.GetComponent<Image>();
        this.player = player;
        myPlayerIndex = playerIndex;
        selectedIndex = -1;
        ChangeTeam(currentTeam);
        InitColors();
        currentCD = 0;
        playerChooser = myplayerChooser;
    }

    public void InitColors()
    {
        for(int i = 0; i < allTexts.Length; i++)
        {
            allTexts[i].color = (SingletonMagic<GlobalGameplayManager>.singleton.pvpBehavior).GetColorOfTeam(i);
        }
    }

    /// <summary>
    /// The chooser's ChangeTeam result is not checked, so the selector always moves to newTeam.
    /// Parenting without keeping world position, then zeroing position and resetting scale, centres
    /// it on the label.
    /// </summary>
    public void ChangeTeam(int newTeam)
    {
        (PlayerUI.GetPlayerUI().pvpData).pvp_PlayerChooser.ChangeTeam(myPlayerIndex, newTeam);
        selectedIndex = newTeam;
        spawnedSelector.SetParent(allTexts[newTeam].transform, false);
        spawnedSelector.localPosition = Vector3.zero;
        spawnedSelector.localScale = Vector3.one;
        spawnedSelectorImage.color = (SingletonMagic<GlobalGameplayManager>.singleton.pvpBehavior).GetColorOfTeam(newTeam);
    }

    public void TryChangeTeamRight()
    {
        int currentTest = selectedIndex;
        // Wraps past the last label to team 0; with 2 labels and team 1 selected, the next team is
        // 0.
        if (currentTest + 1 >= allTexts.Length)
        {
            currentTest = 0;
        }
        else
        {
            currentTest += 1;
        }
        ChangeTeam(currentTest);
        currentCD = changeCD;
    }

    public void TryChangeTeamLeft()
    {
        int currentTest = selectedIndex;
        // Wraps below team 0 to the last label.
        if (currentTest - 1 < 0)
        {
            currentTest = allTexts.Length - 1;
        }
        else
        {
            currentTest -= 1;
        }
        ChangeTeam(currentTest);
        currentCD = changeCD;
    }

    private void Update()
    {
        if (playerChooser.pvpMenu.IsPvpOptionMenuActive())
        {
            return;
        }

        if (currentCD <= 0)
        {
            if (player.GetAxis("Move Horizontal") > 0.5f)
            {
                TryChangeTeamRight();
            }
            else if (player.GetAxis("Move Horizontal") < -0.5f)
            {
                TryChangeTeamLeft();
            }
        }
        else
        {
            // Unscaled time keeps the cooldown running while the time scale is zero.
            currentCD -= Time.unscaledDeltaTime;
        }
    }

    #endregion
}

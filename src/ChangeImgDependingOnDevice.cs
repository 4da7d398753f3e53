/*
 * Shows the glyph for one input action on a SpriteRenderer and/or a UI Image. It chooses which
 * Rewired player's bindings to read, and it can hide the glyph when that player's last active
 * device doesn't match the configured display type. Start builds the text labels and draws once;
 * Update then repeats the player selection and redraw every frame until OnlyOnce stops it after a
 * change. When a player has no glyph for the action, DisplayGlyphForPlayer walks on through the
 * active hardware slots, using currentDisplayHardwareID as a cursor.
 */
using System;
using VelveTec;
using Rewired;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Magic.Helpers;
using TMPro;
using UnityEngine.Scripting;
using Spine.Unity;
using System.Linq;
using UnityEngine.Networking;
using Event = UnityEngine.Event;
using Random = UnityEngine.Random;

public class ChangeImgDependingOnDevice : MonoBehaviour
{
    /// <summary>
    /// Which last-used device type lets the glyph show; Both shows it regardless.
    /// </summary>
    public enum DisplayType
    {
        Both,
        Keyboard,
        Joystick
    }

    [ActionIdProperty(typeof(RewiredActions))]
    public int actionNeeded;

    public SpriteRenderer spriteRenderer;

    public Image image;

    public Text text;

    public TextMesh textMesh;
    
    public InputVisual.GlyphEntry.GlyphType glyphType;

    public bool isAxis;

    public bool OnlyOnce;

    public DisplayType controllerDisplayType;

    public bool hideMissingSprite;

    [Header("Player ID")]
    public int playerId;
    public bool lookForPlayersUIid;
    public int playerUIid;
    public bool useFirstLocalPlayerID;
    public bool useRespawnIndex;

    /// <summary>
    /// Both start at -1. Update resets them each frame, the player id to playerId and the hardware
    /// cursor to 0.
    /// </summary>
    private int currentPlayerID = -1;
    private int currentDisplayHardwareID = -1;

    private InputVisual.GlyphInfo glyph = new InputVisual.GlyphInfo();

    private bool done;

    private float initialImageHeight;

    public void Start()
    {
        // An assigned text is kept; a label is only created when none was set.
        if (this.text == null && this.image)
        {
            if (PlayerUI.GetPlayerUI().inputTextUI)
            {
                GameObject txt_img = Instantiate(PlayerUI.GetPlayerUI().inputTextUI, image.transform);
                txt_img.transform.localPosition = Vector3.zero;
                this.text = txt_img.GetComponent<Text>();
                MagicUtility.RunAfter(SingletonMagic<InputVisual>.singleton, () =>
                { text.transform.localPosition = Vector3.zero; }, Time.deltaTime * 2f, true);
            }
            initialImageHeight = image.rectTransform.sizeDelta.y;
        }
        if (this.textMesh == null && this.spriteRenderer && PlayerUI.GetPlayerUI().inputText)
        {
            GameObject txt = Instantiate(PlayerUI.GetPlayerUI().inputText, spriteRenderer.transform);
            txt.transform.localPosition = Vector3.zero;
            this.textMesh = txt.GetComponent<TextMesh>();
        }

        Player player = null;
        // Player lookup is only tried once the hardware controller array has a first entry;
        // otherwise the first Rewired player is used.
        if (PlayerNetSpawner.hardwareController != null && PlayerNetSpawner.hardwareController.Length > 0
            && PlayerNetSpawner.hardwareController[0] != null)
        {
            player = GetDesiredPlayer(player);
        }
        if (player == null)
        {
            player = ReInput.players.Players.FirstOrDefault();
        }
        DisplayGlyphForPlayer(player);
    }

    /// <summary>
    /// Returns the incoming player unchanged when nothing matches, so callers pass null and fall
    /// back themselves.
    /// </summary>
    private Player GetDesiredPlayer(Player p)
    {
        if (lookForPlayersUIid)
        {
            if (SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyPvpSpawning())
            {
                for (int i = 0; i < ReInput.players.Players.Count; i++)
                {
                    if (ReInput.players.Players[i].id == playerUIid)
                    {
                        p = ReInput.players.Players[i];
                        break;
                    }
                }
            }
            else
            {
                for (int i = 0; i < PlayerNetSpawner.ActiveHardwareCount; i++)
                {
                    // With useRespawnIndex, the slot's respawn choice is compared, falling back to
                    // firstChooseIndex when that choice is -1; otherwise the slot's prefab index
                    // is compared.
                    int searchID = useRespawnIndex ?
                        (PlayerNetSpawner.ActiveHardwareController[i].respawnInfo.choosePlayerIndex != -1 ?
                        PlayerNetSpawner.ActiveHardwareController[i].respawnInfo.choosePlayerIndex :
                        PlayerNetSpawner.ActiveHardwareController[i].firstChooseIndex) :
                        PlayerNetSpawner.ActiveHardwareController[i].playerprefabIndex;
                    // The outer loop does not stop on a match, so a later matching slot replaces
                    // an earlier one.
                    if (searchID == playerUIid)
                    {
                        for (int j = 0; j < ReInput.players.Players.Count; j++)
                        {
                            if (ReInput.players.Players[j].id == PlayerNetSpawner.ActiveHardwareController[i].index)
                            {
                                p = ReInput.players.Players[j];
                                break;
                            }
                        }
                    }
                }
            }
        }
        else
        {
            currentPlayerID = GetRealPlayerID();
            for (int j = 0; j < ReInput.players.Players.Count; j++)
            {
                if (ReInput.players.Players[j].id == currentPlayerID)
                {
                    p = ReInput.players.Players[j];
                    break;
                }
            }
        }
        return p;
    }

    /// <summary>
    /// Advances the hardware cursor by one slot and returns the Rewired player with that slot's
    /// index. It returns null once the cursor passes the last active slot or when no player has
    /// that id.
    /// </summary>
    private Player GetNextPlayer()
    {
        currentPlayerID = GetNextActivePlayerID();
        if(currentPlayerID == -1)
        {
            return null;
        }
        for (int i = 0; i < ReInput.players.Players.Count; i++)
        {
            if (ReInput.players.Players[i].id == currentPlayerID)
            {
                return ReInput.players.Players[i];
            }
        }
        return null;
    }

    private int GetNextActivePlayerID()
    {
        // Example: with three active slots and the cursor at 0 (as Update leaves it), successive
        // calls return the indexes of slots 1 and 2, then -1. From Start the cursor is -1, so slot
        // 0 comes first.
        if(PlayerNetSpawner.ActiveHardwareCount > currentDisplayHardwareID + 1)
        {
            currentDisplayHardwareID++;
            return PlayerNetSpawner.ActiveHardwareController[currentDisplayHardwareID].index;
        }
        return -1;
    }

    private bool NeedToDisplayGlyph(Player p)
    {
        switch (controllerDisplayType)
        {
            case DisplayType.Both:
                return true;
            case DisplayType.Keyboard:
                // Mouse counts as keyboard for display purposes.
                var localInputType = InputVisual.GetLastActiveControllerType(p);
                return localInputType == ControllerType.Keyboard || localInputType == ControllerType.Mouse;
            case DisplayType.Joystick:
                return InputVisual.GetLastActiveControllerType(p) == ControllerType.Joystick;
        }
        return true;
    }

    /// <summary>
    /// When any hardware slot is active, the result is slot 0's index: if it differs from
    /// currentPlayerID it is returned, and if it is equal, currentPlayerID holds the same value.
    /// With no active slots it returns currentPlayerID, which Update set to playerId. Online with
    /// useFirstLocalPlayerID, the first local client's slot wins instead.
    /// </summary>
    private int GetRealPlayerID()
    {
        if (useFirstLocalPlayerID && PlayerNetSpawner.isOnline)
        {
            for(int i = 0; i < PlayerNetSpawner.ActiveHardwareCount; i++)
            {
                if (PlayerNetSpawner.ActiveHardwareController[i].isLocalClient)
                {
                    return PlayerNetSpawner.ActiveHardwareController[i].index;
                }
            }
        }
        if(PlayerNetSpawner.ActiveHardwareCount > 0 && PlayerNetSpawner.ActiveHardwareController[0].index != currentPlayerID)
        {
            return PlayerNetSpawner.ActiveHardwareController[0].index;
        }
        return currentPlayerID;
    }

    private void Update()
    {
        // Once something has been drawn, OnlyOnce freezes the display.
        if (done && OnlyOnce)
            return;

        if (!this.spriteRenderer && !this.image)
            return;

        // Rewired must be initialised before players can be queried.
        if (!ReInput.isReady || ReInput.players == null)
            return;

        currentPlayerID = playerId;
        currentDisplayHardwareID = 0;
        Player player = null;

        player = GetDesiredPlayer(player);
        if (player == null)
        {
            player = ReInput.players.Players.FirstOrDefault();
        }
        DisplayGlyphForPlayer(player);
    }

    private void DisplayGlyphForPlayer(Player p)
    {
        if (p == null)
        {
            return;
        }

        // This lookup passes false, Joystick and Positive, where ChangeImgDependingOnAction passes
        // its own fields.
        InputVisual.GetGlyph(glyph, p, actionNeeded, isAxis, glyphType, false, 
            ControllerType.Joystick, Pole.Positive);
        if (glyph.img == SingletonMagic<InputVisual>.singleton.missingSprite)
        {
            // Retries with the next hardware slot only for fixed-id lookup, not in the online
            // first-local mode, and only with more than one active slot. The recursion ends when
            // GetNextPlayer returns null.
            if (!lookForPlayersUIid)
            {
                if (!(useFirstLocalPlayerID && PlayerNetSpawner.isOnline))
                {
                    if (PlayerNetSpawner.ActiveHardwareCount > 1)
                    {
                        p = GetNextPlayer();
                        if (p != null)
                        {
                            DisplayGlyphForPlayer(p);
                            return;
                        }
                    }
                }
            }
            // Without hideMissingSprite, the missing sprite itself is shown.
            if (hideMissingSprite)
            {
                if (spriteRenderer)
                {
                    spriteRenderer.enabled = false;
                }
                if (image)
                {
                    image.enabled = false;
                }
            }
            else
            {
                // Redraws only when the renderer is disabled or shows another sprite, so unchanged
                // frames skip the resize; done is set only when a redraw happened.
                if (spriteRenderer &&
                    (!spriteRenderer.enabled || spriteRenderer.sprite != glyph.img))
                {
                    InputVisual.ChangeSpriteAndSize(glyph, spriteRenderer, textMesh);
                    done = true;
                }

                if (image &&
                    (!image.enabled || image.sprite != glyph.img || (text != null && text.text != glyph.txt)))
                {
                    InputVisual.ChangeImageSpriteAndSize(glyph, image, text, initialImageHeight);
                    done = true;
                }
            }
        }
        else if (!NeedToDisplayGlyph(p))
        {
            if (spriteRenderer)
            {
                spriteRenderer.enabled = false;
            }
            if (image)
            {
                image.enabled = false;
            }
        }
        else
        {
            if (spriteRenderer &&
                (!spriteRenderer.enabled || spriteRenderer.sprite != glyph.img))
            {
                InputVisual.ChangeSpriteAndSize(glyph, spriteRenderer, textMesh);
                done = true;
            }

            if (image &&
                (!image.enabled || image.sprite != glyph.img || (text != null && text.text != glyph.txt)))
            {
                InputVisual.ChangeImageSpriteAndSize(glyph, image, text, initialImageHeight);
                done = true;
            }
        }
    }
}

/*
 * Resolves which Rewired player an action's glyph should show for, then puts that glyph sprite and
 * its label on a UI Image. Start creates the label under the image and records the image height
 * before a single Refresh. Refresh first selects the player (by fixed id, by UI slot or through
 * the hardware slot mapping) and then asks InputVisual for the glyph.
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

public class ChangeImgDependingOnAction : MonoBehaviour
{
    [ActionIdProperty(typeof(RewiredActions))]
    public int actionNeeded;

    public Player InputPlayer { get; set; }

    public Image image;

    public Text text;

    public TextMesh textMesh;

    public InputVisual.GlyphEntry.GlyphType glyphType;

    public bool isAxis;

    public Pole axisContribution;

    public bool OnlyOnce;

    public ControllerType controllerType;

    public bool hideMissingSprite;

    [Header("Player ID")]
    public int playerId;
    public bool lookForPlayersUIid;
    public int playerUIid;

    private InputVisual.GlyphInfo glyph = new InputVisual.GlyphInfo();

    private bool done;

    private float initialImageHeight;

    void Start()
    {
        if (this.image)
        {
            if (PlayerUI.GetPlayerUI().inputTextUI)
            {
                // The label prefab is parented to the image, and its rect offsets are zeroed so it
                // covers the image's anchor area.
                GameObject txt_img = Instantiate(PlayerUI.GetPlayerUI().inputTextUI, image.transform);
                txt_img.transform.localPosition = Vector3.zero;
                this.text = txt_img.GetComponent<Text>();
                text.rectTransform.offsetMin = Vector2.zero;
                text.rectTransform.offsetMax = Vector2.zero;
            }
            // Captured before Refresh resizes the image, so later resizes start from the authored
            // height.
            initialImageHeight = image.rectTransform.sizeDelta.y;
        }
        Refresh();
    }

    void Update()
    {
    }

    public void Refresh()
    {
        InputPlayer = null;
        if (lookForPlayersUIid)
        {
            // In PvP spawning, the UI slot number is used directly as the Rewired player id.
            // Otherwise it is matched against each active hardware slot's prefab index, and that
            // slot's index is taken as the player id.
            if (SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyPvpSpawning())
            {
                InputPlayer = ReInput.players.AllPlayers.Where(player => player.id == playerUIid).FirstOrDefault();
            }
            else
            {
                for(int i = 0; i < PlayerNetSpawner.ActiveHardwareCount; i++)
                {
                    if(PlayerNetSpawner.ActiveHardwareController[i].playerprefabIndex == playerUIid)
                    {
                        // The lambda reads the slot through this copy; the break keeps only the
                        // first matching slot.
                        int iLocal = i;
                        InputPlayer = ReInput.players.AllPlayers.Where(player => player.id == PlayerNetSpawner.ActiveHardwareController[iLocal].index)
                            .FirstOrDefault();
                        break;
                    }
                }
            }
        }
        else
        {
            InputPlayer = ReInput.players.AllPlayers.Where(player => player.id == playerId).FirstOrDefault();
        }
        if (InputPlayer == null)
        {
            // Fallback when no player matched: the first player whose id is not 9999999.
            InputPlayer = ReInput.players.AllPlayers.Where(player => player.id != 9999999).FirstOrDefault();
        }

        InputVisual.GetGlyph(glyph, InputPlayer, actionNeeded, isAxis,
            glyphType, true, controllerType, axisContribution);
        // A missing-sprite result leaves the image untouched unless hideMissingSprite is set.
        if (glyph.img == SingletonMagic<InputVisual>.singleton.missingSprite)
        {
            if (hideMissingSprite)
            {
                image.enabled = false;
                image.sprite = null;
            }
        }
        else if (image)
        {
            InputVisual.ChangeImageSpriteAndSize(glyph, image, text, initialImageHeight);
            done = true;
            // Schedules, on the InputVisual singleton, a reset of the label's local position after
            // ten times the current frame's deltaTime.
            MagicUtility.RunAfter(SingletonMagic<InputVisual>.singleton, () =>
            { if (text) text.transform.localPosition = Vector3.zero; }, Time.deltaTime * 10f, true);
        }
    }
}

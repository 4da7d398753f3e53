/*
 * Serializable settings for one on-screen hint: a localized message term, up to two Rewired action
 * glyphs with a separator between them, an optional still sprite or Spine animation with its
 * placement, an optional prefab, and size values. The class only holds data and has no behaviour
 * of its own.
 */
using UnityEngine;
using Magic.Helpers;
using Rewired;
using Rewired.Data.Mapping;
using Rewired.Integration.UnityUI;
using Rewired.UI.ControlMapper;
using Spine;
using Spine.Unity;
using TMPro;
using UnityEngine.UI;

[System.Serializable]
public partial class Hint
{
    public enum HintImageType
    {
        None,
        Image,
        AnimatedImage,
    }

    public enum HintImagePosition
    {
        Center,
        Right
    }

    public enum HintSeparator
    {
        None,
        Plus,
        Slash
    }

    public string Name;

    /// <summary>
    /// Holds an I2 localization term key, not the displayed text itself.
    /// </summary>
    [I2Term]
    public string localizedMessageToShow;

    /// <summary>
    /// Stores a Rewired action id chosen from the RewiredActions list, not an action name.
    /// </summary>
    [ActionIdProperty(typeof(RewiredActions))]
    public int actionToShow;

    public InputVisual.GlyphEntry.GlyphType glyphType;

    [Space]
    public bool applyIcon2;

    [ActionIdProperty(typeof(RewiredActions))]
    public int actionToShow2;
    public InputVisual.GlyphEntry.GlyphType glyphType2;
    public HintSeparator actionSeparatorType;

    [Space]
    [Header("Addiotional Image")]
    public HintImageType imageType;
    public HintImagePosition imagePosition;

    [Space]
    [Header("Image")]
    public Sprite imageSprite;

    [Space]
    [Header("Animated Image")]
    public SkeletonDataAsset skeletonDataAsset;
    public string startingAnimation;

    [Space]
    [Header("Prefab")]
    public GameObject prefab;

    [Header("Input")]
    [Space]
    public bool displayInput = true;

    /// <summary>
    /// Plain floats with no unit or range enforced here; the defaults are 20, 70 and 1.
    /// </summary>
    public float imageSeparatorSize = 20.0f;
    public float spriteSize = 70.0f;
    public float animScale = 1.0f;
}

/*
 * Shows one artwork page in a scroll viewer from its ScrollInfo. SetImage sets the sprite and
 * uniform scale, reveals the artwork when unlocked, moves the page horizontally to its offset and
 * passes the localized level name to the unlock text as MAP_NAME. UpdateScale repeats only the
 * scale and unlock steps.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class ScrollArtworkPageUI : MonoBehaviour {

    #region Public Variables

    public RectTransform rectTransform;

    public Image background;

    public Image unlockImage;

    public Image artworkImage;

    public LocalizationParamsManager unlockLocalizeParamManager;

    #endregion
    #region Hidden

    public void SetImage(ScrollViewerUI.ScrollInfo scrollInfo, bool unlock, float offset)
    {
        artworkImage.sprite = scrollInfo.scrollImage;
        artworkImage.transform.localScale = new Vector3(scrollInfo.scale, scrollInfo.scale, scrollInfo.scale);
        // A false unlock changes no visibility, so the lock and artwork keep their current state.
        if (unlock)
        {
            if (unlockImage)
            {
                unlockImage.gameObject.SetActive(false);
            }
            artworkImage.gameObject.SetActive(true);
        }
        string levelTermName = string.Empty;
        LocalizationManager.TryGetTermTranslation(scrollInfo.levelName, out levelTermName);
        // Only x changes; the page keeps its vertical position.
        rectTransform.localPosition = new Vector2(offset, rectTransform.localPosition.y);
        if (unlockLocalizeParamManager)
        {
            unlockLocalizeParamManager.SetParameterValue("MAP_NAME", levelTermName);
        }
    }

    /// <summary>
    /// Leaves position and the unlock text unchanged; like SetImage, a false unlock changes no
    /// visibility.
    /// </summary>
    public void UpdateScale(ScrollViewerUI.ScrollInfo scrollInfo, bool unlock)
    {
        artworkImage.transform.localScale = new Vector3(scrollInfo.scale, scrollInfo.scale, scrollInfo.scale);
        if (unlock)
        {
            if (unlockImage)
            {
                unlockImage.gameObject.SetActive(false);
            }
            artworkImage.gameObject.SetActive(true);
        }
    }

#endregion
}

/*
 * Holds the UI references for one player's row on the PvP results screen; its only logic shows an
 * online rank change as a score text and a coloured arrow.
 */
using UnityEngine;
using UnityEngine.UI;

public class PvP_PlayerStatUI : MonoBehaviour {

    #region Public Variables

    public Image background;
    public Image backgroundImageColor;
    public Text playerNameText;
    public Outline playerNameOutline;
    public Text killsText;
    public Text deathText;

    public Image RankImage;
    public Sprite winnerSprite;
    public Sprite looserSprite;

    public CanvasGroup canvasGroup;

    public Color backgroundWinColor = Color.green;
    public Color backgroundLooseColor = Color.red;
    public float backgroundOffset = 75f;

    #region Online

    [Header("Online")]
    public GameObject onlineScore;
    public Image rankUp;
    public Text onlineScoreText;
    public Image readyIcon;
    public Color onlineWinColor = Color.green;
    public Color onlineLooseColor = Color.red;

    #endregion

    #endregion
    #region Hidden

    /// <summary>
    /// A win tints the arrow with the win colour and rotates it 180 degrees about z; a loss uses
    /// the lose colour with no rotation.
    /// </summary>
    public void UpdateOnlineRank(string newScore, bool win)
    {
        onlineScoreText.text = newScore;
        if (win)
        {
            rankUp.color = onlineWinColor;
            rankUp.rectTransform.rotation = Quaternion.Euler(0, 0, 180);
        }
        else
        {
            rankUp.color = onlineLooseColor;
            rankUp.rectTransform.rotation = Quaternion.Euler(0, 0, 0);
        }
    }

    #endregion
}

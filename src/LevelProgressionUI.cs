using Magic.Helpers;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds the objects that show coin, scroll and rank completion for one level.
/// </summary>
public class LevelProgressionUI : MonoBehaviour
{
    // coins UI
    public GameObject coinsCompleteInfo;


    // scroll UI
    public GameObject scrollCompleteInfo;

    // rank UI
    public GameObject rankEmptyInfo;
    public Image rankCompleteInfo;
}

/*
 * Holds one public UI Text reference, serialized so the inspector can assign it.
 */
using UnityEngine;
using UnityEngine.UI;

public class LobbyCountdownPanel : MonoBehaviour
{
    public Text UIText;
}

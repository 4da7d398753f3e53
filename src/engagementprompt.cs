/*
 * Keeps its Button disabled at Start. On the first Update after Start, it enables the button,
 * makes it interactable and selects it once, recording this in EngagementDone.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Magic.Helpers;
using Facepunch.Steamworks;

public class EngagementPrompt : MonoBehaviour {
    Button button;

    bool engagementDone;

    public bool EngagementDone {get { return engagementDone; }}

    void Update()  {
        if (engagementDone) return;

        if(button != null) {
            button.enabled = true;
            button.interactable = true;
            button.Select();
            engagementDone = true;
        }
    }

    public void SetAnyButtonMenu() {}
    private void DisplayUWPAccountPicker() {}

    void OnEnable() {}

    void OnDisable() {}

    // Use this for initialization
    void Start() {
        button = GetComponent<Button>();
        button.enabled = false;
        button.interactable = false;
        engagementDone = false;
    }
    
    /// <summary>
    /// Acts only after engagement. It disables the button again so the next Update re-enables and
    /// reselects it, and logs the reset at error level.
    /// </summary>
    public void ResetEngagementPrompt() {
        if (engagementDone) {
            button = GetComponent<Button>();
            button.enabled = false;
            button.interactable = false;
            engagementDone = false;
            MagicDebug.DebugLogError("reset engagement prompt : " + engagementDone);
        }
    }
}

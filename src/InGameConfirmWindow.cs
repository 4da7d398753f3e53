/*
 * Modal yes/no window. InstantiateConfirmWindow creates it from a prefab, Init fills its texts
 * from localization terms and sets the background alpha, and the caller assigns ConfirmAction and
 * CancelAction. After 0.15 s of unscaled time, Update polls every Rewired player for MenuValidate
 * or MenuCancel while no online window is active. Either answer, from input or from a UI button
 * calling the public handlers, runs the matching action, destroys the window and fires a menu
 * sound.
 */
using DarkTonic.MasterAudio;
using Magic.Helpers;
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using I2.Loc;
using System;

public class InGameConfirmWindow : MonoBehaviour
{
    public Image background;
    public Text titleText;
    public Text descriptionText;
    public Text confirmButton;
    public Text cancelButton;
    /// <summary>
    /// Unscaled seconds since the window started updating, compared with TIME_READY.
    /// </summary>
    float timeSinceStart = 0f;
    const float TIME_READY = 0.15f;
    
    LocalizationParamsManager descriptionLockParamMng;

    /// <summary>
    /// Both actions are invoked without a null check, so they must be set before the window can be
    /// answered.
    /// </summary>
    public System.Action ConfirmAction { get; set; }
    public System.Action CancelAction { get; set; }

    /// <summary>
    /// Looked up on first use, so SetDescriptionLockParameterValue works right after instantiation,
    /// before Start has run.
    /// </summary>
    LocalizationParamsManager DescriptionLockParamMng
    {
        get
        {
            if (descriptionLockParamMng == null && descriptionText != null)
            {
                descriptionLockParamMng = descriptionText.gameObject.GetComponent<LocalizationParamsManager>();
            }
            return descriptionLockParamMng;
        }
    }

    private void Start()
    {
        if (descriptionLockParamMng == null && descriptionText != null)
        {
            descriptionLockParamMng = descriptionText.gameObject.GetComponent<LocalizationParamsManager>();
        }
    }

    /// <summary>
    /// A null confirm or cancel term keeps the prefab's text; an empty description term clears the
    /// text and disables its Localize so it stays empty.
    /// </summary>
    public void Init(string titleTerm, string descriptionTerm, string confirmTerm=null,string cancelTerm =null,int backgroundAlpha = 200)
    {
        Localize titleLoc = titleText != null ? titleText.gameObject.GetComponent<Localize>() : null;
        Localize descriptionLoc = descriptionText != null ? descriptionText.gameObject.GetComponent<Localize>() : null;
        Localize confirmLoc = confirmButton != null ? confirmButton.gameObject.GetComponent<Localize>() : null;
        Localize cancelLoc = cancelButton != null ? cancelButton.gameObject.GetComponent<Localize>() : null;

        if (titleLoc != null)
        {
            titleLoc.SetTerm(titleTerm);
        }

        if (descriptionLoc != null)
        {
            if(descriptionTerm == string.Empty)
            {
                descriptionText.text = string.Empty;
                descriptionLoc.enabled = false;
            }
            else
			{
                descriptionLoc.enabled = true;
                descriptionLoc.SetTerm(descriptionTerm);
			}
        }

        if(confirmLoc!= null && confirmTerm != null)
        {
            confirmLoc.SetTerm(confirmTerm);
        }

        if (cancelLoc != null && cancelTerm != null)
        {
            cancelLoc.SetTerm(cancelTerm);
        }

        if (background != null)
        {
            Color newColor = background.color;
            // Alpha is given on a 0–255 scale, so the default 200 becomes 200/255, about 0.78.
            newColor.a = backgroundAlpha / 255f;
            background.color = newColor;
        }


    }


    private void Update()
    {
        timeSinceStart +=Time.unscaledDeltaTime;
        // Input during the first 0.15 s is ignored, so a press landing in the frames around the
        // window's opening does not answer it at once.
        if (timeSinceStart < TIME_READY)
        {
            return;
		}
        if (ReInput.players != null && ReInput.players.AllPlayers != null)
        {
            for (int i = 0; i < ReInput.players.AllPlayers.Count; i++)
            {
                // Validate is checked before cancel for each player, and the first player with
                // either press decides; the break keeps it to one answer per frame.
                if (ReInput.players.AllPlayers[i].GetButtonDown("MenuValidate")&& !OnlineWindowUI.IsWindowActive())
                {
                    ConfirmButtonDown();
                    break;
                }
                else if (ReInput.players.AllPlayers[i].GetButtonDown("MenuCancel") && !OnlineWindowUI.IsWindowActive())
                {
                    CancelButtonDown();
                    break;
                }
            }
        }
    }

    public void ConfirmButtonDown()
    {
        // The action runs before the window is destroyed.
        ConfirmAction();
        DestroyWindow();
        MasterAudio.FireCustomEventOnMasterAudio(GlobalGameParam.singleton.menu_validateMediumSoundEvent);
    }
    public void CancelButtonDown()
    {
        CancelAction();
        DestroyWindow();
        MasterAudio.FireCustomEventOnMasterAudio(GlobalGameParam.singleton.menu_cancelMediumSoundEvent);
    }

    void DestroyWindow()
    {
        MagicGameObject.Destroy(gameObject);
    }

    public void SetDescriptionLockParameterValue(string paramName,string paramValue)
    {
        // Unity's bool conversion fails for a missing or destroyed component, and the call then
        // does nothing.
        if (DescriptionLockParamMng)
        {
            DescriptionLockParamMng.SetParameterValue(paramName, paramValue,true);
        }
    }

    /// <summary>
    /// Returns null when the prefab's root has no InGameConfirmWindow.
    /// </summary>
    public static InGameConfirmWindow InstantiateConfirmWindow(GameObject prefab,Transform parent)
    {
        GameObject confirmWindowGO = Instantiate(prefab, parent);
        return confirmWindowGO.GetComponent<InGameConfirmWindow>();
    }
}

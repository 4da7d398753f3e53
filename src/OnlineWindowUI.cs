/*
 * Singleton modal message window with three layouts: text only, a single OK button, or Yes and No
 * buttons, each button with a callback stored when the window is shown. Each show and hide first
 * stops any fade still running. Shows fade the text and background to full alpha over 0.5 s, and
 * HideMessage fades them to zero. The text is a localization term with an optional parameter.
 * While the window is active, Update keeps focus on the visible buttons so controller navigation
 * cannot leave it.
 */
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class OnlineWindowUI : SingletonNoEdit<OnlineWindowUI>
{
	[Header("Links")]
	public GameObject onlineWindow;

	public Image background;

	public Text text;

	public Localize localizeText;

	public LocalizationParamsManager localizeTextParam;

	public GameObject yesButton;

	public GameObject noButton;

	public GameObject okButton;

	/// <summary>
	/// Each show of the matching layout replaces its callback, and hiding does not clear it, so a
	/// press runs whatever was stored last.
	/// </summary>
	private System.Action yesPressed;

	private System.Action noPressed;

	private System.Action okPressed;

	/// <summary>
	/// These handles let a new show or hide stop a fade still in progress, so two fades never drive
	/// the same alpha.
	/// </summary>
	private Coroutine showBackground;

	private Coroutine showText;

	public void Update()
	{
		if (SingletonNoEdit<OnlineWindowUI>.singleton.onlineWindow.activeSelf)
		{
			// Focus is forced back to a visible OK button whenever something else, or nothing, is
			// selected.
			if (EventSystem.current.currentSelectedGameObject != SingletonNoEdit<OnlineWindowUI>.singleton.okButton && okButton.activeSelf)
			{
				EventSystem.current.SetSelectedGameObject(null);
				EventSystem.current.SetSelectedGameObject(SingletonNoEdit<OnlineWindowUI>.singleton.okButton);
			}
			// Either Yes or No may hold focus; any other selection snaps back to Yes.
			if (EventSystem.current.currentSelectedGameObject != SingletonNoEdit<OnlineWindowUI>.singleton.yesButton && EventSystem.current.currentSelectedGameObject != SingletonNoEdit<OnlineWindowUI>.singleton.noButton && yesButton.activeSelf)
			{
				EventSystem.current.SetSelectedGameObject(null);
				EventSystem.current.SetSelectedGameObject(SingletonNoEdit<OnlineWindowUI>.singleton.yesButton);
			}
		}
	}

	/// <summary>
	/// Text-only layout: no buttons are shown, so the calling code must close the window with
	/// HideMessage or HideMessageInstant.
	/// </summary>
	public static void ShowMessageWindow(string term, string paramName = "", string paramValue = "")
	{
		StopAllRoutines();
		SingletonNoEdit<OnlineWindowUI>.singleton.okButton.SetActive(false);
		SingletonNoEdit<OnlineWindowUI>.singleton.yesButton.SetActive(false);
		SingletonNoEdit<OnlineWindowUI>.singleton.noButton.SetActive(false);
		ShowWindow(term, paramName, paramValue);
	}

	public static void ShowMessageWindow(string term, System.Action delegateOkPressed, string paramName = "", string paramValue = "")
	{
		StopAllRoutines();
		SingletonNoEdit<OnlineWindowUI>.singleton.okButton.SetActive(true);
		SingletonNoEdit<OnlineWindowUI>.singleton.okPressed = delegateOkPressed;
		SingletonNoEdit<OnlineWindowUI>.singleton.yesButton.SetActive(false);
		SingletonNoEdit<OnlineWindowUI>.singleton.noButton.SetActive(false);
		ShowWindow(term, paramName, paramValue);
		// Clearing first makes the OK selection take effect even if it was already selected.
		EventSystem.current.SetSelectedGameObject(null);
		EventSystem.current.SetSelectedGameObject(SingletonNoEdit<OnlineWindowUI>.singleton.okButton);
	}

	public static void ShowMessageWindow(string term, System.Action delegateYesPressed, System.Action delegateNoPressed, string paramName = "", string paramValue = "")
	{
		StopAllRoutines();
		SingletonNoEdit<OnlineWindowUI>.singleton.okButton.SetActive(false);
		SingletonNoEdit<OnlineWindowUI>.singleton.yesButton.SetActive(true);
		SingletonNoEdit<OnlineWindowUI>.singleton.noButton.SetActive(true);
		SingletonNoEdit<OnlineWindowUI>.singleton.yesPressed = delegateYesPressed;
		SingletonNoEdit<OnlineWindowUI>.singleton.noPressed = delegateNoPressed;
		ShowWindow(term, paramName, paramValue);
		EventSystem.current.SetSelectedGameObject(null);
		EventSystem.current.SetSelectedGameObject(SingletonNoEdit<OnlineWindowUI>.singleton.yesButton);
	}

	/// <summary>
	/// Only the term changes: no fade runs, OnLocalize is not called as it is in ShowWindow, and a
	/// parameter set earlier stays.
	/// </summary>
	public static void ChangeWindowText(string term)
	{
		SingletonNoEdit<OnlineWindowUI>.singleton.localizeText.Term = term;
	}

	private static void ShowWindow(string term, string paramName = "", string paramValue = "")
	{
		if (SingletonNoEdit<OnlineWindowUI>.singleton.text)
		{
			SingletonNoEdit<OnlineWindowUI>.singleton.localizeText.Term = term;
			// Refreshes the text for the new term right away.
			SingletonNoEdit<OnlineWindowUI>.singleton.localizeText.OnLocalize();
			// The fade starts from the current alpha, so a window shown while half faded out
			// continues from where it was.
			SingletonNoEdit<OnlineWindowUI>.singleton.showText = SingletonNoEdit<OnlineWindowUI>.singleton.StartCoroutine(Magic.Helpers.MagicAnimation.FadeAlpha(SingletonNoEdit<OnlineWindowUI>.singleton.text, SingletonNoEdit<OnlineWindowUI>.singleton.text.color.a, 1f, 0.5f, null, true));
		}
		if (SingletonNoEdit<OnlineWindowUI>.singleton.background)
		{
			SingletonNoEdit<OnlineWindowUI>.singleton.showBackground = SingletonNoEdit<OnlineWindowUI>.singleton.StartCoroutine(Magic.Helpers.MagicAnimation.FadeAlpha(new List<Image> { SingletonNoEdit<OnlineWindowUI>.singleton.background }, SingletonNoEdit<OnlineWindowUI>.singleton.background.color.a, 1f, 0.5f, null, null, true));
		}
		// The parameter is set only when both name and value are non-empty; otherwise a parameter
		// from an earlier show is left in place.
		if (paramName != string.Empty && paramValue != string.Empty)
		{
			SingletonNoEdit<OnlineWindowUI>.singleton.localizeTextParam.SetParameterValue(paramName, paramValue);
		}
		SingletonNoEdit<OnlineWindowUI>.singleton.onlineWindow.SetActive(true);
	}

	public static bool IsWindowActive()
	{
		return SingletonNoEdit<OnlineWindowUI>.singleton.onlineWindow.activeSelf;
	}

	private static void StopAllRoutines()
	{
		if (SingletonNoEdit<OnlineWindowUI>.singleton.showBackground != null)
		{
			SingletonNoEdit<OnlineWindowUI>.singleton.StopCoroutine(SingletonNoEdit<OnlineWindowUI>.singleton.showBackground);
		}
		if (SingletonNoEdit<OnlineWindowUI>.singleton.showText != null)
		{
			SingletonNoEdit<OnlineWindowUI>.singleton.StopCoroutine(SingletonNoEdit<OnlineWindowUI>.singleton.showText);
		}
	}

	public static void HideMessage()
	{
		StopAllRoutines();
		SingletonNoEdit<OnlineWindowUI>.singleton.yesButton.SetActive(false);
		SingletonNoEdit<OnlineWindowUI>.singleton.noButton.SetActive(false);
		SingletonNoEdit<OnlineWindowUI>.singleton.okButton.SetActive(false);
		if (SingletonNoEdit<OnlineWindowUI>.singleton.text)
		{
			SingletonNoEdit<OnlineWindowUI>.singleton.showText = SingletonNoEdit<OnlineWindowUI>.singleton.StartCoroutine(Magic.Helpers.MagicAnimation.FadeAlpha(SingletonNoEdit<OnlineWindowUI>.singleton.text, SingletonNoEdit<OnlineWindowUI>.singleton.text.color.a, 0f, 0.5f, null, true));
		}
		if (SingletonNoEdit<OnlineWindowUI>.singleton.background)
		{
			// Unlike the show path, this fade is given the window object as well.
			SingletonNoEdit<OnlineWindowUI>.singleton.showBackground = SingletonNoEdit<OnlineWindowUI>.singleton.StartCoroutine(Magic.Helpers.MagicAnimation.FadeAlpha(new List<Image> { SingletonNoEdit<OnlineWindowUI>.singleton.background }, SingletonNoEdit<OnlineWindowUI>.singleton.background.color.a, 0f, 0.5f, SingletonNoEdit<OnlineWindowUI>.singleton.onlineWindow, null, true));
		}
	}

	public static void HideMessageInstant()
	{
		StopAllRoutines();
		// When onlineWindow is unset, only the fades are stopped.
		if (SingletonNoEdit<OnlineWindowUI>.singleton.onlineWindow != null)
		{
			SingletonNoEdit<OnlineWindowUI>.singleton.onlineWindow.SetActive(false);
		}
	}

	public void OkButtonPressed()
	{
		// The window is hidden before the callback runs. A callback that shows a new message
		// therefore stops these hide fades and is not hidden afterward.
		HideMessage();
		okPressed();
	}

	public void YesButtonPressed()
	{
		HideMessage();
		// Same hide-then-callback order as OK.
		yesPressed();
	}

	public void NoButtonPressed()
	{
		HideMessage();
		// Same hide-then-callback order as OK.
		noPressed();
	}
}

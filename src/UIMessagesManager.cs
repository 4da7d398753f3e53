/*
 * Shows one on-screen message at a time through a static API on the singleton: text that is
 * optionally translated, an optional icon chosen by type and platform, and a canvas-group fade-in.
 * Each show first cancels the pending hide timer and any running fade. It then increments
 * messageIndex and returns that value as a ticket. HideMessage fades out only if that ticket still
 * matches the latest message, so a caller holding an old ticket cannot hide a newer message. The
 * timed overload schedules this hide through WaitAndHide.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Linq;
using I2.Loc;

public class UIMessagesManager : SingletonNoEdit<UIMessagesManager>
{
	#region VARS

	[Header("Links")]
	public GameObject uiMessageHandler;
	public Image background;
	public Text text;
	public Image infoIcon;
	public InfoIcon[] infoIconLink;
	public CanvasGroup canvasGroup;

	/// <summary>
	/// Counts shows, and the value after the increment identifies the message currently on screen.
	/// </summary>
	int messageIndex;
	private Coroutine showBackground;
	private Coroutine showText;
	private Coroutine showMessage;
	private Coroutine waitBeforeHiding;

	[Header("Translate")]
	public string i2CatName = "UIMessages";

	public enum InfoIconType
	{
		None,
		Warning,
		Error,
		Good,
		PadGood,
		PadError
	}

	[Serializable]
	public class InfoIcon
	{
		public InfoIconType iconType;
		public Sprite iconSprite;
		public Sprite iconSpritePS4;
		public Sprite iconSpriteXboxOne;
		public Sprite iconSpriteSwitch;
	}

	#endregion

	public static int StartShowingMessage(string message, float duration, bool translateBefore = true, InfoIconType iconType = InfoIconType.None)
	{
		int shownIndex = StartShowingMessage(message,translateBefore,iconType);

		// Stored after the show so that the next show or hide stops this timer. The wait uses real
		// time, so it still runs when timeScale is zero.
		singleton.waitBeforeHiding =
			singleton.StartCoroutine(WaitAndHide(duration, shownIndex));

		return shownIndex;
	}

	public static int StartShowingMessage(string message, bool translateBefore = true, InfoIconType iconType = InfoIconType.None)
	{
		StopAllRoutines();

		if (translateBefore == true)
		{
			//Ecrire message avec ce path : '[I2Cat]/message'
			string strNotFound = "No message found";
			string translatedString = strNotFound;

			// Terms are looked up as category/key. For example, with the default category a
			// message "Saved" becomes the term "UIMessages/Saved". On a miss the text becomes the
			// fallback string rather than the raw key.
			if (LocalizationManager.TryGetTermTranslation(singleton.i2CatName + "/" + message, out translatedString))
			{
				message = translatedString;
			}
			else
			{
				message = strNotFound;
			}
			
		}

		if (singleton.text)
		{
			singleton.text.text = message;
		}

		if (singleton.infoIcon)
		{
			if (iconType == InfoIconType.None)
			{
				singleton.infoIcon.gameObject.SetActive(false);
			}
			else
			{
				// Only the first entry with a matching type is used, and a missing entry or one
				// without a base sprite hides the icon.
				InfoIcon icon =	singleton.infoIconLink.FirstOrDefault(t => t.iconType == iconType);

				if (icon != null && icon.iconSprite != null)
				{
					singleton.infoIcon.gameObject.SetActive(true);
					singleton.infoIcon.sprite = GetApplicationCorrectSprite(icon);
				}
				else
				{
					singleton.infoIcon.gameObject.SetActive(false);
				}

			}
		}

		if (singleton.canvasGroup)
		{
			// Alpha is forced to 0 first, so each message fades in from invisible even if a
			// previous fade was interrupted.
			singleton.canvasGroup.alpha = 0;
			singleton.showMessage =
					Magic.Helpers.MagicAnimation.CrossFadeAlphaCanvasGroup(singleton, singleton.canvasGroup, 1, 0.5f);
		}

		if (singleton.uiMessageHandler)
		{
			singleton.uiMessageHandler.SetActive(true);
		}

		singleton.messageIndex++;
		return singleton.messageIndex;
	}

	#region INTERNAL

	/// <summary>
	/// Returns the console-specific sprite for the running platform when one is assigned, and the
	/// base sprite otherwise.
	/// </summary>
	private static Sprite GetApplicationCorrectSprite(InfoIcon info )
	{
		switch (Application.platform)
		{
			case RuntimePlatform.XboxOne:

				return info.iconSpriteXboxOne != null ? info.iconSpriteXboxOne : info.iconSprite;

			case RuntimePlatform.PS4:

				return info.iconSpritePS4 != null ? info.iconSpritePS4 : info.iconSprite;

			case RuntimePlatform.Switch:

				return info.iconSpriteSwitch != null ? info.iconSpriteSwitch : info.iconSprite;
			default:
				return info.iconSprite;

		}

}

	public override void Awake()
	{
		base.Awake();

		if (uiMessageHandler)
		{
			// When a handler is linked, its CanvasGroup replaces whatever was assigned in the
			// inspector.
			canvasGroup = uiMessageHandler.GetComponent<CanvasGroup>();
		}
	}

	private static void StopAllRoutines()
	{
		if (singleton.waitBeforeHiding != null)
		{
			singleton.StopCoroutine(singleton.waitBeforeHiding);
		}

		if (singleton.showMessage != null)
		{
			singleton.StopCoroutine(singleton.showMessage);
		}
	}

	public static IEnumerator WaitAndHide(float time, int index)
	{
		yield return new WaitForSecondsRealtime(time);
		HideMessage(index);
	}

	/// <summary>
	/// Only fades the group to 0 and leaves the handler active. HideMessageInstant instead
	/// deactivates the handler without fading.
	/// </summary>
	public static void HideMessage(int messageIndex)
	{
		if (singleton.messageIndex == messageIndex)
		{
			StopAllRoutines();

			if (singleton.canvasGroup)
			{
				singleton.showMessage =
					Magic.Helpers.MagicAnimation.CrossFadeAlphaCanvasGroup(singleton, singleton.canvasGroup, 0, 0.5f);
			}
		}
	}

	public static void HideMessageInstant()
	{
		StopAllRoutines();

		if (singleton.uiMessageHandler != null)
			singleton.uiMessageHandler.SetActive(false);
	}

	#endregion
}

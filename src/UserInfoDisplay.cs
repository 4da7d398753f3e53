/*
 * Shows the platform user's nickname and avatar. It first displays a connecting status until the
 * platform manager exists and reports a successful start, then fills in the user info and sets
 * platformInitDone.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UserInfoDisplay : MonoBehaviour
{
	public Text text;
	public Image image;

	public bool platformInitDone;

	private IEnumerator Start()
	{
		yield return StartCoroutine(WaitUserLog());
	}

	private IEnumerator WaitUserLog()
	{
		if (text != null)
			text.text = "Connecting...";

		if (image != null)
			image.enabled = false;

		while (SingletonNoEdit<PlatformManager>.singleton == null || PlatformManager.Current == null || !PlatformManager.Current.IsStartOK())
			yield return null;

		if (text != null)
			text.text = "Connected";

		GetUserInfo();
		platformInitDone = true;
	}

	void Update()
	{
		// Refreshes whenever the nickname differs from the displayed text, which also picks up
		// changes after startup.
		if(PlatformManager.Current != null && PlatformManager.Current.PlayerNickname != text.text)
		{
			GetUserInfo();
		}
	}

	public void GetUserInfo()
	{
		if(text != null)
		{
			text.text = PlatformManager.Current.PlayerNickname;
		}

		if (image != null)
		{
			// The avatar is fetched only for a real nickname and a started platform; otherwise the
			// image is hidden.
			if (text.text != "UNDEFINED_USER" && PlatformManager.Current.IsStartOK())
			{
				Texture2D texture = PlatformManager.Current.GetAvatar(PlatformManager.Current.PlayerId);

				if (texture != null)
				{
					Magic.Helpers.MagicDebug.DebugLogError("Set user avatar");
					image.enabled = true;
					// The sprite covers the whole texture with its pivot at the bottom-left
					// corner. A null avatar leaves the image as it was.
					Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
					image.sprite = sprite;
				}
			}
			else
			{
				Magic.Helpers.MagicDebug.DebugLogError("Set image.enabled false");
				image.enabled = false;
			}
		}
	}
}

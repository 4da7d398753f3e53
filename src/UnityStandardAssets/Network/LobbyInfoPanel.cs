/*
 * Shows a message with one button: earlier button listeners are cleared, the optional callback is
 * added, and a listener hiding the panel is always added after it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UnityStandardAssets.Network
{
	public class LobbyInfoPanel : MonoBehaviour {
		
		public Text infoText;
		public Text buttonText;

		public Button singleButton;

		public void Display (string info, string buttonInfo, UnityEngine.Events.UnityAction buttonClbk) 
		{
			infoText.text = info;
			buttonText.text = buttonInfo;

			singleButton.onClick.RemoveAllListeners();
			if (buttonClbk != null)
			{
				singleButton.onClick.AddListener(buttonClbk);
			}
			singleButton.onClick.AddListener( () => { gameObject.SetActive(false); });
			gameObject.SetActive(true);
		}
	}
}

using UnityEngine;
using UnityEngine.UI;

namespace UnityStandardAssets.Network
{
	public class LobbyTopPanel : MonoBehaviour {

		public bool isInGame;
		
		// Use this for initialization
		void Start () 
		{
			panelImage = GetComponent<Image>();
		}

		// Toggle our status panel top panel with escape key (like Unity scene & game window).
		void Update()
		{
			// Escape is ignored outside a game, so the lobby top panel stays as it is.
			if (isInGame == false)
			{
				return;
			}
			
			if ( Input.GetKeyDown( KeyCode.Escape ) )
			{
				ToggleVisibility( !isDisplayed );
			}
		}
		
		// Method to switch visibility of the panel.
		public void ToggleVisibility( bool visible )
		{
			isDisplayed = visible;
			
			// Only direct children are toggled; the panel's own GameObject stays active so Update
			// keeps reading Escape while hidden.
			foreach ( Transform t in transform )
			{
				t.gameObject.SetActive(isDisplayed);
			}
			
			if (panelImage != null)
			{
				panelImage.enabled = isDisplayed;		// need background panel if in game!
			}
		}

		/// <summary>
		/// Starts true so the first Escape press hides the panel.
		/// </summary>
		protected bool isDisplayed = true;
		protected Image panelImage;
	}
}

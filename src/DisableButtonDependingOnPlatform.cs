/*
 * On enable and on start, finds the entries whose platform matches the running one and takes their
 * buttons out of use. Depending on stillDisplay, the buttons are either greyed out as
 * non-interactable or deactivated. Explicit navigation around each removed button is relinked so
 * that up and down skip it, and the entry's buttonToSelect, if set, receives selection.
 */
using UnityEngine;
using UnityEngine.UI;

public class DisableButtonDependingOnPlatform : MonoBehaviour {

	[System.Serializable]
	public struct DisableOnPlaform {
		public RuntimePlatform platform;
		public Button[] buttonToDisable;
        public Button buttonToSelect;
	}
	public DisableOnPlaform[] disableOnThisPlatform;
	public Color disableButtonTextColor;

	public bool stillDisplay = true;

	public void OnEnable()
	{
		UpdateButtons();
	}

	// Use this for initialization
	public void Start () {
        UpdateButtons();
	}

    public void UpdateButtons(object param = null)
    {
        for (int i = 0; i < disableOnThisPlatform.Length; i++)
        {
            if (disableOnThisPlatform[i].platform == Application.platform)
            {
                for (int j = 0; j < disableOnThisPlatform[i].buttonToDisable.Length; j++)
                {
                    // With explicit navigation, the button's up and down neighbours are pointed at
                    // each other, so both must be set. Navigation is a struct, so the copies are
                    // edited and then written back.
                    if(disableOnThisPlatform[i].buttonToDisable[j].navigation.mode == Navigation.Mode.Explicit)
                    {
                        Selectable ot = disableOnThisPlatform[i].buttonToDisable[j].navigation.selectOnUp;
                        Navigation otNav = ot.navigation;
                        Selectable oth = disableOnThisPlatform[i].buttonToDisable[j].navigation.selectOnDown;
                        Navigation othNav = oth.navigation;

                        otNav.selectOnDown = oth;
                        othNav.selectOnUp = ot;
                        ot.navigation = otNav;
                        oth.navigation = othNav;
                    }

                    if (stillDisplay)
                    {
                        disableOnThisPlatform[i].buttonToDisable[j].interactable = false;
                        disableOnThisPlatform[i].buttonToDisable[j].gameObject.AddComponent<SkipNonInteractable>();
                        // The recolouring needs a Text somewhere in the button's children.
                        disableOnThisPlatform[i].buttonToDisable[j].GetComponentInChildren<Text>().color = disableButtonTextColor;
                    }
                    else
                    {
                        disableOnThisPlatform[i].buttonToDisable[j].gameObject.SetActive(false);
                    }
                }

                if (disableOnThisPlatform[i].buttonToSelect)
                {
                    disableOnThisPlatform[i].buttonToSelect.Select();
                }
            }
        }
    }
}

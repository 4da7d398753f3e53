/*
 * Reveals a hidden menu button when player 0 long-presses triggerButton, only on the configured
 * platform or under one of the debug overrides. Update acts on the first such press only. In
 * toggle mode the button is made visible, interactable and recoloured. Otherwise, if secretButton
 * is set, the button is moved beside referenceButton and spliced into the vertical navigation
 * chain; for level buttons it also gets a label and a click handler that sets the checkpoint to
 * load.
 */
using Rewired;
using UnityEngine;
using UnityEngine.UI;
using DarkTonic.MasterAudio;

public class SecretMenuCommand : MonoBehaviour
{
    /// <summary>
    /// Once set, Update ignores all further presses for the lifetime of this component.
    /// </summary>
    private bool commandExecuted = false;

    [Header("Setup")]
    public RuntimePlatform platform;
    [ActionIdProperty(typeof(RewiredActions))]
    public int triggerButton;

    [Header("Menu Button")]
    public bool secretButton;
    public Button hiddenButton;

    [Header("Menu Button-activate")]
    public GameModeMenu.MapToLoad bonusMap;
    public Button referenceButton;
    public bool goUnderReference;
    public bool secretButtonIsLevel = false;
    LoadSceneActivable loadSceneAct;
    public GameObject loadSceneComp;

    [Header("Menu Button-toggle")]
    public bool onlyToggle;
    public Color activeColor;

    [Header("Debug")]
    public bool overrideInEditor;
    public bool overrideInWindow;

    void Start()
    {
        // In activate mode the button stays hidden until the command fires; toggle mode leaves its
        // visibility unchanged.
        if (!onlyToggle)
        {
            hiddenButton.gameObject.SetActive(false);
        }

        if (loadSceneComp)
            loadSceneAct = loadSceneComp.GetComponent<LoadSceneActivable>();
    }

    void Update()
    {
        // Goes on if the platform matches, or in the editor with overrideInEditor, or in a Windows
        // player with overrideInWindow.
        if (Application.platform != platform)
        {
            if(!overrideInEditor || !Application.isEditor)
            {
                if(!overrideInWindow || Application.platform != RuntimePlatform.WindowsPlayer) return;
            }
        }

        if (!commandExecuted)
        {
            Player playerCast = ReInput.players.GetPlayer(0);

            if (playerCast.GetButtonLongPressDown(triggerButton))
            {
                commandExecuted = true;

                if (onlyToggle)
                {
                    ToggleButton();
                }
                else
                {
                    if (secretButton)
                    {
                        ActivateButton();
                    }
                }
            }
        }
    }

    private void ToggleButton()
    {
        hiddenButton.gameObject.SetActive(true);
        hiddenButton.interactable = true;

        SkipNonInteractable skip = hiddenButton.gameObject.GetComponent<SkipNonInteractable>();
        if (skip)
        {
            Destroy(skip);
        }

        Text buttonText = hiddenButton.GetComponentInChildren<Text>();
        buttonText.color = activeColor;
    }

    private void ActivateButton()
    {
        hiddenButton.gameObject.SetActive(true);

        // The button is reparented only once. Its sibling index puts it just after
        // referenceButton, or at the reference's index so that it sits before the reference.
        if (!hiddenButton.transform.IsChildOf(transform))
        {
            hiddenButton.transform.SetParent(transform);

            if (goUnderReference)
            {
                hiddenButton.transform.SetSiblingIndex(referenceButton.transform.GetSiblingIndex() + 1);
            }
            else
            {
                hiddenButton.transform.SetSiblingIndex(referenceButton.transform.GetSiblingIndex());
            }
        }

        // Navigation is a struct, so every change is made on a copy and assigned back.
        Navigation tmpNav = referenceButton.navigation;


        // Links ref, hidden and the old down neighbour in order, with up links pointing back; the
        // else branch mirrors this above the reference.
        if (goUnderReference)
        {
            Selectable oldSelectable = tmpNav.selectOnDown;
            tmpNav.selectOnDown = hiddenButton;
            referenceButton.navigation = tmpNav;

            tmpNav = hiddenButton.navigation;
            tmpNav.selectOnDown = oldSelectable;
            tmpNav.selectOnUp = referenceButton;
            hiddenButton.navigation = tmpNav;

            // The old neighbour, if there is one, is pointed back at the hidden button.
            if (oldSelectable)
            {
                tmpNav = oldSelectable.navigation;
                tmpNav.selectOnUp = hiddenButton;
                oldSelectable.navigation = tmpNav;
            }
        }
        else
        {
            Selectable oldSelectable = tmpNav.selectOnUp;
            tmpNav.selectOnUp = hiddenButton;
            referenceButton.navigation = tmpNav;

            tmpNav = hiddenButton.navigation;
            tmpNav.selectOnUp = oldSelectable;
            tmpNav.selectOnDown = referenceButton;
            hiddenButton.navigation = tmpNav;

            if (oldSelectable)
            {
                tmpNav = oldSelectable.navigation;
                tmpNav.selectOnDown = hiddenButton;
                oldSelectable.navigation = tmpNav;
            }

        }

        if (secretButtonIsLevel)
        {
            hiddenButton.GetComponentInChildren<Text>().text = bonusMap.ButtonText;
            // Both text and listener come from bonusMap.
            hiddenButton.onClick.AddListener(OnButtonClicked);
        }
    }

    /// <summary>
    /// Only sets the checkpoint on loadSceneAct, which Start fetched from loadSceneComp.
    /// </summary>
    private void OnButtonClicked()
    {

        loadSceneAct.checkPointToLoad = bonusMap.destination;
    }
}

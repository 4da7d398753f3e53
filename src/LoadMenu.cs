/*
 * Builds a two-level list of load buttons from GlobalParam's checkpoint list. On enable there is
 * one button per scene. Clicking a scene replaces the buttons with one per distinct checkpoint
 * descriptor in that scene, and clicking one of those saves and loads that checkpoint. The buttons
 * under Viewport/Content are pooled: reused, instantiated only when too few exist, and hidden when
 * surplus. showCheckpoints reports which level is showing. Update scrolls the list with the
 * "MenuAxis" input.
 */
using Magic.Helpers;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

public class LoadMenu : MonoBehaviour
{
    #region fields
    public GameObject loadButton;

    private PlayerUI playerUI;
    #endregion

    #region properties

    public bool showCheckpoints { get; private set; }
    private Transform content;
    private ScrollRect scrollRect;

    #endregion

    #region public methods
    public void Awake()
    {
        playerUI = GetComponentInParent<PlayerUI>();
        // The path is relative to this object. content must exist before any buttons are set.
        content = transform.Find("Viewport/Content");
        scrollRect = GetComponentInChildren<ScrollRect>();
    }

    public float joystickScrollSpeed = 0.1f;
    public float joystickScrollDeadzone = 0.5f;
    public void Update()
    {
        float vertical = Input.GetAxisRaw("MenuAxis");
        if(Mathf.Abs(vertical) > joystickScrollDeadzone && scrollRect != null) {
            float currentPos = scrollRect.verticalNormalizedPosition;
            // Speed follows a curve that peaks mid-list. At position 0.5 the intensity is 0,
            // giving 1. At 0 or 1 it is ±1, giving 0, which is raised to the floor of 0.1.
            float intensity = currentPos * 2 - 1;
            intensity = -(intensity * intensity) + 1;
            intensity = Mathf.Max(intensity, 0.1f);
            scrollRect.verticalNormalizedPosition = Mathf.Clamp01(currentPos + Mathf.Sign(vertical) * joystickScrollSpeed * intensity);
        }
    }

    public void OnEnable()
    {
        Destination[] checkpoints = GlobalParam.CheckPointsList.checkPoints.ToArray();

        // With no checkpoints the method returns early, so the buttons and showCheckpoints are
        // left as they were.
        if (checkpoints.Length == 0)
        {
            return;
        }
        Dictionary<string, Destination[]> scenes = checkpoints.GroupBy(cp => cp.scene).ToDictionary(igroup => igroup.Key, igroup => igroup.ToArray());
        SetSceneButtons(scenes);
        if(scrollRect) {
            // 0 is the bottom of a ScrollRect's vertical range.
            scrollRect.verticalNormalizedPosition = 0;
        }
        showCheckpoints = false;
    }
    #endregion

    #region private methods
    private void SetSceneButtons(Dictionary<string, Destination[]> scenes) {
        SetButtons(scenes.Keys.ToArray(), SetCheckpointsButtons, scenes);
    }

    private void SetCheckpointsButtons(Destination[] checkpoints) {
        EventSystem.current.SetSelectedGameObject(null);
        var accessibleCp = checkpoints.OrderByCustom (cp => cp.checkpointID);
        string[] cpNames = accessibleCp.Select(cp => cp.descriptor).Distinct().ToArray();
        // When descriptors repeat, the first checkpoint in the unsorted array is the one that gets
        // loaded.
        var parameters = checkpoints.GroupBy(cp => cp.descriptor).ToDictionary(group => group.Key, group => group.First());
        
        // activate the needed buttons
        SetButtons(cpNames, LoadCheckpoint, parameters);
        // Child 0 is the first active button, because SetButtons fills children from index 0.
        EventSystem.current.SetSelectedGameObject(content.GetChild(0).gameObject);
        showCheckpoints = true;
    }

    private void SetButtons<TParam>(string[] texts, UnityAction<TParam>  onclick, Dictionary<string,TParam> parameters) {

        // All children are hidden first. Then only enough new ones are added to reach
        // texts.Length. For example, 3 children and 5 texts add 2.
        foreach (Transform child in content)
        {
            child.gameObject.SetActive(false);
        }

        // add the needed buttons
        for (int i = content.childCount; i < texts.Length; ++i)
        {
            GameObject go = Instantiate(loadButton, content);
        }

        

        for (int i = 0; i < texts.Length; ++i)
        {
            string text = texts[i];
            var button = content.GetChild(i).GetComponent<Button>();

            // Reused buttons would otherwise keep the previous level's handlers.
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() => PlayerUI.GetPlayerUI().GenericButtonDone());
            // GenericButtonDone runs first, and then the chosen action gets the item mapped to
            // this button's text.
            button.onClick.AddListener(() => onclick(parameters[text]));
            button.GetComponentInChildren<Text>().text = text;
            button.gameObject.SetActive(true);
        }
    }

    private void LoadCheckpoint(Destination cp)
    {
        // The order is: announce the load, save the checkpoint, unpause the UI, then call
        // PlayerNetSpawner.LoadLastCheckPoint.
        EventManager.SendMessage(cp, CustomMessage.StartLoadingNewSceneFromMenu);

        SaveManager.SaveCheckPoint(cp, true);
        playerUI.EffectiveUnPausePlayerUI();
        PlayerNetSpawner.LoadLastCheckPoint();
    }

    #endregion
}

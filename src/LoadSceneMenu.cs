using UnityEngine;
using UnityEngine.SceneManagement;
using Magic.Helpers;

/// <summary>
/// Handle the loading of a new scene, leave the current scene for a new one, Open transition, and back.
/// </summary>
public class LoadSceneMenu : MonoBehaviour
{
    [Header("To Load")]
    public LoadSceneActivable destination;
    [Header("Link")]
    public Activable[] toActivateOnLaunchGame;
    public Activable[] toDesactivateOnLaunchGame;
    public ToggleActivable[] waitForThisBeforeLaunch;

    public bool transitionOnEnable = false;

    private bool inTransition = false;
    private float timeSinceStart = 0;
    private bool beforeLoadDone = false;
    private bool actualLoad = false;

    [Header("Gameplay")]
    /// <summary>
    /// The amount of time the player has to wait on an "animation slide" before the input is enabled.
    /// </summary>
    public float inputWaitTime = 1.0f;

    /// <summary>
    /// Delete old save ?
    /// </summary>
    public bool resetSaves = true;

    //New Way
    private bool willLoadScene = true;

    //Every choose the anim it must do before loading scene

    public void OnEnable()
    {
        EventManager.AddListener(CustomMessage.StartLoadingNewSceneFromMenu, BeforeLoadEvents);
        if (transitionOnEnable)
        {
            // Transition starts automatically on enable after 0.1 s, the same as LaunchGame.
            inTransition = true;
            // Invoke uses the method name as a string, so renaming EndOfChoose breaks this call
            // without any compile error.
            Invoke("EndOfChoose", 0.1f);
        }
    }

    public void OnDisable()
    {
        EventManager.RemoveListener(CustomMessage.StartLoadingNewSceneFromMenu, BeforeLoadEvents);
    }
    /// <summary>
    /// Manage the needed commands before the change, anim mostly
    /// </summary>
    void Update()
    {
        {
            //If in transition wait before beforLoaded then launch scene loading
            if (inTransition == true && !actualLoad && beforeLoadDone == true)
            {
                // The load starts only once every ToggleActivable in waitForThisBeforeLaunch
                // reports activated. One that never activates blocks the load.
                bool areActivable = true;
                //Wait all animation before launch
                foreach (ToggleActivable toggle in waitForThisBeforeLaunch)
                {
                    if (!toggle.activated)
                    {
                        areActivable = false;
                    }
                }
                if (areActivable == true)
                {
                    ActualLoad();
                }
            }
        }

        // timeSinceStart advances only while the loading screen is hidden.
        if (PlayerUI.GetPlayerUI().loadingScreen.isHiden)
        {
            timeSinceStart += Time.deltaTime;
        }
    }

    public void LaunchGame()
    {
        inTransition = true;
        Invoke("EndOfChoose", 0.1f);
    }

    /// <summary>
    /// If an event tell a choice is made then we pretend to load for each element.
    /// </summary>
    public void EndOfChoose()
    {
        if (willLoadScene)
        {
            BeforeLoad();
        }
    }

    /// <summary>
    /// Load a new scene, in additive mode and play a transition animation between the old one and the new loaded.
    /// </summary>
    private void ActualLoad()
    {
        // Set first so Update never calls destination.Activate twice.
        actualLoad = true;
        PlayerNetSpawner.normalSpawningBehaviorRunning = true;
        destination.Activate();
    }

    public void BeforeLoadEvents(object obj)
    {
        // Once the event has run BeforeLoad, EndOfChoose skips it so the link actions do not run
        // twice.
        willLoadScene = false;
        BeforeLoad();
    }

    private void BeforeLoad()
    {
        foreach (var item in toDesactivateOnLaunchGame)
        {
            if (item)
                item.Deactivate();
        }

        foreach (var item in toActivateOnLaunchGame)
        {
            if (item)
                item.Activate();
        }

        // Update starts the actual load only after this flag is set and inTransition is true.
        beforeLoadDone = true;
    }

    private void Start()
    {

    }
}

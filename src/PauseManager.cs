/*
 * Holds static pause state. PauseGame sets the flag, stops slow motion, saves the time scale and
 * freezes time when offline. It also turns off input on each Player-tagged controller that had
 * input on, and remembers those controllers. ResumeGame restores the saved scale and re-enables
 * the remembered controllers 0.1 s later. A pause request is ignored while a ScenesLoader exists
 * that has not finished loading. RestartGame unspawns players, destroys every GameObject and loads
 * the SceneLoader scene.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class PauseManager
{
    private static float oldTimeScale = TimeManager.CurrentTimeScale;

    public static bool IsPaused
    {
        get => isPaused;
        set => isPaused = value;
    }

    /// <summary>
    /// Online pause leaves time running, so this stays false online even while paused.
    /// </summary>
    public static bool IsTimePaused => IsPaused && Time.timeScale <= 0;

    private static bool isPaused = false;

    public static void PauseGame()
    {
        if (SingletonNoEdit<ScenesLoader>.singleton && !SingletonNoEdit<ScenesLoader>.singleton.loaded)
            return;
        if (!IsPaused)
        {
            IsPaused = true;
            TimeManager.StopSlowMotion();
            // Saved after StopSlowMotion, so ResumeGame restores whatever scale that call leaves.
            oldTimeScale = TimeManager.CurrentTimeScale;

            if (!PlayerNetSpawner.isOnline)
                TimeManager.SetTimeScale(0);

            List<PlayerControllerCustom> playerControllers = GameObject.FindGameObjectsWithTag("Player").Select(player => player.GetComponent<PlayerControllerCustom>()).ToList();
            // The list is replaced on every pause, so only controllers turned off by the latest
            // pause get their input back.
            playerControllersToEnable = new List<PlayerControllerCustom>();
            foreach (PlayerControllerCustom playerController in playerControllers)
            {
                if (playerController && playerController.EnableInputs)
                {
                    playerController.EnableInputs = false;
                    playerControllersToEnable.Add(playerController);
                }
            }
        }
    }

    private static List<PlayerControllerCustom> playerControllersToEnable;
    
    public static void ResumeGame(bool enableInput = true)
    {
        if (IsPaused)
        {
            IsPaused = false;
            TimeManager.SetTimeScale(oldTimeScale);
            if(enableInput)
                EnableAllNeededInputsInDelay(0.1f);
        }
    }

    private static void EnableAllNeededInputsInDelay(float delay)
    {
        foreach (PlayerControllerCustom playerController in playerControllersToEnable)
        {
            // Destroyed, already enabled and inactive controllers are skipped; Unity cannot start
            // a coroutine on an inactive object.
            if(playerController && !playerController.EnableInputs && playerController.gameObject.activeInHierarchy)
                playerController.StartCoroutine(EnableInputsAfterDelay(playerController, delay));
        }
    }

    private static IEnumerator EnableInputsAfterDelay(PlayerControllerCustom controller, float delay)
    {
        yield return new WaitForSeconds(delay);
        controller.EnableInputs = true;
    }

    public static void ChangePauseStatut()
    {
        if (IsPaused)
            ResumeGame(true);
        else
            PauseGame();
    }

    public static void RestartGame()
    {
        PlayerNetSpawner.UnspawnAllPlayers();

        // Every GameObject found is destroyed before the loader scene is loaded in its place.
        foreach (GameObject go in GameObject.FindObjectsOfType<GameObject>())
        {
            GameObject.Destroy(go);
        }

        SceneManager.LoadScene("SceneLoader");
    }
}

using Magic.Helpers;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Exit point: players entering are moved out and the next level loads when all are gone or the
/// delay ends.
/// </summary>
public class TransitionPoint : MonoBehaviour
{
    [Header("Transition")]
    public LoadType type; // The type of transition
    public Destination destination; // The destination for the transitions

    [ShowOnCondition("endOfLevelStats",true)]
    [Tooltip("If Set to true, will not reset data per map of players when loading new map. Useful for bonus level for exemple")]
    public bool preventStatsResetOnNewMap;

    private Coroutine checkPlayers = null;

    public float transitionDelay = 5f; // When loading the next level, if we don't have all our players in this time, we load without them
    public float fadeDuration = 0.5f; // The fade duration for this transition
    public bool unspawnPlayer = true;// true if a spawned player should be set to null

    [Header("Stats")]
    public bool endOfLevelStats = true;

    private readonly HashSet<Custom2DController> players = new HashSet<Custom2DController>(); // all the controllers that have transitioned

    #region OnTriggerEnter
    public void OnTriggerEnter2D(Collider2D col)
    {
        if (col.gameObject.layer != LayerMask.NameToLayer("Player"))
        {
            return;
        }

        var controller = col.GetComponentInParent<Custom2DController>();

        // Each controller is handled once, and only if player-owned or player-controlled.
        if (!this.players.Contains(controller) && controller != null && controller.GetIsPlayerOrControlled())
        {
            players.Add(controller);
            TransitionPlayer(controller, true);
        }
    }

    public void TransitionPlayer(Custom2DController controller,bool unspawnController = true)
    {
        // We check the achievements status
        SingletonNoEdit<AchievementManager>.singleton.CheckAllAchievementsStatus();

        // We prevent players to respawn during the transition of others
        PlayerNetSpawner.canSpawnPlayer = false;

        // We allow the level to check if nobody is playing
        if (unspawnController && this.unspawnPlayer)
        {
            PlayerNetSpawner.UnspawnPlayer(controller.playerIdInputs);
        }

        // We prevent the player to pause
        PlayerUI.GetPlayerUI().canPause = false;

        // We start checking when all players,(hosting players) are transitioned
        if (this.checkPlayers == null)
        {
            // Only the first player to arrive starts the wait; later ones only unspawn.
            this.checkPlayers = this.StartCoroutine(this.WaitForPlayers(this.transitionDelay));
        }
    }

    private IEnumerator WaitForPlayers(float timer)
    {
        // Ends early as soon as no spawned player remains, for example 2 players with the default
        // 5 s delay.
        while (timer > 0 && PlayerNetSpawner.SpawnedPlayers.Count > 0)
        {
            timer -= Time.deltaTime;
            yield return null;
        }

        // Gives the fade time to finish before loading.
        yield return new WaitForSeconds(this.fadeDuration);

        // We allow the player to pause during the loading of next level
        PlayerUI.GetPlayerUI().canPause = true;

        // We log all data of type PerMap before dataTransition between maps.
        StatisticsManager.DebugLogAllDataPerMap();

        if(preventStatsResetOnNewMap)
        {
            StatisticsManager.NoPerMapDataResetOnNextLoading = true;
        }

        if (this.endOfLevelStats && GlobalGameParam.singleton.endOfLevelScore)
        {
            // Loading waits until the end-of-level stats screen calls back.
            EndOfLevelStats.EndOfLevel(this.EffectiveLoadNextCheckpoint);
        }
        else
        {
            this.EffectiveLoadNextCheckpoint();
        }
    }

    /// <summary>
    /// Will load the next level, next cp or menu. The purest form of transition
    /// </summary>
    private void EffectiveLoadNextCheckpoint()
    {
        MagicDebug.DebugLog("Try load next checkpoint for level : " + SceneManagerHelper.ActiveSceneName);
        switch (type)
        {
            // Normal and MapSelector both show the end-of-level menu for destination.
            case LoadType.Normal:
            case LoadType.MapSelector:
                SingletonMagic<GlobalGameplayManager>.singleton.adventureBehavior.DisplayEndOfLevelMenu(destination, true);
                break;
            case LoadType.GoBackMenu:
                ScenesLoader.ReturnToMainMenu();
                break;
            case LoadType.PlayAgain:
                PlayerNetSpawner.LoadLastCheckPoint();
                break;
            case LoadType.PvPMapSelector:
                ScenesLoader.LoadPvPLevelSelectorScene();
                break;
        }
    }
    #endregion // OnTriggerEnter
}

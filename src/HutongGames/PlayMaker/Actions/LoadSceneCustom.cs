/*
 * Ends or changes the current level from an FSM state. It picks the kind of load, optionally
 * unspawns all players and sets the statistics flags. It then either loads at once, or passes
 * EffectiveLoad to EndOfLevelStats.EndOfLevel as a delegate instead of calling it. The action
 * finishes in OnEnter either way, so the state does not wait for the load.
 */
using UnityEngine;
using System;
using HutongGames.PlayMaker;
using Magic;
using Magic.Helpers;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Magic/LD"),
    Tooltip("Load a scene, go back to game menu or reload current scene."),
    HelpUrl("http://solletia.pbworks.com/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
    public class LoadSceneCustom: FsmStateAction
    {
        public LoadType type;
        public string toLoad;
        public Destination checkPointToLoad;
        public bool removePlayers;

        // END OF LEVEL STATS //
        [Header("Stats")]
        public bool triggerEndOfLevelStats;
        [Tooltip("If Set to true, will not reset data per map of players when loading new map. Useful for bonus level for exemple")]
        [ShowOnCondition("triggerEndOfLevelStats", true)]
        public bool preventStatsResetOnNewMap;
        // END OF LEVEL STATS //


        public LoadSceneCustom()
        {
        }
        

        // Code that runs on entering the state.
        public override void OnEnter()
        {
            // Map selector kinds fall back to Normal when the matching global switch is off. The
            // field itself is overwritten, so the fallback stays in place for later entries of
            // this state.
            if ((type == LoadType.MapSelector && !GlobalGameParam.singleton.adventureLevelSelector) ||
                (type == LoadType.PvPMapSelector && !GlobalGameParam.singleton.pvpLevelSelector))
            {
                type = LoadType.Normal;
            }

            if (removePlayers)
            {
                PlayerNetSpawner.UnspawnAllPlayers();
            }
            
            // Statistics //
            StatisticsManager.DebugLogAllDataPerMap();
                        
            // Set whenever the box is ticked, even with triggerEndOfLevelStats off, although the
            // inspector only shows the box when triggerEndOfLevelStats is on.
            if (preventStatsResetOnNewMap)
            {
                StatisticsManager.NoPerMapDataResetOnNextLoading = true;
            }

            // -- LOAD
            if (triggerEndOfLevelStats && GlobalGameParam.singleton.endOfLevelScore)
            {
                // The end-of-level path runs only when both this action and the global
                // endOfLevelScore ask for it.
                EndOfLevelStats.EndOfLevel(EffectiveLoad);
            }
            else
            {
                EffectiveLoad();
            }
            // ------------ //

            Finish();
        }

        public void EffectiveLoad()
        {
            try
            {
                // Normal and MapSelector share one branch: a non-empty scene name wins, otherwise
                // the checkpoint is loaded, and with neither set nothing is loaded.
                switch (type)
                {
                    case LoadType.Normal:
                    case LoadType.MapSelector:
                        // If toLoad name not empty, prefer toLoad over checkPoint //
                        if (!string.IsNullOrEmpty(toLoad))
                        {
                            CustomSceneManager.CompleteLoadScene(toLoad, true);
                        }
                        else if (checkPointToLoad != null)
                        {
                            PlayerNetSpawner.LoadCheckPoint(checkPointToLoad);
                        }
                        break;
                    case LoadType.GoBackMenu:
                        ScenesLoader.ReturnToMainMenu();
                        break;
                    case LoadType.PlayAgain:
                        PlayerNetSpawner.LoadLastCheckPoint();
                        break;
                    case LoadType.PvPMapSelector:
                        ScenesLoader.LoadPvPLevelSelectorScene(false);
                        break;
                }
            }
            catch (Exception e)
            {
                MagicDebug.DebugLogError(e.Message);
            }
        }
    }
}

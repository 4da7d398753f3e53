/*
 * Runs the end-of-level sequence. The static EndOfLevel snapshots each active player's per-map
 * statistics and score, then tears down gameplay: player UI, camera fade and despawning. After a
 * delay it hands the list to StartEndOfLevelUI on the singleton. That method fills the score menu
 * in its solo or multiplayer layout, shows it, and after another delay starts WaitGoNext.
 * WaitGoNext polls every frame until any player presses the validate button, then fades the menu,
 * invokes the caller's continuation and finally hides the menu.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Magic.Helpers;
using Rewired;
using UnityEngine;

public class EndOfLevelStats : SingletonNoEdit<EndOfLevelStats>
{
    /// <summary>
    /// One player's end-of-level entry: the hardware slot, a copy of its statistics, the score
    /// derived from that copy, and a 1-based rank.
    /// </summary>
    public class CurrentMapPerHardwareInfo
    {
        public HardwareControllerAndInfo hardware;
        public StatisticsManager.PerMapStatistics.AllData data;
        public float score;
        public ushort order;
    }

    public EndOfLevelScoreMenu endOfLevelUI;

    /// <summary>
    /// Height given to the bar of the highest score in the multiplayer layout; every other bar
    /// scales linearly against it.
    /// </summary>
    public float maxGraphicScoreHeight = 500f;

    public static void EndOfLevel(System.Action toPerformAfter)
    {
        List<CurrentMapPerHardwareInfo> hardwareInfos = new List<CurrentMapPerHardwareInfo>();
        foreach (var hardware in PlayerNetSpawner.ActiveHardwareController)
        {
            // Null slots and slots with no statistics are dropped, so the list may be empty and
            // StartEndOfLevelUI must cope with that.
            if (hardware == null)
                continue;

            StatisticsManager.PerMapStatistics.AllData data = StatisticsManager.GetAllDataForCurrentMap(hardware);

            if (data == null)
                continue;

            CurrentMapPerHardwareInfo currentHardwareInfo = new CurrentMapPerHardwareInfo();

            // The score comes from the StatisticsManager's StatsToScore weights and is 0 if that
            // manager or its weights are missing.
            var score = data.ConvertToScore();

            currentHardwareInfo.hardware = hardware;
            currentHardwareInfo.data = data;
            currentHardwareInfo.score = score;

            hardwareInfos.Add(currentHardwareInfo);
        }

        hardwareInfos.OrderByDescendingCustom(hardInfo => hardInfo.score);
        
        // Set order on hardware
        for (int i = 0; i < hardwareInfos.Count; i++) 
        {
            // Rank follows list position: index 0 gets 1, index 1 gets 2, and so on.
            hardwareInfos[i].order = (ushort)(i + 1);
        }

        // Update lastCheckPoint if needed
        if (SingletonMagic<GlobalGameplayManager>.singleton.adventureBehavior)
        {
            SingletonMagic<GlobalGameplayManager>.singleton.adventureBehavior.ReinitLastCheckpointSessionStatistic();
        }

        PlayerUI.GetPlayerUI().EffectiveUnPausePlayerUI();

        PlayerUI.GetPlayerUI().HideUI(null);

        SingletonNoEdit<PlayerCamera>.singleton.FadeOutThenInCamera(false);

        // Spawning is disabled before every player is removed, and the first-spawn flag is cleared
        // along with it.
        PlayerNetSpawner.canSpawnPlayer = false;
        PlayerNetSpawner.UnspawnAllPlayers();
        PlayerNetSpawner.MyInstance.firstPlayersAlreadySpawned = false;

        // Runs on the singleton after a delay of 1 passed to RunAfter; the collected list is
        // captured by the closure.
        MagicUtility.RunAfter(SingletonNoEdit<EndOfLevelStats>.singleton, () =>
         {
             SingletonNoEdit<EndOfLevelStats>.singleton.StartEndOfLevelUI(toPerformAfter, hardwareInfos);
         }, 1);


    }

    public void StartEndOfLevelUI(System.Action toPerformAfter, List<CurrentMapPerHardwareInfo> hardwareInfos)
    {
        // Null or empty input falls to the else branch, which shows a total of zero with both the
        // solo and the multiplayer panels switched off.
        if (hardwareInfos != null && hardwareInfos.Count > 0)
        {
            bool onlyOnePlayer = hardwareInfos.Count <= 1;

            // The total is the sum of all scores, truncated to int for display; for example, 12.7
            // and 8.6 give 21.
            float totalData = 0f;

            foreach (var hard in hardwareInfos)
            {
                totalData += hard.score;
            }

            if (endOfLevelUI)
            {
                endOfLevelUI.SetEndOfLevelTotalScore((int)totalData);

                if (onlyOnePlayer)
                {
                    // With exactly one entry, the solo panel shows its raw statistics and no
                    // per-player bars are set.
                    endOfLevelUI.SetOnlyOnePlayerEndOfLevelData(hardwareInfos.FirstOrDefault().data);
                    endOfLevelUI.ActiveEndOfLevelScoreMultiOnly(false);
                    endOfLevelUI.ActiveEndOfLevelScoreSoloOnly(true);
                }
                else
                {
                    // max is checked below so that an all-zero field leaves bar heights unset
                    // rather than dividing by zero.
                    float max = hardwareInfos.Max(hardInfo => hardInfo.score);

                    List<int> activeIndex = new List<int>();

                    foreach (var hardware in hardwareInfos)
                    {
                        activeIndex.Add(hardware.hardware.index);

                        endOfLevelUI.SetEndOfLevelScore((int)(hardware.score), hardware.hardware.index);

                        if (max > 0)
                        {
                            // Only maxGraphicScoreHeight is cast to int before scaling. With 500,
                            // a score of 10 against a max of 40 gives 500 * 0.25 = 125.
                            endOfLevelUI.SetEndOfLevelGraphicHeight((int)maxGraphicScoreHeight * (hardware.score / max), hardware.hardware.index);
                        }

                        endOfLevelUI.SetEndOfLevelData(hardware.data, hardware.hardware.index);
                    }

                    // Slots 0 to 3 that no entry claimed are zeroed and cleared so they show no
                    // leftover values.
                    for (int i = 0; i < 4; i++)
                    {
                        if (!activeIndex.Contains(i))
                        {
                            endOfLevelUI.SetEndOfLevelScore(0, i);
                            endOfLevelUI.SetEndOfLevelGraphicHeight(0, i);
                            endOfLevelUI.ResetEndOfLevelData(i);
                        }
                    }

                    endOfLevelUI.ActiveEndOfLevelScoreMultiOnly(true);
                    endOfLevelUI.ActiveEndOfLevelScoreSoloOnly(false);
                }
            }
            else
            {
                MagicDebug.DebugLogError("Couldn't find endOfLevelUI");
            }
        }
        else
        {
            endOfLevelUI.SetEndOfLevelTotalScore(0);
            endOfLevelUI.ActiveEndOfLevelScoreMultiOnly(false);
            endOfLevelUI.ActiveEndOfLevelScoreSoloOnly(false);
        }

        endOfLevelUI.gameObject.SetActive(true);

        // The wait coroutine starts after a delay of 1, so a validate press during that delay is
        // not seen by it.
        MagicUtility.RunAfter(SingletonNoEdit<EndOfLevelStats>.singleton, () =>
         {
             SingletonNoEdit<EndOfLevelStats>.singleton.StartCoroutine(WaitGoNext(toPerformAfter));
         }, 1);
    }

    public IEnumerator WaitGoNext(System.Action toPerformAfter)
    {
        bool goNext = false;

        // GetButtonDown is true only on the frame the button goes down, so the loop yields once
        // per frame to check every frame. While no players exist, it simply keeps waiting.
        while (!goNext)
        {
            if ((ReInput.players != null) && (ReInput.players.AllPlayers != null))
            {
                for (int i = 0; i < ReInput.players.AllPlayers.Count; ++i)
                {
                    if (ReInput.players.AllPlayers[i].GetButtonDown("MenuValidate"))
                    {
                        goNext = true;
                        break;
                    }
                }
            }

            yield return null;
        }

        endOfLevelUI.fadeAnimator.Play("FadeOutMenu");

        // The continuation is scheduled with a delay of 1 and deactivation with 1.5, so
        // toPerformAfter is queued to run before the menu is hidden.
        MagicUtility.RunAfter(SingletonNoEdit<EndOfLevelStats>.singleton, () =>
        {
            toPerformAfter.Invoke();
        }, 1);

        MagicUtility.RunAfter(SingletonNoEdit<EndOfLevelStats>.singleton, () =>
        {
            endOfLevelUI.gameObject.SetActive(false);
        }, 1.5f);
    }
}

/*
 * Tracks per-player, per-map gameplay counters and turns them into scores. Each hardware slot owns
 * a PerMapStatistics that gameplay updates through the static wrappers, which map a controller to
 * its hardware and ignore controllers that have none. Reads go through AllData copies, which
 * StatsToScore weights into a score clamped at zero. NewCheckpoint snapshots every slot's counters
 * into a static dictionary. LoadStatsFromLastCheckpointIfNeeded writes them back when the same
 * scene and checkpoint are reloaded, dropping progress made after the checkpoint while keeping
 * lives lost.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class StatisticsManager : SingletonNoEdit<StatisticsManager>
{
    public class PerMapStatistics
    {
        /// <summary>
        /// Plain copy of a PerMapStatistics' counters; changing it does not affect the live
        /// counters, and it carries no time-per-character data.
        /// </summary>
        public class AllData
        {
            public float totalDamageDone;
            public ushort totalEnemiesKilled;
            public ushort livesLost;
            public ushort collectedOrbsCount;
            public ushort collectedCoinsCount;
            public ushort collectedCollectiblesCount;

            /// <summary>
            /// Returns 0 when there is no StatisticsManager instance or no weights, so callers
            /// still get a score in that case.
            /// </summary>
            public float ConvertToScore()
            {
                float score = 0;

                if (SingletonNoEdit<StatisticsManager>.singleton != null && SingletonNoEdit<StatisticsManager>.singleton.statsToScore != null)
                {
                    score = SingletonNoEdit<StatisticsManager>.singleton.statsToScore.GetScore(this);
                }

                return score;
            }
        }

        private float totalDamageDone;

        private ushort totalEnemiesKilled;
        private ushort livesLost;

        private ushort collectedOrbsCount;
        private ushort collectedCoinsCount;
        private ushort collectedCollectiblesCount;

        /// <summary>
        /// Adventure elapsed time when the current character's timer started; it is only set in
        /// Adventure mode.
        /// </summary>
        private float currentCharacterBeginTime = 0f;

        // Time played while using this character for this map
        private float[] timePlayedWithCharacter = new float[4];
        /// <summary>
        /// -1 means no timer is running, and StopTimerForCharacter only adds time when this is not
        /// -1. The time array holds four entries, so character indices must be 0 to 3.
        /// </summary>
        private int currentCharacterIndex = -1;

        public PerMapStatistics() 
        {
            Reset();
        }

        public float TotalDamageDone { get { return totalDamageDone; } }

        public ushort TotalEnemiesKilled { get { return totalEnemiesKilled; } }

        public ushort LivesLost { get { return livesLost; } }

        public ushort CollectedOrbsCount { get { return collectedOrbsCount; } }

        public ushort CollectedCoinsCount { get { return collectedCoinsCount; } }

        public ushort CollectedCollectiblesCount { get { return collectedCollectiblesCount; } }

        /// <summary>
        /// Throws for an index outside 0 to 3, the size of the time array.
        /// </summary>
        public float GetTimeWithCharacter(int characterIndex)
        {
            return timePlayedWithCharacter[characterIndex];
        }

        /// <summary>
        /// With no snapshot, every counter goes to 0; with one, the counters are copied from it.
        /// When resetLivesLost is false, the current livesLost is kept in both cases, which is how
        /// checkpoint restores keep deaths. Character times and the running timer are not touched
        /// here.
        /// </summary>
        public void Reset(bool resetLivesLost = true, AllData newValue = null)
        {
            if (newValue == null)
            {
                totalDamageDone = 0;

                totalEnemiesKilled = 0;
                
                collectedOrbsCount = 0;
                collectedCoinsCount = 0;
                collectedCollectiblesCount = 0;

                if (resetLivesLost)
                {
                    livesLost = 0;
                }
            }
            else
            {
                totalDamageDone = newValue.totalDamageDone;

                totalEnemiesKilled = newValue.totalEnemiesKilled;

                collectedOrbsCount = newValue.collectedOrbsCount;
                collectedCoinsCount = newValue.collectedCoinsCount;
                collectedCollectiblesCount = newValue.collectedCollectiblesCount;

                if (resetLivesLost)
                {
                    livesLost = newValue.livesLost;
                }
            }
        }

        public void DamageDone(float damageValue)
        {
            // Zero and negative damage are ignored, so the total only grows.
            if (damageValue <= 0)
                return;

            totalDamageDone += damageValue;
        }

        public void EnemyKilled()
        {
            totalEnemiesKilled++;
        }

        public void LifeLost()
        {
            livesLost++;
        }

        public void OrbCollected()
        {
            collectedOrbsCount++;
        }

        public void CoinCollected(int value)
        {
            // Unlike the other counters, which step by one, coins add the given amount after a
            // cast to ushort.
            collectedCoinsCount += (ushort)value;
        }

        public void CollectibleCollected()
        {
            collectedCollectiblesCount++;
        }

        /// <summary>
        /// The index is always recorded, but the start time is taken only in Adventure mode, where
        /// elapsed time comes from the adventure behaviour.
        /// </summary>
        public void StartTimerForCharacter(int characterIndex)
        {
            currentCharacterIndex = characterIndex;

            if (SingletonMagic<GlobalGameplayManager>.singleton.GetCurrentGameMode() == GlobalGameplayManager.GameMode.Adventure)
            {
                currentCharacterBeginTime = SingletonMagic<GlobalGameplayManager>.singleton.adventureBehavior.GetElapsedTime();
            }
        }

        /// <summary>
        /// Adds the time elapsed since the start to the current character's slot; for example,
        /// starting at 30 and stopping at 75 adds 45. A second call without a new start adds
        /// nothing, since the index is then -1.
        /// </summary>
        public void StopTimerForCharacter()
        {
            if (SingletonMagic<GlobalGameplayManager>.singleton.GetCurrentGameMode() == GlobalGameplayManager.GameMode.Adventure && currentCharacterIndex != -1 )
            {
                var deltaTime = SingletonMagic<GlobalGameplayManager>.singleton.adventureBehavior.GetElapsedTime() - currentCharacterBeginTime;

                timePlayedWithCharacter[currentCharacterIndex] += deltaTime;
            }

            currentCharacterIndex = -1;
        }

        /// <summary>
        /// Returns a fresh AllData on each call, so snapshots stored by NewCheckpoint are not
        /// changed by later play.
        /// </summary>
        public AllData GetAllDataCopy()
        {
            AllData returnValue = new AllData()
            {
                totalDamageDone = totalDamageDone,
                collectedOrbsCount = collectedOrbsCount,
                collectedCoinsCount = collectedCoinsCount,
                livesLost = livesLost,
                totalEnemiesKilled = totalEnemiesKilled,
                collectedCollectiblesCount = collectedCollectiblesCount
            };

            return returnValue;
        }
    }

    [System.Serializable]
    public class StatsToScore
    {
        public float damageDoneToScore = 0.05f;

        public float enemyKillScore = 1f;

        public float scoreMalusPerDeath = 5;

        public float scorePerOrb = 0.25f;
        public float scorePerCoins = 0.25f;
        public float scorePerCollectible = 5f;

        /// <summary>
        /// Weighted sum. With the defaults, 100 damage (5), 3 kills (3), 1 death (-5), 4 orbs (1),
        /// 8 coins (2) and no collectibles give 6. Results below zero are clamped to 0.
        /// </summary>
        public float GetScore(PerMapStatistics.AllData allData)
        {
            float score = 0;

            score += damageDoneToScore * allData.totalDamageDone;

            score += enemyKillScore * allData.totalEnemiesKilled;

            score -= scoreMalusPerDeath * allData.livesLost;

            score += scorePerOrb * allData.collectedOrbsCount;
            score += scorePerCoins * allData.collectedCoinsCount;
            score += scorePerCollectible * allData.collectedCollectiblesCount;

            return Mathf.Max(0,score);
        }
    }

    public StatsToScore statsToScore;

    /// <summary>
    /// Counters per hardware slot at the last checkpoint reached; NewCheckpoint fills it and
    /// SaveAllDataFromCurrentMapToFileThenReset empties it.
    /// </summary>
    public static Dictionary<HardwareControllerAndInfo, PerMapStatistics.AllData> lastCheckpointStatsValues = new Dictionary<HardwareControllerAndInfo, PerMapStatistics.AllData>();
    /// <summary>
    /// Stays -1 until a checkpoint is reached. Being static, it keeps its value across scene loads,
    /// along with the scene name below.
    /// </summary>
    private static int lastCheckpointID = -1;
    private static string lastCheckpointScene = string.Empty;

    public static bool NoPerMapDataResetOnNextLoading { get; set; }

    public static int LastCheckpointID { get { return lastCheckpointID; } }

    /// <summary>
    /// Replaces the snapshot wholesale, keyed by every slot in hardwareController and not only the
    /// active ones. A null checkpoint leaves everything unchanged.
    /// </summary>
    public static void NewCheckpoint(CheckPoint checkpoint)
    {
        if (checkpoint)
        {
            lastCheckpointID = checkpoint.id;
            lastCheckpointScene = SceneManagerHelper.ActiveSceneName;

            lastCheckpointStatsValues = new Dictionary<HardwareControllerAndInfo, PerMapStatistics.AllData>();

            foreach (var hardware in PlayerNetSpawner.hardwareController)
            {
                lastCheckpointStatsValues.Add(hardware, GetAllDataForCurrentMap(hardware));
            }
        }
    }

    public static void LoadStatsFromLastCheckpointIfNeeded()
    {
        // All three conditions must hold: the scene is the same, the remembered checkpoint is the
        // one in save data, and the saved ID is not 0. The restore passes false for
        // resetLivesLost, so lives lost keep counting across retries.
        if ((lastCheckpointScene == SceneManagerHelper.ActiveSceneName) &&
            (lastCheckpointID == SaveManager.GetSavedData().savedGameValues.checkPointID) &&
            (SaveManager.GetSavedData().savedGameValues.checkPointID != 0))
        {
            foreach (var hardwareStatValues in lastCheckpointStatsValues)
            {
                // Entries whose key or snapshot is null are skipped.
                if (hardwareStatValues.Key != null && hardwareStatValues.Value != null)
                {
                    hardwareStatValues.Key.perMapStatistics.Reset(false, hardwareStatValues.Value);
                }
            }
        }
    }

    /// <summary>
    /// The same scene and checkpoint test as above, without the nonzero check.
    /// </summary>
    public static bool IsSameLevelAsLast()
    {
        return lastCheckpointScene == SceneManagerHelper.ActiveSceneName && lastCheckpointID == SaveManager.GetSavedData().savedGameValues.checkPointID;
    }

    /// <summary>
    /// Writes each active slot's score and raw counters to the debug log.
    /// </summary>
    public static void DebugLogAllDataPerMap()
    {
        foreach (var hardware in PlayerNetSpawner.ActiveHardwareController)
        {
            var score = GetScoreForCurrentMap(hardware);

            StatisticsManager.PerMapStatistics.AllData data = GetAllDataForCurrentMap(hardware);

            Magic.Helpers.MagicDebug.DebugLog("Player " + hardware.index + " score : " + score);

            
            Magic.Helpers.MagicDebug.DebugLog("All data :");

            Magic.Helpers.MagicDebug.DebugLog("TotalDamageDone :" + data.totalDamageDone);
            Magic.Helpers.MagicDebug.DebugLog("TotalEnemiesKilled :" + data.totalEnemiesKilled);
            Magic.Helpers.MagicDebug.DebugLog("LivesLost :" + data.livesLost);
            Magic.Helpers.MagicDebug.DebugLog("CollectedOrbsCount :" + data.collectedOrbsCount);
            Magic.Helpers.MagicDebug.DebugLog("CollecteCoinsCount :" + data.collectedCoinsCount);
            Magic.Helpers.MagicDebug.DebugLog("CollectedCollectibleCount :" + data.collectedCollectiblesCount);
        }
    }

    /// <summary>
    /// The controller overloads resolve the hardware slot first and return 0, or null for data,
    /// when the controller has none.
    /// </summary>
    public static float GetScoreForCurrentMap(Custom2DController controller)
    {
        var score = 0f;
        var hard = PlayerNetSpawner.GetHardWareFromPlayer(controller);

        if (hard != null)
        {
            score = GetScoreForCurrentMap(hard);
        }

        return score;
    }

    public static float GetScoreForCurrentMap(HardwareControllerAndInfo hardware)
    {
        var score = 0f;
        
        // Scores a copy of the live counters; the result is 0 when the hardware, the manager or
        // the weights are missing.
        if (hardware != null && singleton != null && singleton.statsToScore != null)
        {
            score = singleton.statsToScore.GetScore(hardware.perMapStatistics.GetAllDataCopy());
        }

        return score;
    }

    public static PerMapStatistics.AllData GetAllDataForCurrentMap(Custom2DController controller)
    {
        PerMapStatistics.AllData data = null;

        var hard = PlayerNetSpawner.GetHardWareFromPlayer(controller);

        if (hard != null)
        {
            data = GetAllDataForCurrentMap(hard);
        }

        return data;
    }

    public static PerMapStatistics.AllData GetAllDataForCurrentMap(HardwareControllerAndInfo hardware)
    {
        PerMapStatistics.AllData returnValue = null;

        if (hardware != null)
        {
            returnValue = hardware.perMapStatistics.GetAllDataCopy(); 
        }

        return returnValue;
    }

    /// <summary>
    /// Only replaces the checkpoint snapshot with an empty dictionary; live counters are left as
    /// they are.
    /// </summary>
    public static void SaveAllDataFromCurrentMapToFileThenReset()
    {
        lastCheckpointStatsValues = new Dictionary<HardwareControllerAndInfo, PerMapStatistics.AllData>();
    }

    /// <summary>
    /// Zeroes every slot's counters and skips null slots or slots without statistics. Passing false
    /// for resetLiveLost keeps lives lost.
    /// </summary>
    public static void ResetAllHardwarePerMapData(bool resetLiveLost = true)
    {
        if (PlayerNetSpawner.hardwareController != null)
        {
            foreach (var item in PlayerNetSpawner.hardwareController)
            {
                if (item == null || item.perMapStatistics == null)
                {
                    continue;
                }

                item.perMapStatistics.Reset(resetLiveLost, null);
            }
        }
    }

    public static PerMapStatistics.AllData[] GetPerMapDataFromAllPlayers()
    {
        // One copy per slot that has statistics, in hardwareController order. Slots without
        // statistics are left out, so array indices may not match slot indices.
        return PlayerNetSpawner.hardwareController.Where(hard => hard.perMapStatistics != null).Select(hard => hard.perMapStatistics.GetAllDataCopy()).ToArray();
    }

    public static void DamageDone(Custom2DController controller, float damageValue)
    {
        // Filtered here as well as in PerMapStatistics.DamageDone, so no hardware lookup happens
        // for zero or negative damage.
        if (damageValue <= 0)
            return;

        // The event wrappers below follow the same pattern: a controller with no hardware slot is
        // ignored without error.
        HardwareControllerAndInfo hardware = PlayerNetSpawner.GetHardWareFromPlayer(controller);

        if (hardware != null)
        {
            hardware.perMapStatistics.DamageDone(damageValue);
        }
    }

    public static void EnemyKilled(Custom2DController controller)
    {
        HardwareControllerAndInfo hardware = PlayerNetSpawner.GetHardWareFromPlayer(controller);

        if (hardware != null)
        {
            hardware.perMapStatistics.EnemyKilled();
        }

    }

    public static void LifeLost(Custom2DController controller)
    {
        HardwareControllerAndInfo hardware = PlayerNetSpawner.GetHardWareFromPlayer(controller);

        if (hardware != null)
        {
            hardware.perMapStatistics.LifeLost();
        }
    }

    public static void OrbCollected(Custom2DController controller)
    {
        HardwareControllerAndInfo hardware = PlayerNetSpawner.GetHardWareFromPlayer(controller);

        if (hardware != null)
        {
            hardware.perMapStatistics.OrbCollected();
        }
    }

    public static void CoinsCollected(Custom2DController controller, int value)
    {
        HardwareControllerAndInfo hardware = PlayerNetSpawner.GetHardWareFromPlayer(controller);

        if (hardware != null)
        {
            hardware.perMapStatistics.CoinCollected(value);
        }
    }

    public static void CollectibleCollected(Custom2DController controller)
    {
        HardwareControllerAndInfo hardware = PlayerNetSpawner.GetHardWareFromPlayer(controller);

        if(hardware != null)
        {
            hardware.perMapStatistics.CollectibleCollected();
        }
    }

    public static void StartCharacterTimer(Custom2DController controller)
    {
        HardwareControllerAndInfo hardware = PlayerNetSpawner.GetHardWareFromPlayer(controller);

        if (hardware != null)
        {
            // Time is kept per player prefab index; the slot to credit is fixed when the timer
            // starts and used when it stops.
            hardware.perMapStatistics.StartTimerForCharacter(hardware.playerprefabIndex);
        }
    }

    public static void StopCharacterTimer(Custom2DController controller)
    {
        HardwareControllerAndInfo hardware = PlayerNetSpawner.GetHardWareFromPlayer(controller);

        if (hardware != null)
        {
            hardware.perMapStatistics.StopTimerForCharacter();
        }
    }
}

/*
 * Adventure game mode that tracks per-level progress: coin spawn indices and limits, coins and
 * scrolls collected on the map, which player took each coin token, spawned enemies, checkpoints
 * and a checkpoint bonus gauge. Each time all scenes finish loading, ReinitCollectibleCount resets
 * the spawn counters, or restores the values saved at the last checkpoint when a checkpoint on the
 * same level is resumed. One frame later WaitAndReinit finds the level descriptor by the active
 * scene name and reloads saved collectible totals. Checkpoints snapshot the session statistics and
 * spawn counters with SaveLastCheckpointStatistic and bring the statistics back with
 * LoadLastCheckpointStatistic.
 */
using Magic.Helpers;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

//BL_AdventureBehavior
public class AdventureBehavior : GlobalGameplayManager.MultiplayerGameMode
{
    public static SingletonVar<AdventureBehavior> singleton;

    /// <summary>
    /// Access to the descriptor of the level
    /// </summary>
    public LevelDescriptor CurrentLevelDescriptor
    {
        // Null until WaitAndReinit finds a descriptor for the active scene, and set back to null
        // at the start of each ReinitCollectibleCount.
        get
        {
            return currentLevel;
        }
    }

    /// <summary>
    /// Next index handed out for small coins, which take indices from 0 upward.
    /// </summary>
    private int spawnedCoinCpt = 0;
    /// <summary>
    /// Next index handed out for large coins; WaitAndReinit moves it to the level's small-coin
    /// count so large coins follow the small-coin range.
    /// </summary>
    private int spawnedLargeCoinCpt = 20;

    /// <summary>
    /// Spawn counters as they were at the last checkpoint, restored by ReinitCollectibleCount when
    /// that checkpoint is resumed on the same level.
    /// </summary>
    private int saveSpawnedCoinCpt = 0;
    private int saveSpawnedLargeCoinCpt = 20;

    private int mapCollectedCoin = 0;
    public int MapCollectedCoin { get { return mapCollectedCoin; } }

    private int mapCollectedScroll = 0;
    public int MapCollectedScroll { get { return mapCollectedScroll; } }

    public Destination NextMapDestination { get; set; }

    private int checkpointActivate = 0;

    /// <summary>
    /// Live statistics and the last checkpoint snapshot are separate objects, kept in step only by
    /// value through Copy.
    /// </summary>
    SessionStatistic currentStats = new SessionStatistic();
    SessionStatistic lastCheckpointStats = new SessionStatistic();

    private bool playerIsThrow = false;

    protected bool levelFinished = false;
    public bool LevelFinished { get { return levelFinished; } }

    private int checkpointBonusCount = 0;
    public int CheckpointBonusCount { get { return checkpointBonusCount; } }

    private LevelDescriptor currentLevel;

    void OnEnable()
    {
        //[MasterSceneLoader]
        EventManager.AddListener(CustomMessage.AllScenesLoaded, ReinitCollectibleCount);
    }

    void OnDisable()
    {
        //[MasterSceneLoader]
        EventManager.RemoveListener(CustomMessage.AllScenesLoaded, ReinitCollectibleCount);
    }

    /// <summary>
    /// Called when we have finished loading netobject, and we apply all modification of the mode
    /// </summary>
    public override void ApplyChanges()
    {
        // Base setup runs first, then the PvP timer is hidden, all gameplay timers are cut and
        // hardware controllers are initialised for this mode.
        base.ApplyChanges();
        PlayerUI.GetPlayerUI().ActivatePvpTimer(false);
        SingletonMagic<GlobalGameplayManager>.singleton.CutAllTimers();
        PlayerNetSpawner.InitHardwareController(true);
    }

    public override void RevertChanges()
    {
        base.RevertChanges();
    }

    public override void Init()
    {
        levelFinished = false;
        base.Init();
    }

    public override float GetElapsedTime()
    {
        return this.timeSinceStarted;
    }

    public void Awake()
    {
        singleton = new SingletonVar<AdventureBehavior>(this);
    }

    public void DisplayEndOfLevelMenu(Destination nextDestination, bool doFadeIn = true)
    {
        levelFinished = true;
        SingletonNoEdit<AchievementManager>.singleton.CheckEndLevelAchievement();
        NextMapDestination = nextDestination;
        PlayerUI.GetPlayerUI().HideUI();
        PlayerUI.GetPlayerUI().EndOfDialog();
        PlayerUI.GetPlayerUI().RemoveHint();
        PlayerUI.GetPlayerUI().HideContinueArrow(true);
        PlayerUI.GetPlayerUI().RemoveScrollUnlock();

        PlayerUI.GetPlayerUI().EnableAdditionalMenu(AdditionalMenuData.AdditionalMenuType.LevelEnd, doFadeIn, true, false);
    }


    public void SaveLastCheckpointStatistic()
    {
        if (lastCheckpointStats == null)
        {
            lastCheckpointStats = new SessionStatistic();
        }
        // Value copy of the token slots and enemy count, so later changes to currentStats leave
        // the snapshot as it was.
        lastCheckpointStats.Copy(currentStats);

        saveSpawnedCoinCpt = spawnedCoinCpt;
        saveSpawnedLargeCoinCpt = spawnedLargeCoinCpt;
    }

    public void LoadLastCheckpointStatistic()
    {
        if (lastCheckpointStats == null)
        {
            lastCheckpointStats = new SessionStatistic();
        }
        this.currentStats.Copy(lastCheckpointStats);
    }

    public void ReinitCurrentSessionStatistic()
    {
        for (int i = 0; i < currentStats.tokenCoinCollectible.Length; i++)
        {
            currentStats.tokenCoinCollectible[i] = -1;
        }
        currentStats.spawnedEnemies = 0;
    }

    public void ReinitLastCheckpointSessionStatistic()
    {
        for (int i = 0; i < lastCheckpointStats.tokenCoinCollectible.Length; i++)
        {
            lastCheckpointStats.tokenCoinCollectible[i] = -1;
        }
        lastCheckpointStats.spawnedEnemies = 0;
    }

    public void AddSpawnedEnemy()
    {
        currentStats.spawnedEnemies++;
    }

    public int GetTotalSpawnedEnemies()
    {
        return currentStats.spawnedEnemies;
    }

    /// <summary>
    /// To know, if we have already spawn too much coin
    /// </summary>
    /// <returns>If we can spawn a new coin or not</returns>
    public bool CanSpawnCoin(bool large)
    {
        // Without a descriptor, for example in the frame between ReinitCollectibleCount and
        // WaitAndReinit, every spawn is allowed.
        if (CurrentLevelDescriptor == null)
        {
            return true;
        }

        if (large)
        {
            // Large coin indices start at smallCoinCountToSpawn, so the limit is the sum: with 30
            // small and 5 large, large coins take indices 30 to 34 and spawning stops once the
            // counter reaches 35.
            return spawnedLargeCoinCpt < CurrentLevelDescriptor.smallCoinCountToSpawn + CurrentLevelDescriptor.largeCoinCountToSpawn;
        }
        else
        {
            return spawnedCoinCpt < CurrentLevelDescriptor.smallCoinCountToSpawn;
        }
    }

    //[MasterSceneLoader]
    /// <summary>
    /// Reset the collectible counter and load all new information
    /// </summary>
    public void ReinitCollectibleCount(object obj)
    {
        currentLevel = null;
        spawnedCoinCpt = 0;
        spawnedLargeCoinCpt = 0;
        // Resuming a checkpoint on the same level keeps the counters saved there; otherwise both
        // start at zero and WaitAndReinit later moves the large counter to the small-coin count.
        if (SaveManager.GetSavedData().savedGameValues.checkPointID != 0 && StatisticsManager.IsSameLevelAsLast())
        {
            spawnedCoinCpt = saveSpawnedCoinCpt;
            spawnedLargeCoinCpt = saveSpawnedLargeCoinCpt;
        }
        StartCoroutine(WaitAndReinit());
    }

    /// <summary>
    /// Increment and get Coin index
    /// </summary>
    /// <returns></returns>
    public int CoinSpawned()
    {
        // Returns the value before incrementing, so the first small coin gets index 0 and the next
        // call returns 1.
        int temp = spawnedCoinCpt;
        spawnedCoinCpt++;
        return temp;
    }

    public int LargeCoinSpawned()
    {
        int temp = spawnedLargeCoinCpt;
        spawnedLargeCoinCpt++;
        return temp;
    }

    /// <summary>
    /// Wait 1 frame and Init Collectible counter
    /// </summary>
    /// <returns></returns>
    IEnumerator WaitAndReinit()
    {
        yield return null;
        string mergedSceneName = SceneManager.GetActiveScene().name;
        if (!string.IsNullOrEmpty(mergedSceneName))
        {
            // The descriptor is matched by exact name against the active scene's name, and the
            // first match is used.
            var descriptor = GlobalParam.LevelDescriptorList.levels.FirstOrDefault(desc => desc.name == mergedSceneName);

            if (descriptor != null)
            {
                currentLevel = descriptor.descriptor;
            }
        }
        
        if (currentLevel == null)
        {
            MagicDebug.DebugLogError("[Adventure Behaviour] Can't find Leveldescriptor for the current map");
        }

        if (currentLevel)
        {
            mapCollectedCoin = SaveManager.GetSavedData().collectibleSaveData.GetMapCoinCollectibleTotalValue(currentLevel.levelName, currentLevel.collectibleCoinCount);
            mapCollectedScroll = SaveManager.GetSavedData().collectibleSaveData.GetMapCollectibleCount(currentLevel.levelName, CollectibleData.CollectibleType.Scroll, currentLevel.collectibleScrollCount);
            // The large counter is only moved on a fresh start or a different level, so a resumed
            // checkpoint keeps its saved large index.
            if (SaveManager.GetSavedData().savedGameValues.checkPointID == 0 || !StatisticsManager.IsSameLevelAsLast())
            {
                spawnedLargeCoinCpt = currentLevel.smallCoinCountToSpawn;
            }
        }
        else
        {
            mapCollectedCoin = 0;
            mapCollectedScroll = 0;
        }

        PlayerUI.GetPlayerUI().UpdateCollectibleInfoText();
        ResetCheckpointBonus();
        // Session statistics are cleared only when no checkpoint is saved, that is when the ID is
        // 0.
        if (SaveManager.GetSavedData().savedGameValues.checkPointID == 0)
        {
            ReinitCurrentSessionStatistic();
        }
    }

    public void AddCoinCollectible(int index, Custom2DController controller, CollectibleData.SizeInfo coinSize, bool alreadyCollected)
    { 
        HardwareControllerAndInfo currentPlayer;
        currentPlayer = PlayerNetSpawner.GetHardWareFromPlayer(controller);
        // Only the first collector is recorded: an index of -1, one outside the 100 slots, or a
        // controller with no hardware entry is ignored, and a slot already holding a player index
        // is kept.
        if (currentPlayer != null && index != -1 && index < currentStats.tokenCoinCollectible.Length)
        {
            if (currentStats.tokenCoinCollectible[index] == -1)
            {
                currentStats.tokenCoinCollectible[index] = currentPlayer.index;
            }
        }

        // The map total rises by the coin's value only for coins not collected before.
        if (!alreadyCollected)
        {
            mapCollectedCoin += SaveManager.GetSavedData().collectibleSaveData.GetCoinValue(coinSize);
        }
        PlayerUI.GetPlayerUI().UpdateCollectibleInfoText();
    }
    public void AddScrollCollectible()
    {
        mapCollectedScroll++;
    }
    public bool CoinsAlreadyCollected(int index)
    {
        return currentStats.tokenCoinCollectible[index] != -1;
    }

    public void IncraseCheckPointActivated()
    {
        checkpointActivate++;
        SingletonNoEdit<AchievementManager>.singleton.CheckAchievementsStatusByName(AchievementName.AllCheckpoints);
    }

    public void SetIsThrow(bool isThrow)
    {
        playerIsThrow = isThrow;
    }

    public bool GetIsThrow
    {
        get
        {
            return playerIsThrow;
        }
    }

    public int GetCheckpointActivateValue
    {
        get
        {
            return checkpointActivate;
        }
    }

    public void ResetCheckpointActivateValue()
    {
        checkpointActivate = 0;
    }

    public void AddCheckpointBonus(int value)
    {
        // Clamped to 0..maxCheckpointBonus: with a maximum of 10, a count of 8 plus 5 gives 10 and
        // the gauge shows 10/10 = 1.0, while negative values can lower the count but not below 0.
        checkpointBonusCount = Mathf.Clamp(checkpointBonusCount + value, 0, GlobalGameParam.singleton.maxCheckpointBonus);
        PlayerUI.GetPlayerUI().UpdateCheckpointGauge((float)checkpointBonusCount / (float)GlobalGameParam.singleton.maxCheckpointBonus);
    }
    public bool CheckpointBonusIsFull()
    {
        return checkpointBonusCount == GlobalGameParam.singleton.maxCheckpointBonus;
    }

    public void ResetCheckpointBonus()
    {
        checkpointBonusCount = 0;
        PlayerUI.GetPlayerUI().UpdateCheckpointGauge((float)checkpointBonusCount / (float)GlobalGameParam.singleton.maxCheckpointBonus);
    }

    /// <summary>
    /// Per-session record of enemies spawned and, for each of 100 coin token slots, the index of
    /// the player who collected it, or -1 if none has.
    /// </summary>
    public class SessionStatistic
    {
        public int spawnedEnemies = 0;
        public int[] tokenCoinCollectible = new int[100];

        public SessionStatistic()
        {
            for (int i = 0; i < tokenCoinCollectible.Length; i++)
            {
                tokenCoinCollectible[i] = -1;
            }
        }

        public void Copy(SessionStatistic session)
        {
            for (int i = 0; i < session.tokenCoinCollectible.Length; i++)
            {
                this.tokenCoinCollectible[i] = session.tokenCoinCollectible[i];
            }
            this.spawnedEnemies = session.spawnedEnemies;
        }
    }
}
//BL_AdventureBehaviorEnd
